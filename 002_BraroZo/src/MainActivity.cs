/*
 * Launcher activity that starts the Xamarin.Forms app and keeps process-wide data in static
 * properties: device details, the Wi-Fi MAC, control sizes in dp and the current input settings.
 * OnCreate fills all of them before LoadApplication, so the forms code can read them. Camera
 * scanning is a two-step handshake: a call stores the handler and starts the scanner with a fixed
 * request code, and OnActivityResult takes that handler, clears it and passes the scanned text
 * back on the main thread.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.OS;
using BraroZo.Controls;
using Galvorio.Torrelio.Hmsscankit;
using Galvorio.Torrelio.Ml.Scan;
using Xamarin.Forms.Platform.Android;

namespace BraroZo
{
    /// <summary>
    /// Активность приложения: запускает Xamarin.Forms и хранит общие данные устройства, размеры
    /// элементов и основную модель.
    /// </summary>
    [Activity(Label = "BraroZo", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Данные устройства (настройки, регистрация ТСД)
        /// </summary>
        public class DeviceData
        {
            /// <summary>
            /// These values are read from Build when DeviceData is constructed, which happens in
            /// OnCreate.
            /// </summary>
            public string DeviceName { get; } = Build.Model;
            public string Manufacturer { get; } = Build.Manufacturer;
            public string ID { get; } = Build.Serial;
            public string AndroidVersStr { get; } = $"{Build.VERSION.Release} (API {(int)Build.VERSION.SdkInt})";
        }

        // код запроса сканирования камерой
        const int ScanRequestCode = 0x0101;

        /// <summary>
        /// Handler waiting for the camera result; it is cleared when any result with the scan
        /// request code arrives, so each scan reaches at most one handler.
        /// </summary>
        EventHandler<string> _onCameraScan;

        /// <summary>
        /// Set in OnCreate; null until the activity has been created.
        /// </summary>
        public static MainActivity Instance { get; private set; }

        public static BaseControl BaseControl { get; private set; }

        public static DeviceData Device { get; private set; }

        public static string Mac { get; private set; }

        /// <summary>
        /// Данные устройства, передаваемые при регистрации ТСД
        /// </summary>
        public static object TsdRegData
        {
            // Builds a new object on every read and needs Device to be set in OnCreate first.
            get
            {
                return new
                {
                    device_name = Device.DeviceName,
                    manufacturer = Device.Manufacturer,
                    device_id = Device.ID,
                    mac = Mac,
                    android_version = Build.VERSION.Release
                };
            }
        }

        public MainModel MainModel { get; set; }

        // Текущие значения настроек; при изменении SetupDlg сохраняет их и в UserSettings
        public bool IsScanCamera { get; set; }
        public bool IsVirtKeyboard { get; set; }
        public bool IsHardwareKeys { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The statics are set before LoadApplication so the app's pages can use them.
            Instance = this;
            Device = new DeviceData();
            var wifi = GetSystemService(WifiService) as WifiManager;
            // Stays null when the Wi-Fi service or its connection info is unavailable.
            Mac = wifi?.ConnectionInfo?.MacAddress;

            // размеры элементов считаются от экрана в dp
            var metrics = Resources.DisplayMetrics;
            // Pixels divided by density give dp; for example 720 px at density 2 gives a width of
            // 360.
            BaseControl = new BaseControl(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);

            IsScanCamera = UserSettings.UserSettings.GetIsScanCamera();
            IsVirtKeyboard = UserSettings.UserSettings.GetVirtKeyboard();
            IsHardwareKeys = UserSettings.UserSettings.GetIsHardwareKeys();

            // Forms.Init has to run before LoadApplication.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }

        /// <summary>
        /// Сканирование камерой; прочитанный код передаётся обработчику в главном потоке
        /// </summary>
        public void GalvorioHMSBC(EventHandler<string> onScan)
        {
            // The handler is stored before the scan starts, because the result arrives later in
            // OnActivityResult.
            _onCameraScan = onScan;
            // 0 - все виды штрихкодов
            var options = new TorrelioScanAnalyzerOptions.Creator().SetTorrelioScanTypes(0).Create();
            ScanUtil.StartScan(this, ScanRequestCode, options);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Results for other request codes are ignored and leave the pending handler in place.
            if (requestCode != ScanRequestCode)
            {
                return;
            }

            // The handler is taken and cleared before the result is checked, so a cancelled scan
            // also clears it.
            var onScan = _onCameraScan;
            _onCameraScan = null;
            // Отмена (Назад) приходит без результата
            var scan = resultCode == Result.Ok ? data?.GetParcelableExtra(ScanUtil.Result) as TorrelioScan : null;
            string code = scan?.OriginalValue;
            if (onScan != null && !string.IsNullOrEmpty(code))
            {
                // The code reaches the handler on the main thread; an empty code or a missing
                // handler sends nothing.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => onScan(this, code));
            }
        }

        public void CloseApplication()
        {
            // Finish ends this activity.
            Finish();
        }
    }
}
