// Stands in for the handheld's hardware and storage: the device description (stubs/devices.json),
// the app's data folders, device output (Bluetooth printer, BLE writes) and the camera scanner.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace StandIn
{
    /// <summary>What stubs/devices.json says about the terminal and the devices around it.</summary>
    public static class Devices
    {
        static JsonElement? _root;

        static JsonElement Root
        {
            get
            {
                if (_root == null)
                {
                    string path = Find();
                    _root = path == null
                        ? JsonDocument.Parse("{}").RootElement
                        : JsonDocument.Parse(File.ReadAllText(path)).RootElement;
                }
                return _root.Value;
            }
        }

        /// <summary>Env BRAROZO_DEVICES, else stubs/devices.json found walking up from the current
        /// directory or from the program's folder.</summary>
        public static string Find()
        {
            var env = Environment.GetEnvironmentVariable("BRAROZO_DEVICES");
            if (!string.IsNullOrEmpty(env))
                return env;
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var p = Path.Combine(dir.FullName, "stubs", "devices.json");
                    if (File.Exists(p))
                        return p;
                }
            return null;
        }

        internal static void Reload() => _root = null;

        static JsonElement Section(string name) =>
            Root.ValueKind == JsonValueKind.Object && Root.TryGetProperty(name, out var e) ? e : default;

        public static string Device(string key, string def = "")
        {
            var d = Section("device");
            if (d.ValueKind == JsonValueKind.Object && d.TryGetProperty(key, out var v))
                return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            return def;
        }

        public static double DeviceNumber(string key, double def) =>
            double.TryParse(Device(key, ""), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : def;

        public static string ScannerAction =>
            Str(Section("scanner"), "action") ?? "android.intent.ACTION_DECODE_DATA";

        public static string ScannerExtra => Str(Section("scanner"), "extra") ?? "barcode_string";

        /// <summary>The entries of a list section ("bluetooth", "wifi", "ble") as key/value maps.</summary>
        public static List<Dictionary<string, string>> List(string section)
        {
            var res = new List<Dictionary<string, string>>();
            var s = Section(section);
            if (s.ValueKind != JsonValueKind.Array)
                return res;
            foreach (var e in s.EnumerateArray())
                res.Add(e.EnumerateObject().ToDictionary(p => p.Name,
                    p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText()));
            return res;
        }

        static string Str(JsonElement e, string key) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out var v) ? v.GetString() : null;
    }

    /// <summary>The app's folders: BRAROZO_DATA (private data, HOME = files/, sdcard/) and BRAROZO_OUT.</summary>
    public static class Folders
    {
        public static string Data =>
            Path.GetFullPath(Environment.GetEnvironmentVariable("BRAROZO_DATA") is string d && d != "" ? d : "data");

        public static string Out =>
            Path.GetFullPath(Environment.GetEnvironmentVariable("BRAROZO_OUT") is string d && d != "" ? d : "out");

        public static string Files => Path.Combine(Data, "files");

        public static string SdCard => Path.Combine(Data, "sdcard");

        internal static void Prepare()
        {
            Directory.CreateDirectory(Files);
            Directory.CreateDirectory(SdCard);
            Directory.CreateDirectory(Out);
            // Personal (MyDocuments) is the app's files folder, as on Android; .NET on Linux takes it
            // from XDG_DOCUMENTS_DIR, else $HOME/Documents.
            Environment.SetEnvironmentVariable("HOME", Files);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Files);
        }
    }

    /// <summary>Output of stand-in devices: a file per device under BRAROZO_OUT and a line on the screen.</summary>
    public static class DeviceOutput
    {
        static readonly object _lock = new object();
        static readonly List<string> _lines = new List<string>();

        public static void Write(string device, byte[] data)
        {
            if (data == null)
                return;
            var name = new string(device.Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.' ? c : '_').ToArray());
            lock (_lock)
            {
                Directory.CreateDirectory(Folders.Out);
                using (var f = new FileStream(Path.Combine(Folders.Out, name + ".bin"), FileMode.Append))
                    f.Write(data, 0, data.Length);
                _lines.Add($"[{device}] {Show(data)}");
            }
        }

        /// <summary>A line for the screen (toasts and the like).</summary>
        internal static void Note(string line)
        {
            lock (_lock)
                _lines.Add(line);
        }

        internal static List<string> Take()
        {
            lock (_lock)
            {
                var res = new List<string>(_lines);
                _lines.Clear();
                return res;
            }
        }

        static string Show(byte[] data)
        {
            bool text = data.All(b => b >= 0x20 || b == '\r' || b == '\n' || b == '\t');
            if (text)
            {
                try
                {
                    var s = new UTF8Encoding(false, true).GetString(data);
                    return s.Replace("\r", "\\r").Replace("\n", "\\n");
                }
                catch (DecoderFallbackException) { }
            }
            return BitConverter.ToString(data).Replace("-", " ");
        }
    }

    /// <summary>The camera of the scan activity: `camera CODE` supplies a code, the activity requests one.</summary>
    public static class Camera
    {
        static readonly object _lock = new object();
        static readonly Queue<string> _codes = new Queue<string>();
        static Action<string> _request;

        /// <summary>A scan activity asks for the next code; answered now if one is waiting.
        /// The answer is null when the request is cancelled (Back).</summary>
        public static void Request(Action<string> answer)
        {
            string code = null;
            lock (_lock)
            {
                if (_codes.Count > 0)
                    code = _codes.Dequeue();
                else
                    _request = answer;
            }
            if (code != null)
                MainLoop.PostOrRun(() => answer(code));
        }

        /// <summary>The camera sees code: answers the pending request or keeps it for the next one.</summary>
        public static void Supply(string code)
        {
            Action<string> answer;
            lock (_lock)
            {
                answer = _request;
                _request = null;
                if (answer == null)
                    _codes.Enqueue(code);
            }
            if (answer != null)
                MainLoop.PostOrRun(() => answer(code));
        }

        public static bool IsWaiting
        {
            get { lock (_lock) return _request != null; }
        }

        /// <summary>Drops the pending request; it is answered with null.</summary>
        public static void Cancel()
        {
            Action<string> answer;
            lock (_lock)
            {
                answer = _request;
                _request = null;
            }
            if (answer != null)
                MainLoop.PostOrRun(() => answer(null));
        }

        internal static void Reset()
        {
            lock (_lock)
            {
                _codes.Clear();
                _request = null;
            }
        }
    }

    /// <summary>Activities that an Intent can name by a Java class name.</summary>
    public static class Activities
    {
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public static void Register(string javaName, Type type)
        {
            lock (_types)
                _types[javaName] = type;
        }

        internal static Type Find(string name)
        {
            lock (_types)
                return name != null && _types.TryGetValue(name, out var t) ? t : null;
        }
    }
}
