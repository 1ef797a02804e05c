/*
 * Checks how TalkToSql turns SQL results into scalars, lists, tables and row counts, and how it
 * reports errors. Each test starts from a fresh host database holding run 7 and its two agents.
 * The tests read missing rows and NULL values to see which default each method returns. They also
 * check bulk copy into real and missing tables, and that a failing command throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using NorvoTro.SqlTools;
using Xunit;

namespace IxbeRia.Tests
{
    public class TalkToSqlTests
    {
        // A host database with one run (no cooldown time) and two of its agents.
        static TalkToSql HostWithOneRun()
        {
            var tts = new TalkToSql(TestDatabase.CreateHostDatabase());
            // CooldownTime is not set, so it is NULL for run 7. The scalar and list tests below
            // read this NULL to reach their defaults.
            tts.ExecuteNoReturn(@"
INSERT INTO LoadTestRun (LoadTestRunId, LoadTestName, StartTime, RunDuration, WarmupTime, IsLocalRun, Outcome)
VALUES (7, 'Checkout', '12/14/2026 10:00:05', 600, 30, 1, 'Completed')
INSERT INTO LoadTestRunAgent (LoadTestRunId, AgentId, AgentName) VALUES (7, 1, 'AGENT1'), (7, 2, 'AGENT2')");
            return tts;
        }

        [Fact]
        public void ScalarsReturnTheFirstValueOrTheDefault()
        {
            var tts = HostWithOneRun();

            tts.ExecuteScalarString("SELECT LoadTestName FROM LoadTestRun WHERE LoadTestRunId = 7", out string name, "none");
            // Run 8 does not exist, so no row comes back and the given default "none" is used.
            tts.ExecuteScalarString("SELECT LoadTestName FROM LoadTestRun WHERE LoadTestRunId = 8", out string missing, "none");
            tts.ExecuteScalarInt32("SELECT COUNT(*) FROM LoadTestRunAgent", out int agents);
            // The one row holds NULL, so the default -1 is returned rather than a value.
            tts.ExecuteScalarInt32("SELECT CooldownTime FROM LoadTestRun", out int cooldown, -1);

            Assert.Equal(("Checkout", "none", 2, -1), (name, missing, agents, cooldown));
        }

        [Fact]
        public void ListsReadTheFirstColumnWithDefaultsForNull()
        {
            var tts = HostWithOneRun();
            // The extra NULL row sorts last in descending order, so the default fills the final
            // place.
            string sql = "SELECT AgentName FROM LoadTestRunAgent UNION ALL SELECT NULL ORDER BY 1 DESC";

            tts.ExecuteReaderStringList(sql, out List<string> list, "-");
            // This returns the collection instead of using an out parameter. It is expected to
            // hold the same values as the list.
            var collection = tts.ExecuteReaderStringCollection(sql, "-");
            // The NULL cooldown becomes the default 0 and sorts first, ahead of agent ids 1 and 2.
            tts.ExecuteReaderIntList("SELECT AgentId FROM LoadTestRunAgent UNION ALL SELECT CooldownTime FROM LoadTestRun ORDER BY 1", out List<int> ids, 0);

            Assert.Equal(new[] { "AGENT2", "AGENT1", "-" }, list);
            Assert.Equal(list, collection);
            Assert.Equal(new[] { 0, 1, 2 }, ids);
        }

        [Fact]
        public void RowCountAndSeveralResultSets()
        {
            var tts = HostWithOneRun();

            // The update touches both agent rows of run 7, so the count comes back as 2.
            tts.ExecuteAndReturnRowCount("UPDATE LoadTestRunAgent SET AgentName = LOWER(AgentName) WHERE LoadTestRunId = 7", out int updated);
            // Two statements give two result sets, which arrive as two tables in the DataSet in
            // statement order.
            tts.ExecuteReaderMultiTable("SELECT AgentName FROM LoadTestRunAgent ORDER BY AgentId; SELECT COUNT(*) AS Runs FROM LoadTestRun", out DataSet set);

            Assert.Equal(2, updated);
            Assert.Equal(2, set.Tables.Count);
            Assert.Equal("agent1", set.Tables[0].Rows[0]["AgentName"]);
            // Convert.ToInt32 keeps the check independent of the CLR type the count column comes
            // back as.
            Assert.Equal(1, Convert.ToInt32(set.Tables[1].Rows[0]["Runs"]));
        }

        [Fact]
        public void BulkCopyFillsTheTableByPositionOrReportsTheError()
        {
            var tts = HostWithOneRun();
            // These column names do not match the target table's. The copy only succeeds because
            // columns are matched by position: run id, agent id, name.
            var agents = new DataTable();
            agents.Columns.Add("run", typeof(int));
            agents.Columns.Add("id", typeof(int));
            agents.Columns.Add("name", typeof(string));
            agents.Rows.Add(7, 3, "AGENT3");

            tts.ExecuteSqlBulkCopy("LoadTestRunAgent", agents, out string error);
            tts.ExecuteSqlBulkCopy("NoSuchTable", agents, out string missingTable);
            tts.ExecuteScalarString("SELECT AgentName FROM LoadTestRunAgent WHERE AgentId = 3", out string copied, "");

            // Success is reported as an empty error string rather than by an exception.
            Assert.Equal("", error);
            Assert.Equal("AGENT3", copied);
            // For a missing table the error text is returned in the out string and names the
            // table.
            Assert.Contains("NoSuchTable", missingTable);
        }

        [Fact]
        public void FailingCommandReachesTheCallerAsSqlException()
        {
            var tts = HostWithOneRun();

            // The table name has a stray "s". Unlike bulk copy, the reader lets the SqlException
            // reach the caller.
            Assert.Throws<SqlException>(() => tts.ExecuteReaderTable("SELECT * FROM LoadTestRuns", out _));
        }
    }
}
