/*
 * Runs each request the program knows as a separate process through the fixture, and checks the
 * JSON reply against the tests' rows. Data asserts that the reply succeeded and names the request
 * asked for, then returns its "data". Strings and Counters turn that data into string arrays,
 * which Assert.Equal compares element by element, so row order is checked too unless a test sorts
 * first. The last test calls DataReader directly in this process, where the fixture has set
 * LOADTEST_DB.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LoadTestDbAccessSvc.Tests
{
    /// <summary>
    /// One test a request, each run as a user runs the program, on the rows of
    /// LoadTest2010.data.sql.
    /// </summary>
    [Collection("stand-in")]
    public class JobTests
    {
        readonly StandInFixture standIn;

        public JobTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        JToken Data(params string[] args)
        {
            JObject reply = JObject.Parse(standIn.Run(args));
            Assert.Equal("true", (string)reply["success"]);
            Assert.Equal(args[0], (string)reply["request"]);
            return reply["data"];
        }

        /// <summary>
        /// With no key, each element is itself a string. With a key, that property of each element
        /// is read, and a missing property gives null.
        /// </summary>
        static string[] Strings(JToken list, string key = null)
        {
            return list.Select(item => key == null ? (string)item : (string)item[key]).ToArray();
        }

        /// <summary>Each element of the list as its one "counter": "value" pair.</summary>
        static string[] Counters(JToken list)
        {
            // Single throws unless an element has exactly one property. So {"Tests/Sec":"3.5"}
            // becomes "Tests/Sec=3.5", and an object holding two counters fails the test.
            return list.Select(item => ((JObject)item).Properties().Single()).Select(p => p.Name + "=" + p.Value).ToArray();
        }

        /// <summary>
        /// The bare InlineData passes an empty args array, so the program runs with no arguments at
        /// all. Data is not used because the expected reply has no "request" member.
        /// </summary>
        [Theory]
        [InlineData]
        [InlineData("noSuchRequest")]
        public void GreetsWithoutAKnownRequest(params string[] args)
        {
            // The whole text is compared, so member order and the absence of spaces are part of
            // the check.
            Assert.Equal("{\"success\":\"true\",\"data\":\"Hello from Load Test DB service\"}", standIn.Run(args));
        }

        [Fact]
        public void TestDbConnection()
        {
            Assert.Equal("True", (string)Data("testDbConnection"));
        }

        [Fact]
        public void GetAllTestRuns()
        {
            JToken runs = Data("getAllTestRuns");
            // Run 2 is expected before run 1, and run 1's comment is expected as an empty string.
            Assert.Equal(new[] { "2", "1" }, Strings(runs, "runID"));
            Assert.Equal(new[] { "50", "25" }, Strings(runs, "users"));
            Assert.Equal(new[] { "long", "" }, Strings(runs, "comment"));
        }

        [Fact]
        public void GetTestRunInformation()
        {
            JToken run = Data("getTestRunInformation", "1").Single();
            Assert.Equal("Smoke", (string)run["testName"]);
            // The expected text is DateTime.ToString() in this process's current culture, so the
            // check holds only where the program's output uses the same format.
            Assert.Equal(new DateTime(2026, 1, 5, 10, 10, 0).ToString(), (string)run["endTime"]);
            Assert.Equal("30", (string)run["WarmupTime"]);
            Assert.Equal("Run Settings1", (string)run["RunSettingUsed"]);
            Assert.Equal("15", (string)run["CooldownTime"]);
        }

        [Fact]
        public void GetOverallResults()
        {
            Assert.Equal(
                new[] { "User Load=25", "Tests/Sec=3.5", "Avg. Test Time=1.25", "Transactions/Sec=7.5", "Pages/Sec=12", "Requests/Sec=20", "Failed Requests=1" },
                Counters(Data("getOverallResults", "1")));
        }

        [Fact]
        public void GetRequestOverallResults()
        {
            Assert.Equal(new[] { "Requests/Sec=20", "Failed Requests=1" }, Counters(Data("getRequestOverallResults", "1")));
        }

        [Fact]
        public void GetTestOverallResults()
        {
            Assert.Equal(new[] { "Tests/Sec=3.5", "Avg. Test Time=1.25" }, Counters(Data("getTestOverallResults", "1")));
        }

        [Fact]
        public void GetPageResults()
        {
            JToken pages = Data("getPageResults", "1");
            Assert.Equal(new[] { "/login", "/search" }, Strings(pages, "RequestUri"));
            Assert.Equal(new[] { "10", "5" }, Strings(pages, "PageCount"));
            Assert.Equal(new[] { "0.35", "3.5" }, Strings(pages, "Percentile95"));
        }

        [Fact]
        public void GetPageResultsByTestCase()
        {
            JToken page = Data("getPageResultsByTestCase", "1", "Login").Single();
            Assert.Equal("/login", (string)page["RequestUri"]);
            Assert.Equal("10", (string)page["PageCount"]);
            Assert.Equal("0.5", (string)page["Maximum"]);
        }

        [Fact]
        public void GetTestCaseResults()
        {
            JToken tests = Data("getTestCaseResults", "1");
            Assert.Equal(new[] { "Login", "Search" }, Strings(tests, "TestCaseName"));
            Assert.Equal(new[] { "10", "5" }, Strings(tests, "TestsRun"));
            Assert.Equal(new[] { "1", "2" }, Strings(tests, "Average"));
        }

        [Fact]
        public void GetSystemUnderTestResources()
        {
            JToken resources = Data("getSystemUnderTestResources", "1");
            Assert.All(Strings(resources, "MachineName"), machine => Assert.Equal("WEB01", machine));
            Assert.Equal(
                new[] { "% Idle Time=80", "% Processor Time=35.5", "Available MBytes=2048", "Disk Bytes/sec=1000" },
                resources.Select(r => r["CounterName"] + "=" + r["CumulativeValue"]).OrderBy(c => c, StringComparer.Ordinal));
        }

        [Fact]
        public void GetCounterCategories()
        {
            Assert.Equal(
                new[] { "Memory", "Network Interface", "PhysicalDisk", "Processor" },
                Strings(Data("getCounterCategories", "1")).OrderBy(c => c, StringComparer.Ordinal));
        }

        [Fact]
        public void GetAllCountersForCategory()
        {
            Assert.Equal(
                new[] { "% Idle Time", "Disk Bytes/sec" },
                Strings(Data("getAllCountersForCategory", "1", "PhysicalDisk")).OrderBy(c => c, StringComparer.Ordinal));
        }

        [Fact]
        public void GetMachinesInvolved()
        {
            // Not sorted, so WEB01 must come before DB01.
            Assert.Equal(new[] { "WEB01", "DB01" }, Strings(Data("getMachinesInvolved", "1")));
        }

        [Fact]
        public void GetGraphData()
        {
            JToken graph = Data("getGraphData", "1", "WEB01", "Processor", "% Processor Time");
            // Both lists are compared as exact double values, element by element and in order.
            Assert.Equal(new[] { 0, 1.5 }, graph[0].Select(t => (double)t));
            Assert.Equal(new[] { 10.12, 20.46 }, graph[1].Select(t => (double)t));
        }

        [Fact]
        public void GetAllTestRunsJson()
        {
            // getAllTestRunsJson returns JSON text: a bare array of runs, not a reply wrapped with
            // success and data.
            JArray runs = JArray.Parse(DataReader.getAllTestRunsJson());
            Assert.Equal(new[] { "2", "1" }, Strings(runs, "runID"));
            Assert.Equal(new[] { "Soak", "Smoke" }, Strings(runs, "testName"));
            Assert.Equal(new[] { "50", "25" }, Strings(runs, "users"));
        }
    }
}
