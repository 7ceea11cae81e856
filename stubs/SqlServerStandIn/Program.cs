// Plain stand-in for Microsoft SQL Server: runnable as `mono SqlServerStandIn.exe PORT [DATAFILE.json]` for a manual run.
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new TdsServer(args.Length > 0 ? int.Parse(args[0]) : 0);
            if (args.Length > 1) server.LoadFile(args[1]);
            server.Start();
            Console.WriteLine($"SqlServerStandIn listening on 127.0.0.1,{server.Port}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
