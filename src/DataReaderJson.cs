/*
 * Turns load-test result rows from a SQL Server database into JSON text, one static query method
 * per kind of report: test runs, run details, summary counters, slowest pages and tests, page and
 * test results, machine resources, error messages, counter lists and a time series for charts.
 * Every query opens its own connection from DataReader.connString, runs one command and disposes
 * it before returning, so the methods share no state and can be called in any order. Most methods
 * build an array text by hand from "[", one serialized dictionary per row followed by a comma,
 * then trim the last comma and close with "]". getGraphData instead builds two lists and
 * serializes them in one call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;// for JSON transformation

namespace LoadTestDbAccessSvc
{
    /// <summary>
    /// This class contains all the data layer function performed by the web service
    /// </summary>
    public class DataReaderJson
    {
        /// <summary>
        /// Not read: every query in this class opens its own connection from DataReader.connString.
        /// Each method disposes its connection before it returns, so a call never holds one open.
        /// </summary>
        internal static string connString = "Data Source=LOADTESTDB;Initial Catalog=LoadTest2010;Integrated Security=True";
       
        /// <summary>
        /// This function to check if the service can retrive database data
        /// </summary>
        /// <returns> Returns a string of 'true' or 'false' </returns>
        internal static string testDbConnection()
        {
            // The try covers building the connection as well as opening it, so a malformed
            // connection string, an unreachable server or a failed login all end in the catch
            // instead of reaching the caller.
            try
            {
                using (SqlConnection conn = new SqlConnection(DataReader.connString))
                {
                    conn.Open();
                    // Open either leaves the state Open or throws, so when this line runs it gives
                    // Boolean.ToString of true, which is the capitalised text "True".
                    return (conn.State == System.Data.ConnectionState.Open).ToString();
                }
            }
            catch (Exception)
            {
                // The failure text is lowercase "false", while success is "True", so a caller
                // comparing the two outcomes as text has to ignore case.
                return "false";
            }
        }
     /// <summary>
        /// Retreives the all test runs. also returns test outcome and users
        /// </summary>
        /// <param name="count">Number of test runs.</param>
        /// <returns></returns>
        internal static string getAllTestRuns(int count) {

            // The JSON array is built by string concatenation: it starts with "[", each row adds
            // an object and a trailing comma, and the end of the method trims that comma.
            string retdata = "[";
            using (SqlConnection conn = new SqlConnection(DataReader.connString)) {
                // count is concatenated into TOP, so it sets the most runs returned. The inner
                // join keeps only runs that have a '_Total' scenario row for the 'User Load'
                // counter, so a run without that row never appears. The newest StartTime comes
                // first.
                string prepCommand = "SELECT TOP " + count + " TAB1.LoadTestRunId, TAB1.LoadTestName, TAB1.StartTime, TAB1.EndTime, TAB1.RunDuration, TAB1.Outcome, TAB2.CumulativeValue, TAB1.Description, TAB1.Comment FROM dbo.LoadTestRun TAB1, dbo.LoadTestScenarioSummary TAB2 where TAB2.LoadTestRunId=TAB1.LoadTestRunId and TAB2.CounterName = 'User Load' and TAB2.ScenarioName = '_Total' order by TAB1.StartTime desc";
                using (SqlCommand command = new SqlCommand(prepCommand, conn)) {
                    // The connection is opened only after the command exists, and the using blocks
                    // close the reader, command and connection even when reading throws.
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader()) {
                        while (dr.Read()) {
                            // A fresh dictionary per row with fixed, distinct keys means Add never
                            // meets a duplicate key.
                            Dictionary<string, string> dict1 = new Dictionary<string, string>();
                            // GetValue(...).ToString() turns every column into text: dates follow
                            // the current culture's format, and a NULL column comes back as
                            // DBNull, whose ToString gives an empty string.
                            string val1 = dr.GetValue(0).ToString();
                            dict1.Add("runID", val1);
                            string val2 = dr.GetValue(1).ToString();
                            dict1.Add("testName", val2);
                            string val3 = dr.GetValue(2).ToString();
                            dict1.Add("startTime", val3);
                            string val4 = dr.GetValue(3).ToString();
                            dict1.Add("endTime", val4);
                            string val5 = dr.GetValue(4).ToString();
                            dict1.Add("runDuration", val5);
                            string val6 = dr.GetValue(5).ToString();
                            dict1.Add("outcome", val6);
                            string val7 = dr.GetValue(6).ToString();
                            // The "users" value is the cumulative 'User Load' value from the
                            // joined scenario summary, not a column of the run table.
                            dict1.Add("users", val7);

                            string val8 = dr.GetValue(7).ToString();
                            dict1.Add("description", val8);
                            string val9 = dr.GetValue(8).ToString();
                            dict1.Add("comment", val9);
                            
                            // SerializeObject escapes quotes and control characters inside the
                            // values, so each row is a well-formed object before the comma is
                            // added.
                            retdata += JsonConvert.SerializeObject(dict1) + ",";
                        }
                    }
                }
            }

            // With rows, for example "[{...},{...}," the last comma is removed and "]" is added,
            // giving "[{...},{...}]". With no rows the text is still "[", length 1, so the second
            // return gives "[]".
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
        }

        /// <summary>
        /// Looks up one run by its ID and returns its settings and timings as an array with one
        /// object per matching row, or "[]" when the ID matches nothing.
        /// </summary>
        internal static string getTestRunInformation(int SelectedRunID)
        {
            string retdata = "[";
            using (SqlConnection conn = new SqlConnection(DataReader.connString))
            {
                // The integer run ID is concatenated into the WHERE clause, and the ten columns
                // are read back below by position in this order.
                string prepCommand = "SELECT LoadTestRunId "
                      + ",LoadTestName "
                      + ",Description "
                      + ",StartTime "
                      + ",EndTime "
                      + ",RunDuration "
                       + ",WarmupTime "
                      + ",RunSettingUsed "
                      + ",Outcome "
                      + ",CooldownTime "
                  + "FROM dbo.LoadTestRun "
                   + " where LoadTestRunId = " + SelectedRunID;
                using (SqlCommand command = new SqlCommand(prepCommand, conn))
                {
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // The keys mix casing: WarmupTime, RunSettingUsed and CooldownTime
                            // start with a capital, the rest do not, and a client has to match
                            // them exactly.
                            Dictionary<string, string> dict1 = new Dictionary<string, string>();
                            string val1 = dr.GetValue(0).ToString();
                            dict1.Add("runID", val1);
                            string val2 = dr.GetValue(1).ToString();
                            dict1.Add("testName", val2);
                            string val3 = dr.GetValue(2).ToString();
                            dict1.Add("description", val3);
                            string val4 = dr.GetValue(3).ToString();
                            dict1.Add("startTime", val4);
                            string val5 = dr.GetValue(4).ToString();
                            dict1.Add("endTime", val5);
                            string val6 = dr.GetValue(5).ToString();
                            dict1.Add("runDuration", val6);
                            string val7 = dr.GetValue(6).ToString();
                            dict1.Add("WarmupTime", val7);
                            string val8 = dr.GetValue(7).ToString();
                            dict1.Add("RunSettingUsed", val8);
                            string val9 = dr.GetValue(8).ToString();
                            dict1.Add("outcome", val9);
                            string val10 = dr.GetValue(9).ToString();
                            dict1.Add("CooldownTime", val10);
                            // Same per-row serialize-and-comma step as getAllTestRuns, closed by
                            // the same trim below.
                            retdata += JsonConvert.SerializeObject(dict1) + ",";
                        }
                    }
                }
            }
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
        }
        
        /// <summary>
        /// Gets the overall results (request, test, transaction and page results)
        /// </summary>
        /// <param name="runID">LoadTestRunID.</param>
        /// <returns></returns>
        internal static string getOverallResults(int runID)
        {
            string retdata = "[";
            // Five summary queries for the same run, read in this order: user load, test rates and
            // times, transaction rates and times, page rates and times, then request rates,
            // failures, response time and content length. Each keeps only the '_Total' scenario
            // rows.
            string[] commandSets = new string[] {
                 "select CounterName,CumulativeValue from dbo.LoadTestScenarioSummary where ScenarioName = '_Total' and CounterName = 'User Load' and LoadTestRunId = " + runID
                ,"select CounterName,CumulativeValue from dbo.LoadTestTestCaseSummary where ScenarioName = '_Total' and (CounterName = 'Tests/Sec' or CounterName='Failed Tests' or CounterName='Avg. Test Time' )and LoadTestRunId = " + runID
                ,"select CounterName,CumulativeValue from dbo.LoadTestTransactionSummary where ScenarioName = '_Total' and (CounterName = 'Transactions/Sec' or CounterName='Avg. Transaction Time' )and LoadTestRunId = " + runID
                ,"select CounterName,CumulativeValue from dbo.LoadTestPageSummary where ScenarioName = '_Total' and (CounterName = 'Pages/Sec' or CounterName='Avg. Page Time' )and LoadTestRunId = " + runID
                ,"select CounterName,CumulativeValue from dbo.LoadTestRequestSummary where ScenarioName = '_Total' and (CounterName = 'Requests/Sec' or CounterName='Failed Requests' or CounterName='Avg. Response Time' or CounterName='Avg. Content Length')and LoadTestRunId = " + runID
            };
            
            // Each query gets its own connection, opened and disposed before the next starts, so a
            // failure in a later query throws away the rows already gathered.
            for (int i = 0; i < commandSets.Length; i++)
            {
                using (SqlConnection conn = new SqlConnection(DataReader.connString))
                {
                    using (SqlCommand command = new SqlCommand(commandSets[i], conn))
                    {
                        conn.Open();
                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Dictionary<string, string> dict1 = new Dictionary<string, string>();
                                string val1 = dr.GetValue(0).ToString();
                                string val2 = dr.GetValue(1).ToString();
                                // The counter name becomes the key of a one-entry object, so the
                                // result is a flat array such as [{"User
                                // Load":"25"},{"Tests/Sec":"3.5"}, ...], ordered by query and then
                                // by the order the server returns rows.
                                dict1.Add(val1, val2);
                                retdata += JsonConvert.SerializeObject(dict1) + ",";
                            }
                        }
                    }
                }
            }
            // The shared trim rule: a non-empty result loses its final comma, an empty one becomes
            // "[]".
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
        }

        internal static string getRequestOverallResults(int runID)
        {
            string retdata = "[";

            // The query text matches the last entry of getOverallResults, so the request counters
            // here and there stay the same only while both strings are changed together.
            string commandSet =  "select CounterName,CumulativeValue from dbo.LoadTestRequestSummary where ScenarioName = '_Total' and (CounterName = 'Requests/Sec' or CounterName='Failed Requests' or CounterName='Avg. Response Time' or CounterName='Avg. Content Length')and LoadTestRunId = " + runID;

            using (SqlConnection conn = new SqlConnection(DataReader.connString))
            {
                using (SqlCommand command = new SqlCommand(commandSet, conn))
                {
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Dictionary<string, string> dict1 = new Dictionary<string, string>();
                            string val1 = dr.GetValue(0).ToString();
                            string val2 = dr.GetValue(1).ToString();
                            dict1.Add(val1, val2);
                            // Each counter becomes a one-entry object keyed by its name, as in
                            // getOverallResults.
                            retdata += JsonConvert.SerializeObject(dict1) + ",";
                        }
                    }
                }
            }
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
        }

        internal static string getTestOverallResults(int runID)
        {
            string retdata = "[";

            // The query text matches the second entry of getOverallResults, with the same filters
            // on scenario and counter names.
            string commandSet = "select CounterName,CumulativeValue from dbo.LoadTestTestCaseSummary where ScenarioName = '_Total' and (CounterName = 'Tests/Sec' or CounterName='Failed Tests' or CounterName='Avg. Test Time' )and LoadTestRunId = " + runID;

            using (SqlConnection conn = new SqlConnection(DataReader.connString))
            {
                using (SqlCommand command = new SqlCommand(commandSet, conn))
                {
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Dictionary<string, string> dict1 = new Dictionary<string, string>();
                            string val1 = dr.GetValue(0).ToString();
                            string val2 = dr.GetValue(1).ToString();
                            dict1.Add(val1, val2);
                            retdata += JsonConvert.SerializeObject(dict1) + ",";
                        }
                    }
                }
            }
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
            
        }

        internal static string getTop5SlowestPages(int runID)
        {
            string retdata = "[";
            using (SqlConnection conn = new SqlConnection(DataReader.connString))
            {
                // Keeps the 'Avg. Page Time' rows of the run except the '_Total' rollup, sorts
                // them by value from highest down and takes the first five. Pages with equal
                // values may come back in either order at the cut.
                string prepCommand = "SELECT TOP 5 TestCaseName "
                      + ",RequestUri "
                      + ",CumulativeValue "
                  + "FROM dbo.LoadTestPageSummary "
                  + " where LoadTestRunId = " + runID + " and CounterName = 'Avg. Page Time' and TestCaseName != '_Total' order by CumulativeValue desc";
                using (SqlCommand command = new SqlCommand(prepCommand, conn))
                {
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Dictionary<string, string> dict = new Dictionary<string, string>();
                            string val1 = dr.GetValue(0).ToString();
                            string val2 = dr.GetValue(1).ToString();
                            string val3 = dr.GetValue(2).ToString();
                            // The key joins test case and page with a hyphen, for example test
                            // case "Login" and URI "/home" become "Login-/home", so the same URI
                            // under two test cases stays two entries.
                            dict.Add(val1 + "-" + val2, val3);
                            retdata += JsonConvert.SerializeObject(dict) + ",";
                        }
                    }
                }
            }
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
            
        }

        internal static string getTop5SlowestTests(int runID)
        {
            string retdata = "[";
           
            using (SqlConnection conn = new SqlConnection(DataReader.connString))
            {
                // Same top-five pattern as the pages query, on average test time per test case,
                // leaving out the '_Total' row.
                string prepCommand = "SELECT TOP 5 TestCaseName "
                      + ",CumulativeValue "
                  + "FROM dbo.LoadTestTestCaseSummary "
                  + " where LoadTestRunId = " + runID + " and CounterName = 'Avg. Test Time' and TestCaseName != '_Total' order by CumulativeValue desc";
                using (SqlCommand command = new SqlCommand(prepCommand, conn))
                {
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Dictionary<string, string> dict = new Dictionary<string, string>();
                            string val1 = dr.GetValue(0).ToString();
                            string val2 = dr.GetValue(1).ToString();
                            // The test case name is the key and its average time the value, one
                            // object per row.
                            dict.Add(val1, val2);
                            retdata += JsonConvert.SerializeObject(dict) + ",";
                        }
                    }
                }
            }
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
        }

        internal static string getPageResults(int runID)
        {
            string retdata = "[";
            using (SqlConnection conn = new SqlConnection(DataReader.connString))
            {
                // Returns every page result row of the run, with no ORDER BY, so the row order is
                // whatever the server gives.
                string prepCommand = "SELECT ScenarioName "
                   + ",TestCaseName "
                   + ",RequestUri "
                   + ",PageCount "
                   + ",Minimum "
                   + ",Average "
                   + ",Percentile90 "
                   + ",Percentile95 "
                   + ",Maximum "
               + "FROM dbo.LoadTestPageResults "
               + " where LoadTestRunId = " + runID;
                using (SqlCommand command = new SqlCommand(prepCommand, conn))
                {
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Nine columns are read by position into keys named like the columns.
                            Dictionary<string, string> dict1 = new Dictionary<string, string>();
                            string val1 = dr.GetValue(0).ToString();
                            dict1.Add("ScenarioName", val1);
                            string val2 = dr.GetValue(1).ToString();
                            dict1.Add("TestCaseName", val2);
                            string val3 = dr.GetValue(2).ToString();
                            dict1.Add("RequestUri", val3);
                            string val4 = dr.GetValue(3).ToString();
                            dict1.Add("PageCount", val4);
                            string val5 = dr.GetValue(4).ToString();
                            dict1.Add("Minimum", val5);
                            string val6 = dr.GetValue(5).ToString();
                            dict1.Add("Average", val6);
                            string val7 = dr.GetValue(6).ToString();
                            dict1.Add("Percentile90", val7);
                            string val8 = dr.GetValue(7).ToString();
                            dict1.Add("Percentile95", val8);
                            string val9 = dr.GetValue(8).ToString();
                            dict1.Add("Maximum", val9);

                            retdata += JsonConvert.SerializeObject(dict1) + ",";
                        }
                    }
                }
            }
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
            
        }

        internal static string getPageResultsByTestCase(int runID, string testCaseName)
        {
            string retdata = "[";
            using (SqlConnection conn = new SqlConnection(DataReader.connString))
            {
                // Only the test case name is sent as a parameter. The run ID is an int and is
                // concatenated as digits.
                string prepCommand = "SELECT TestCaseName "
                    + ",RequestUri "
                    + ",PageCount, "
                    + "Minimum "
                    + ",Average "
                    + ",Percentile90 "
                    + ",Percentile95 "
                    + ",Maximum "
                    + "FROM dbo.LoadTestPageResults "
                    + " where TestCaseName = @testCaseName" + " AND LoadTestRunId = " + runID;
                using (SqlCommand command = new SqlCommand(prepCommand, conn))
                {
                    // A null name becomes an empty string, because a parameter whose value is null
                    // is sent without a value and the command fails. An empty name only matches
                    // rows whose TestCaseName is empty.
                    command.Parameters.AddWithValue("@testCaseName", testCaseName ?? string.Empty);
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // This query has no ScenarioName column, so the positions shift by one
                            // compared with getPageResults, and the key list here starts at
                            // TestCaseName.
                            Dictionary<string, string> dict1 = new Dictionary<string, string>();
                            string val1 = dr.GetValue(0).ToString();
                            dict1.Add("TestCaseName", val1);
                            string val2 = dr.GetValue(1).ToString();
                            dict1.Add("RequestUri", val2);
                            string val3 = dr.GetValue(2).ToString();
                            dict1.Add("PageCount", val3);
                            string val5 = dr.GetValue(3).ToString();
                            dict1.Add("Minimum", val5);
                            string val6 = dr.GetValue(4).ToString();
                            dict1.Add("Average", val6);
                            string val7 = dr.GetValue(5).ToString();
                            dict1.Add("Percentile90", val7);
                            string val8 = dr.GetValue(6).ToString();
                            dict1.Add("Percentile95", val8);
                            string val9 = dr.GetValue(7).ToString();
                            dict1.Add("Maximum", val9);

                            retdata += JsonConvert.SerializeObject(dict1) + ",";
                        }
                    }
                }
            }
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
        }

        internal static string getTestCaseResults(int runID)
        {
            string retdata = "[";
            using (SqlConnection conn = new SqlConnection(DataReader.connString))
            {
                // Per-test-case results of the run, read by position into eight keys in the same
                // order as the SELECT list.
                string prepCommand = "SELECT ScenarioName "
                      + ",TestCaseName "
                      + ",TestsRun "
                      + ",Minimum "
                      + ",Average "
                      + ",Percentile90 "
                      + ",Percentile95 "
                      + ",Maximum "
                  + "FROM dbo.LoadTestTestResults "
                  + " where LoadTestRunId = " + runID;
                using (SqlCommand command = new SqlCommand(prepCommand, conn))
                {
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Like the page results, the row order is not fixed, since there is no
                            // ORDER BY.
                            Dictionary<string, string> dict1 = new Dictionary<string, string>();
                            string val1 = dr.GetValue(0).ToString();
                            dict1.Add("ScenarioName", val1);
                            string val2 = dr.GetValue(1).ToString();
                            dict1.Add("TestCaseName", val2);
                            string val3 = dr.GetValue(2).ToString();
                            dict1.Add("TestsRun", val3);
                            string val4 = dr.GetValue(3).ToString();
                            dict1.Add("Minimum", val4);
                            string val5 = dr.GetValue(4).ToString();
                            dict1.Add("Average", val5);
                            string val6 = dr.GetValue(5).ToString();
                            dict1.Add("Percentile90", val6);
                            string val7 = dr.GetValue(6).ToString();
                            dict1.Add("Percentile95", val7);
                            string val8 = dr.GetValue(7).ToString();
                            dict1.Add("Maximum", val8);

                            retdata += JsonConvert.SerializeObject(dict1) + ",";
                        }
                    }
                }
            }
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
        }

        internal static string getSystemUnderTestResources(int runID)
        {
            string retdata = "[";
            using (SqlConnection conn = new SqlConnection(DataReader.connString))
            {
                // Reads summary values for four resource counters: available memory, processor
                // time in the 'Processor' category, and disk idle time and disk bytes per second
                // limited to one PhysicalDisk instance. The subquery keeps only machines listed as
                // systems under test for the same run. Sorting by MachineName groups each
                // machine's counters together.
                string prepCommand = "SELECT "
                     + "[MachineName] "
                     + ",[CategoryName] "
                     + ",[CounterName] "
                     + ",[InstanceName] "
                     + ",[CumulativeValue] "
                    + "FROM [dbo].[LoadTestComputedCounterSummary] "
                 + " where LoadTestRunId = " + runID
                 + " and ( "
                 + "CounterName='Available MBytes' or "
                 + " (CounterName = '% Processor Time' and CategoryName='Processor') or "
                 + " (CounterName = '% Idle Time' and CategoryName='PhysicalDisk' and InstanceName='1 I:') or "
                 + " (CounterName = 'Disk Bytes/sec' and CategoryName='PhysicalDisk' and InstanceName='1 I:') "
                 + ") and MachineName in"
                 + " (SELECT "
                 + "MachineName "
                +   "FROM dbo.LoadTestSystemUnderTest "
                + "where LoadTestRunId = " + runID
                + ") "
                + " order by MachineName ";
                using (SqlCommand command = new SqlCommand(prepCommand, conn))
                {
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Each row keeps its machine, category, counter and instance names, so
                            // a client can tell apart several rows for the same counter.
                            Dictionary<string, string> dict1 = new Dictionary<string, string>();
                            string val1 = dr.GetValue(0).ToString();
                            dict1.Add("MachineName", val1);
                            string val2 = dr.GetValue(1).ToString();
                            dict1.Add("CategoryName", val2);
                            string val3 = dr.GetValue(2).ToString();
                            dict1.Add("CounterName", val3);
                            string val4 = dr.GetValue(3).ToString();
                            dict1.Add("InstanceName", val4);
                            string val5 = dr.GetValue(4).ToString();
                            dict1.Add("CumulativeValue", val5);
                            retdata += JsonConvert.SerializeObject(dict1) + ",";
                        }
                    }
                }
            }
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
        }

        /// <summary>
        /// Lists the distinct message subtypes of a run as an array of {"SubType": ...} objects,
        /// built with the same concatenation and trim as the other methods.
        /// </summary>
        private static string getMessageSubTypes(int runID)
        {
            string retdata = "[";
            using (SqlConnection conn = new SqlConnection(DataReader.connString))
            {
                string prepCommand = "SELECT distinct SubType "
             + "FROM [dbo].[LoadTestMessageSummary] "
            + " where LoadTestRunId = " + runID;
                using (SqlCommand command = new SqlCommand(prepCommand, conn))
                {
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Dictionary<string, string> dict1 = new Dictionary<string, string>();
                            string val1 = dr.GetValue(0).ToString();
                            dict1.Add("SubType", val1);

                            retdata += JsonConvert.SerializeObject(dict1) + ",";
                        }
                    }
                }
            }
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";

        }

        internal static string getErrorSummary(int runID)
        {
            string retdata = "[";

            // The subtype list comes from DataReader, and each element is later cast to
            // Dictionary<string, string> and read by the key "SubType". An element of another
            // type, or one missing that key, throws at the cast or the lookup.
            ArrayList subtypes = DataReader.getMessageSubTypes(runID);

            // One query and one connection per subtype, run one after the other, so the number of
            // round trips grows with the number of subtypes.
            for (int i = 0; i < subtypes.Count; i++)
            {
                using (SqlConnection conn = new SqlConnection(DataReader.connString))
                {
                    // For each subtype the inner SELECT finds the largest MessageId of that
                    // subtype within the run, and the outer query returns the message row or rows
                    // with that ID in the same run. This gives the highest-numbered message for
                    // each subtype.
                    string prepCommand = "select MessageType,SubType,MessageText "
                   + "from [dbo].[LoadTestMessageSummary] "
                  + " where MessageId = (SELECT MAX(MessageId) "
                    + "FROM [dbo].[LoadTestMessageSummary] "
                +" where LoadTestRunId = " + runID + " and SubType = @subType) and LoadTestRunId = " + runID;

                    using (SqlCommand command = new SqlCommand(prepCommand, conn))
                    {
                        // A null subtype value is sent as an empty string so the parameter always
                        // carries a value. Rows whose SubType is NULL are not matched by = in SQL.
                        command.Parameters.AddWithValue("@subType", ((Dictionary<string, string>)subtypes[i])["SubType"] ?? string.Empty);
                        conn.Open();
                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Dictionary<string, string> dict1 = new Dictionary<string, string>();
                                string val1 = dr.GetValue(0).ToString();
                                dict1.Add("MessageType", val1);
                                string val2 = dr.GetValue(1).ToString();
                                dict1.Add("SubType", val2);
                                string val3 = dr.GetValue(2).ToString();
                                dict1.Add("MessageText", val3);

                                // Each matched message adds one object, so the array holds roughly
                                // one entry per subtype, in the order of the subtype list.
                                retdata += JsonConvert.SerializeObject(dict1) + ",";
                            }
                        }
                    }
                }
            }
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
        }

        internal static string getMachinesInvolved(int runID)
        {
            string retdata = "[";
            using (SqlConnection conn = new SqlConnection(DataReader.connString))
            {
                // Plain list of machine names recorded for the run, with no DISTINCT and no
                // ordering.
                string prepCommand = "SELECT MachineName FROM dbo.LoadTestSystemUnderTest where LoadTestRunId = " + runID;
                using (SqlCommand command = new SqlCommand(prepCommand, conn))
                {
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string val1 = dr.GetValue(0).ToString();
                            // Serializing a bare string gives a quoted, escaped JSON string, so
                            // the result is an array of strings such as ["A","B"] rather than
                            // objects.
                            retdata += JsonConvert.SerializeObject(val1) + ",";
                        }
                    }
                }
            }
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
        }

        internal static string getCounterCategories(int runID)
        {
            string retdata = "[";
            using (SqlConnection conn = new SqlConnection(DataReader.connString))
            {
                // DISTINCT gives each category name of the run once, returned as a JSON array of
                // strings.
                string prepCommand = "SELECT distinct CategoryName FROM dbo.LoadTestComputedCounterSummary where LoadTestRunId = " + runID;
                using (SqlCommand command = new SqlCommand(prepCommand, conn))
                {
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string val1 = dr.GetValue(0).ToString();
                            retdata += JsonConvert.SerializeObject(val1) + ",";
                        }
                    }
                }
            }
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
        }

        internal static string getAllCountersForCategory(int runID, string CategoryName)
        {
            string retdata = "[";
            using (SqlConnection conn = new SqlConnection(DataReader.connString))
            {
                // Counter names under one category for the run, each listed once.
                string prepCommand = "SELECT distinct CounterName FROM dbo.LoadTestComputedCounterSummary where LoadTestRunId = " + runID + " and CategoryName = @categoryName";
                using (SqlCommand command = new SqlCommand(prepCommand, conn))
                {
                    // As in the other parameterised queries, a null category is replaced by an
                    // empty string so the parameter always has a value.
                    command.Parameters.AddWithValue("@categoryName", CategoryName ?? string.Empty);
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string val1 = dr.GetValue(0).ToString();
                            retdata += JsonConvert.SerializeObject(val1) + ",";
                        }
                    }
                }
            }
            if (retdata.Length > 2) return retdata.Remove(retdata.Length - 1) + "]";
            return retdata + "]";
        }

        internal static string getGraphData(int runID, string machine, string category, string counter)
        {
            // The result is a two-element array: the first list holds minutes since the first
            // sample, the second the matching values, at the same index. With no rows both lists
            // stay empty and the output is [[],[]].
            ArrayList retdata = new ArrayList();
            ArrayList timedata = new ArrayList();
            ArrayList counterdata = new ArrayList();
            DateTime start = new DateTime();

            // Marks whether start has been taken from a row yet, so the default DateTime is never
            // used in a difference.
            bool processFirstRecord = false;
            using (SqlConnection conn = new SqlConnection(DataReader.connString))
            {
                // Machine, counter and category are bound as parameters. Only the listed total or
                // single-instance names are kept, so per-instance samples do not add extra points.
                // Ordering by IntervalEndTime makes the first row the earliest and keeps the time
                // axis rising.
                string prepCommand = "SELECT IntervalEndTime, ComputedValue FROM dbo.LoadTestComputedCounterSample where LoadTestRunId = " + runID + " and MachineName = @machine and CounterName=@counter and (InstanceName='__Total__' or InstanceName='_Global_' or InstanceName='_Total' or InstanceName='systemdiagnosticsperfcounterlibsingleinstance') and CategoryName = @category order by IntervalEndTime";
                using (SqlCommand command = new SqlCommand(prepCommand, conn))
                {
                    command.Parameters.AddWithValue("@machine", machine ?? string.Empty);
                    command.Parameters.AddWithValue("@counter", counter ?? string.Empty);
                    command.Parameters.AddWithValue("@category", category ?? string.Empty);
                    conn.Open();
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // GetDateTime expects a non-NULL datetime column and throws otherwise,
                            // which ends the whole request.
                            DateTime time1 = dr.GetDateTime(0);
                            // The value goes through its current-culture text and back with the
                            // same culture, then is rounded to two decimals. Math.Round's default
                            // sends a midpoint to the even digit.
                            double value = System.Math.Round(Double.Parse(dr.GetValue(1).ToString()),2);
                            // The first row read, the earliest one, sets start, and every
                            // point is measured from it.
                            if (!processFirstRecord)
                            {
                                start = time1;
                                processFirstRecord = true;
                            }
                            // Offsets are relative to the first sample: samples at 10:00:00,
                            // 10:00:30 and 10:01:00 give 0, 0.5 and 1.0 minutes.
                            TimeSpan difftime = time1 - start;
                            timedata.Add(difftime.TotalMinutes);
                            counterdata.Add(value);
                            
                        }
                    }
                }
            }
            retdata.Add(timedata);
            retdata.Add(counterdata);
         
           // Unlike the other methods, the whole structure is serialized in one call, for example
           // [[0,0.5,1.0],[12.3,14.1,13.8]].
           return JsonConvert.SerializeObject(retdata);
        }


    }
}
