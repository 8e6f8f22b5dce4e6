// Stands in for Plugin.BLE's contracts (Plugin.BLE.Abstractions.Contracts), with the members the
// app calls. CharacteristicWriteType is here so that files importing only .Contracts see it.
using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        /// <summary>Scan length in milliseconds.</summary>
        int ScanTimeout { get; set; }
        bool IsScanning { get; }
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        /// <summary>
        /// Plugin.BLE's scan method takes optional service or scan filter, device filter and
        /// cancellation arguments, but this stub's takes none.
        /// </summary>
        Task StartScanningForDevicesAsync();
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        string Name { get; }
        Task<IService> GetServiceAsync(Guid id);
    }

    public interface IService
    {
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        byte[] Value { get; }
        CharacteristicWriteType WriteType { get; set; }
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        Task<bool> WriteAsync(byte[] data);
        Task<byte[]> ReadAsync();
        Task StartUpdatesAsync();
    }

    public enum CharacteristicWriteType
    {
        /// <summary>
        /// Plugin.BLE's enum also has WithResponse, but this stub's has only these two.
        /// </summary>
        Default,
        WithoutResponse,
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    using Plugin.BLE.Abstractions.Contracts;

    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic)
        {
            Characteristic = characteristic;
        }

        public ICharacteristic Characteristic { get; }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string message) : base(message)
        {
        }
    }
}
