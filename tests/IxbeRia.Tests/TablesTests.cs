/*
 * Runs the engine's timing SQL texts, and the window's own procedure calls, against run 11 of
 * Results.sql. Each text is formatted with its arguments and read back as a DataTable, and the
 * rows are compared with values worked out from the seeded samples. Login passed in 2, 4 and 6
 * seconds and Browse in 1 and 3, and these numbers recur through the expected averages. Each test
 * builds its own database, so no test depends on another's data.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NorvoTro.SqlTools;
using ReportingEngine;
using Xunit;

namespace IxbeRia.Tests
{
    /// <summary>
    /// The window's timing tables on run 11 of Results.sql, through the SQL texts it formats with the
    /// arguments it passes (filter text, then NULL offsets or an interval, include failed, order by
    /// average time, include warm-up, number of rows).
    /// </summary>
    public class TablesTests
    {
        // The window's own texts where the engine has none.
        private const string ErrorSummary = "EXEC VSLT_prc_ErrorSummary @RunId = {0},\t@NumberOfRows = {1}";
        /// <summary>
        /// The interval procedures take a name filter, a start and end offset in seconds, and a row
        /// limit.
        /// </summary>
        private const string IntervalTests = "EXEC VSLT_prc_Interval_TestResults @RunId = {0}, @NameFilter = '{1}', @StartOffset = {2}, @EndOffset = {3}, @NumberOfRows = {4}";
        private const string IntervalTransactions = "EXEC VSLT_prc_Interval_TransactionResults @RunId = {0}, @NameFilter = '{1}', @StartOffset = {2}, @EndOffset = {3}, @NumberOfRows = {4}";
        private const string IntervalPages = "EXEC VSLT_prc_Interval_PageResults @RunId = {0}, @NameFilter = '{1}', @StartOffset = {2}, @EndOffset = {3}, @NumberOfRows = {4}";
        /// <summary>
        /// The counter text has no row limit and filters by category, counter and instance. A
        /// machine filter can be appended as a seventh argument.
        /// </summary>
        private const string IntervalPerfmon = "EXEC VSLT_prc_Interval_PerfmonCounters @RunId = {0}" +
            "\r\n                    , @Category = '{1}', @Counter = '{2}', @Instance = '{3}'" +
            "\r\n                    , @StartOffset = {4}, @EndOffset = {5}";

        /// <summary>
        /// The arguments are put into the SQL text verbatim by string.Format. A "NULL" string
        /// therefore reaches SQL as NULL, and numbers as literals.
        /// </summary>
        internal static DataTable Query(TSL_ReportingEngine engine, string format, params object[] args)
        {
            DataTable table;
            new TalkToSql(engine.sqlConn).ExecuteReaderTable(string.Format(format, args), out table);
            return table;
        }

        /// <summary>
        /// Reads one column of every row in row order, so an expected array also checks the
        /// ordering.
        /// </summary>
        internal static object[] Column(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => r[column]).ToArray();
        }

        [Fact]
        public void SummaryTablesHonourFilterFailedWarmupOrderAndRows()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create("Results.sql");
            // The arguments run as filter NULL, start and end offsets NULL, failed left out,
            // ordered by average, warm-up left out, and at most 20 rows.
            DataTable tests = Query(engine, TSL_ReportingEngine.Sql_SUMMARY_TESTRESULTS, 11, "NULL", "NULL", "NULL", 0, 1, 0, 20);
            DataTable transactions = Query(engine, TSL_ReportingEngine.Sql_SUMMARY_TRANSACTIONRESULTS, 11, "NULL", "NULL", "NULL", 0, 1, 0, 20);
            DataTable pages = Query(engine, TSL_ReportingEngine.Sql_SUMMARY_PAGERESULTS, 11, "NULL", "NULL", "NULL", 0, 1, 0, 20);

            Assert.Equal(new[] { "Name", "ScenarioName", "TestNameWithId", "Count", "Min", "Avg", "Max", "StdDev", "90%", "95%" },
                tests.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Login passed in 2, 4 and 6 seconds in the measurement interval; Browse in 1 and 3.
            Assert.Equal(new object[] { "Login", "Shop", "Login", 3, 2m, 4m, 6m, 2m, 6m, 6m }, tests.Rows[0].ItemArray);
            // Browse took 1 and 3 seconds: average 2, minimum 1. Its 90% value is the larger
            // sample, 3.
            Assert.Equal(new object[] { "Browse", 2m, 1m, 3m }, new[] { tests.Rows[1]["Name"], tests.Rows[1]["Avg"], tests.Rows[1]["Min"], tests.Rows[1]["90%"] });
            // Both tests run an OpenHome transaction, so OpenHome appears once per test.
            Assert.Equal(new object[] { "OpenHome", "OpenHome", "SignIn" }, Column(transactions, "TransactionNameWithId"));
            Assert.Equal(new object[] { "Browse", "Login", "Login" }, Column(transactions, "TestCaseName"));
            Assert.Equal(new object[] { 2m, 1m, 0.25m }, Column(transactions, "Avg"));
            Assert.Equal(new object[] { 2, 1, 3 }, Column(pages, "Id"));
            // The second column holds the page URL; it is read by position.
            Assert.Equal(new object[] { "http://web1/home", "http://web1/home", "http://web1/login" }, pages.Rows.Cast<DataRow>().Select(r => r[1]));

            Assert.Equal(new object[] { "Browse" }, Column(Query(engine, TSL_ReportingEngine.Sql_SUMMARY_TESTRESULTS, 11, "Brow", "NULL", "NULL", 0, 1, 0, 20), "Name"));
            // Including failed tests moves Login's average from 4 to 5, while Browse stays at 2.
            Assert.Equal(new object[] { 5m, 2m }, Column(Query(engine, TSL_ReportingEngine.Sql_SUMMARY_TESTRESULTS, 11, "NULL", "NULL", "NULL", 1, 1, 0, 20), "Avg"));
            // Including warm-up lowers Login's average to 3.25, so its warm-up samples were faster
            // than the measured ones.
            Assert.Equal(new object[] { 3.25m, 2m }, Column(Query(engine, TSL_ReportingEngine.Sql_SUMMARY_TESTRESULTS, 11, "NULL", "NULL", "NULL", 0, 1, 1, 20), "Avg"));
            // With ordering by average turned off, the rows come back Browse then Login rather
            // than by average.
            Assert.Equal(new object[] { "Browse", "Login" }, Column(Query(engine, TSL_ReportingEngine.Sql_SUMMARY_TESTRESULTS, 11, "NULL", "NULL", "NULL", 0, 0, 0, 20), "Name"));
            // A row limit of 1 keeps only the top row, Login, whose average of 4 is the highest.
            Assert.Equal(new object[] { "Login" }, Column(Query(engine, TSL_ReportingEngine.Sql_SUMMARY_TESTRESULTS, 11, "NULL", "NULL", "NULL", 0, 1, 0, 1), "Name"));
        }

        [Fact]
        public void IntervalTablesGiveIdNameAndValueColumnsOfTheirWindow()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create("Results.sql");
            // The interval texts take offsets 0 to 60 and then 60 to 120 where the summary took
            // NULL. This splits Login's 2, 4, 6 and Browse's 1, 3 into two windows.
            DataTable first = Query(engine, TSL_ReportingEngine.Sql_INTERVAL_TESTRESULTS, 11, "NULL", 0, 60, 0, 0, 0, 20);
            DataTable second = Query(engine, TSL_ReportingEngine.Sql_INTERVAL_TESTRESULTS, 11, "NULL", 60, 120, 0, 0, 0, 20);

            Assert.Equal(new[] { "Id", "Name", "Count", "Minimum", "Average", "Maximum", "StandardDeviation", "Percentile90", "Percentile95" },
                first.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Browse has a single sample of 1 in the first window, so every statistic is 1 and the
            // deviation is 0.
            Assert.Equal(new object[] { 2, "Browse", 1, 1m, 1m, 1m, 0m, 1m, 1m }, first.Rows[0].ItemArray);
            // Login's samples of 2 and 4 fall in the first window: count 2, minimum 2, average 3,
            // maximum 4.
            Assert.Equal(new object[] { 1, "Login", 2, 2m, 3m, 4m }, first.Rows[1].ItemArray.Take(6));
            // Login's 6 and Browse's 3 fall in the second window, and the rows come in Browse,
            // Login order.
            Assert.Equal(new object[] { 3m, 6m }, Column(second, "Average"));
            Assert.Equal(new object[] { 2m, 1m, 0.25m }, Column(Query(engine, TSL_ReportingEngine.Sql_INTERVAL_TRANSACTIONRESULTS, 11, "NULL", 0, 60, 0, 1, 0, 20), "Average"));
            Assert.Equal(new object[] { 1, 2 }, Column(Query(engine, TSL_ReportingEngine.Sql_INTERVAL_PAGERESULTS, 11, "NULL", 60, 120, 0, 0, 0, 20), "Id"));
        }

        [Fact]
        public void GroupedByNameTablesJoinTheTestsOfOneName()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create("Results.sql");
            // The grouped texts take start offset, end offset, name filter, then row limit.
            DataTable transactions = Query(engine, TSL_ReportingEngine.Sql_TRANSACTIONRESULTS_GROUPEDBYNAME, 11, "NULL", "NULL", "NULL", 20);
            DataTable pages = Query(engine, TSL_ReportingEngine.Sql_PAGERESULTS_GROUPEDBYNAME, 11, "NULL", "NULL", "NULL", 20);

            // The two tests' OpenHome transactions are merged into one row of 4 samples, ranging
            // 0.5 to 2 with an average of 1.25.
            Assert.Equal(new object[] { "OpenHome", 4, 0.5m, 1.25m, 2m }, transactions.Rows[0].ItemArray.Take(5));
            Assert.Equal(new object[] { "SignIn", 1 }, transactions.Rows[1].ItemArray.Take(2));
            // Grouped averages come back rounded to three decimal places.
            Assert.Equal(new object[] { 0.667m, 0.2m }, Column(pages, "Average"));
            Assert.Equal(new object[] { "SignIn" }, Column(Query(engine, TSL_ReportingEngine.Sql_TRANSACTIONRESULTS_GROUPEDBYNAME, 11, "NULL", "NULL", "Sign", 20), "Name"));
            // Limiting the grouped query to the first 60 seconds changes OpenHome's average to
            // 1.333.
            Assert.Equal(new object[] { 1.333m }, Column(Query(engine, TSL_ReportingEngine.Sql_TRANSACTIONRESULTS_GROUPEDBYNAME, 11, 0, 60, "NULL", 20), "Average").Take(1));
            Assert.Single(Query(engine, TSL_ReportingEngine.Sql_PAGERESULTS_GROUPEDBYNAME, 11, "NULL", "NULL", "NULL", 1).Rows);
        }

        [Fact]
        public void ErrorSummaryCountsTheRunsMessages()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create("Results.sql");
            DataTable errors = Query(engine, ErrorSummary, 11, 20);

            // The row holds a count, an error type, its text, the test name and the URL. Login's
            // three 404 errors come first.
            Assert.Equal(new object[] { 3, "404 - NotFound", "Not Found", "Login", "http://web1/missing" }, errors.Rows[0].ItemArray);
            // A timeout has no page, so its URL column is DBNull.
            Assert.Equal(new object[] { 1, "TimeoutException", "Timed out", "Browse", System.DBNull.Value }, errors.Rows[1].ItemArray);
            // NumberOfRows limits the error rows as it does the timing rows.
            Assert.Single(Query(engine, ErrorSummary, 11, 1).Rows);
        }

        [Fact]
        public void ReportIntervalTablesFollowTheConstantLoadIntervals()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create("Results.sql");
            List<int[]> intervals;
            // Run 11 samples every 5 s, so its 12-point intervals last 55 s
            engine.minimumSecondsForConstantInterval = 55;
            // Each interval begins with its start and end offsets in seconds, 5 to 60 and 65 to
            // 120. Each one's last value is 12.
            engine.GetConstantLoadIntervals(out intervals, 11);
            Assert.Equal(new[] { new[] { 5, 60, 10, 12 }, new[] { 65, 120, 20, 12 } }, intervals);

            // Each table has two columns; failed tests are left out, warm-up is not.
            DataTable tests = Query(engine, IntervalTests, 11, "%", 5, 60, 20);
            // Only Login and its average come back, since the table has just a name and a value
            // column.
            Assert.Equal(new object[] { "Login", 3m }, tests.Rows[0].ItemArray);
            Assert.Equal(new object[] { "Browse", 1m }, tests.Rows[1].ItemArray);
            Assert.Equal(new object[] { 6m, 3m }, Column(Query(engine, IntervalTests, 11, "%", 65, 120, 20), "Average"));
            // A row limit of 1 keeps Login, whose average of 3 is the higher in this window.
            Assert.Equal(new object[] { "Login" }, Column(Query(engine, IntervalTests, 11, "%", 5, 60, 1), "Name"));
            Assert.Equal(new object[] { 2m, 1m, 0.25m }, Column(Query(engine, IntervalTransactions, 11, "%", 5, 60, 20), "Average"));
            Assert.Equal(new object[] { "SignIn" }, Column(Query(engine, IntervalTransactions, 11, "Sign", 5, 60, 20), "Name"));
            Assert.Equal(new object[] { 1m, 0.6m }, Column(Query(engine, IntervalPages, 11, "%", 65, 120, 20), "Average"));
            // Without a machine filter there is one row per machine, each with its average over
            // the window.
            DataTable cpu = Query(engine, IntervalPerfmon, 11, "Processor", "% Processor Time", "_Total", 65, 120);
            Assert.Equal(new object[] { "CTRL1", 5m }, cpu.Rows[0].ItemArray);
            Assert.Equal(new object[] { "WEB1", 40m }, cpu.Rows[1].ItemArray);
            // Appending @Machine leaves only WEB1, whose processor time averaged 20 in the first
            // interval.
            Assert.Equal(new object[] { 20m }, Column(Query(engine, IntervalPerfmon + ", @Machine = '{6}'", 11, "Processor", "% Processor Time", "_Total", 5, 60, "WEB1"), "Average"));
        }
    }
}
