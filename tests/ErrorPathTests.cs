/*
 * Checks how the program replies when something fails: a request given without its run id, a
 * server with nothing listening, and a run with no rows. Most tests start the built program
 * through the shared fixture and parse what it printed. One also swaps a private static connection
 * string in DataReader by reflection and calls DataReader in this process.
 */
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LoadTestDbAccessSvc.Tests
{
    [Collection("stand-in")]
    public class ErrorPathTests
    {
        readonly StandInFixture standIn;

        public ErrorPathTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void AFailedRequestIsTriedThreeTimes()
        {
            var replies = new List<JObject>();
            // The program prints one JSON object for each try, back to back, so
            // SupportMultipleContent is needed to read past the first one.
            using (var reader = new JsonTextReader(new StringReader(standIn.Run("getTestRunInformation"))) { SupportMultipleContent = true })
            {
                while (reader.Read())
                {
                    replies.Add(JObject.Load(reader));
                }
            }
            Assert.Equal(3, replies.Count);
            Assert.All(replies, reply => Assert.Equal("false", (string)reply["success"]));
            Assert.Contains("IndexOutOfRangeException", (string)replies[0]["error"]);
        }

        [Fact]
        public void NothingListeningIsReportedAsAFailure()
        {
            // Port 0 takes a free port, and stopping the listener at once leaves that port with
            // nothing listening. Connect Timeout=1 keeps the failed connect short.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string unreachable = "Data Source=127.0.0.1," + port + ";User ID=sa;Password=any;Connect Timeout=1";
            string output = standIn.RunWithDatabase(unreachable, "testDbConnection");
            Assert.Equal("false", (string)JObject.Parse(output)["data"]);

            // DataReader's JSON method passes on the null that a failed query gives.
            FieldInfo connString = typeof(DataReader).GetField("connString", BindingFlags.NonPublic | BindingFlags.Static);
            object saved = connString.GetValue(null);
            connString.SetValue(null, unreachable);
            try
            {
                Assert.Null(DataReader.getAllTestRunsJson());
            }
            finally
            {
                // Restored in finally because JobTests shares this collection, and its in-process
                // call to getAllTestRunsJson reads the same field.
                connString.SetValue(null, saved);
            }
        }

        [Fact]
        public void ARunWithNoRowsGivesAnEmptyList()
        {
            JObject reply = JObject.Parse(standIn.Run("getTestRunInformation", "99"));
            Assert.Equal("true", (string)reply["success"]);
            Assert.Empty((JArray)reply["data"]);
        }
    }
}
