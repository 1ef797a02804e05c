using System;
using System.IO;
using System.Text.RegularExpressions;
using NorvoTro.SqlTools;

namespace IxbeRia.Tests
{
    /// <summary>
    /// Makes a new database on the SQL Server stand-in holding the host's schema (LoadTest2010.sql).
    /// </summary>
    public static class TestDatabase
    {
        public static string CreateHostDatabase()
        {
            // A folder of its own, so the database keeps the host's name.
            string folder = Path.Combine(AppContext.BaseDirectory, "TestDatabases", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string connection = "Data Source=" + Path.Combine(folder, "LoadTest2010.db");
            string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "LoadTest2010.sql"));
            TalkToSql tts = new TalkToSql(connection);
            foreach (string batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim().Length > 0)
                {
                    tts.ExecuteNoReturn(batch);
                }
            }
            return connection;
        }
    }
}
