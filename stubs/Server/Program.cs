// Stand-in for the organisation server (see README).
var app = WebApplication.CreateBuilder(args).Build();
app.Run();
