// Stand-in for the organisation server: the program run by `dotnet run --project stubs/Server -- --urls URL`.
// Settings (command line `--Name value` or environment): urls, SeedPath, AccessTokenSeconds, PrinterPort;
// BRAROZO_OUT (environment) is the folder of the printer output.
using BraroZo.Server;
using Microsoft.Extensions.Configuration;

var cfg = new ConfigurationBuilder().AddEnvironmentVariables().AddCommandLine(args).Build();
var host = ServerHost.Start(
    cfg["urls"] ?? cfg["ASPNETCORE_URLS"] ?? "http://127.0.0.1:5080",
    cfg["SeedPath"],
    int.TryParse(cfg["AccessTokenSeconds"], out var seconds) ? seconds : 3600,
    int.TryParse(cfg["PrinterPort"], out var port) ? port : 9101);
host.WaitForShutdown();
host.Stop();
