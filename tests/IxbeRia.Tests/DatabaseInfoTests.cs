/*
 * Runs the engine's database-information query and its biggest-tables query against a fresh
 * database built from Perfmon.sql, then checks the shape, content and ordering of what comes back.
 */
using System.Data;
using System.Linq;
using NorvoTro.SqlTools;
using ReportingEngine;
using Xunit;

namespace IxbeRia.Tests
{
    /// <summary>
    /// Database Information: the SQL that MainWindow GetDatabaseInformation and
    /// BuildTopTablesDisplayString run, read as BuildDatabaseInfoDisplayString reads it.
    /// </summary>
    public class DatabaseInfoTests
    {
        [Fact]
        public void DatabaseInfoGivesTheSixTablesTheWindowReads()
        {
            var re = ReportingDatabase.Create("Perfmon.sql");
            DataSet ds;
            new TalkToSql(re.sqlConn).ExecuteReaderMultiTable(string.Format(TSL_ReportingEngine.Sql_GETDATABASEINFO, "LoadTest2010"), out ds);

            // Server, drives, database and its files, tempdb and its files
            Assert.Equal(new[] { 4, 2, 7, 8, 7, 8 }, ds.Tables.Cast<DataTable>().Select(t => t.Columns.Count));
            // Every one of the six result sets must hold at least one row, so a query that quietly
            // returns nothing fails here.
            Assert.All(ds.Tables.Cast<DataTable>(), t => Assert.NotEmpty(t.Rows));
            // Trim allows for trailing padding in the returned database name.
            Assert.Equal("LoadTest2010", ds.Tables[2].Rows[0][0].ToString().Trim());
            Assert.Equal("tempdb", ds.Tables[4].Rows[0][0].ToString().Trim());
        }

        [Fact]
        public void BiggestTablesByRowsListsTheTablesLargestFirst()
        {
            var re = ReportingDatabase.Create("Perfmon.sql");
            DataTable dt;
            new TalkToSql(re.sqlConn).ExecuteReaderTable(TSL_ReportingEngine.Sql_BIGGESTTABLESBYROWS, out dt);

            var counts = dt.Rows.Cast<DataRow>().Select(r => System.Convert.ToInt64(r[1])).ToList();
            Assert.True(dt.Rows.Count >= 5);
            // Comparing the counts with their own descending sort proves the rows arrive largest
            // first; equal counts keep their order because OrderByDescending is stable.
            Assert.Equal(counts.OrderByDescending(c => c), counts);
            Assert.Equal("LoadTestPerformanceCounterSample 80", dt.Rows[0][0] + " " + dt.Rows[0][1]);
        }
    }
}
