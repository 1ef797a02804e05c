/*
 * Exports one load test run's perfmon samples for one machine to a CSV file. The constructor sets
 * up the SQL helper, and ExportPerfmonCounters queries the rows, writes a quoted header line and
 * one quoted line per row, then returns the file path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using NorvoTro.SqlTools;
using System.IO;
using System.Linq;
using System.Globalization;

namespace ReportingEngine
{
    public class PerfmonExportClass
    {
        private TalkToSql tts;

        public PerfmonExportClass(string sqlConnection, int connTimeout, int cmdTimeout)
        {
            tts = new TalkToSql(sqlConnection, connTimeout, cmdTimeout);
        }

        public string ExportPerfmonCounters(string machine, int LoadTestRunId, string FolderToStoreResults, string sqlConnection)
        {
            // Machine "WEB01" becomes the SQL literal '\\WEB01\%', with any single quote doubled.
            string machinePattern = String.Format("'\\\\{0}\\%'", (machine ?? "").Replace("'", "''"));
            string sqlQuery = String.Format(TSL_ReportingEngine.Sql_PERFCOUNTEREXPORTTOCSV, LoadTestRunId, machinePattern);
            DataTable perfmonResults;
            tts.ExecuteReaderTable(sqlQuery, out perfmonResults);
            // The folder is joined as is, so it needs its trailing separator; for run 5,
            // backslashes and then % become spaces, giving "Run5-'  WEB01  '-Perfmon.csv".
            string fileName = String.Format("{0}Run{1}-{2}-Perfmon.csv", FolderToStoreResults, LoadTestRunId, machinePattern.Replace('\\', ' '));
            fileName = fileName.Replace('%', ' ');
            StringBuilder sb = new StringBuilder();
            IEnumerable<string> columnNames = perfmonResults.Columns.Cast<DataColumn>().
                                              Select(column => column.ColumnName);
            sb.AppendLine("\"" + string.Join("\",\"", columnNames) + "\"");

            List<string> rowValues = new List<string>();
            int j;

            foreach (DataRow row in perfmonResults.Rows)
            {
                rowValues.Clear();
                for (j = 0; j < row.ItemArray.Length; j++)
                {
                    // Column 0 must hold a DateTime or the cast throws; invariant "G" keeps the
                    // text the same on every culture.
                    if (j == 0)
                        rowValues.Add(((DateTime)row.ItemArray[0]).ToString("G", DateTimeFormatInfo.InvariantInfo));
                    else
                        rowValues.Add(row.ItemArray[j].ToString());
                }
                sb.AppendLine("\"" + string.Join("\",\"", rowValues) + "\"");
            }
            File.WriteAllText(fileName, sb.ToString());

            return fileName;
        }

    }

}
