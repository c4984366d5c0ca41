// Stand-in for the warehouse's SQL Server (not available here): serves one database over TDS on
// loopback until stopped, keeping its data in a SQLite file.
using SqlServerStandIn;

if (args.Length < 5)
{
    Console.Error.WriteLine("usage: SqlServer <port> <database> <login> <password> <data file> [T-SQL scripts run when the data file is new...]");
    return 2;
}

using var server = new TdsServer(int.Parse(args[0]), args[1], args[2], args[3], new SqlEngine(args[4], args.Skip(5)));
Console.WriteLine($"SQL Server stand-in: database {args[1]} on localhost,{server.Port} (data file {args[4]}). Ctrl+C stops it.");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.TrySetResult();
await stop.Task;
return 0;
