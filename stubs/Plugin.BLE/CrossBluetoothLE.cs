// Stands in for Plugin.BLE's CrossBluetoothLE: the one Bluetooth LE adapter of the terminal.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        static IBluetoothLE _current;
        static int _start;

        // each start of the app is a new process on the device: a new adapter
        public static IBluetoothLE Current
        {
            get
            {
                if (_current == null || _start != StandIn.Terminal.Starts)
                {
                    _current = new BleImplementation();
                    _start = StandIn.Terminal.Starts;
                }
                return _current;
            }
        }

        sealed class BleImplementation : IBluetoothLE
        {
            public IAdapter Adapter { get; } = new BleAdapter();
        }
    }
}
