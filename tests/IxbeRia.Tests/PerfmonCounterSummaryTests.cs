using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using ReportingEngine;
using Xunit;

namespace IxbeRia.Tests
{
    /// <summary>
    /// Gen Perfmon: the highlighted run's perfmon counters for the Run Results grid, on run 1 of Runs.sql.
    /// </summary>
    public class PerfmonCounterSummaryTests
    {
        [Fact]
        public void GenPerfmonListsTheRunsCountersWhoseNameHoldsTheFilter()
        {
            TSL_ReportingEngine re = ReportingDatabase.Create();
            // As MainWindow.GenerateRunData_PERFMON with "Processor" in the name filter box
            DataTable table = Summary(re.sqlConn, "Processor");

            Assert.Equal(new[] { "MachineName", "CategoryName", "CounterName", "InstanceName", "Min", "Avg", "Max" },
                table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "AGENT1", "CTRL1", "SQL1", "WEB1" }, table.Rows.Cast<DataRow>().Select(r => (string)r[0]));
            Assert.Equal(new object[] { "AGENT1", "Processor", "% Processor Time", "_Total", 40m, 50m, 60m },
                table.Rows[0].ItemArray.Select((v, i) => i < 4 ? v : Convert.ToDecimal(v)));
            // The word NULL, the box's default, lists every counter
            Assert.True(Summary(re.sqlConn, "NULL").Rows.Count > table.Rows.Count);
        }

        private static DataTable Summary(string sqlConn, string nameFilter)
        {
            DataTable table = new DataTable();
            using (SqlConnection conn = new SqlConnection(sqlConn))
            {
                conn.Open();
                SqlCommand myCommand = new SqlCommand("EXEC TSL_prc_Summary_PerfmonCounters @RunId = @RunId, @NameFilter = @NameFilter", conn);
                myCommand.Parameters.AddWithValue("@RunId", 1);
                myCommand.Parameters.AddWithValue("@NameFilter", nameFilter);
                table.Load(myCommand.ExecuteReader());
            }
            return table;
        }
    }
}
