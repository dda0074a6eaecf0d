// Stand-in for SQL Server, for ObjectDAL.SqlStore under Mono: it listens on this machine's
// loopback, speaks the part of TDS 7.4 that Mono's SqlClient and LINQ to SQL use (PRELOGIN
// without encryption, LOGIN7, SQL batches, RPC calls of sp_executesql, transaction manager
// requests, attention) and runs the statements on an SQLite database through Mono.Data.Sqlite,
// rewriting the T-SQL forms that SQLite lacks (see Translator.cs). Any login is accepted.
// Usage: SqlServer.exe [--port N] [--database FILE] [--load SCRIPT.sql] [--verbose]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 1433;
            string database = "ObjectDAL.db";
            string script = null;
            bool verbose = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--database": database = args[++i]; break;
                    case "--load": script = args[++i]; break;
                    case "--verbose": verbose = true; break;
                    default:
                        Console.Error.WriteLine("Usage: SqlServer.exe [--port N] [--database FILE] [--load SCRIPT.sql] [--verbose]");
                        return 2;
                }
            }
            string connectionString = "Data Source=" + Path.GetFullPath(database) + ";Version=3";
            if (script != null)
            {
                using (var session = new Session(null, connectionString, verbose))
                {
                    session.RunScript(File.ReadAllText(script));
                }
                Console.WriteLine("Loaded {0} into {1}", script, database);
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on {0}, database {1}", listener.LocalEndpoint, database);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var thread = new Thread(() =>
                {
                    using (var session = new Session(client, connectionString, verbose))
                    {
                        session.Run();
                    }
                });
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }
}
