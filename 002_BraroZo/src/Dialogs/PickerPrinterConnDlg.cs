/*
 * Offers two printer connection kinds, Wi-Fi and BlueTooth. The chosen text goes to the handler
 * and matches CONN_WIFI or CONN_BT exactly.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Android.App;



namespace BraroZo.Dialogs
{
   public class PickerPrinterConnDlg : PickerStringDlg
    {
        public const string CONN_WIFI = "Wi-Fi";
        public const string CONN_BT = "BlueTooth";
        public PickerPrinterConnDlg(EventHandler<string> onConnSelHandler)
        {
           

            var li = new List<string>();
            li.Add(CONN_WIFI);
            li.Add(CONN_BT);

            Initialize(li, onConnSelHandler);
        }
    }
}
