// Stands in for android.content (Context, Intent, broadcasts), android.content.res, android.util
// metrics and android.os basics (Bundle, Build, Handler/Looper, Environment), answering from
// stubs/devices.json and the stand-in main loop.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using StandIn;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string WifiService = "wifi";
        public const string BluetoothService = "bluetooth";
        public const string InputMethodService = "input_method";

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        public virtual string PackageName => "org.example.app";

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService: return new Android.Views.LayoutInflater(this);
                case WifiService: return Android.Net.Wifi.WifiManager.Instance;
                case BluetoothService: return Android.Bluetooth.BluetoothManager.Instance;
                default: return null;
            }
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) =>
            Broadcasts.Register(this, receiver, filter);

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Broadcasts.Unregister(receiver);

        public virtual void SendBroadcast(Intent intent) => Broadcasts.Send(intent);

        public virtual void StartActivity(Intent intent) => Android.App.Activity.Launch(null, intent, -1);
    }

    public class ContextWrapper : Context
    {
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        internal Type ComponentType { get; private set; }

        internal string ComponentName { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetClassName(Context packageContext, string className)
        {
            ComponentName = className;
            return this;
        }

        public Intent SetClassName(string packageName, string className)
        {
            ComponentName = className;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        Intent Put(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        public bool HasExtra(string name) => _extras.ContainsKey(name);

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v as string : null;

        public int GetIntExtra(string name, int defaultValue) =>
            _extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        public bool GetBooleanExtra(string name, bool defaultValue) =>
            _extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;

        public IParcelable GetParcelableExtra(string name) =>
            _extras.TryGetValue(name, out var v) ? v as IParcelable : null;
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> _actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        public void AddAction(string action) => _actions.Add(action);

        public bool HasAction(string action) => _actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>Receivers registered with RegisterReceiver; a broadcast runs them on the main thread.</summary>
    internal static class Broadcasts
    {
        static readonly List<(Context ctx, BroadcastReceiver rec, IntentFilter filter)> _list =
            new List<(Context, BroadcastReceiver, IntentFilter)>();

        public static Intent Register(Context ctx, BroadcastReceiver rec, IntentFilter filter)
        {
            lock (_list)
                _list.Add((ctx, rec, filter));
            return null;
        }

        public static void Unregister(BroadcastReceiver rec)
        {
            lock (_list)
            {
                if (_list.RemoveAll(e => e.rec == rec) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + rec);
            }
        }

        public static int Send(Intent intent)
        {
            List<(Context ctx, BroadcastReceiver rec, IntentFilter filter)> targets;
            lock (_list)
                targets = _list.Where(e => e.filter.HasAction(intent.Action)).ToList();
            foreach (var t in targets)
                MainLoop.Current?.Post(() => t.rec.OnReceive(t.ctx, intent));
            return targets.Count;
        }

        public static void Clear()
        {
            lock (_list)
                _list.Clear();
        }
    }

    public sealed class ClipData : Java.Lang.Object
    {
    }
}

namespace Java.Lang
{
    public class IllegalArgumentException : System.ArgumentException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64,
        Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048,
        LayoutDirection = 8192, FontScale = 1073741824
    }

    public enum ScreenOrientation
    {
        Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5
    }
}

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        static Resources _system;

        public static Resources System => _system ?? (_system = new Resources());

        internal static void Reset() => _system = null;

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = Android.Util.DisplayMetrics.FromDevice();
    }

    public class ColorStateList : Java.Lang.Object
    {
        ColorStateList(Android.Graphics.Color color)
        {
            DefaultColor = color;
        }

        public Android.Graphics.Color DefaultColor { get; }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public int DensityDpi => (int)(Density * 160);

        internal static DisplayMetrics FromDevice() => new DisplayMetrics
        {
            WidthPixels = (int)Devices.DeviceNumber("widthPixels", 720),
            HeightPixels = (int)Devices.DeviceNumber("heightPixels", 1280),
            Density = (float)Devices.DeviceNumber("density", 2.0),
            ScaledDensity = (float)Devices.DeviceNumber("scaledDensity", 2.0)
        };
    }
}

namespace Android.OS
{
    /// <summary>Objects that can travel in an Intent's extras.</summary>
    public interface IParcelable
    {
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutString(string key, string value) => _values[key] = value;

        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31
    }

    public static class Build
    {
        public static string Model => Devices.Device("model", "Terminal");
        public static string Manufacturer => Devices.Device("manufacturer", "Generic");
        public static string Brand => Manufacturer;
        public static string Device => Devices.Device("device", Model);
        public static string Serial => Devices.Device("id", "unknown");

        public static class VERSION
        {
            public static string Release => Devices.Device("release", "11");
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)(int)Devices.DeviceNumber("sdk", 30);
        }
    }

    public sealed class Looper : Java.Lang.Object
    {
        static readonly Looper _main = new Looper();

        public static Looper MainLooper => _main;

        public static Looper MyLooper() => MainLoop.Current != null && MainLoop.Current.IsMainThread ? _main : null;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler()
        {
        }

        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            MainLoop.Current?.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            MainLoop.Current?.PostDelayed(action, delayMillis);
            return true;
        }
    }

    /// <summary>External storage lives under $BRAROZO_DATA/sdcard.</summary>
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryDcim = "DCIM";
        public const string MediaMounted = "mounted";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Folders.SdCard);

        public static string ExternalStorageState => MediaMounted;

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(global::System.IO.Path.Combine(Folders.SdCard, type));
    }
}
