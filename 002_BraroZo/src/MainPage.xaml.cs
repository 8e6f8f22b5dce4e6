/*
 * Root Shell that runs startup and switches between a task list and a processing page. The
 * constructor adds only a hidden start page. On its first appearance a modal login dialog opens,
 * and a successful login binds the page to itself and, if MainModel has no current task data,
 * rebuilds Items. The rebuild shows the processing page when the database returns an open task and
 * the task list otherwise. CreateMainModel hands MainModel the callbacks for store selection,
 * return from processing, settings refresh, opening the flyout and printing. The rebuild
 * dereferences MainModel, so CreateMainModel must run before login completes.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using BraroZo.Core;
using BraroZo.Controls;
using BraroZo.UserSettings;
using BraroZo.Dialogs;
using BraroZo.DataBase;
using BraroZo.Https;

namespace BraroZo
{
    // Основная страница приложения.
    public partial class MainPage : Shell
    {
        /// <summary>
        /// Exists only until the first rebuild, which clears Items and sets it to null.
        /// </summary>
        private ShellPageStart _startPage;
        private ShellPageTask _taskPage;
        private ShellPageProc _processPage;
        /// <summary>
        /// Cleared after the first login dialog so that later appearances of the start page do not
        /// open it again.
        /// </summary>
        private bool IsFirstAppeare { get; set; } = true;

        public ShellPageProc ProcessPage { get { return _processPage; } }

        public Color DivColor { get { return BaseControl.BorderNoActive; } }

        /// <summary>
        /// Resolved from MainActivity on each access, so the colour, margin and width properties
        /// below read it at get time.
        /// </summary>
        BaseControl BaseControl
        {
            get
            {
                return MainActivity.BaseControl;
            }
        }

        public MainModel MainModel { get; private set; }

        public string Login { get; set; }

        public string OrgText { get { return UserSettings.UserSettings.GetInfoOrg(); } }

        public Color OrgTextColor { get { return BaseControl.ColorMustard; } }

        public Thickness LoginMargin
        {
            // Example: with MinSizeEdit 48 this gives left 12, top 16, right 12 and bottom 4.
            get { return new Thickness(BaseControl.MinSizeEdit / 4, BaseControl.MinSizeEdit / 3, BaseControl.MinSizeEdit / 4, 4); }
        }

        public Thickness LeftMargin1 { get { return new Thickness(BaseControl.GetTextSizeByIndex(3), BaseControl.MinSizeEdit / 6, BaseControl.MinSizeEdit / 4, BaseControl.MinSizeEdit / 6); } }
        /// <summary>
        /// Half the text-size left margin of LeftMargin1, with smaller vertical fractions (1/9
        /// instead of 1/6).
        /// </summary>
        public Thickness LeftMargin2 { get { return new Thickness(BaseControl.GetTextSizeByIndex(3) / 2, BaseControl.MinSizeEdit / 9, BaseControl.MinSizeEdit / 6, BaseControl.MinSizeEdit / 9); } }

        /// <summary>
        /// The setter ignores its value and only raises PropertyChanged, so bindings re-read the
        /// getter, which derives the result from MainModel.CurrenPageTitle.
        /// </summary>
        public bool IsProcVisible
        {
            get
            {
                return MainModel.CurrenPageTitle == "Proc";
            }
            set
            {
                OnPropertyChanged("IsProcVisible");
            }
        }

        /// <summary>
        /// Follows the same notify-only setter pattern and is true only while the processing page
        /// is shown and MainModel allows interruption.
        /// </summary>
        public bool IsProcWait
        {
            get
            {
                return IsProcVisible && MainModel.IsAllowInterrupt;
            }
            set
            {
                OnPropertyChanged("IsProcWait");
            }
        }

        public double FlyoutWidthEx
        {
            get
            {
                // Example: a screen width of 1080 gives a flyout width of 864.
                return (BaseControl.ScreenWidth * 4) / 5;
            }
        }

        public string StoreText { get; set; }

        public int StoreID { get; set; }

        public DBase DB { get; set; }


        public string VersionText
        {
            get
            {
                // The version is read from the executing assembly, and the extra out value is
                // discarded.
                return $"Супермаг Мобайл v.{ServiceFunc.GetVersion(Assembly.GetExecutingAssembly().GetName(), out _)}";
            }
        }

        public string CopyrightText
        {
            get
            {
                return "Copyright © 2023 ООО «Альфа Системы» ";
            }
        }

        /// <summary>
        /// Starts at construction time, so a back press within 300 ms of creating the page is
        /// ignored.
        /// </summary>
        private DateTime _lastBackPress = DateTime.Now;

        public MainPage()
        {
            InitializeComponent();

            // Only the start page is added here, and the task pages are built after login.
            FillData(true);
        }


        /// <summary>
        /// Attached to the start page's Appearing event in FillData(true), not an override of the
        /// page's own OnAppearing.
        /// </summary>
        void OnAppearing(object sender, EventArgs e)
        {
            if (IsFirstAppeare)
            {
                StartLoginDlg();
                IsFirstAppeare = false;
            }

            base.OnAppearing();
        }

        public MainModel CreateMainModel()
        {
            MainModel = new MainModel(this, OnSelectStore, OnReturnFromProc, OnRefreshSettings, OnViewShell, OnPrintUnprinted);
            // Stored on MainActivity as well, so other code reaches the same instance.
            MainActivity.Instance.MainModel = MainModel;
            return MainModel;
        }

        void FillData(bool isStart)
        {
            if(isStart)
            {
                _startPage = new ShellPageStart();
                _startPage.Appearing += OnAppearing;

                Items.Add(_startPage);
                Items[0].FlyoutItemIsVisible = false;
                return;
            }

            // The task is read before Items is cleared, and its presence alone decides which page
            // gets built.
            var task = GetTask();

            // Weight barcode prefixes are reloaded on every rebuild.
            MainModel.BD_GetWeightBCPrefs();

            if (Items != null && Items.Count > 0)
            {
                Items.Clear();
            }
            _startPage = null;

            if (task != null)
            {
                // The binding is detached while the processing page is created and reattached once
                // it is in Items.
                BindingContext = null;

                if (_taskPage != null)
                {
                    _taskPage = null;
                }

                _processPage = new ShellPageProc(MainModel);
                Items.Add(_processPage);
                Items[0].FlyoutItemIsVisible = false;
                MainModel.CurrenPageTitle = _processPage.Title;
                BindingContext = this;
            }
            else
            {
                _taskPage = new ShellPageTask(MainModel);

                if (_processPage != null)
                {
                    // The scanner is closed before the old processing page is dropped.
                    _processPage.CloseScaner();
                    _processPage = null;
                }

                // Runs before the page is added, but _taskPage is already assigned, so the list is
                // filled.
                FillTasks();

                Items.Add(_taskPage);
                Items[0].FlyoutItemIsVisible = false;
                // The title stored here is what IsProcVisible compares against.
                MainModel.CurrenPageTitle = _taskPage.Title;
            }
        }

        void FillData()
        {
            FillData(false);
        }

        DataTaskHeader GetTask()
        {
            return MainModel.BD_GetTask(true);
        }

        void OnSelectStore(object sender, DataStore e)
        {
            FillTasks();
        }

        void FillTasks()
        {
            if(_taskPage != null)
            {
                _taskPage.FillTasks();
            }
        }

        void StartLoginDlg()
        {
            ConnectLoginDlg dlg = new ConnectLoginDlg(this, (object sndr, Tuple<bool, string> res) =>
            {
                // The dialog is popped whether or not login succeeded.
                _ = Navigation.PopModalAsync();
                if (res.Item1)
                {
                    if (_startPage != null)
                    {
                        _startPage.SetLogin(res.Item2);
                    }

                    Login = res.Item2;

                    BindingContext = this;

                    // Items is rebuilt only when no task data is loaded yet.
                    if (MainModel.CurTaskData == null)
                    {
                        FillData();
                    }
                }
                else
                {
                    // A failed or cancelled login closes the whole app.
                    MainActivity.Instance.CloseApplication();
                }
            });

            _ = Navigation.PushModalAsync(dlg);
        }



        // обработка нажатия ано системной кнопки Назад
        protected override bool OnBackButtonPressed()
        {
            // для XIAOMI при быстром нажатии назад  по 2 раза OnBackButtonPressed вызывается 2 раза - 
            //"подтормаживает"
            var sinceLastPressMs = (DateTime.Now - _lastBackPress).TotalMilliseconds;
            // Presses within 300 ms of the last handled one are ignored but still consumed.
            if (sinceLastPressMs > 300)
            {
                    // On the processing page: with no card on the scan page the app closes, with a
                    // card the card is cleared, and from any other view the scan view is restored.
                    if (_processPage != null && MainModel.CurrenPageTitle == _processPage.Title)
                {
                    if (_processPage.IsActiveScanPage)
                    {
                        if (_processPage.CurCard == null)
                        {
                            MainModel.CloseApp();
                        }
                        else
                        {
                            _processPage.FillCardData(null);
                        }
                    }
                    else
                    {
                        _processPage.IsActiveScanPage = true;
                    }
                }
                else
                {
                    MainModel.CloseApp();
                }
                // Updated only for handled presses, so ignored presses do not extend the window.
                _lastBackPress = DateTime.Now;

            }
            // Always true, so the platform never runs its own back navigation.
            return true;
        }

        // из обработки в список задач
        private void OnReturnFromProc(object sender, bool e)
        {
            BindingContext = null;
            FillData();
            IsProcVisible = MainModel.CurrenPageTitle == "Proc";
            // The new values are also broadcast through MessagingCenter, because the setters only
            // raise PropertyChanged.
            MessagingCenter.Send(this as object, "IsProcVisible", IsProcVisible);
            IsProcWait = IsProcVisible && MainModel.IsAllowInterrupt;
            MessagingCenter.Send(this as object, "IsProcWait", IsProcWait);
            BindingContext = this;
            // When the flag is true the task list is filled again after rebinding.
            if (e)
            {
                FillTasks();
            }
        }

        // из настроек
        private void OnRefreshSettings(object sender, bool e)
        {
            // Has no effect while the task list is shown.
            if (_processPage != null)
            {
                _processPage.RefreshPageData();
            }
        }

        // открытие меню задач
        private void OnViewShell(object sender, bool e)
        {
            Current.FlyoutIsPresented = true;
        }

        /// <summary>
        /// Возвращает текущую карточку тсда маркировки(если она есть) или null
        /// </summary>
        public DataCardEx GetCurrentCard()
        {
            // Returns null whenever the processing page is not the current page.
            if(_processPage != null && MainModel.CurrenPageTitle == _processPage.Title)
            {
                return _processPage.CurCard;
            }

            return null;
        }

        private void OnPrintUnprinted(object sender, EventArgs e)
        {
            if(_processPage != null)
            {
                _processPage.OnPrintUnprinted();
            }
        }
    }
}
