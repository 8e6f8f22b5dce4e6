/*
 * Lists the names of devices already paired with the phone's Bluetooth adapter and passes the
 * picked name to the caller's handler as a string. GetBTDev reads the bonded set through Android's
 * BluetoothManager. When that yields nothing, the constructor shows a warning and skips
 * Initialize, so no dialog opens and the handler is not called.
 */
using System;
using System.Linq;

using Android.App;
using Android.Bluetooth;
using Android.Content;

using Java.Util;

using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Extensions;

using System.Collections.ObjectModel;

using Xamarin.Essentials;
using BraroZo.Core;

namespace BraroZo.Dialogs
{
    public class PickerBTDeviceDlg : PickerStringDlg
    {
        ObservableCollection<IDevice> deviceList;

        public PickerBTDeviceDlg(EventHandler<string> onSelHandler)
        {
            var btArr = GetBTDev();
            if (btArr == null || btArr.Length == 0)
            {
                MessageBox.Show("Bluetooth выключен, либо отсутствуют устройства", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            Initialize(btArr.ToList(), onSelHandler);
        }

        //**************************************
        public static string[] GetBTDev()
        {
            // Stays null when Bluetooth is off or absent, or nothing is paired; a non-null result
            // always holds at least one name.
            string[] btArr = null;

            var bluetoothManager = Android.App.Application.Context.GetSystemService("bluetooth") as BluetoothManager;
            var bluetoothAdapter = bluetoothManager.Adapter;

            if (bluetoothAdapter != null && bluetoothAdapter.IsEnabled) // Bluetooth is on
            {
                var bondedDevices = bluetoothAdapter.BondedDevices;

                if (bondedDevices != null && bondedDevices.Count > 0)
                {
                    btArr = new string[bondedDevices.Count];

                    int i = 0;
                    foreach (var bd in bondedDevices)
                    {
                        btArr[i] = bd.Name;
                        i++;
                    }
                }
            }

            return btArr;
        }
    }
}
