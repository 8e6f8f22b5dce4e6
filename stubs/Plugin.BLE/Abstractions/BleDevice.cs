// Stands in for a BLE TFT price tag seen through Plugin.BLE: service FFF0 with FFF1 (read,
// notify; the tag also takes commands written to it) and FFF2 (write; without response one write
// holds at most 20 bytes, the rest is cut off). Commands are text frames
// "+SET-DEVICE:{json}\r\n" / "+GET-DEVICE:{json}\r\n"; what the tag receives goes to
// StandIn.DeviceOutput ("ble-<name>"), and its reply is FFF1's value, notified in 20-byte parts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Extensions;

namespace Plugin.BLE.Abstractions
{
    public class BleDevice : IDevice
    {
        public static readonly Guid ServiceId = Guid.Parse("0000FFF0-0000-1000-8000-00805F9B34FB");
        public static readonly Guid NotifyId = Guid.Parse("0000FFF1-0000-1000-8000-00805F9B34FB");
        public static readonly Guid WriteId = Guid.Parse("0000FFF2-0000-1000-8000-00805F9B34FB");

        readonly BleService _service;
        readonly List<byte> _received = new List<byte>();
        readonly JsonObject _settings = new JsonObject();
        Task _replies = Task.CompletedTask;

        public BleDevice(Guid id, string name)
        {
            Id = id;
            Name = name;
            _service = new BleService(this);
        }

        public Guid Id { get; }
        public string Name { get; }
        public bool IsConnected { get; set; }

        public Task<IService> GetServiceAsync(Guid id)
        {
            if (!IsConnected)
                throw new InvalidOperationException($"Device {Name} is not connected");
            return Task.FromResult<IService>(id == ServiceId ? _service : null);
        }

        /// <summary>Bytes written to a characteristic; each complete frame is run.</summary>
        internal void Receive(byte[] data)
        {
            var frames = new List<byte[]>();
            lock (_received)
            {
                _received.AddRange(data);
                int end;
                while ((end = IndexOfCrLf()) >= 0)
                {
                    frames.Add(_received.GetRange(0, end + 2).ToArray());
                    _received.RemoveRange(0, end + 2);
                }
            }
            foreach (var frame in frames)
            {
                StandIn.DeviceOutput.Write(this.OutputName(), frame);
                var reply = Encoding.UTF8.GetBytes(Run(Encoding.UTF8.GetString(frame, 0, frame.Length - 2)) + "\r\n");
                lock (_received)
                    _replies = _replies.ContinueWith(async _ => { await Task.Delay(20); _service.Notify.Answer(reply); }).Unwrap();
            }
        }

        int IndexOfCrLf()
        {
            for (int i = 0; i + 1 < _received.Count; i++)
                if (_received[i] == '\r' && _received[i + 1] == '\n')
                    return i;
            return -1;
        }

        /// <summary>The tag's answer to one command.</summary>
        string Run(string command)
        {
            int colon = command.IndexOf(':');
            string verb = colon < 0 ? command : command.Substring(0, colon);
            JsonObject args;
            try
            {
                args = JsonNode.Parse(command.Substring(colon + 1)) as JsonObject;
            }
            catch (Exception)
            {
                args = null;
            }
            if (args == null)
                return verb + ":ERROR";
            lock (_settings)
            {
                switch (verb)
                {
                    case "+SET-DEVICE":
                        foreach (var item in args.ToList())
                        {
                            args.Remove(item.Key);
                            _settings[item.Key] = item.Value;
                        }
                        return verb + ":OK";
                    case "+GET-DEVICE":
                        var answer = new JsonObject();
                        foreach (var type in ((string)args["types"] ?? "").Split(','))
                            answer[type] = Get(type);
                        return verb + ":" + answer.ToJsonString();
                    default:
                        return verb + ":ERROR";
                }
            }
        }

        /// <summary>A setting as last set; "ip" is the address the tag gets on the Wi-Fi it was given.</summary>
        JsonNode Get(string type)
        {
            if (type == "ip")
            {
                var ssid = (string)_settings["WIFI"]?["ssid"];
                byte[] id = Id.ToByteArray();
                return string.IsNullOrEmpty(ssid) ? "0.0.0.0" : $"192.168.{id[14]}.{2 + id[15] % 250}";
            }
            return _settings[type]?.DeepClone();
        }
    }

    public class BleService : IService
    {
        internal BleService(BleDevice device)
        {
            Notify = new BleCharacteristic(device, BleDevice.NotifyId);
            Write = new BleCharacteristic(device, BleDevice.WriteId);
        }

        internal BleCharacteristic Notify { get; }
        internal BleCharacteristic Write { get; }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            var characteristic = id == Notify.Id ? Notify : id == Write.Id ? Write : null;
            return Task.FromResult<ICharacteristic>(characteristic);
        }
    }

    public class BleCharacteristic : ICharacteristic
    {
        const int Mtu = 20;

        readonly BleDevice _device;
        byte[] _attribute = new byte[0];
        bool _notifying;

        internal BleCharacteristic(BleDevice device, Guid id)
        {
            _device = device;
            Id = id;
        }

        public Guid Id { get; }
        public byte[] Value { get; private set; } = new byte[0];
        public CharacteristicWriteType WriteType { get; set; }
        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        /// <summary>A write without response carries one packet: what passes the MTU is cut off.</summary>
        public Task<bool> WriteAsync(byte[] data)
        {
            if (WriteType == CharacteristicWriteType.WithoutResponse && data.Length > Mtu)
                data = data.Take(Mtu).ToArray();
            _device.Receive(data);
            return Task.FromResult(true);
        }

        /// <summary>The app reads and is notified on FFF1 only.</summary>
        public Task<byte[]> ReadAsync()
        {
            Value = _attribute;
            return Task.FromResult(Value);
        }

        public Task StartUpdatesAsync()
        {
            _notifying = true;
            return Task.CompletedTask;
        }

        /// <summary>The tag's reply: the new attribute value, notified in MTU-sized parts.</summary>
        internal void Answer(byte[] reply)
        {
            _attribute = reply;
            if (!_notifying)
                return;
            for (int start = 0; start < reply.Length; start += Mtu)
            {
                Value = reply.Skip(start).Take(Mtu).ToArray();
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }
    }
}
