/*
 * Checks how the engine reads runs back. GetAllCoreLoadTestInfo builds one LoadTestCoreInfo per
 * parsed run from the stored load test XML and the core info row. GetLoadTestXML and
 * SaveLoadTestXML must hand back that XML unchanged. The window's run-list queries must list the
 * finished runs. LoadedEngine fills the core info tables before loading the runs, because each
 * run's scorecard row is read from those tables.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using NorvoTro.SqlTools;
using ReportingEngine;
using Xunit;

namespace IxbeRia.Tests
{
    public class EngineRunInfoTests
    {
        private static TSL_ReportingEngine LoadedEngine()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create();
            engine.UpdateTheCoreInfoTables();
            engine.GetAllCoreLoadTestInfo();
            return engine;
        }

        [Fact]
        public void GetAllCoreLoadTestInfoLoadsEachParsedRun()
        {
            TSL_ReportingEngine engine = LoadedEngine();

            // Only runs 1 and 2 are loaded; run 3 shows in the grid below with ParsingFailed set,
            // because it has no load test.
            Assert.Equal(new[] { 1, 2 }, engine.listOfRuns.Keys.OrderBy(k => k));
            LoadTestCoreInfo web = engine.listOfRuns[1];
            Assert.Equal(new object[] { "WebLoad", "Step load of the web shop", new DateTime(2026, 3, 2, 10, 0, 0), 240, "Run Settings1", "CTRL1", "Completed", 10 },
                new object[] { web.LoadTestName, web.description, web.startTime, web.duration, web.runSettingsUsed, web.controllerName, web.outcome, web.sampleRate });
            // resultTypes is a flags value combining what the run stores; run 2 carries only the
            // local-run and aborted flags.
            Assert.Equal(ResultTypesStoredInLoadTest.ContainsPages | ResultTypesStoredInLoadTest.ContainsTransactions
                | ResultTypesStoredInLoadTest.ContainsDetailedTimingInfo | ResultTypesStoredInLoadTest.ContainsAnalysisNotes
                | ResultTypesStoredInLoadTest.ContainsStepLoad, web.resultTypes);
            Assert.Equal(ResultTypesStoredInLoadTest.IsLocalRun | ResultTypesStoredInLoadTest.TestAborted, engine.listOfRuns[2].resultTypes);
            Assert.Equal("AllIndividualDetails", web.runConfiguration["TimingDetailsStorage"]);
            Assert.Equal(new[] { "WEB1", "SQL1" }, web.sutMachines);
            Assert.Equal(new[] { "Browse", "Checkout" }, web.scenarios.Keys);
            Assert.Equal("NormalDistribution", web.scenarios["Browse"]["ThinkPattern"]);
            // LoadProfile is a flattened list of quoted key=value pairs, and every pair, the last
            // one included, is followed by a comma and a space.
            Assert.Equal("\"Pattern\"=\"Step\", \"InitialUsers\"=\"10\", \"MaxUsers\"=\"20\", \"StepUsers\"=\"10\", \"StepDuration\"=\"120\", ",
                web.scenarios["Browse"]["LoadProfile"]);
            // The test mix text keeps the percentage prefix, the tabs and the semicolon between
            // names exactly as the engine builds it.
            Assert.Equal("[100%]\tCheckoutTest;Initialize Test\tLoginTest", web.scenarios["Checkout"]["TestMix"]);
            Assert.Equal(new[] { "AGENT1", "AGENT2" }, web.agents);
            Assert.Empty(engine.listOfRuns[2].agents);
            // perfmonMachines is sorted before comparing, so its order is not asserted.
            Assert.Equal(new[] { "SQL1", "WEB1" }, web.perfmonMachines.OrderBy(m => m));
            // The leading space is kept, so the notes are not trimmed.
            Assert.Equal(" Slow checkout", web.analysisNotes);
            Assert.Equal(4, web.scorecardItems.Rows[0]["TotalTests"]);
        }

        [Fact]
        public void GetLoadTestXmlAndSaveLoadTestXmlGiveBackTheStoredXml()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create();
            // Only runId is set here; GetLoadTestXML fills in the XML text and the scenarios on
            // this same object through ref.
            LoadTestCoreInfo info = new LoadTestCoreInfo { runId = 1 };

            engine.GetLoadTestXML("1", ref info);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".loadtest");
            // SaveLoadTestXML writes run 2, a different run, to a unique temp file and returns the
            // path followed by " Saved Successfully".
            Assert.Equal(file + " Saved Successfully", engine.SaveLoadTestXML(2, file));

            // Both sides are reparsed through XmlDocument, so the comparison checks XML content
            // rather than exact bytes.
            Assert.Equal(StoredXml(engine, 1), info.loadTestRunXmlAsString);
            Assert.Equal(new[] { "Browse", "Checkout" }, info.scenarios.Keys);
            XmlDocument saved = new XmlDocument();
            saved.Load(file);
            // The file is deleted before the last assert, so it is removed even when that
            // comparison fails.
            File.Delete(file);
            Assert.Equal(StoredXml(engine, 2), saved.OuterXml);
        }

        private static string StoredXml(TSL_ReportingEngine engine, int runId)
        {
            object blob;
            // The LoadTest column holds the XML as bytes; the byte[] cast only works for a run
            // that has stored XML, such as runs 1 and 2.
            new TalkToSql(engine.sqlConn).ExecuteScalarSystemObject("SELECT LoadTest FROM LoadTestRun WHERE LoadTestRunId = " + runId, out blob);
            XmlDocument doc = new XmlDocument();
            doc.Load(new MemoryStream((byte[])blob));
            return doc.OuterXml;
        }

        [Fact]
        public void WindowRunListsShowTheFinishedRuns()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create();
            TalkToSql tts = new TalkToSql(engine.sqlConn);
            DataTable all, filtered, day;
            DateTime march3 = new DateTime(2026, 3, 3);

            tts.ExecuteReaderTable(TSL_ReportingEngine.Sql_GETRUNSFORDATAGRID, out all);
            tts.ExecuteReaderTable(string.Format(TSL_ReportingEngine.Sql_GETFILTEREDRUNLIST, "LoadTestName", "LIKE", "Web%"), out filtered);
            // The daily list takes text start and end times built from the current culture's short
            // date, so together they span that one day.
            tts.ExecuteReaderTable(string.Format(TSL_ReportingEngine.Sql_DAILYSTATUSRUNLIST,
                march3.ToShortDateString() + " 00:00:00", march3.ToShortDateString() + " 23:59:59"), out day);

            Assert.Equal(new[] { "Run #", "LoadTestName", "StartTime", "RunDuration", "Description", "ParsingFailed" },
                all.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { 3, "NoXml", new DateTime(2026, 3, 3, 15, 0, 0), 60, "Run without its load test", true }, all.Rows[0].ItemArray);
            // Runs come back in the order 3, 2, 1.
            Assert.Equal(new object[] { 3, 2, 1 }, all.Rows.Cast<DataRow>().Select(r => r[0]));
            // The LIKE filter on LoadTestName with "Web%" keeps only run 1, WebLoad.
            Assert.Equal(new object[] { 1 }, filtered.Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.Equal(all.Columns.Cast<DataColumn>().Select(c => c.ColumnName), day.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // The daily list uses the same columns as the full grid and holds only runs 3 and 2.
            Assert.Equal(new object[] { 3, 2 }, day.Rows.Cast<DataRow>().Select(r => r[0]));
        }
    }
}
