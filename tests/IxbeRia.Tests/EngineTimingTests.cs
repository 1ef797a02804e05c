/*
 * Checks the engine's summary timing figures and how it finds constant-load steps. Summary results
 * come from the detailed timing data by default, or from perfmon counters when asked. They carry
 * one CPU column per perfmon machine and type each scorecard column as int or double. The
 * constant-load intervals of run 1's step load are returned either as a list or as rows appended
 * to a table the caller builds. They are written to the database only once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NorvoTro.SqlTools;
using ReportingEngine;
using Xunit;

namespace IxbeRia.Tests
{
    public class EngineTimingTests
    {
        [Fact]
        public void SummaryTimingResultsComeFromDetailsOrPerfmonWithCpuPerMachine()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create();
            engine.UpdateTheCoreInfoTables();
            engine.GetAllCoreLoadTestInfo();

            DataTable detail = engine.GetSummaryTimingResultsForReportAsTable(1);
            DataTable perfmon = engine.GetSummaryTimingResultsForReportAsTable(1, true);
            Dictionary<string, string> aborted = engine.GetSummaryTimingResultsForReport(2, false);
            DataTable summary = engine.NEW_GetSummaryTimingResultsForReportAsTable(1);

            Assert.Equal(new object[] { 1, "WebLoad", 240, 20, 4, 3, 1, 5.0, 2, 4.0, 3, 3.0, 40.0, 25.0 }, Values(detail, "RunId", "TestName",
                "Duration", "MaxUserLoad", "TotalTests", "PassedTests", "FailedTests", "AvgTestTime", "TotalTransactions",
                "AvgTransactionTime", "TotalPages", "AvgPageTime", "WEB1:CPU", "SQL1:CPU"));
            // Tests per second is total tests over duration, 4 / 240. It is compared to twelve
            // decimal places because the double is not exact.
            Assert.Equal(4 / 240.0, (double)detail.Rows[0]["TestsPerSec"], 12);
            // The perfmon source gives other figures than the detail source for the same run, for
            // example an average test time of 5.25 instead of 5.0.
            Assert.Equal(new object[] { 4, 5.25, 0.02, 4.25, 3.5, 0.0125 }, Values(perfmon, "TotalTests", "AvgTestTime", "TestsPerSec",
                "AvgTransactionTime", "AvgPageTime", "PagesPerSec"));
            // The dictionary form turns numbers into text, and a value the run lacks, here the
            // page total of aborted run 2, becomes an empty string.
            Assert.Equal(new[] { "7", "1.5", "5", "" }, new[] { aborted["TotalTests"], aborted["AvgTestTime"], aborted["MaxUserLoad"], aborted["TotalPages"] });
            foreach (ScoreCardItem item in engine.ScoreCardItems)
            {
                // Each scorecard item becomes a column typed by its DataType: int for "int",
                // double for anything else.
                Assert.Equal(item.DataType == "int" ? typeof(int) : typeof(double), detail.Columns[item.Name].DataType);
            }
            Assert.Equal(new object[] { "WebLoad", 10, true, false }, Values(summary, "LoadTestName", "SampleInterval",
                "FLAG_ContainsStepLoadProfile", "FLAG_LoadTestParsingFailed"));
        }

        private static object[] Values(DataTable table, params string[] columns)
        {
            return Array.ConvertAll(columns, c => table.Rows[0][c]);
        }

        [Fact]
        public void ConstantLoadIntervalsOfAStepLoadAreFoundAndWrittenOnce()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create();
            List<int[]> intervals;
            DataTable table = new DataTable();
            // The caller must create all five int columns; GetConstantLoadIntervals only appends
            // rows to the table it gets by ref.
            foreach (string column in new[] { "LoadTestRunId", "StartOffset", "EndOffset", "UserLoad", "NumberOfDataPoints" })
            {
                table.Columns.Add(column, typeof(int));
            }

            engine.GetConstantLoadIntervals(out intervals, 1);
            engine.GetConstantLoadIntervals(ref table, 1);
            engine.UpdateTheCoreInfoTables();
            string added = engine.AddConstantLoadIntervals();

            // Each interval is start offset, end offset, user load and data point count: the steps
            // of 10 and 20 users span 10 to 120 s and 130 to 240 s, with 12 points each.
            Assert.Equal(new[] { new[] { 10, 120, 10, 12 }, new[] { 130, 240, 20, 12 } }, intervals);
            Assert.Equal(new object[] { 1, 130, 240, 20, 12 }, table.Rows[1].ItemArray);
            // When it writes data, AddConstantLoadIntervals returns a timing message.
            Assert.EndsWith("seconds writing data", added);
            DataTable stored;
            new TalkToSql(engine.sqlConn).ExecuteReaderTable("SELECT * FROM TSL_LoadTestIntervals ORDER BY StartOffset", out stored);
            Assert.Equal(2, stored.Rows.Count);
            Assert.Equal(table.Rows[0].ItemArray, stored.Rows[0].ItemArray);
            // A second call finds the intervals already stored and adds nothing, so each interval
            // is written once.
            Assert.Equal("No Data Added from ConstantIntervals", engine.AddConstantLoadIntervals());
        }
    }
}
