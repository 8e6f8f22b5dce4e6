// Stands in for Plugin.BLE's CrossBluetoothLE: the one Bluetooth LE adapter of the terminal.
using System;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        static readonly Lazy<IBluetoothLE> _current = new Lazy<IBluetoothLE>(() => new BleImplementation());

        public static IBluetoothLE Current
        {
            get { return _current.Value; }
        }

        sealed class BleImplementation : IBluetoothLE
        {
            public IAdapter Adapter { get; } = new BleAdapter();
        }
    }
}
