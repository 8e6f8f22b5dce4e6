// Stands in for android.content (Context, Intent, broadcasts), android.content.res, android.util
// metrics and android.os basics (Bundle, Build, Environment), answering from stubs/devices.json
// and the stand-in main loop.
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

        /// <summary>
        /// Every context answers with the one shared Resources.System object here, while Android
        /// gives each app context the resources of its own package.
        /// </summary>
        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService: return new Android.Views.LayoutInflater(this);
                case WifiService: return Android.Net.Wifi.WifiManager.Instance;
                case BluetoothService: return Android.Bluetooth.BluetoothManager.Instance;
                // Only the three names above get a service here, so other names Android serves,
                // such as "input_method" or "connectivity", give null in this stub.
                default: return null;
            }
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) =>
            Broadcasts.Register(this, receiver, filter);

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Broadcasts.Unregister(receiver);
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

        public string Action { get; }

        internal string ComponentName { get; private set; }

        public Intent SetClassName(Context packageContext, string className)
        {
            // packageContext is ignored and only the class name is kept, whereas Android takes the
            // package name from that context to form the component.
            ComponentName = className;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        Intent Put(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v as string : null;

        public IParcelable GetParcelableExtra(string name) =>
            _extras.TryGetValue(name, out var v) ? v as IParcelable : null;
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly string _action;

        public IntentFilter(string action)
        {
            _action = action;
        }

        public bool HasAction(string action) => action == _action;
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
            // Always null in this stub, whereas Android returns the current sticky broadcast
            // matching the filter when there is one.
            return null;
        }

        public static void Unregister(BroadcastReceiver rec)
        {
            lock (_list)
            {
                if (_list.RemoveAll(e => e.rec == rec) == 0)
                    throw new Java.Lang.IllegalArgumentException("the receiver was never registered: " + rec);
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
    /// <summary>
    /// This derives from System.ArgumentException here, so a catch of ArgumentException also takes
    /// it; in Mono.Android the class derives from Java.Lang.RuntimeException, which such a catch
    /// does not take.
    /// </summary>
    public class IllegalArgumentException : System.ArgumentException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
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

    /// <summary>A tint; nothing is drawn here, so it keeps nothing.</summary>
    public class ColorStateList : Java.Lang.Object
    {
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList();
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Sp = 2
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }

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

    /// <summary>Saved instance state; the stand-in never restores an activity, so it is always null.</summary>
    public class Bundle : Java.Lang.Object
    {
    }

    /// <summary>API levels; the app compares them as numbers.</summary>
    public enum BuildVersionCodes
    {
    }

    public static class Build
    {
        public static string Model => Devices.Device("model", "Terminal");
        public static string Manufacturer => Devices.Device("manufacturer", "Generic");
        public static string Serial => Devices.Device("id", "unknown");

        public static class VERSION
        {
            public static string Release => Devices.Device("release", "11");
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)(int)Devices.DeviceNumber("sdk", 30);
        }
    }

    /// <summary>External storage lives under $BRAROZO_DATA/sdcard.</summary>
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(global::System.IO.Path.Combine(Folders.SdCard, type));
    }
}
