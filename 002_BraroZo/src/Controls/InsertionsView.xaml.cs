/*
 * Lets the user attach camera photos to the current task in MainModel, then list, preview, zoom
 * and delete them. SetModel stores the model and calls Reload, which rebuilds Items from
 * MainModel.GetInsDocs and clears the selection. The camera handler saves each photo to the
 * insertions folder, registers it with the model and reloads. The selection, view and delete
 * handlers all share _selectedItem, and the view handler also shares _zoomDlg. Any handler that
 * reads MainModel needs SetModel to have run first.
 */
using Plugin.Permissions;
using BraroZo.Core;
using BraroZo.Dialogs;
using BraroZo.Objects;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class InsertionsView : ContentView
    {
        /// <summary>
        /// Marker message thrown by LoadPhotoAsync after a successful save; OnCamera matches it
        /// with Contains, so the throw and the check must keep the same value.
        /// </summary>
        private const string CAMERAFINISHEXCEPTION = "CAMERAFINISHEXCEPTIOM";

        /// <summary>
        /// Set by OnSelectItem and cleared by Reload, so View and Delete never act on an entry from
        /// a list that has since been rebuilt.
        /// </summary>
        private ListItem _selectedItem;
        /// <summary>
        /// Holds the open zoom dialog; while it is set, further View taps do nothing, so only one
        /// dialog is pushed.
        /// </summary>
        private ZoomImageDlg _zoomDlg;
        /// <summary>
        /// Starts with one free slot, so a second camera tap waits until the first capture, save
        /// and reload have finished.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        private BaseControl BaseControl => MainActivity.BaseControl;

        public InsertionsView()
        {
            InitializeComponent();
            ControlFrame.BorderColor = BaseControl.ButtonScanBorder;
            // Uses half of BaseControl.MinSizeEdit on two corners and zero on the other two;
            // ImageStack gets the same value as side margins.
            ControlFrame.CornerRadius = new CornerRadius(BaseControl.MinSizeEdit / 2, 0, BaseControl.MinSizeEdit / 2, 0);
            ControlFrame.Padding = new Thickness(0);
            ImageStack.Margin = new Thickness(BaseControl.MinSizeEdit / 2, 0, BaseControl.MinSizeEdit / 2, 0);

            SizeChanged += OnSizeChanged;

            InsDocsView.SeparatorColor = BaseControl.BorderTaskCardColor;

            InsertionDocsLayout.BackgroundColor = BaseControl.BorderTaskCardColor;
        }

        public event EventHandler ItemSelected;

        /// <summary>
        /// Returns null if the list's ItemsSource is not an ObservableCollection&lt;ListItem&gt;.
        /// </summary>
        public ObservableCollection<ListItem> Items
        {
            get
            {
                return InsDocsView.ItemsSource as ObservableCollection<ListItem>;
            }
            set
            {
                InsDocsView.ItemsSource = value;
            }
        }

        public MainModel MainModel { get; private set; }

        public void SetModel(MainModel model)
        {
            MainModel = model;
            Reload();
        }

        /// <summary>
        /// Camera and storage must both be granted; if either is missing, both are requested
        /// together, and a photo is taken only when both come back granted.
        /// </summary>
        private async void OnCamera(object sender, EventArgs e)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                var storeStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                if (cameraStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted || storeStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Camera, Plugin.Permissions.Abstractions.Permission.Storage });
                    cameraStatus = results[Plugin.Permissions.Abstractions.Permission.Camera];
                    storeStatus = results[Plugin.Permissions.Abstractions.Permission.Storage];
                }

                if (cameraStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted && storeStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var photo = await MediaPicker.CapturePhotoAsync();
                    await LoadPhotoAsync(photo);
                }
                else
                    ErrorHandler.Report(new System.Exception("Отсутствуют разрешения. Невозможно сделать фото!"));
            }
            catch (Exception ex)
            {
                // LoadPhotoAsync ends every completed save by throwing the marker, so that
                // exception is expected here and only other failures are reported.
                if (!ex.Message.Contains(CAMERAFINISHEXCEPTION))
                {
                    ErrorHandler.Report(new System.Exception("Ошибка добавления вложения", ex));
                }
            }
            finally
            {
                _semaphoreSlim.Release();
            }


        }

        /// <summary>
        /// A null result means the capture was cancelled and nothing is saved; otherwise the file
        /// name uses the current time to the second, so two photos in the same second get the same
        /// path.
        /// </summary>
        private async Task LoadPhotoAsync(FileResult photo)
        {

            // canceled
            if (photo == null)
                return;

            // save the file into local storage
            var insDocName = "DraneRex " + DateTime.Now.ToString("dd.MM.yyyy_HH.mm.ss") + ".jpg";
            var insFolder = ServiceFunc.GetInsertionsPath();
            var newFile = Path.Combine(insFolder, insDocName);

            using (var stream = await photo.OpenReadAsync())
            using (var newStream = File.OpenWrite(newFile))
                await stream.CopyToAsync(newStream);

            ImageS.Source = ImageSource.FromFile(newFile);

            // Without a model the photo is only saved and shown in the preview, not registered or
            // listed.
            if (MainModel != null)
            {
                MainModel.InsertionDocNew(newFile, MainModel.TaskId);
                this.Reload();
            }

            // Reached after every non-cancelled save, whether or not a model is set.
            throw new Exception(CAMERAFINISHEXCEPTION);
        }

        private async void OnView(object sender, EventArgs e)
        {
            if (Items == null || Items.Count == 0)
            {
                MessageBox.Show("Файлы вложений отсутствуют!", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            if (_selectedItem == null)
            {
                MessageBox.Show("Выберите вложение для просмотра!", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            if(_zoomDlg == null)
            {
                var path = _selectedItem.Value as string;

                // The close callback pops the modal and clears _zoomDlg, which lets the next View
                // tap open a new dialog.
                _zoomDlg = new ZoomImageDlg(path, (sndr, ev) =>
                {
                    Navigation.PopModalAsync();
                    _zoomDlg = null;
                });

                await Navigation.PushModalAsync(_zoomDlg);
            }
        }

        private void OnDelete(object sender, EventArgs e)
        {
            if (Items == null || Items.Count == 0)
            {
                MessageBox.Show("Файлы вложений отсутствуют!", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            if (_selectedItem == null)
            {
                MessageBox.Show("Выберите вложение для удаления!", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            var path = _selectedItem.Value as string;
            MainModel.InsertionDocDelete(path, MainModel.TaskId);
            // Clears the preview so the deleted file is no longer shown.
            ImageS.Source = ImageSource.FromFile("");
            this.Reload();
        }
        
        private void OnSelectItem(object sender, SelectedItemChangedEventArgs e)
        {
            // A null SelectedItem leaves the earlier selection in place, so the preview and flags
            // below still use it.
            if (e.SelectedItem != null)
            {
                _selectedItem = e.SelectedItem as ListItem;
            }

            if (_selectedItem == null || Items == null)
                return;

            foreach (var item in Items)
            {
                // Matches by Description, so every item sharing the selected description is
                // flagged.
                if (item.Description == _selectedItem.Description)
                {
                    item.Selected = true;
                }
                else
                {
                    item.Selected = false;
                }
            }


            var path = _selectedItem.Value as string;

            ImageS.Source = ImageSource.FromFile(path);

            OnItemSelected(e);
        }


        private void OnItemSelected(SelectedItemChangedEventArgs e)
        {
            ItemSelected?.Invoke(this, e);
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Keeps the list at 30% of the container width; for a width of 400, the list height is
            // 120.
            InsDocsView.HeightRequest = MainStack.Width * 0.3;
        }

        private void Reload()
        {
            Items = new ObservableCollection<ListItem>(MainModel.GetInsDocs(MainModel.TaskId));

            _selectedItem = null;

            // For example, with a MainStack height of 800, a list layout of 240 and a bottom stack
            // of 80, the image area gets 480.
            ImageStack.HeightRequest = MainStack.Height - InsertionDocsLayout.Height - BottomStack.Height; // адаптация размеров картинки при появлении грида
        }
    }
}
