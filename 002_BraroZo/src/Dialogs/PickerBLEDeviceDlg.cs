/*
 * Shows a list dialog that scans for Bluetooth LE devices and lists only those whose name begins
 * with "@". The constructor builds the dialog through the progress-capable base and then starts
 * the scan. Found devices go into the shared _devices list through _listAdapter while the scan
 * runs. Tapping one stops the scan and passes it to the caller's handler. If the scan ends with
 * nothing found, the handler gets a null-based result and the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Bluetooth;
using Android.Content;

using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Extensions;


using Xamarin.Essentials;
using BraroZo.Core;
using BraroZo.Objects;


namespace BraroZo.Dialogs
{
    public class PickerBLEDeviceDlg : PickerBaseProgressDlg<IDevice>
    {
        /// <summary>
        /// Backing list shared with _listAdapter; AddItem fills it, and its Count decides whether
        /// the empty-scan warning appears.
        /// </summary>
        List<IDevice> _devices = new List<IDevice>();
        IAdapter _adapter;
        public IAdapter Adapter
        {
            get { return _adapter; }
        }
        CustomBLEAdapter _listAdapter;

        public PickerBLEDeviceDlg(EventHandler<IDevice> onSelHandler)
        {
            _listAdapter = Initialize(_devices, onSelHandler);
            // Closing the dialog, Back included, ends its scan, so the next dialog can scan again.
            _dialog.DismissEvent += (s, e) => _adapter.StopScanningForDevicesAsync();

            // GetBLEDevices assigns _adapter before its first await, so _adapter is already set by
            // the time the DismissEvent lambda above can run.
            GetBLEDevices();
        }

        protected override IDevice Convert(Java.Lang.Object jo)
        {
            return ObjectTypeHelper.Cast<IDevice>(jo);
        }

        protected CustomBLEAdapter Initialize(List<IDevice> values, EventHandler<IDevice> onDeviceSelHandler)
        {
            CustomBLEAdapter listAdapter = new CustomBLEAdapter(MainActivity.Instance, Resource.Layout.list_item, values);
            Initialize(values, listAdapter, false, true, onDeviceSelHandler);
            return listAdapter;
        }

        private async void GetBLEDevices()
        {
            _adapter = CrossBluetoothLE.Current.Adapter;
            // Timeout in milliseconds: 30000 is 30 seconds, after which the awaited scan returns.
            _adapter.ScanTimeout = 30000;

            EventHandler<DeviceEventArgs> onDiscovered = (s, a) =>
            {
                // Unnamed devices and names without a leading "@" are skipped, e.g. "@A1" is
                // listed, "A1" is not.
                if (!String.IsNullOrEmpty(a.Device.Name) && a.Device.Name.StartsWith("@"))
                {
                    _listAdapter.AddItem(a.Device);
                }
            };
            _adapter.DeviceDiscovered += onDiscovered;

            await _adapter.StartScanningForDevicesAsync();
            // Unsubscribed once the scan returns, so later scans on the shared adapter do not add
            // to this list.
            _adapter.DeviceDiscovered -= onDiscovered;
            // With no devices found, the handler still receives the converted null before the
            // dialog closes; otherwise only the progress view is hidden and the list stays open.
            if (!_adapter.IsScanning)
            {
                if (_devices.Count == 0)
                {
                    MessageBox.Show("BlueTooth выключен, либо отсутствуют BlueTooth устройства с BLE", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    _onItemSelHandler?.Invoke(null, Convert(null));
                    _dialog.Dismiss();
                    return;
                }
                ShowProgress(false);
            }
        }

        protected override void SelectItem(IDevice selectedFromList)
        {
            _adapter.StopScanningForDevicesAsync();
            base.SelectItem(selectedFromList);
        }
    }

    public class CustomBLEAdapter : ListAdapterBase<IDevice>
    {
        protected override string Description(IDevice item)
        {
            return item.Name;
        }

        public CustomBLEAdapter(Context context, int textViewResourceId, List<IDevice> list)
        {
            Initialize(context, textViewResourceId, list);
        }
    }
}
