using System;
using System.IO;
using NorvoTro.SqlTools;
using ReportingEngine;

namespace IxbeRia.Tests
{
    /// <summary>
    /// A host database with the reporting engine installed and seed runs added, as the program
    /// has it after its first start.
    /// </summary>
    public static class ReportingDatabase
    {
        private static readonly object arrangeLock = new object();
        private static bool arranged;

        public static TSL_ReportingEngine Create(params string[] seedFiles)
        {
            ArrangeExtendedSettings();
            string conn = TestDatabase.CreateHostDatabase();
            TSL_ReportingEngine engine = new TSL_ReportingEngine(conn);
            engine.SqlScriptLocation = "/SqlScripts/";
            string results;
            engine.UpdateReportingEngine(out results);
            TalkToSql tts = new TalkToSql(conn);
            foreach (string seed in seedFiles.Length == 0 ? new[] { "Runs.sql" } : seedFiles)
            {
                tts.ExecuteNoReturn(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", seed)));
            }
            return engine;
        }

        // The engine opens Charting\ExtendedSettings.xml from the current folder; on Linux that is one file name.
        private static void ArrangeExtendedSettings()
        {
            lock (arrangeLock)
            {
                if (!arranged)
                {
                    File.Copy(Path.Combine(AppContext.BaseDirectory, "Charting", "ExtendedSettings.xml"),
                        Path.Combine(Environment.CurrentDirectory, @"Charting\ExtendedSettings.xml"), true);
                    arranged = true;
                }
            }
        }
    }
}
