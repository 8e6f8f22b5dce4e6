// Stands in for the radios and media of the handheld: Bluetooth (bonded devices, RFCOMM socket whose
// bytes go to StandIn.DeviceOutput), Wi-Fi scans, tones and the media scanner; devices from
// stubs/devices.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using StandIn;

namespace Android.Bluetooth
{
    public class BluetoothManager : Java.Lang.Object
    {
        internal static readonly BluetoothManager Instance = new BluetoothManager();

        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        static readonly BluetoothAdapter _default = new BluetoothAdapter();

        public static BluetoothAdapter DefaultAdapter => _default;

        /// <summary>
        /// Always true in this stub, whereas Android reports whether the Bluetooth radio is
        /// switched on.
        /// </summary>
        public bool IsEnabled => true;

        public ICollection<BluetoothDevice> BondedDevices =>
            Devices.List("bluetooth").Select(d => new BluetoothDevice(d.GetValueOrDefault("name"))).ToList();
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The uuid is ignored here, whereas Android uses it to look up the device's service record
        /// when connecting.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
    }

    public class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice _device;
        DeviceStream _out;

        internal BluetoothSocket(BluetoothDevice device)
        {
            _device = device;
        }

        public bool IsConnected { get; private set; }

        /// <summary>The device is a bonded one of devices.json: it answers.</summary>
        public void Connect()
        {
            IsConnected = true;
        }

        public Stream OutputStream
        {
            get
            {
                if (!IsConnected)
                    throw new Java.IO.IOException("socket not connected");
                return _out ?? (_out = new DeviceStream("bt-" + _device.Name));
            }
        }

        public void Close()
        {
            _out?.Flush();
            IsConnected = false;
        }
    }

    /// <summary>Collects written bytes and hands them to DeviceOutput on Flush/Close.</summary>
    internal sealed class DeviceStream : Stream
    {
        readonly string _device;
        readonly MemoryStream _buf = new MemoryStream();

        public DeviceStream(string device)
        {
            _device = device;
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => _buf.Length;
        public override long Position { get => _buf.Position; set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_buf)
                _buf.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            byte[] data;
            lock (_buf)
            {
                data = _buf.ToArray();
                _buf.SetLength(0);
            }
            if (data.Length > 0)
                DeviceOutput.Write(_device, data);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Flush();
            base.Dispose(disposing);
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}

namespace Java.IO
{
    public class IOException : System.IO.IOException
    {
        public IOException(string message) : base(message)
        {
        }
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";

        internal static readonly WifiManager Instance = new WifiManager();

        List<ScanResult> _results = new List<ScanResult>();

        public bool IsWifiEnabled => true;

        public WifiInfo ConnectionInfo => new WifiInfo();

        /// <summary>The last scan's results.</summary>
        public IList<ScanResult> ScanResults => _results.ToList();

        /// <summary>Scans the networks of devices.json; the results broadcast follows shortly.</summary>
        public bool StartScan()
        {
            MainLoop.Current?.PostDelayed(() =>
            {
                _results = Devices.List("wifi").Select(w => new ScanResult { Ssid = w.GetValueOrDefault("ssid") ?? "" }).ToList();
                Broadcasts.Send(new Intent(ScanResultsAvailableAction));
            }, 100);
            // Always true here, whereas Android returns false when the scan cannot start, for
            // example when scans are throttled.
            return true;
        }
    }

    public class WifiInfo : Java.Lang.Object
    {
        public string MacAddress => Devices.Device("mac", "02:00:00:00:00:00");

        /// <summary>Connected to the first network of devices.json; -1 when there is none.</summary>
        public int NetworkId => Devices.List("wifi").Count > 0 ? 1 : -1;
    }

    public class ScanResult : Java.Lang.Object
    {
        public string Ssid { get; internal set; }
    }
}

namespace Android.Media
{
    public class MediaScannerConnection : Java.Lang.Object
    {
        public interface IOnScanCompletedListener
        {
        }

        /// <summary>Makes the files known to the phone's media store; there is none here, and the app
        /// passes no listener.</summary>
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
        }
    }

    public enum Stream
    {
        Notification
    }

    public enum Tone
    {
        PropAck, PropNack, SupError
    }

    /// <summary>Tones are not heard here: each one is a line on the screen.</summary>
    public class ToneGenerator : Java.Lang.Object
    {
        /// <summary>
        /// Both arguments are ignored in this stub, whereas Android plays its tones on that stream
        /// at that volume.
        /// </summary>
        public ToneGenerator(Stream streamType, int volume)
        {
        }

        public bool StartTone(Tone toneType, int durationMs)
        {
            DeviceOutput.Note($"[tone] {toneType} {durationMs} ms");
            return true;
        }
    }
}
