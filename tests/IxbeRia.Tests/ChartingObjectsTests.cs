/*
 * Runs the report's own SQL texts and the shipped charting-objects file against test databases
 * from ReportingDatabase.Create and checks the rows and samples that come back. Queries go through
 * Query, imported from TablesTests, with the engine, a format text and its arguments. Series wraps
 * a result as a TSL_ChartingDataSeries so the charting getters can read it. The chart-object test
 * walks the file's sections in the report's order to gather rows, then fetches each row's samples.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using NorvoTro.SqlTools;
using ReportingEngine;
using Xunit;
using static IxbeRia.Tests.TablesTests;

namespace IxbeRia.Tests
{
    /// <summary>
    /// The report's chart series on run 11 of Results.sql and the shipped DefaultChartingObjects.xml;
    /// the scorecard sets on run 1 of Runs.sql.
    /// </summary>
    public class ChartingObjectsTests
    {
        // The window's scorecard texts.
        private const string ScoreCardCpuChart = @"
SELECT 
	LoadTestRunId
	,CAST(AVG([{0}]) AS Decimal(15,2)) AS [{0}]
FROM TSL_ScoreCardMachineCPU 
WHERE LoadTestRunId IN ({1})
AND MachineName LIKE '{2}'
GROUP BY LoadTestRunId ORDER BY LoadTestRunId ASC
";
        /// <summary>
        /// {0} is placed as a column list and {1} as the run ids inside IN (...).
        /// </summary>
        private const string ScoreCardThroughputChart = @"
SELECT
	LoadTestRunId,
	{0}  
FROM TSL_LoadTestCoreInfo
WHERE LoadTestRunId IN ({1})
ORDER BY LoadTestRunId ASC
";
        /// <summary>
        /// {0} is the run-id list and {1} a LIKE pattern for MachineName, so a machine attribute
        /// may use % and _ wildcards.
        /// </summary>
        private const string ScoreCardMemoryTable = @"
SELECT 
    [LoadTestRunId]
	,CAST(AVG([Min]) AS Decimal(15,2)) AS [Min]
	,CAST(AVG([Avg]) AS Decimal(15,2)) AS [Avg]
	,CAST(AVG([Max]) AS Decimal(15,2)) AS [Max]
FROM TSL_ScoreCardMachineAvailableMB
WHERE LoadTestRunId IN ({0})
AND MachineName LIKE '{1}'
GROUP BY LoadTestRunId
ORDER BY LoadTestRunId ASC
";
        /// <summary>
        /// {3} is not quoted in MachineName = {3}, so the machineList value placed there must carry
        /// its own quotes.
        /// </summary>
        private const string ScoreCardGraph = @"SELECT LoadTestRunId, InstanceId FROM MTSL_View_PerfmonInstanceNamesAndIds
  WHERE CategoryName = '{0}' AND CounterName = '{1}' AND Instance = '{2}'
  AND MachineName = {3} AND LoadTestRunId IN ({4})";

        /// <summary>
        /// The file is read from the Charting folder of the test output directory, so the build
        /// must copy it there.
        /// </summary>
        private static readonly string ChartObjectFile = Path.Combine(AppContext.BaseDirectory, "Charting", "DefaultChartingObjects.xml");

        private static TSL_ChartingDataSeries Series(TSL_ReportingEngine engine, string format, params object[] args)
        {
            return new TSL_ChartingDataSeries { testIntervalValues = Query(engine, format, args) };
        }

        /// <summary>
        /// Takes the first element with the section's tag and yields only its element children,
        /// passing over comments and text between entries.
        /// </summary>
        private static IEnumerable<XmlElement> Entries(XmlDocument doc, string section)
        {
            return doc.GetElementsByTagName(section)[0].ChildNodes.OfType<XmlElement>();
        }

        [Fact]
        public void CoreChartSeriesAreTheLoadTestCountersOfEachRow()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create("Results.sql");
            DataTable tests = Query(engine, TSL_ReportingEngine.Sql_SUMMARY_TESTRESULTS, 11, "NULL", "NULL", "NULL", 0, 1, 0, 20);
            DataTable transactions = Query(engine, TSL_ReportingEngine.Sql_SUMMARY_TRANSACTIONRESULTS, 11, "NULL", "NULL", "NULL", 0, 1, 0, 20);
            DataTable pages = Query(engine, TSL_ReportingEngine.Sql_SUMMARY_PAGERESULTS, 11, "NULL", "NULL", "NULL", 0, 1, 0, 20);

            TSL_ChartingDataSeries login = Series(engine, TSL_ReportingEngine.Sql_GETPERFMON_TESTCASESAMPLES, 11, tests.Rows[0]["TestNameWithId"]);
            // Login has 24 samples: the k-th has value 0.5·k and key 5·k, from 0.5 at key 5 up to
            // 12 at key 120.
            Assert.Equal(Enumerable.Range(1, 24).Select(k => k * 0.5), login.GetTestIntervalValuesForCharting());
            Assert.Equal(Enumerable.Range(1, 24).Select(k => k * 5), login.GetTestIntervalKeysForCharting());
            // Browse has no counter instance of its own.
            Assert.Empty(Series(engine, TSL_ReportingEngine.Sql_GETPERFMON_TESTCASESAMPLES, 11, tests.Rows[1]["TestNameWithId"]).GetTestIntervalValuesForCharting());
            Assert.Equal(24, Series(engine, TSL_ReportingEngine.Sql_GETPERFMON_TRANSACTIONSAMPLES, 11, transactions.Rows[0]["TransactionNameWithId"]).GetTestIntervalKeysForCharting().Count);
            // Both tests request the home page; the counter instance belongs to Login's request (id 1).
            Assert.Equal(new[] { 0, 24 }, pages.Rows.Cast<DataRow>().Take(2).Select(r =>
                Series(engine, TSL_ReportingEngine.Sql_GETPERFMON_PAGESAMPLES, 11, r["Name"], r["Id"]).GetTestIntervalValuesForCharting().Count));
        }

        [Fact]
        public void ShippedChartObjectsFindTheirInstancesAndSeries()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create("Results.sql");
            XmlDocument doc = new XmlDocument();
            doc.Load(ChartObjectFile);
            Dictionary<string, string> aliases = Entries(doc, "DefaultAliasSet").ToDictionary(a => a.GetAttribute("name"), a => a.GetAttribute("machineList"));

            // As GetChartObjectsFromXmlFile queries them: key metrics, SUT, rig, then combo counters.
            List<DataRow> rows = new List<DataRow>();
            // Arguments fill the SQL in this order: chart name, fixedscale, run 11, category,
            // counter, instance and machine list; key-metric and combo charts pass null machines,
            // while SUT and rig charts pass their alias's list.
            Action<string, string, XmlElement, string> add = (sql, name, c, machines) => rows.AddRange(Query(engine, sql, name, c.GetAttribute("fixedscale"), 11,
                c.GetAttribute("category"), c.GetAttribute("counter"), c.GetAttribute("instance"), machines).Rows.Cast<DataRow>());
            foreach (XmlElement c in Entries(doc, "KeyMetricsCounters"))
                add(TSL_ReportingEngine.Sql_GETKEYMETRICCHARTOBJECT_INSTANCEIDS, c.GetAttribute("name"), c, null);
            foreach (XmlElement c in Entries(doc, "SutCounters"))
                add(TSL_ReportingEngine.Sql_GETSUTMACHINECHARTOBJECT_INSTANCEIDS, c.GetAttribute("name"), c, aliases[c.GetAttribute("machineList")]);
            foreach (XmlElement c in Entries(doc, "TestRigCounters"))
                add(TSL_ReportingEngine.Sql_GETRIGMACHINECHARTOBJECT_INSTANCEIDS, c.GetAttribute("name"), c, aliases[c.GetAttribute("machineList")]);
            // Each combo child is queried under its set's name, so its rows carry that name, as
            // the last three expected entries show.
            foreach (XmlElement set in Entries(doc, "ComboChartSets"))
                foreach (XmlElement c in set.ChildNodes)
                    add(TSL_ReportingEngine.Sql_GETCOMBOMACHINECHARTOBJECT_INSTANCEIDS, set.GetAttribute("name"), c, null);

            Assert.Equal(new[] { "Average Test Time", "Average Transaction Time", "Average Page Time", "User Load", "Web Server CPU - SUT",
                "Test Rig CPU - Rig", "CPU and User Load", "CPU and User Load", "CPU and User Load" }, rows.Select(r => r["ChartName"]));
            // Row 4 is the SUT chart, whose series name is a perfmon path built from machine,
            // category, instance and counter.
            Assert.Equal(@"\\WEB1\Processor(_Total)\% Processor Time", rows[4]["SeriesName"]);
            // AddChartObjectsToSeriesSets: each row's samples by its run and instance ids.
            List<List<double>> series = rows.Select(r => Series(engine, TSL_ReportingEngine.Sql_GETPERFMONCOUNTERSERIES,
                (int)r["LoadTestRunId"], (int)r["InstanceId"]).GetTestIntervalValuesForCharting()).ToList();
            // Every row, whatever its section, has the full 24 samples of run 11.
            Assert.All(series, s => Assert.Equal(24, s.Count));
            // Row 4 reads 20 for the first twelve samples and 40 for the last twelve.
            Assert.Equal(Enumerable.Repeat(20.0, 12).Concat(Enumerable.Repeat(40.0, 12)), series[4]);
        }

        [Fact]
        public void ShippedScoreCardSetsFindTheirCoreInfoValues()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create();
            // Logged without timing details, as Visual Studio logs by default
            new TalkToSql(engine.sqlConn).ExecuteNoReturn("DELETE FROM LoadTestTestDetail WHERE LoadTestRunId = 1");
            // The detail rows must be gone before UpdateTheCoreInfoTables runs, so the core info
            // tables are built without them; the expected values show they can still be computed.
            engine.UpdateTheCoreInfoTables();
            XmlDocument doc = new XmlDocument();
            doc.Load(ChartObjectFile);

            List<object> values = new List<object>();
            foreach (XmlElement set in Entries(doc, "ScoreCardChartSets"))
            {
                foreach (XmlElement c in set.ChildNodes)
                {
                    string type = c.GetAttribute("type");
                    // The child's type picks the text: ScoreCardColumnCounter gets the CPU query,
                    // ScoreCardLineCounter the throughput query, and any other type the memory
                    // table.
                    DataTable t = type == "ScoreCardColumnCounter" ? Query(engine, ScoreCardCpuChart, c.GetAttribute("columnToPlot"), "1", c.GetAttribute("machine"))
                        : type == "ScoreCardLineCounter" ? Query(engine, ScoreCardThroughputChart, c.GetAttribute("columnToPlot"), "1")
                        : Query(engine, ScoreCardMemoryTable, "1", c.GetAttribute("machine"));
                    values.Add(Convert.ToDouble(t.Rows[0][1]));
                }
            }
            // WEB1's average CPU, tests a second, WEB1's least available memory.
            Assert.Equal(new object[] { 40.0, 0.02, 1000.0 }, values);
            // Single fails the test unless the file holds exactly one graph set.
            XmlElement graph = Entries(doc, "ScoreCardGraphSets").Single();
            // The graph's attributes fill the first four placeholders in order and run 1 the
            // fifth; exactly one row, with instance id 15, must come back.
            Assert.Equal(new object[] { 15 }, Column(Query(engine, ScoreCardGraph, graph.GetAttribute("category"), graph.GetAttribute("counter"),
                graph.GetAttribute("instance"), graph.GetAttribute("machineList"), "1"), "InstanceId"));
        }
    }
}
