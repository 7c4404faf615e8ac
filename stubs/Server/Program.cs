// Starts the stand-in server for Azure AD sign-in, the Azure AD Graph 1.6 directory and the goals API:
//   dotnet run -- --port 5080 [--token-lifetime SECONDS]
using StandIn.Server;

int port = 0, lifetime = 3600;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--token-lifetime") lifetime = int.Parse(args[i + 1]);
}
if (port <= 0)
{
    Console.Error.WriteLine("usage: Server --port N [--token-lifetime SECONDS]");
    return 2;
}
var app = StandInServer.Start(port, lifetime);
Console.WriteLine($"Stand-in server on http://127.0.0.1:{port} (tokens last {lifetime} s). Ctrl+C stops it.");
app.WaitForShutdown();
return 0;
