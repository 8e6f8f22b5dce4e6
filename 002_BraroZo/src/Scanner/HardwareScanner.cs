/*
 * Takes codes from the terminal's built-in scanner, which broadcasts each read code as an Android
 * intent, and passes them to a single handler. Open registers a receiver once and turns delivery
 * on. Activate only pauses or resumes delivery while the receiver stays registered. Close turns
 * delivery off and unregisters the receiver. Accepted codes reach the handler through the main
 * thread.
 */
using System;
using Android.Content;
using Xamarin.Forms;

namespace BraroZo.Scanner
{
    /// <summary>
    /// Сканер штрихкодов: Open/Close - начать/закончить приём, Activate - пауза на время
    /// обработки кода.
    /// </summary>
    public interface IScanner
    {
        void Open();
        void Close();
        void Activate(bool isActive);
    }

    /// <summary>
    /// Встроенный сканер ТСД: каждый прочитанный код приходит широковещательным сообщением.
    /// Коды, принятые пока сканер открыт и активен, передаются обработчику в главном потоке.
    /// </summary>
    public class HardwareScanner : IScanner
    {
        public const string ScanAction = "android.intent.ACTION_DECODE_DATA";
        public const string ScanExtra = "barcode_string";

        private readonly EventHandler<string> _scanEvent;
        private ScanReceiver _receiver;
        /// <summary>
        /// Written by Open, Close and Activate and read in OnScan; false drops codes without
        /// unregistering the receiver.
        /// </summary>
        private volatile bool _isActive;

        public HardwareScanner(EventHandler<string> scanEvent)
        {
            _scanEvent = scanEvent;
        }

        public void Open()
        {
            // Repeated Open calls reuse the registered receiver, so this scanner never has two
            // receivers delivering the same code.
            if (_receiver == null)
            {
                _receiver = new ScanReceiver(this);
                Android.App.Application.Context.RegisterReceiver(_receiver, new IntentFilter(ScanAction));
            }
            _isActive = true;
        }

        public void Close()
        {
            _isActive = false;
            if (_receiver != null)
            {
                Android.App.Application.Context.UnregisterReceiver(_receiver);
                _receiver = null;
            }
        }

        public void Activate(bool isActive)
        {
            _isActive = isActive;
        }

        private void OnScan(ScanReceiver receiver, string code)
        {
            // A broadcast from a receiver that was replaced or unregistered is dropped, as are an
            // empty code and a code that arrives while paused.
            if (receiver != _receiver || !_isActive || string.IsNullOrEmpty(code))
                return;
            // The handler call is queued to the main thread rather than run inside OnReceive.
            Device.BeginInvokeOnMainThread(() => _scanEvent?.Invoke(this, code));
        }

        private class ScanReceiver : BroadcastReceiver
        {
            private readonly HardwareScanner _scanner;

            public ScanReceiver(HardwareScanner scanner)
            {
                _scanner = scanner;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // A missing intent or a missing extra gives null, which OnScan drops.
                _scanner.OnScan(this, intent?.GetStringExtra(ScanExtra));
            }
        }
    }
}
