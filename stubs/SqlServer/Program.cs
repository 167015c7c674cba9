// Console start of the SQL Server stand-in (see TdsServer.cs):
//   mono SqlServerStandIn.exe <port> <data folder> [<log file>]
// listens on 127.0.0.1:<port> until the process is stopped.
using System;
using System.IO;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn.exe <port> <data folder> [<log file>]");
                return 1;
            }
            string log = args.Length > 2 ? args[2] : Path.Combine(args[1], "sqlserver.log");
            using (TdsServer server = new TdsServer(int.Parse(args[0]), args[1], log))
            {
                server.Start();
                Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + server.Port + ", data " + args[1] + ", log " + log);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
