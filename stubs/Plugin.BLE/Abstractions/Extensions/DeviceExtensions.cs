// Stands in for Plugin.BLE's extension helpers (Plugin.BLE.Abstractions.Extensions).
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions.Extensions
{
    public static class DeviceExtensions
    {
        /// <summary>The StandIn.DeviceOutput name of a BLE device.</summary>
        public static string OutputName(this IDevice device)
        {
            return "ble-" + device.Name;
        }
    }
}
