/*
 * Checks how the reporting engine installs and maintains its own TSL_ objects. Creating the
 * reporting database must install every listed procedure, table and view, and the version probe
 * must tell the installed version apart from another version and from a host database without the
 * engine. Rerunning the install keeps logged changes and stored intervals but leaves the core info
 * tables needing a refill. Filling those tables covers only runs not yet in them. Switching
 * connection settings drops the loaded runs and sends later queries to the other database. Each
 * test starts from its own ReportingDatabase.Create call.
 */
using System.Collections.Generic;
using System.Data;
using NorvoTro.SqlTools;
using ReportingEngine;
using Xunit;

namespace IxbeRia.Tests
{
    public class EngineInstallTests
    {
        [Fact]
        public void UpdateReportingEngineInstallsEveryObjectAndKeepsLogsAndIntervalsOnUpdate()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create();
            TalkToSql tts = new TalkToSql(engine.sqlConn);
            List<string> installed;
            // In SQL LIKE, _ matches any single character, so the pattern can return more than the
            // TSL_ objects; Superset accepts extra names.
            tts.ExecuteReaderStringList("SELECT name FROM sysobjects WHERE name LIKE 'TSL_%'", out installed, "");
            Assert.Superset(new HashSet<string> { "TSL_prc_Get_TSL_Reporting_Version", "TSL_LoadTestCoreInfo",
                "TSL_ScoreCardMachineCPU", "TSL_ScoreCardMachineAvailableMB", "TSL_prc_UpdateLoadTestCoreInfoTable",
                "TSL_View_LoadTestSummary", "TSL_DbChangeLogTypes", "TSL_DbChangeLogs", "TSL_LoadTestIntervals",
                "TSL_prc_UserLoadProfile", "TSL_prc_SummaryTimingResultsForReport",
                "TSL_prc_SummaryTimingResultsUsingPerfmon", "TSL_prc_DailyStatusRunList" }, new HashSet<string>(installed));
            // The version check is exact: the installed string matches, a neighbouring version
            // string does not, and a database without the engine gives false rather than throwing.
            Assert.True(engine.GetReportingEngineVersion("5.2.5.1 Beta"));
            Assert.False(engine.GetReportingEngineVersion("5.2.5.0 Beta"));
            Assert.False(new TSL_ReportingEngine(TestDatabase.CreateHostDatabase()).GetReportingEngineVersion("5.2.5.1 Beta"));

            // A change-log row and an interval row are written before the update, so the later
            // asserts can show that UpdateReportingEngine keeps existing data instead of
            // recreating those tables empty.
            tts.ExecuteNoReturn(string.Format(TSL_ReportingEngine.Sql_INSERT_DBCHANGELOG, 1, (int)ChangeLogType.SystemInformation, "Imported"));
            tts.ExecuteNoReturn("INSERT INTO TSL_LoadTestIntervals VALUES (1, 10, 120, 10, 12)");
            engine.UpdateTheCoreInfoTables();
            string message;
            // message gathers the scripts that were run; it must mention the version procedure,
            // which shows the install scripts ran again.
            engine.UpdateReportingEngine(out message);

            Assert.Contains("PROCEDURE TSL_prc_Get_TSL_Reporting_Version", message);
            Assert.True(engine.GetReportingEngineVersion("5.2.5.1 Beta"));
            string kept;
            tts.ExecuteScalarString("SELECT l.LogComment + ' ' + t.ChangeTypeName FROM TSL_DbChangeLogs AS l "
                + "INNER JOIN TSL_DbChangeLogTypes AS t ON t.ChangeTypeId = l.ChangeTypeId", out kept, "");
            Assert.Equal("Imported SystemInformation", kept);
            int intervals;
            tts.ExecuteScalarInt32("SELECT COUNT(*) FROM TSL_LoadTestIntervals", out intervals);
            Assert.Equal(1, intervals);
            // The core info had been filled just before, yet all four runs need updating again, so
            // the update empties the core info tables.
            Assert.Equal(4, engine.GetNumberOfCoreRowsThatNeedUpdating());
        }

        [Fact]
        public void UpdateTheCoreInfoTablesFillsTheRunsNotInThemYet()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create();
            TalkToSql tts = new TalkToSql(engine.sqlConn);
            Assert.Equal(4, engine.GetNumberOfCoreRowsThatNeedUpdating());

            engine.UpdateTheCoreInfoTables();

            Assert.Equal(0, engine.GetNumberOfCoreRowsThatNeedUpdating());
            DataTable core;
            tts.ExecuteReaderTable("SELECT TotalTests, PassedTests, AvgTT_All, AvgTT_Pass, TestsSec_Pass, AvgTrRT_Pass, "
                + "PassedPages, AvgPgT_Pass, FLAG_ContainsStepLoadProfile FROM TSL_LoadTestCoreInfo ORDER BY LoadTestRunId", out core);
            // Run 1 passed 3 of its 4 tests, and TestsSec_Pass is the passed tests over the
            // 240-second duration: 3 / 240 = 0.0125.
            Assert.Equal(new object[] { 4, 3, 5.25, 4.0, 3 / 240.0, 2.5, 2, 1.5, true }, core.Rows[0].ItemArray);
            // Run 2 has a total test count, but its passed count and pass-only average are NULL
            // rather than zero, and it has no step load flag.
            Assert.Equal(new object[] { 7, System.DBNull.Value, System.DBNull.Value, false },
                new[] { core.Rows[1][0], core.Rows[1][1], core.Rows[1][3], core.Rows[1][8] });
            DataTable cpu;
            tts.ExecuteReaderTable("SELECT c.MachineName, c.Qty, c.[Avg], m.[Max] FROM TSL_ScoreCardMachineCPU AS c "
                + "LEFT JOIN TSL_ScoreCardMachineAvailableMB AS m ON m.LoadTestRunId = c.LoadTestRunId AND m.MachineName = c.MachineName "
                + "WHERE c.LoadTestRunId = 1 ORDER BY c.MachineName", out cpu);
            // Sorted by name, WEB1 comes fourth; its CPU row is joined to the same machine's
            // memory row. The LEFT JOIN keeps any machine that has no memory row.
            Assert.Equal(new object[] { "WEB1", 3, 40.0, 1400.0 }, cpu.Rows[3].ItemArray);
            Assert.Equal(new[] { "AGENT1", "CTRL1", "SQL1" }, new[] { cpu.Rows[0][0], cpu.Rows[1][0], cpu.Rows[2][0] });

            // Adding a fifth run leaves exactly one run missing from the core tables, and the
            // async update must fill only that run.
            tts.ExecuteNoReturn("INSERT INTO LoadTestRun (LoadTestRunId, LoadTestName, RunDuration, WarmupTime, IsLocalRun, Outcome) "
                + "VALUES (5, 'Later', 60, 0, 1, 'Completed')");
            Assert.Equal(1, engine.GetNumberOfCoreRowsThatNeedUpdating());
            // Wait blocks until the async update finishes, so the counts below are read after it.
            engine.UpdateTheCoreInfoTablesAsync().Wait();
            Assert.Equal(0, engine.GetNumberOfCoreRowsThatNeedUpdating());
            int cpuRows;
            tts.ExecuteScalarInt32("SELECT COUNT(*) FROM TSL_ScoreCardMachineCPU", out cpuRows);
            Assert.Equal(5, cpuRows);
        }

        [Fact]
        public void UpdateSqlConfigSettingsPointsTheEngineAtAnotherDatabase()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create();
            engine.UpdateTheCoreInfoTables();
            engine.GetAllCoreLoadTestInfo();
            string second = ReportingDatabase.Create().sqlConn;

            // With these arguments the call returns false, yet the asserts below show that the new
            // settings were taken over.
            Assert.False(engine.UpdateSqlConfigSettings(second, 30, 120, true));

            Assert.Equal(new object[] { second, 30, 120 }, new object[] { engine.sqlConn, engine.connTimeout, engine.cmdTimeout });
            // Runs loaded from the first database are dropped while the scorecard item definitions
            // survive. The second database's own four runs still need updating, which shows
            // queries now go to it.
            Assert.Empty(engine.listOfRuns);
            Assert.NotEmpty(engine.ScoreCardItems);
            Assert.Equal(4, engine.GetNumberOfCoreRowsThatNeedUpdating());
        }
    }
}
