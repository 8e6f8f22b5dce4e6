/*
 * Gets the SSIDs of nearby Wi-Fi networks on Android. GetAvailableNetworksAsync registers a
 * WifiReceiver for the scan-results broadcast on a pool thread. It then calls Scan, which starts a
 * scan and blocks until OnReceive or a 20-second timer signals the AutoResetEvent. The SSIDs
 * collected by then are returned, and the list is empty if the timer fires first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.Net.Wifi;
using Android.App;
using Android.Content;

namespace BraroZo.Core
{
    public class Wifi : IWifi
    {
        private Context context;

        public Wifi()
        {
            // Registration uses the application context, so it is not tied to any one activity.
            this.context = Android.App.Application.Context;
        }

        /// <summary>
        /// Attempts to get a list of networks in vincinity.
        /// </summary>
        /// <returns>The available networks async.</returns>
        public async Task<IEnumerable<string>> GetAvailableNetworksAsync()
        {
            IEnumerable<string> availableNetworks = null;

            var wifi = (WifiManager)context.GetSystemService(Context.WifiService);

            var wifiReceiver = new WifiReceiver(wifi);

            // Runs the blocking wait inside Scan on a pool thread, so the caller's thread is not
            // held for up to 20 s.
            await Task.Run(() =>
            {
                context.RegisterReceiver(wifiReceiver, new IntentFilter(WifiManager.ScanResultsAvailableAction));

                availableNetworks = wifiReceiver.Scan();
                // Later scans' broadcasts must not add to the list already returned.
                context.UnregisterReceiver(wifiReceiver);
            });

            return availableNetworks;
        }

        private class WifiReceiver : BroadcastReceiver
        {
            private WifiManager wifi;
            private List<string> wifiNetworks;
            private System.Threading.AutoResetEvent receiverARE;
            private System.Threading.Timer tmr;

            /// <summary>
            /// The longest time Scan waits for a scan-results broadcast.
            /// </summary>
            private const int TIMEOUT_MILLIS = 20000;

            public WifiReceiver(WifiManager wifi)
            {
                this.wifi = wifi;
                wifiNetworks = new List<string>();
                receiverARE = new System.Threading.AutoResetEvent(false);
            }

            public IEnumerable<string> Scan()
            {
                // With the period set to Infinite, the timer fires only once, 20000 ms after the
                // scan starts.
                tmr = new System.Threading.Timer(new System.Threading.TimerCallback(Timeout), null, TIMEOUT_MILLIS, System.Threading.Timeout.Infinite);
                wifi.StartScan();
                // Whichever comes first, the broadcast or the timer, releases this wait.
                receiverARE.WaitOne();
                return wifiNetworks;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                var scanResults = wifi.ScanResults;

                foreach (var result in scanResults)
                {
                    // SSIDs are added as the system reports them, including empty or repeated
                    // names.
                    wifiNetworks.Add(result.Ssid);
                }

                receiverARE.Set();
            }

            private void Timeout(object sender)
            {
                // Force the threading to continue, which will return no wifi networks.
                receiverARE.Set();
            }
        }
    }
}
