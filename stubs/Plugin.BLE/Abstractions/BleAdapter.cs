// Stands in for Plugin.BLE's Android adapter: a scan finds the BLE devices listed under "ble" in
// stubs/devices.json (the devices in range), one after another, until ScanTimeout or a stop.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE.Abstractions
{
    public class BleAdapter : IAdapter
    {
        /// <summary>Time between two devices' advertisements being seen.</summary>
        const int AdvertisingMs = 100;

        readonly object _gate = new object();
        readonly Dictionary<Guid, BleDevice> _devices = new Dictionary<Guid, BleDevice>();
        CancellationTokenSource _scan;

        public int ScanTimeout { get; set; } = 10000;
        public bool IsScanning { get; private set; }
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        /// <summary>
        /// Ends when the scan does; DeviceDiscovered is raised on the caller's synchronization
        /// context if it has one (the main loop), else on a pool thread.
        /// </summary>
        public async Task StartScanningForDevicesAsync()
        {
            CancellationTokenSource scan;
            lock (_gate)
            {
                if (IsScanning)
                    return;
                IsScanning = true;
                _scan = scan = new CancellationTokenSource(ScanTimeout);
            }
            try
            {
                foreach (var device in InRange())
                {
                    await Task.Delay(AdvertisingMs, scan.Token);
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                }
                await Task.Delay(Timeout.Infinite, scan.Token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                lock (_gate)
                {
                    if (_scan == scan)
                    {
                        _scan = null;
                        IsScanning = false;
                    }
                }
                scan.Dispose();
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            lock (_gate)
            {
                _scan?.Cancel();
                _scan = null;
                IsScanning = false;
            }
            return Task.CompletedTask;
        }

        public async Task ConnectToDeviceAsync(IDevice device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            var ble = (BleDevice)device;
            await Task.Delay(AdvertisingMs);
            if (!InRange().Contains(ble))
                throw new DeviceConnectionException($"Device {ble.Name} is out of range");
            ble.IsConnected = true;
        }

        /// <summary>The devices of devices.json, one object per id for the life of the adapter.</summary>
        List<BleDevice> InRange()
        {
            var list = new List<BleDevice>();
            lock (_gate)
            {
                foreach (var entry in StandIn.Devices.List("ble"))
                {
                    var id = Guid.Parse(entry["id"]);
                    if (!_devices.TryGetValue(id, out var device))
                        _devices.Add(id, device = new BleDevice(id, entry["name"]));
                    list.Add(device);
                }
            }
            return list;
        }
    }
}
