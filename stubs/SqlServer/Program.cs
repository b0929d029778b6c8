// Stand-in for Microsoft SQL Server, for development and tests: see TdsServer.cs.
using System;
using System.Linq;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        /// <summary>
        /// dotnet run --project stubs/SqlServer -- PORT DBFILE [SCRIPT.sql ...]
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: PORT DBFILE [SCRIPT.sql ...]");
                Environment.Exit(2);
            }
            var server = TdsServer.Start(int.Parse(args[0]), args[1], args.Skip(2).ToArray());
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
