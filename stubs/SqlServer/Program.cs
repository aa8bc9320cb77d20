// A stand-in for Microsoft SQL Server, for the tests and development on machines where SQL Server
// cannot be had. It listens on 127.0.0.1, speaks TDS 7.4 to System.Data.SqlClient (SQL logins only)
// and hands the work to SQLite through Microsoft.Data.Sqlite, one SQLite file per database in the
// data folder. T-SQL is translated to SQLite (TSql.cs); result columns come back with the SQL Server
// types their tables declare. Start: SqlServer [port=1433] [dataFolder=./data]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            string folder = Path.GetFullPath(args.Length > 1 ? args[1] : "data");
            System.IO.Directory.CreateDirectory(folder);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, databases in {1}", port, folder);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new TdsSession(client, folder).Run()) { IsBackground = true }.Start();
            }
        }

        public static void Log(string text)
        {
            lock (typeof(Program))
                Console.Error.WriteLine("[sqlserver] " + text);
        }
    }
}
