/*
 * Lets the user pick a WiFi network name. The constructor starts GetWiFiData with an empty
 * callback. ModalWorker runs GetWiFiDev for the work step, and its completion step either shows a
 * warning or fills the picker through Initialize with the stored selection handler. GetWiFiDev1
 * does the same query and handling without ModalWorker. GetWiFiDevOld reads SSIDs straight from
 * the Android WifiManager scan results.
 */
using BraroZo.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BraroZo.Dialogs
{
    /// <summary>
    /// Диалог выбора WiFi сети
    /// </summary>
    public class PickerWiFiDeviceDlg : PickerStringDlg
    {
        private EventHandler<string> _onSelHandler;
        /// <summary>
        /// Конструктор
        /// </summary>
        public PickerWiFiDeviceDlg(EventHandler<string> onSelHandler)
        {
            _onSelHandler = onSelHandler;
            // With an empty callback, construction only fills the picker; a caller that needs the
            // list itself can call GetWiFiData again.
            GetWiFiData((sndr, ev) => { });
        }

        public void GetWiFiData(EventHandler<List<string>> onGetHandler)
        {
            ModalWorker.Run<object, List<string>>("Поиск WiFi сетей", null, (sndr, e) =>
            {
                // Blocks the work step until the async query finishes; a null or empty array turns
                // into a null result.
                string[] devices = GetWiFiDev().Result;
                if (devices != null && devices.Length > 0) { e.Result = devices.ToList(); }
                else
                    e.Result = null;
            }, (sndr, ev) =>
            {
                // When there are no networks, the picker is not initialized and onGetHandler is
                // not called.
                if (ev == null || ev.Result == null || ev.Result.Count == 0)
                {
                    MessageBox.Show("WiFi выключен, либо отсутствуют сети", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                Initialize(ev.Result, _onSelHandler);
                onGetHandler(this, ev.Result);
            });
        }

         public async Task<string[]> GetWiFiDev()
        {
            string[] ret = null;
            var networks = await Xamarin.Forms.DependencyService.Get<IWifi>().GetAvailableNetworksAsync();
            if (networks != null)
            {
               // Cast<string> throws when ToArray enumerates if any element is not a string.
               var names = networks.Cast<string>();
               ret = names?.ToArray();
            }
            return ret;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or catch its exceptions.
        /// </summary>
        public async void GetWiFiDev1()
        {
            string[] ret = null;
            var networks = await Xamarin.Forms.DependencyService.Get<IWifi>().GetAvailableNetworksAsync();
            if (networks != null)
            {
                var names = networks.Cast<string>();
                ret = names?.ToArray();
            }
            if (ret == null || ret.Length == 0)
            {
                MessageBox.Show("WiFi выключен, либо отсутствуют сети", "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            Initialize(ret.ToList(), _onSelHandler);
        }


        public string[] GetWiFiDevOld()
        {
            string[] ret = null;
            var wifiManager = (Android.Net.Wifi.WifiManager)(Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService));
            var wifiList = wifiManager.ScanResults;
            if (wifiList != null && wifiList.Count > 0)
            {
                // The array is sized from Count and filled with each scan result's SSID in list
                // order, so duplicate names stay in; an empty scan returns null.
                ret = new string[wifiList.Count];
                int i = 0;
                foreach (Android.Net.Wifi.ScanResult sc in wifiList)
                {
                    ret[i] = sc.Ssid;
                    i++;
                }
            }
            return ret;
        }
    }
}
