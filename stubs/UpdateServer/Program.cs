// Stand-in for the app's update server: serves the package folder on a loopback port until stopped.
using UpdateServerStandIn;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: UpdateServer <port> <folder of <package>_<version code>.apk files>");
    return 2;
}

using var server = new UpdateServer(int.Parse(args[0]), args[1]);
Console.WriteLine($"Update server stand-in on localhost:{server.Port}, packages from {args[1]}. Point http_proxy at it. Ctrl+C stops it.");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.TrySetResult();
await stop.Task;
return 0;
