using System;
using System.Diagnostics;
using System.IO;
using SqlServerStandIn;
using Xunit;

namespace LoadTestDbAccessSvc.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a free loopback port with a new database file, the schema
    /// and the tests' rows, and runs the built program against it as a user does.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        readonly TdsServer server;
        readonly string dbFile = Path.Combine(Path.GetTempPath(), "loadtest-" + Guid.NewGuid() + ".db");

        public StandInFixture()
        {
            server = TdsServer.Start(0, dbFile,
                Path.Combine(AppContext.BaseDirectory, "LoadTest2010.sql"),
                Path.Combine(AppContext.BaseDirectory, "LoadTest2010.data.sql"));
            ConnectionString = "Data Source=127.0.0.1," + server.Port + ";Initial Catalog=LoadTest2010;User ID=sa;Password=any";
            // DataReader reads the setting when it is first used, in this process too.
            Environment.SetEnvironmentVariable("LOADTEST_DB", ConnectionString);
        }

        public string ConnectionString { get; }

        /// <summary>
        /// Runs `dotnet LoadTestDbAccessSvc.dll ARGS` with LOADTEST_DB set to the connection
        /// string, and returns what it printed.
        /// </summary>
        public string RunWithDatabase(string connectionString, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "LoadTestDbAccessSvc.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            start.Environment["LOADTEST_DB"] = connectionString;
            using (Process program = Process.Start(start))
            {
                string output = program.StandardOutput.ReadToEnd();
                Assert.True(program.WaitForExit(60000), "the program did not end");
                return output;
            }
        }

        public string Run(params string[] args) => RunWithDatabase(ConnectionString, args);

        public void Dispose()
        {
            server.Dispose();
            File.Delete(dbFile);
        }
    }

    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandInFixture> { }
}
