/*
 * Drives perfmon CSV import and export the way the window does, against runs in Perfmon.sql and
 * Runs.sql. WriteCsv builds a perfmon CSV whose sample times are offsets from RunStart. Import
 * reads the run's machines before handing the file to PerfmonImportClass. Rows and WebSamples turn
 * the resulting tables into text for one-line asserts. The tests cover samples clipped to the run
 * window, the CPU figure a later core info update takes from imported samples, each refusal
 * message with its log entry, and export from one run followed by import into another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using NorvoTro.SqlTools;
using ReportingEngine;
using Xunit;

namespace IxbeRia.Tests
{
    /// <summary>
    /// Perfmon import, export and the window's perfmon queries on runs 21 and 22 of
    /// Perfmon.sql: 20 intervals of 15 s from 10:00:00, run 21 holding counters of CTRL1.
    /// </summary>
    public class PerfmonTests
    {
        /// <summary>
        /// CSV sample times are offsets in seconds from RunStart.
        /// </summary>
        static readonly DateTime RunStart = new DateTime(2026, 1, 5, 10, 0, 0);
        // The processor instance holds a comma, as perfmon writes it
        static readonly string[] Web1 = { @"\\WEB1\Processor Information(0,_Total)\% Processor Time", @"\\WEB1\Memory\Available MBytes" };

        // A perfmon CSV: the PDH header, then a row a sample time with value i + 100 * k for counter k
        static string WriteCsv(int firstOffset, int step, int samples, params string[] counters)
        {
            // The first header cell is the PDH time-zone field, and each counter path becomes a
            // quoted column name.
            var lines = new List<string> { "\"(PDH-CSV 4.0) (Coordinated Universal Time)(0)\",\"" + string.Join("\",\"", counters) + "\"" };
            // With firstOffset -15 and step 15, sample 0 falls 15 s before RunStart and sample 1
            // falls exactly on it.
            for (int i = 0; i < samples; i++)
                lines.Add("\"" + RunStart.AddSeconds(firstOffset + i * step).ToString("MM/dd/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture) + "\","
                    + string.Join(",", counters.Select((c, k) => "\"" + (i + 100 * k) + "\"")));
            // GetTempFileName creates an empty file with a unique name, which WriteAllLines then
            // overwrites.
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, lines);
            return file;
        }

        // As MainWindow.ImportPerfmonCounters: the machines the run holds, then the import
        static string Import(TSL_ReportingEngine re, int runId, string file)
        {
            List<string> listOfMachines;
            // The machine list comes from the counter categories the run already holds; it is
            // passed to the importer together with the engine's connection and timeouts.
            new TalkToSql(re.sqlConn).ExecuteReaderStringList($"SELECT DISTINCT MachineName FROM LoadTestPerformanceCounterCategory WHERE LoadTestRunId = {runId}", out listOfMachines, "");
            return new PerfmonImportClass(runId, re.sqlConn, re.connTimeout, re.cmdTimeout, listOfMachines).PerformTheImport(file);
        }

        static string Rows(TSL_ReportingEngine re, string sql)
        {
            DataTable t;
            new TalkToSql(re.sqlConn).ExecuteReaderTable(sql, out t);
            // Values in a row are joined by spaces and rows by "|", so a whole result compares as
            // one string.
            return string.Join("|", t.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
        }

        /// <summary>
        /// Groups WEB1's samples per counter instance, giving the count, the first and last
        /// interval id, and the sum of the values.
        /// </summary>
        static string WebSamples(TSL_ReportingEngine re, int runId) => Rows(re, $@"
SELECT c.CategoryName, p.CounterName, i.InstanceName, COUNT(*), MIN(s.TestRunIntervalId), MAX(s.TestRunIntervalId), SUM(s.ComputedValue)
FROM LoadTestPerformanceCounterSample AS s
INNER JOIN LoadTestPerformanceCounterInstance AS i ON i.LoadTestRunId = s.LoadTestRunId AND i.InstanceId = s.InstanceId
INNER JOIN LoadTestPerformanceCounter AS p ON p.LoadTestRunId = i.LoadTestRunId AND p.CounterId = i.CounterId
INNER JOIN LoadTestPerformanceCounterCategory AS c ON c.LoadTestRunId = p.LoadTestRunId AND c.CounterCategoryId = p.CounterCategoryId
WHERE s.LoadTestRunId = {runId} AND c.MachineName = 'WEB1' GROUP BY c.CategoryName, p.CounterName, i.InstanceName ORDER BY c.CategoryName");

        static string LastLog(TSL_ReportingEngine re, int runId) =>
            Rows(re, $"SELECT ChangeTypeId, LogComment FROM TSL_DbChangeLogs WHERE LoadTestRunId = {runId}");

        [Fact]
        public void ImportAddsTheSamplesInsideTheRunWindow()
        {
            var re = ReportingDatabase.Create("Perfmon.sql");
            // 09:59:45 to 10:05:15: the 19 samples from 10:00:15 to 10:04:45 lie inside the run
            string result = Import(re, 21, WriteCsv(-15, 15, 23, Web1));

            Assert.Equal("Added 2 unique counter instance sets of data: Starting CategoryId=3 Starting CounterId=4 Starting InstanceId=5", result);
            // The first counter holds i for samples 2 to 20, which sum to 209; the second adds 100
            // to each, so 209 + 19 * 100 = 2109. The 19 samples take interval ids 1 to 19, and
            // Memory sorts before Processor.
            Assert.Equal("Memory Available MBytes systemdiagnosticsperfcounterlibsingleinstance 19 1 19 2109|"
                + "Processor Information % Processor Time 0,_Total 19 1 19 209", WebSamples(re, 21));
            // The result message is logged under change type 1 for the run.
            Assert.Equal("1 " + result, LastLog(re, 21));
            // The staging table is left empty after the import.
            Assert.Equal("0", Rows(re, "SELECT COUNT(*) FROM TSL_StagingTableForPerfmonImports"));
        }

        [Fact]
        public void ImportedProcessorTimeIsTheMachinesAverageCpuOfTheRun()
        {
            // Run 1 of Runs.sql: 24 intervals of 10 s from 2026-03-02 10:00:00, whose perfmon machines are read
            var re = ReportingDatabase.Create();
            // runStart is run 1's start in seconds after RunStart, so WriteCsv's offsets can be
            // measured from run 1.
            int runStart = (int)(new DateTime(2026, 3, 2, 10, 0, 0) - RunStart).TotalSeconds;
            Import(re, 1, WriteCsv(runStart - 10, 10, 27, @"\\CACHE-1\Processor(_Total)\% Processor Time"));
            // The samples inside the run hold values 2 to 24, averaging (2 + 24) / 2 = 13. The
            // core info is refreshed and reloaded after the import so the report reads the new
            // samples.
            re.UpdateTheCoreInfoTables();
            re.GetAllCoreLoadTestInfo();

            // The samples inside the run are 2 to 24
            Assert.Equal(13.0, re.GetSummaryTimingResultsForReportAsTable(1).Rows[0]["CACHE-1:CPU"]);
        }

        /// <summary>
        /// The three refusals are a 10 s step against the run's 15 s sample rate, a file shifted
        /// 86400 s past the run, and a counter of CTRL1, whose counters the run already holds.
        /// </summary>
        [Theory]
        [InlineData(-15, 10, @"\\WEB1\Memory\Available MBytes", "Sample Rate of data file was incorrect. Please rebuild CSV file.\r\nTestRunSampleRate = 15; CSVSampleRate = 10")]
        [InlineData(86400, 15, @"\\WEB1\Memory\Available MBytes", "No data added since the sample times for data (01/06/2026 10:00:00.000 to 01/06/2026 10:05:30.000) was outside the range of the test times")]
        [InlineData(-15, 15, @"\\CTRL1\Memory\Available MBytes", "No data added since the counters in the CSV file had already been added")]
        public void ImportRefusesAFileItCannotAdd(int firstOffset, int step, string counter, string message)
        {
            var re = ReportingDatabase.Create("Perfmon.sql");
            Assert.Equal(message, Import(re, 21, WriteCsv(firstOffset, step, 23, counter)));
            Assert.Equal("1 " + message, LastLog(re, 21));
            // The run still has its 80 samples, so a refused file writes nothing, yet the refusal
            // is logged.
            Assert.Equal("80", Rows(re, "SELECT COUNT(*) FROM LoadTestPerformanceCounterSample WHERE LoadTestRunId = 21"));
        }

        [Fact]
        public void ImportReportsAFailedCopyOfTheCounterDetails()
        {
            var re = ReportingDatabase.Create("Perfmon.sql");
            // Without the staging table the copy fails, and Import returns the copy's error text
            // instead of throwing.
            new TalkToSql(re.sqlConn).ExecuteNoReturn("DROP TABLE TSL_StagingTableForPerfmonImports");
            Assert.Equal("Cannot access destination table 'TSL_StagingTableForPerfmonImports'.", Import(re, 21, WriteCsv(-15, 15, 23, Web1)));
        }

        [Fact]
        public void ImportOfAFileThatIsNotAPerfmonCsvThrows()
        {
            var re = ReportingDatabase.Create("Perfmon.sql");
            string file = Path.GetTempFileName();
            // A file without the PDH header throws InvalidDataException instead of returning a
            // message.
            File.WriteAllText(file, "Time,Value\r\n10:00:15,1\r\n");
            Assert.Throws<InvalidDataException>(() => Import(re, 21, file));
        }

        [Fact]
        public void ExportedCountersImportIntoAnotherRun()
        {
            var re = ReportingDatabase.Create("Perfmon.sql");
            Import(re, 21, WriteCsv(-15, 15, 23, Web1));
            // The export writes WEB1's counters from run 21 into a file under the temp folder and
            // returns its path, and that file is then imported into run 22.
            string file = new PerfmonExportClass(re.sqlConn, re.connTimeout, re.cmdTimeout)
                .ExportPerfmonCounters("WEB1", 21, Path.GetTempPath(), re.sqlConn);

            // Apart from the interval range, run 22 must match run 21, so the export keeps the
            // counter names, instances and values.
            Assert.StartsWith("Added 2 unique counter instance sets of data", Import(re, 22, file));
            // The file's first sample now lies inside the run, so its interval is looked up: 2 to 20
            Assert.Equal(WebSamples(re, 21).Replace(" 1 19 ", " 2 20 "), WebSamples(re, 22));
        }

        [Fact]
        public void PerfmonCountsAndCounterTreeAsTheWindowQueriesThem()
        {
            var re = ReportingDatabase.Create("Perfmon.sql");
            // The counts come back in no fixed order, so the name and count lines are sorted
            // before comparing.
            Assert.Equal("Category Count 2|Counter Count 3|Instance Count 4|Sample Count 80",
                string.Join("|", Rows(re, string.Format(TSL_ReportingEngine.Sql_GETPERFMONCOUNTSFORRUN, 21)).Split('|').OrderBy(s => s)));

            // BuildInitialLoadTestTreeViewItems and BuildInitialComputerTreeViewItems
            Assert.Equal("1 LoadTest:Test", Rows(re, "SELECT CounterCategoryId, CategoryName FROM LoadTestPerformanceCounterCategory WHERE LoadTestRunId = 21 AND CategoryName LIKE 'LoadTest:%'"));
            // Before any import, run 21 holds counters of CTRL1 only.
            Assert.Equal("CTRL1", Rows(re, "SELECT DISTINCT MachineName FROM LoadTestPerformanceCounterCategory WHERE LoadTestRunId = 21"));
            // HandleComputerNodeExpanded levels 0, 1 and 2 (HandleLoadTestNodeExpanded runs the last two); ids are read as int
            Assert.Equal("1 LoadTest:Test|2 Processor", Nodes(re, "SELECT CounterCategoryId, CategoryName FROM LoadTestPerformanceCounterCategory WHERE LoadTestRunId = 21 AND MachineName = 'CTRL1' ORDER BY CategoryName ASC"));
            Assert.Equal("2 % Processor Time|3 % User Time", Nodes(re, "SELECT CounterId, CounterName FROM dbo.LoadTestPerformanceCounter WHERE LoadTestRunId = 21 AND CounterCategoryId = 2 ORDER BY CounterName ASC"));
            Assert.Equal("2 0|3 1", Nodes(re, "SELECT InstanceId, InstanceName FROM dbo.LoadTestPerformanceCounterInstance WHERE LoadTestRunId = 21 AND CounterID = 2 ORDER BY InstanceName ASC"));
        }

        static string Nodes(TSL_ReportingEngine re, string sql)
        {
            DataTable t;
            new TalkToSql(re.sqlConn).ExecuteReaderTable(sql, out t);
            // Unboxing with (int) throws InvalidCastException for any other id type, so these
            // asserts also check the column type.
            return string.Join("|", t.Rows.Cast<DataRow>().Select(r => (int)r[0] + " " + r[1]));
        }
    }
}
