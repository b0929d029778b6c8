/*
 * Command-line front end: args[0] names the request, later arguments carry the run id and other
 * values, and the answer is written to standard output as a JSON envelope. The DataReaderJson
 * result is spliced in raw as the data value, except for testDbConnection, whose result is wrapped
 * in quotes. A failure prints an error envelope, and the request is retried for up to three
 * attempts.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace LoadTestDbAccessSvc
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                // maxTry counts failed attempts only, so the loop stops after the first success or
                // the third failure. Each failure prints its own error object, so output can hold
                // up to three JSON objects back to back. Every attempt, successful or not, is
                // followed by a 500 ms sleep.
                int maxTry = 0;
                bool successCheck = false;

                while (!successCheck && maxTry < 3)
                {
                    try
                    {
                        // The envelope is written only after the data call returns, so a call that
                        // throws leaves no half-written envelope for that attempt. "success" is
                        // the string "true", not a JSON boolean.
                        string Output = "{\"success\":\"true\",\"request\":\"" + args[0] + "\", \"data\":";
                        switch (args[0])
                        {
                            case "testDbConnection":
                                Console.Write(Output + "\"" + DataReaderJson.testDbConnection() + "\"}");
                                break;
                            case "getAllTestRuns":
                                // Passes the fixed value 50; no further argument is read for this
                                // request.
                                Console.Write(Output + DataReaderJson.getAllTestRuns(50) + "}");
                                break;
                            case "getTestRunInformation":
                                // A missing args[1] throws IndexOutOfRangeException, and
                                // Convert.ToInt32 throws on a non-numeric id. Both land in the
                                // catch and are retried with the same arguments.
                                Console.Write(Output + DataReaderJson.getTestRunInformation(Convert.ToInt32(args[1])) + "}");
                                break;
                            case "getOverallResults":
                                Console.Write(Output + DataReaderJson.getOverallResults(Convert.ToInt32(args[1])) + "}");
                                break;
                            case "getRequestOverallResults":
                                Console.Write(Output + DataReaderJson.getRequestOverallResults(Convert.ToInt32(args[1])) + "}");
                                break;
                            case "getTestOverallResults":
                                Console.Write(Output + DataReaderJson.getTestOverallResults(Convert.ToInt32(args[1])) + "}");
                                break;
                            case "getPageResults":
                                Console.Write(Output + DataReaderJson.getPageResults(Convert.ToInt32(args[1])) + "}");
                                break;
                            case "getPageResultsByTestCase":
                                Console.Write(Output + DataReaderJson.getPageResultsByTestCase(Convert.ToInt32(args[1]), args[2]) + "}");
                                break;
                            case "getTestCaseResults":
                                Console.Write(Output + DataReaderJson.getTestCaseResults(Convert.ToInt32(args[1])) + "}");
                                break;
                            case "getSystemUnderTestResources":
                                Console.Write(Output + DataReaderJson.getSystemUnderTestResources(Convert.ToInt32(args[1])) + "}");
                                break;
                            case "getCounterCategories":
                                Console.Write(Output + DataReaderJson.getCounterCategories(Convert.ToInt32(args[1])) + "}");
                                break;
                            case "getAllCountersForCategory":
                                Console.Write(Output + DataReaderJson.getAllCountersForCategory(Convert.ToInt32(args[1]), args[2]) + "}");
                                break;
                            case "getMachinesInvolved":
                                Console.Write(Output + DataReaderJson.getMachinesInvolved(Convert.ToInt32(args[1])) + "}");
                                break;
                            case "getGraphData":
                                // Needs five arguments: the request name, the run id, then
                                // args[2], args[3] and args[4], passed on as strings in that
                                // order.
                                Console.Write(Output + DataReaderJson.getGraphData(Convert.ToInt32(args[1]), args[2], args[3], args[4]) + "}");
                                break;

                            // An unrecognised request name gets the greeting, marked as success,
                            // and the envelope carries no "request" field.
                            default:
                                Console.Write("{\"success\":\"true\",\"data\":\"Hello from Load Test DB service\"}");
                                break;
                        }
                        successCheck = true;


                    }
                    catch (Exception ex)
                    {
                        // SerializeObject turns the full exception text, stack trace included,
                        // into one quoted and escaped JSON string.
                        Console.Write("{\"success\":\"false\",\"error\":" + JsonConvert.SerializeObject(ex.ToString()) + "}");
                        maxTry++;

                    }
                    // wait
                    System.Threading.Thread.Sleep(500);
                }

            }
            else
            {
                // With no arguments, the same greeting is printed once, with no retry loop or
                // pause.
                Console.Write("{\"success\":\"true\",\"data\":\"Hello from Load Test DB service\"}");
            }
        }
    }
}
