/*
 * Offers the barcode scanner models that fit the current device and passes the chosen ListItem,
 * whose id is one of the SCANTYPE constants, to the caller's handler. The entries depend on
 * MainActivity.Device.DeviceName: "HT380K" gets N4313 and N3680, "JB-HT380D" gets N6603 and N3680,
 * and any other name gets an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Android.App;
using BraroZo.Core;
using BraroZo.Objects;
using UserSettingsNative = BraroZo.UserSettings.UserSettings;

namespace BraroZo.Dialogs
{
    public class PickerScannerDlg : PickerBaseDlg<ListItem>
    {
        /// <summary>
        /// Item ids for each scanner model; N3680 is offered on both supported devices with the
        /// same id, 4.
        /// </summary>
        public const int SCANTYPE_N4313 = 0;
        public const int SCANTYPE_N3680 = 4;
        public const int SCANTYPE_N6603 = 100;

        public PickerScannerDlg(EventHandler<ListItem> onScannerSelHandler)
                    : base()
        {
            var device = MainActivity.Device;
            UserSettingsNative.GetScannerType(device.DeviceName == "HT380K" ? SCANTYPE_N3680 : SCANTYPE_N6603);

            var li = new List<ListItem>();
            if (device.DeviceName == "HT380K")
            {
                li.Add(new ListItem(SCANTYPE_N4313, "N4313 (Linear)"));
                li.Add(new ListItem(SCANTYPE_N3680, "N3680 (Imager)"));
            }
            else if (device.DeviceName == "JB-HT380D")
            {
                li.Add(new ListItem(SCANTYPE_N6603, "N6603 (Imager)"));
                li.Add(new ListItem(SCANTYPE_N3680, "N3680 (Imager)"));
            }

            Initialize(li, onScannerSelHandler);
        }

        protected override ListItem Convert(Java.Lang.Object jo)
        {
            return ObjectTypeHelper.Cast<ListItem>(jo);
        }

        protected void Initialize(List<ListItem> values, EventHandler<ListItem> onScannerSelHandler)
        {
            CustomListAdapter listAdapter = new CustomListAdapter(MainActivity.Instance, Resource.Layout.list_item, values);
            // Same adapter as the coding picker, showing each ListItem's label, with no cancel
            // button and a wide window.
            Initialize(values, listAdapter, false, true, onScannerSelHandler);
        }
    }
}
