/*
 * A Xamarin.Forms button that shows and picks the current storage location, backed by a shared
 * MainModel and a store ID saved in user settings. When MainModel is assigned, the saved ID is
 * matched against the model's location list, and the border, text colour and icon switch between a
 * normal and an alert look. A tap raises Clicked, runs ClickedCommand, then, once the store list
 * has been re-read over HTTP, opens a picker dialog whose choice becomes the current store and is
 * saved.
 */
using BraroZo.Dialogs;
using BraroZo.Https;
using BraroZo.UserSettings;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonPlace : ContentView
    {
        private BaseControl BaseControl { get { return MainActivity.BaseControl; } }

        public event EventHandler Clicked;

        public ButtonPlace() : base()
        {
            InitializeComponent();
            BorderColor = BaseControl.ColorMustard;
            lInfo.TextColor = BaseControl.ColorMustard;
            // Sizes scale with the label font: a 14-point font gives padding 7 and corner radius
            // 28.
            fBorder.Padding = lInfo.FontSize / 2;
            fBorder.CornerRadius = Convert.ToInt32(lInfo.FontSize * 2);
        }

        void OnClicked(EventArgs e)
        {
            Clicked?.Invoke(this, e);
            // Clicked handlers run before ClickedCommand.
            ClickedCommand?.Execute(null);
            ShowStoresVariants();
        }

        public static readonly BindableProperty ClickedProperty = BindableProperty.Create("ClickedCommand", typeof(ICommand), typeof(ButtonPlace), default(ICommand),
            BindingMode.TwoWay, propertyChanged: null);

        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(ButtonPlace), null,
            BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newVal) => { (bindable as ButtonPlace).lInfo.Text = (string)newVal; });
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        public static readonly BindableProperty StoreIDProperty = BindableProperty.Create("StoreID", typeof(string), typeof(ButtonPlace), string.Empty,
            BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newVal) => { (bindable as ButtonPlace).StoreID = (string)newVal; });
        public string StoreID
        {
            get { return (string)GetValue(StoreIDProperty); }
            set { SetValue(StoreIDProperty, value); }
        }

        /// <summary>
        /// The callback calls the CLR setter, so a value set through a binding also runs
        /// RestoreSavedStore. SetValue with an equal value raises no second change, so this does
        /// not loop.
        /// </summary>
        public static readonly BindableProperty MainModelProperty = BindableProperty.Create("MainModel", typeof(MainModel), typeof(ButtonPlace), null,
            BindingMode.TwoWay, propertyChanged: (bindable, oldVal, newVal) => { (bindable as ButtonPlace).MainModel = (MainModel)newVal; });
        public MainModel MainModel 
        { 
            get { return (MainModel)GetValue(MainModelProperty); }
            set 
            { 
                SetValue(MainModelProperty, value); 
                RestoreSavedStore();
            }
        }

        void OnClick(object sender, EventArgs e)
        {
            OnClicked(e);
        }

        public ICommand ClickedCommand
        {
            get { return (ICommand)GetValue(ClickedProperty); }
            set { SetValue(ClickedProperty, value); }
        }

        public Color BorderColor
        {
            get { return fBorder.BorderColor; }
            set { fBorder.BorderColor = value; }
        }

        /// <summary>
        /// If several locations carry the saved ID, the last one wins. A list with a single
        /// location selects it even when its ID differs from the saved one; for a saved "3" and one
        /// location "7", "7" becomes current and is saved.
        /// </summary>
        void RestoreSavedStore()
        {
            var savedStoreID = UserSettings.UserSettings.GetStoreID();

            if (MainModel != null)
            {
                var dataList = MainModel.GetLocationsDB();
                if (dataList != null && dataList.Count > 0)
                {
                    foreach (var item in dataList)
                    {
                        if (item.store_id == savedStoreID)
                        {
                            SetCurStore(item);
                        }
                    }
                    if (dataList.Count == 1)
                    {
                        SetCurStore(dataList[0]);
                    }
                }
            }
            // Runs even without a model or match, so the control falls into the alert look.
            RedrawControl();
        }

        /// <summary>
        /// Does not redraw the control; callers follow with RedrawControl.
        /// </summary>
        public void SetCurStore(DataStore store)
        {
            MainModel.Store = store;
            StoreID = store.store_id;
            Text = store.title;
            // Persisted so that RestoreSavedStore can find this location again.
            UserSettings.UserSettings.SetStoreID(StoreID);
        }

        void RedrawControl()
        {
            // The alert text replaces the label. The normal branch leaves Text alone, so it keeps
            // the title set by SetCurStore.
            if (MainModel == null || MainModel.Store == null || string.IsNullOrEmpty(StoreID))
            {
                BorderColor = BaseControl.AlertColor;
                lInfo.TextColor = BaseControl.AlertColor;
                Text = "Место хранения не задано!";
                iImage.Source = "PlaceR.png";
            }
            else
            {
                BorderColor = BaseControl.ColorMustard;
                lInfo.TextColor = BaseControl.ColorMustard;
                iImage.Source = "Place.png";
            }
        }

        /// <summary>
        /// A "Proc" page title turns the picker off for this control.
        /// </summary>
        private void ShowStoresVariants()
        {
            if (MainModel.CurrenPageTitle == "Proc")
            {
                return;
            }

            if (!MainModel.IsStoreRereaded)
            {
                // The list is re-read before the first pick. On success this method runs again and
                // now passes the check. On failure nothing is shown.
                MainModel.HTTP_ReadStores((sndr, ev) =>
                {
                    if (ev)
                    {
                        ShowStoresVariants();
                    }
                });
                return;
            }

            var dataList = MainModel.GetLocationsDB();
            if (dataList == null || dataList.Count == 0)
            {
                MessageBox.Show("Отсутствуют места хранения.", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // The dialog receives the location list and reports the choice through the callback. A
            // null value, which comes without a selection, leaves the current store unchanged.
            new PickerStoreDlg(dataList, (sndr, val) =>
            {
                if (val != null)
                {
                    SetCurStore(val);
                    // SetCurStore updates the control and settings. SelectStore then passes the
                    // choice to the model, before the control is redrawn.
                    MainModel.SelectStore(val);
                    RedrawControl();
                }
            });
        }
    }
}
