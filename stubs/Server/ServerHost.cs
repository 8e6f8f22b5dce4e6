// Stand-in for the organisation server: starts the web server and the Wi-Fi label printer port.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace BraroZo.Server
{
    public sealed class ServerHost
    {
        readonly WebApplication _app;
        TcpListener _printer;

        public ServerState State { get; }
        /// <summary>The address the server listens on (port 0 in the start url is resolved).</summary>
        public string Url { get; private set; }
        /// <summary>The printer port actually bound; 0 when the printer is off (negative setting).</summary>
        public int PrinterPort { get; private set; }

        ServerHost(WebApplication app, ServerState state)
        {
            _app = app;
            State = state;
        }

        /// <summary>Loads the seed (default: seed.json beside the assembly) and starts listening on url.</summary>
        public static ServerHost Start(string url, string seedPath = null, int accessTokenSeconds = 3600, int printerPort = 9101)
        {
            var state = new ServerState(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"), accessTokenSeconds);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            Api.Map(app, state);
            var host = new ServerHost(app, state);
            app.StartAsync().GetAwaiter().GetResult();
            host.Url = app.Urls.FirstOrDefault() ?? url;
            if (printerPort >= 0)
                host.StartPrinter(printerPort);
            Console.WriteLine($"[server] {host.Url}, принтер Wi-Fi: {(host.PrinterPort > 0 ? "127.0.0.1:" + host.PrinterPort : "выкл.")}, токен живёт {accessTokenSeconds} с");
            return host;
        }

        public void WaitForShutdown() => _app.WaitForShutdown();

        public void Stop()
        {
            _printer?.Stop();
            _app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_app).Dispose();
        }

        // The Wi-Fi label printer: bytes received on the port go to $BRAROZO_OUT/printer-wifi.bin.
        void StartPrinter(int port)
        {
            _printer = new TcpListener(IPAddress.Loopback, port);
            _printer.Start();
            PrinterPort = ((IPEndPoint)_printer.LocalEndpoint).Port;
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await _printer.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Receive(client));
                }
            });
        }

        async Task Receive(TcpClient client)
        {
            using (client)
            {
                var all = new MemoryStream();
                var buf = new byte[8192];
                var stream = client.GetStream();
                Directory.CreateDirectory(State.OutDir);
                int n;
                try
                {
                    while ((n = await stream.ReadAsync(buf)) > 0)
                    {
                        all.Write(buf, 0, n);
                        lock (_printer)
                            using (var f = new FileStream(Path.Combine(State.OutDir, "printer-wifi.bin"), FileMode.Append))
                                f.Write(buf, 0, n);
                    }
                }
                catch (IOException) { }
                var data = all.ToArray();
                if (data.Length > 0)
                    State.Add("printer-wifi", 0, null, Text(data), null, data);
            }
        }

        static string Text(byte[] data)
        {
            string s;
            try { s = new UTF8Encoding(false, true).GetString(data); }
            catch (ArgumentException)
            {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                s = Encoding.GetEncoding(1251).GetString(data);
            }
            if (s.Any(c => c < ' ' && c != '\r' && c != '\n' && c != '\t'))
                return Convert.ToHexString(data);
            return s.TrimEnd('\r', '\n').Replace("\r\n", " | ").Replace("\n", " | ");
        }
    }
}
