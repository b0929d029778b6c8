/*
 * Reads load-test results from SQL Server tables and returns them as ArrayLists of string
 * dictionaries or plain strings. Every query method opens its own SqlConnection from the shared
 * connString, runs one or more SELECTs, and turns each column into text with ToString. As a
 * result, database NULLs arrive as empty strings, and dates and numbers follow the current
 * culture. On any exception a method writes the message to the console and returns null, so
 * callers must tell null (failure) apart from an empty list (no rows). getAllTestRunsJson wraps
 * getAllTestRuns as JSON text, and getErrorSummary runs getMessageSubTypes first and then one
 * query per subtype.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace LoadTestDbAccessSvc
{
    /// <summary>
    /// Holds only static members and no state besides connString, so the methods can be called in
    /// any order. No call depends on an earlier one except the internal chaining in
    /// getAllTestRunsJson and getErrorSummary.
    /// </summary>
    public class DataReader
    {
        /// <summary>
        /// All query methods share this connection string, so changing the server or catalog here
        /// moves every query at once. The environment variable LOADTEST_DB, when set, gives the
        /// whole string; otherwise Integrated Security means the process account is what logs in.
        /// </summary>
        internal static String connString = Environment.GetEnvironmentVariable("LOADTEST_DB") ?? "Data Source=sqlhost.example;Initial Catalog=LoadTest2010;Integrated Security=True";

        /// <summary>
        /// Builds a JSON array by hand: Json.NET serializes each run dictionary, a comma follows
        /// each one, and the trailing comma is trimmed. With two runs the text grows from "[" to
        /// "[{...},{...}," and ends as "[{...},{...}]".
        /// </summary>
        public static string getAllTestRunsJson()
        {
            // If getAllTestRuns hits an exception it returns null, and that null is passed on.
            ArrayList runs = getAllTestRuns();
            if (runs == null) return null;
            string output = "[";

            // The cast holds because getAllTestRuns adds only Dictionary<string, string> items;
            // any other item type there would make this loop throw InvalidCastException.
            foreach (Dictionary<string, string> run in runs)
            {
                output += JsonConvert.SerializeObject(run) + ",";
            }

            // With zero runs, output is still just "[", so nothing is removed and the result is
            // "[]". With runs present, Remove drops the final comma.
            return (runs.Count > 0 ? output.Remove(output.Length-1) : output) + "]";
        }

        /// <summary>
        /// Joins each run to its '_Total' scenario 'User Load' summary row, newest start time
        /// first, and maps the seven columns to runID, testName, startTime, endTime, runDuration,
        /// outcome and users. The inner join drops any run with no such summary row, and a run with
        /// several matching rows appears once per row.
        /// </summary>
        internal static ArrayList getAllTestRuns()
        {
            ArrayList collection = new ArrayList();
            try
            {
                // Each method creates and disposes its own connection; none is shared across
                // methods or kept between calls.
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    String sql = "SELECT TAB1.LoadTestRunId, TAB1.LoadTestName, TAB1.StartTime, TAB1.EndTime, TAB1.RunDuration, TAB1.Outcome, TAB2.CumulativeValue FROM dbo.LoadTestRun TAB1, dbo.LoadTestScenarioSummary TAB2 where TAB2.LoadTestRunId=TAB1.LoadTestRunId and TAB2.CounterName = 'User Load' and TAB2.ScenarioName = '_Total' order by TAB1.StartTime desc";

                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {


                        // The connection opens only after the command is built, and the enclosing
                        // using blocks close the reader, command and connection even when reading
                        // throws.
                        connection.Open();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                Dictionary<string, string> dic = new Dictionary<string, string>();

                                // GetValue indexes follow the SELECT column order, so reordering
                                // or adding columns in the query means renumbering every index
                                // below.
                                string runID = reader.GetValue(0).ToString();
                                dic.Add("runID", runID);

                                String testName = reader.GetValue(1).ToString();
                                dic.Add("testName", testName);

                                String startTime = reader.GetValue(2).ToString();
                                dic.Add("startTime", startTime);

                                String endTime = reader.GetValue(3).ToString();
                                dic.Add("endTime", endTime);

                                String runDuration = reader.GetValue(4).ToString();
                                dic.Add("runDuration", runDuration);

                                String outcome = reader.GetValue(5).ToString();
                                dic.Add("outcome", outcome);


                                String users = reader.GetValue(6).ToString();
                                dic.Add("users", users);

                              
                    
                               // One dictionary per joined row, so the list length equals the
                               // number of rows the query returned.
                               collection.Add(dic);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is written without a newline, and the rows gathered so far are
                // discarded; the caller only sees null.
                Console.Write(ex.Message);
                return null;
            }

            return collection;
        }

        /// <summary>
        /// Fetches the LoadTestRun rows whose id equals SelectedRunID; an id with no row gives an
        /// empty list rather than null. The id is an int, so the concatenated SQL text can contain
        /// only its digits and sign.
        /// </summary>
        internal static ArrayList getTestRunInformation(int SelectedRunID)
        {

            ArrayList collection = new ArrayList();
            try
            {
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    String sql = "SELECT LoadTestRunId ,LoadTestName ,Description ,StartTime ,EndTime ,RunDuration ,WarmupTime ,RunSettingUsed ,Outcome ,CooldownTime FROM dbo.LoadTestRun  where LoadTestRunId = " + SelectedRunID;

                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {


                        connection.Open();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                Dictionary<string, string> dic = new Dictionary<string, string>();

                              

                                string runID = reader.GetValue(0).ToString();
                                dic.Add("runID", runID);

                                String testName = reader.GetValue(1).ToString();
                                dic.Add("testName", testName);

                                String description = reader.GetValue(2).ToString();
                                dic.Add("description", description);

                                String startTime = reader.GetValue(3).ToString();
                                dic.Add("startTime", startTime);

                                String endTime = reader.GetValue(4).ToString();
                                dic.Add("endTime", endTime);

                                String runDuration = reader.GetValue(5).ToString();
                                dic.Add("runDuration", runDuration);

                                // Keys from here on keep the column's own capitalisation
                                // (WarmupTime, RunSettingUsed, CooldownTime) while earlier ones
                                // are camelCase. Consumers must read the exact spelling.
                                String WarmupTime = reader.GetValue(6).ToString();
                                dic.Add("WarmupTime", WarmupTime);

                                String RunSettingUsed = reader.GetValue(7).ToString();
                                dic.Add("RunSettingUsed", RunSettingUsed);

                                String outcome = reader.GetValue(8).ToString();
                                dic.Add("outcome", outcome);

                                String CooldownTime = reader.GetValue(9).ToString();
                                dic.Add("CooldownTime", CooldownTime);

                                
                                
                                collection.Add(dic);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return null;
            }

            return collection;
        }


        /// <summary>
        ///  Valid counters:"_Total"
        ///   Number of Users : "User Load"
        ///    transactions/sec : "Transactions/Sec"
        ///      Tests/Sec : "Tests/Sec"
        ///         Page/Sec : "Pages/Sec"
        /// Avg. Page time : "Avg. Page Time"
        ///  Avg. Test Time: "Avg. Test Time"
        /// failed Test Count: "Failed Tests"
        /// Failed Request: "Failed Requests"
        /// Request/Sec: "Requests/Sec"
        /// Avg. Content Length: "Avg. Content Length"
        /// Avg. Response Time: "Avg. Response Time"
        /// </summary>
        internal static ArrayList getOverallResults(int runID)
        {
            ArrayList collection = new ArrayList();

            // Five queries, one per summary table, each limited to the '_Total' scenario, the
            // listed counters and this run. The loop runs over countersSql.Length, so every slot
            // must be assigned; an empty slot would be a null command text that fails on execution
            // and lands in the catch.
            string[] countersSql = new string[5];

            countersSql[0] = "select CounterName,CumulativeValue from dbo.LoadTestScenarioSummary where ScenarioName = '_Total' and CounterName = 'User Load' and LoadTestRunId = " + runID;
            countersSql[1] = "select CounterName,CumulativeValue from dbo.LoadTestTestCaseSummary where ScenarioName = '_Total' and (CounterName = 'Tests/Sec' or CounterName='Failed Tests' or CounterName='Avg. Test Time' )and LoadTestRunId = " + runID;
            countersSql[2] = "select CounterName,CumulativeValue from dbo.LoadTestTransactionSummary where ScenarioName = '_Total' and (CounterName = 'Transactions/Sec' or CounterName='Avg. Transaction Time' )and LoadTestRunId = " + runID;
            countersSql[3] = "select CounterName,CumulativeValue from dbo.LoadTestPageSummary where ScenarioName = '_Total' and (CounterName = 'Pages/Sec' or CounterName='Avg. Page Time' )and LoadTestRunId = " + runID;
            countersSql[4] = "select CounterName,CumulativeValue from dbo.LoadTestRequestSummary where ScenarioName = '_Total' and (CounterName = 'Requests/Sec' or CounterName='Failed Requests' or CounterName='Avg. Response Time' or CounterName='Avg. Content Length')and LoadTestRunId = " + runID;


            try
            {
                // Queries run in array order, each on a fresh connection. Within one query, rows
                // come in whatever order the server returns, since none has ORDER BY. A failure in
                // any query returns null even if earlier queries already filled the list.
                for (int i = 0; i < countersSql.Length; i++)
                {
                    using (SqlConnection connection = new SqlConnection(connString))
                    {


                        using (SqlCommand command = new SqlCommand(countersSql[i], connection))
                        {
                            connection.Open();

                            using (SqlDataReader reader = command.ExecuteReader())
                            {

                                while (reader.Read())
                                {
                                    Dictionary<string, string> dic = new Dictionary<string, string>();



                                    string counter = reader.GetValue(0).ToString();
                                    string value = reader.GetValue(1).ToString();

                                    // Each row becomes its own one-entry dictionary keyed by the
                                    // counter name. The result looks like [{"User
                                    // Load":"25"},{"Tests/Sec":"3.5"},...] rather than one
                                    // dictionary holding every counter.
                                    dic.Add(counter, value);

                                    collection.Add(dic);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return null;
            }

            return collection;
        }

        /// <summary>
        /// gets the slowest 5 pages for a test run
        /// </summary>
        internal static ArrayList getTop5SlowestPages(int runID)
        {

            ArrayList collection = new ArrayList();
            try
            {
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    // Takes at most five rows for this run with the highest 'Avg. Page Time',
                    // excluding the '_Total' aggregate test case; fewer matching rows give a
                    // shorter list.
                    String sql = "SELECT TOP 5 TestCaseName ,RequestUri ,CumulativeValue  FROM dbo.LoadTestPageSummary  where LoadTestRunId = " + runID + " and CounterName = 'Avg. Page Time' and TestCaseName != '_Total' order by CumulativeValue desc";

                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {


                        connection.Open();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                Dictionary<string, string> dic = new Dictionary<string, string>();

                                string TestCaseName = reader.GetValue(0).ToString();
                                string RequestUri = reader.GetValue(1).ToString();
                                string Value = reader.GetValue(2).ToString();

                                // Test case and request URI are joined with a hyphen into the key,
                                // so case "Checkout" and URI "/cart" give {"Checkout-/cart":
                                // "1.25"}. A separate dictionary per row keeps equal keys from
                                // colliding in Add.
                                dic.Add(TestCaseName+"-"+RequestUri, Value);

                                
                                collection.Add(dic);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return null;
            }

            return collection;
        
        
        }


        /// <summary>
        /// get slowest 5 test cases
        /// </summary>
        internal static ArrayList getTop5SlowestTests(int runID)
        {

            ArrayList collection = new ArrayList();
            try
            {
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    // Same ranking as getTop5SlowestPages, but over 'Avg. Test Time' in the test
                    // case summary and keyed only by test case name, for example {"Login": "4.2"}.
                    String sql = "SELECT TOP 5 TestCaseName , CumulativeValue  FROM dbo.LoadTestTestCaseSummary  where LoadTestRunId = " + runID + " and CounterName = 'Avg. Test Time' and TestCaseName != '_Total' order by CumulativeValue desc";

                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {


                        connection.Open();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                Dictionary<string, string> dic = new Dictionary<string, string>();

                                string TestCaseName = reader.GetValue(0).ToString();
                                string Value = reader.GetValue(1).ToString();

                                dic.Add(TestCaseName, Value);


                                collection.Add(dic);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return null;
            }

            return collection;


        }

        /// <summary>
        /// gets all the pages and their stats
        /// </summary>
        internal static ArrayList getPageResults(int runID)
        {
            ArrayList collection = new ArrayList();
            try
            {
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    // Returns every page row for the run across all scenarios and test cases,
                    // since nothing besides the run id is filtered. With no ORDER BY, row order is
                    // up to the server.
                    String sql = "SELECT ScenarioName ,TestCaseName ,RequestUri ,PageCount ,Minimum ,Average ,Percentile90 ,Percentile95 ,Maximum FROM dbo.LoadTestPageResults  where LoadTestRunId = " + runID;

                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {


                        connection.Open();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                Dictionary<string, string> dic = new Dictionary<string, string>();

                                string ScenarioName = reader.GetValue(0).ToString();
                                dic.Add("ScenarioName", ScenarioName);

                                String testName = reader.GetValue(1).ToString();
                                dic.Add("TestCaseName", testName);

                                String RequestUri = reader.GetValue(2).ToString();
                                dic.Add("RequestUri", RequestUri);

                                String PageCount = reader.GetValue(3).ToString();
                                dic.Add("PageCount", PageCount);

                                String Minimum = reader.GetValue(4).ToString();
                                dic.Add("Minimum", Minimum);

                                String Average = reader.GetValue(5).ToString();
                                dic.Add("Average", Average);

                                String Percentile90 = reader.GetValue(6).ToString();
                                dic.Add("Percentile90", Percentile90);

                                String Percentile95 = reader.GetValue(7).ToString();
                                dic.Add("Percentile95", Percentile95);

                                String Maximum = reader.GetValue(8).ToString();
                                dic.Add("Maximum", Maximum);

                                collection.Add(dic);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return null;
            }

            return collection;
        }


        /// <summary>
        /// Gets all resources and their usages on the servers
        /// </summary>
        internal static ArrayList getSystemUnderTestResources(int runID)
        {
            ArrayList collection = new ArrayList();
            try
            {
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    // Keeps 'Available MBytes' from any category and '% Processor Time' only from
                    // the Processor category, and only for machines the same run lists in
                    // LoadTestSystemUnderTest. Each counter instance comes back as its own row,
                    // and rows are grouped by machine name.
                    String sql = "SELECT [MachineName] ,[CategoryName] ,[CounterName] ,[InstanceName] ,[CumulativeValue] FROM [dbo].[LoadTestComputedCounterSummary]  where LoadTestRunId = "
                        + runID + " and ( CounterName='Available MBytes' or  (CounterName = '% Processor Time' and CategoryName='Processor'))  and MachineName in (SELECT MachineName FROM dbo.LoadTestSystemUnderTest where LoadTestRunId = "+runID+")  order by MachineName ";

                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {


                        connection.Open();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                Dictionary<string, string> dic = new Dictionary<string, string>();

                                string MachineName = reader.GetValue(0).ToString();
                                dic.Add("MachineName", MachineName);

                                String CategoryName = reader.GetValue(1).ToString();
                                dic.Add("CategoryName", CategoryName);

                                String CounterName = reader.GetValue(2).ToString();
                                dic.Add("CounterName", CounterName);

                                String InstanceName = reader.GetValue(3).ToString();
                                dic.Add("InstanceName", InstanceName);

                                String Value = reader.GetValue(4).ToString();
                                dic.Add("CumulativeValue", Value);

                                collection.Add(dic);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return null;
            }

            return collection;
        }


        /// <summary>
        /// Get types of messages in a test
        /// </summary>
        internal static ArrayList getMessageSubTypes(int runID)
        {
            ArrayList collection = new ArrayList();
            try
            {
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    // DISTINCT yields one row per subtype value, each wrapped as {"SubType":
                    // value}; getErrorSummary reads that exact key.
                    String sql = "SELECT distinct SubType FROM [dbo].[LoadTestMessageSummary] where LoadTestRunId = " + runID ;

                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {


                        connection.Open();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                Dictionary<string, string> dic = new Dictionary<string, string>();

                                // A NULL subtype comes through as an empty string.
                                string SubType = reader.GetValue(0).ToString();
                                dic.Add("SubType", SubType);

                              
                             

                                collection.Add(dic);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return null;
            }

            return collection;
        }

        /// <summary>
        /// get only the last message of unique subtypes
        /// </summary>
        internal static ArrayList getErrorSummary(int runID)
        {
            // Calls getMessageSubTypes first, then issues one query per subtype, so a run with N
            // subtypes costs N+1 queries and N+1 connection opens.
            ArrayList collection = new ArrayList();
            // A null from getMessageSubTypes means its query failed, and that null is passed on.
            ArrayList subtypes = getMessageSubTypes(runID);
            if (subtypes == null) return null;

            for (int i = 0; i < subtypes.Count; i++)
            {
                try
                {
                    using (SqlConnection connection = new SqlConnection(connString))
                    {
                        // The subquery picks the largest MessageId among this run's messages of
                        // the given subtype, and the outer query fetches that message's type,
                        // subtype and text. Each subtype therefore contributes its
                        // highest-numbered message, and the outer run filter keeps rows from other
                        // runs out.
                        String sql = "select MessageType,SubType,MessageText from [dbo].[LoadTestMessageSummary] where MessageId = (SELECT MAX(MessageId) FROM [dbo].[LoadTestMessageSummary]  where LoadTestRunId = " + runID + " and SubType = @SubType) and LoadTestRunId = " + runID;

                        using (SqlCommand command = new SqlCommand(sql, connection))
                        {
                            // The subtype is bound as a SQL parameter instead of being
                            // concatenated. The cast relies on the dictionary shape built by
                            // getMessageSubTypes.
                            command.Parameters.AddWithValue("@SubType", ((Dictionary<string, string>)subtypes[i])["SubType"]);

                            connection.Open();

                            using (SqlDataReader reader = command.ExecuteReader())
                            {

                                while (reader.Read())
                                {
                                    Dictionary<string, string> dic = new Dictionary<string, string>();

                                    string MessageType = reader.GetValue(0).ToString();
                                    dic.Add("MessageType", MessageType);

                                    String SubType = reader.GetValue(1).ToString();
                                    dic.Add("SubType", SubType);

                                    String MessageText = reader.GetValue(2).ToString();
                                    dic.Add("MessageText", MessageText);



                                    collection.Add(dic);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The catch sits inside the loop but still returns, so one failing subtype
                    // discards the results already collected for the others.
                    Console.Write(ex.Message);
                    return null;
                }
            
            }
            return collection;
        }

        /// <summary>
        /// Get counter data organized by time
        /// </summary>
        internal static ArrayList getGraphData(string machine, int runID, string counter, string category)
        {

            // The result is a two-element list: element 0 holds minutes since the first sample and
            // element 1 the matching values, index for index.
            ArrayList AllResults = new ArrayList();
            ArrayList TimeCollection = new ArrayList();
            ArrayList ValueCollection = new ArrayList();

            // start stays at the default DateTime until the first row sets it; startIsSet marks
            // that instead of comparing against the default value.
            DateTime start = new DateTime();
            bool startIsSet = false;

            try
            {
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    // The InstanceName list keeps only aggregate or single-instance samples, so
                    // per-instance rows are left out. A null machine, counter or category is bound
                    // as DBNull, and '=' against NULL matches nothing, giving two empty lists.
                    String sql = "SELECT IntervalEndTime, ComputedValue FROM dbo.LoadTestComputedCounterSample where LoadTestRunId = " + runID + " and MachineName = @machine and CounterName=@counter and (InstanceName='__Total__' or InstanceName='_Global_' or InstanceName='_Total' or InstanceName='systemdiagnosticsperfcounterlibsingleinstance') and CategoryName = @category order by IntervalEndTime";

                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {
                        command.Parameters.AddWithValue("@machine", (object)machine ?? DBNull.Value);
                        command.Parameters.AddWithValue("@counter", (object)counter ?? DBNull.Value);
                        command.Parameters.AddWithValue("@category", (object)category ?? DBNull.Value);

                        connection.Open();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {


                                // GetDateTime throws on a NULL IntervalEndTime, which the catch
                                // turns into a null result.
                                DateTime Timevalue = reader.GetDateTime(0);
                                // The value is formatted to text and parsed back under the current
                                // culture, then rounded to two decimals with Math.Round's
                                // round-half-to-even rule, so 3.14159 becomes 3.14. A NULL
                                // ComputedValue becomes an empty string, which double.Parse
                                // rejects with FormatException, so the method returns null.
                                double Value = Math.Round(double.Parse( reader.GetValue(1).ToString()), 2);
                                // The first row read becomes time zero, so the x axis starts at 0;
                                // the query orders by IntervalEndTime, so that is the earliest
                                // sample.
                                if (!startIsSet)
                                { 
                                    start = Timevalue;
                                    startIsSet = true;
                                }

                                // Samples ending at t0, t0 + 15 s and t0 + 30 s give 0, 0.25 and
                                // 0.5 minutes.
                                TimeSpan ts = Timevalue - start;

                                TimeCollection.Add(ts.TotalMinutes);
                                ValueCollection.Add(Value);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return null;
            }
            // Both inner lists are added even when no rows came back, so a caller always gets two
            // entries unless the query failed.
            AllResults.Add(TimeCollection);
            AllResults.Add(ValueCollection);

            return AllResults;
        }


        /// <summary>
        /// Gets all machines available for counter graphing
        /// </summary>
        internal static ArrayList getMachinesInvolved(int runID, string counter)
        {
            // Returns plain machine-name strings, not dictionaries: one per
            // LoadTestSystemUnderTest row for the run, in server order.
            ArrayList collection = new ArrayList();
            try
            {
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    String sql = "SELECT MachineName FROM dbo.LoadTestSystemUnderTest where LoadTestRunId = " + runID;

                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {


                        connection.Open();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                               
                                string Value = reader.GetValue(0).ToString();
                               
                                collection.Add(Value);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return null;
            }

            return collection;
        }
        /// <summary>
        /// get all counters measured by category uasge
        /// </summary>
        internal static ArrayList getValidCounters(int runID)
        {
            // counters and categories are parallel lists, so index i of one pairs with index i of
            // the other. DISTINCT applies to the pair, so one counter name can appear several
            // times under different categories.
            ArrayList AllResults = new ArrayList();
            ArrayList counters = new ArrayList();
            ArrayList categories = new ArrayList();
            try
            {
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    String sql = "SELECT distinct CounterName,CategoryName FROM dbo.LoadTestComputedCounterSummary where LoadTestRunId = " + runID;

                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {


                        connection.Open();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                string Counter = reader.GetValue(0).ToString();
                                string Category = reader.GetValue(1).ToString();
                               
                                counters.Add(Counter);
                                categories.Add(Category);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return null;
            }
            AllResults.Add(counters);
            AllResults.Add(categories);
            return AllResults;
        }

        /// <summary>
        /// detect valid counter categories (objects)
        /// </summary>
        internal static ArrayList getCounterCategories(int runID)
        {
            // One plain string per distinct category name recorded for the run.
            ArrayList collection = new ArrayList();
            try
            {
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    String sql = "SELECT distinct CategoryName FROM dbo.LoadTestComputedCounterSummary where LoadTestRunId = " + runID;

                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {


                        connection.Open();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                string Category = reader.GetValue(0).ToString();

                                collection.Add(Category);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return null;
            }

            return collection;
        }

        /// <summary>
        /// filter counters by category
        /// </summary>
        internal static ArrayList getAllCounters_for_Category(int runID, string CategoryName)
        {
            ArrayList collection = new ArrayList();
           
            try
            {
                using (SqlConnection connection = new SqlConnection(connString))
                {
                    // Lists each counter name seen for the run under the given category. A null
                    // CategoryName binds DBNull, matches no rows and returns an empty list.
                    String sql = "SELECT distinct CounterName FROM dbo.LoadTestComputedCounterSummary where LoadTestRunId = " + runID + " and CategoryName = @CategoryName";

                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {
                        command.Parameters.AddWithValue("@CategoryName", (object)CategoryName ?? DBNull.Value);

                        connection.Open();

                        using (SqlDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                string Counter = reader.GetValue(0).ToString();

                                collection.Add(Counter);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return null;
            }

            return collection;
        }
    }
}
