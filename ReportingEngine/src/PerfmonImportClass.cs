using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using NorvoTro.SqlTools;
using System.IO;
using System.Diagnostics;


namespace ReportingEngine
{
    public class PerfmonImportClass
    {
        /// <summary>
        /// Instance name recorded for counters whose category has no "(instance)" part.
        /// </summary>
        const string noInstance = "systemdiagnosticsperfcounterlibsingleinstance";
        public List<PerfmonObjectProperties> perfmonObjects;
        public DataTable perfmonSamples { get; set; }
        public List<String> machineList;
        public bool allowMoreGranularSamples;
        private DataTable dataToImport;
        private int startingColumnIndex, endingColumnIndex;
        private int loadTestRunId;
        private string sqlConn;
        private TalkToSql tts;

        /// <summary>
        /// Interval id used when the file's first in-range sample is not its first sample column.
        /// </summary>
        private int FIRST_INTERVAL_ID_VALUE = 1;
        private DateTime loadTestStartingDateTime, loadTestEndingDateTime;
        /// <summary>
        /// Seeds for new ids, read from the database; the CSV header columns are numbered from
        /// startingInstanceId.
        /// </summary>
        private int startingCounterCategoryId, startingCounterId, startingInstanceId;
        private int sampleIntervalSize, numberOfSamplesInDB, numberOfCountersInFile;
        private int slashIndex;      //position of the backslash that ends a part of the entry


        public PerfmonImportClass(int runId, string sqlConnection, int connTimeout, int cmdTimeout)
        {
            perfmonObjects = new List<PerfmonObjectProperties>();
            this.loadTestRunId = runId;
            this.machineList = new List<string>();
            this.tts = new TalkToSql(sqlConnection, connTimeout, cmdTimeout);
            loadTestStartingDateTime = DateTime.MinValue;
            loadTestEndingDateTime = DateTime.MinValue;
            // Must run before the samples table is built and before any import, since it sets the
            // run's time window and the interval size every later check uses.
            GetStartingIdValues();
            InitializeDataTableForPerfmonSamples();
        }

        public PerfmonImportClass(int runId, string sqlConnection, int connTimeout, int cmdTimeout, List<string> machines)
        {
            perfmonObjects = new List<PerfmonObjectProperties>();
            this.loadTestRunId = runId;
            this.tts = new TalkToSql(sqlConnection, connTimeout, cmdTimeout);
            this.machineList = machines;
            loadTestStartingDateTime = DateTime.MinValue;
            loadTestEndingDateTime = DateTime.MinValue;
            GetStartingIdValues();
            InitializeDataTableForPerfmonSamples();
        }

        private void InitializeDataTableForPerfmonSamples()
        {
            perfmonSamples = new DataTable("perfmonSamplesTable");
            perfmonSamples.Columns.Add("LoadTestRunId", Type.GetType("System.Int32"));
            perfmonSamples.Columns.Add("TestRunIntervalId", Type.GetType("System.Int32"));
            perfmonSamples.Columns.Add("InstanceId", Type.GetType("System.Int32"));
            perfmonSamples.Columns.Add("ComputedValue", Type.GetType("System.Single"));
            perfmonSamples.Columns.Add("RawValue", Type.GetType("System.Int64"));
            perfmonSamples.Columns.Add("BaseValue", Type.GetType("System.Int64"));
            perfmonSamples.Columns.Add("CounterFrequency", Type.GetType("System.Int64"));
            perfmonSamples.Columns.Add("SystemFrequency", Type.GetType("System.Int64"));
            perfmonSamples.Columns.Add("SampleTimeStamp", Type.GetType("System.Int64"));
            perfmonSamples.Columns.Add("SampleTimeStamp100nSec", Type.GetType("System.Int64"));
            perfmonSamples.Columns.Add("CounterType", Type.GetType("System.Int32"));
            perfmonSamples.Columns.Add("ThresholdRuleResult", Type.GetType("System.Int16"));
            perfmonSamples.Columns.Add("ThresholdRuleMessageId", Type.GetType("System.Int32"));
        }

        private void GetStartingIdValues()
        {
            string sql = string.Format(TSL_ReportingEngine.Sql_GETSTARTINGVALUESFORIMPORTINGPERFMON, this.loadTestRunId);
            DataTable table = new DataTable();
            this.tts.ExecuteReaderTable(sql, out table);

            // Reads only the first row; an empty result throws here, and a DBNull in any column
            // fails the cast.
            this.loadTestStartingDateTime = (DateTime)table.Rows[0]["FirstIntervalTime"];
            this.loadTestEndingDateTime = (DateTime)table.Rows[0]["LastIntervalTime"];
            this.startingCounterCategoryId = (int)table.Rows[0]["CounterCategoryId"];
            this.startingCounterId = (int)table.Rows[0]["CounterId"];
            this.startingInstanceId = (int)table.Rows[0]["InstanceId"];
            this.sampleIntervalSize = (int)table.Rows[0]["IntervalSpan"];
            this.numberOfSamplesInDB = (int)table.Rows[0]["IntervalQty"];
        }

        /// <summary>
        /// Steps run in a fixed order: pivot the file, check the sample rate, clip columns to the
        /// run's time window, build sample rows, bulk copy samples, then counter details. Each
        /// early exit logs to the change log and returns the message instead of throwing.
        /// </summary>
        public string PerformTheImport(string fileName)
        {
            //Create a pivot of the data, since the import requires a row per counter instance/interval
            dataToImport = ProcessPerfmonFile(fileName);

            //Verify the sample rates are the same
            DateTime file1stInterval = Convert.ToDateTime(dataToImport.Columns[2].ColumnName);
            // Columns 0 and 1 of the pivot are InstanceId and the PDH header, so the first two
            // timestamps are columns 2 and 3; a file with fewer than two samples throws here.
            DateTime file2ndInterval = Convert.ToDateTime(dataToImport.Columns[3].ColumnName);
            TimeSpan samplePeriod = file2ndInterval - file1stInterval;
            // Rounded to whole seconds, e.g. samples 15 s apart give 15, which must equal the
            // run's IntervalSpan exactly.
            int fileSampleInterval = Convert.ToInt32(samplePeriod.TotalSeconds);

            string sErr, insQuery;

            if (fileSampleInterval != this.sampleIntervalSize)
            {
                sErr = String.Format("Sample Rate of data file was incorrect. Please rebuild CSV file.\r\nTestRunSampleRate = {0}; CSVSampleRate = {1}",
                                                        this.sampleIntervalSize, fileSampleInterval);
                insQuery = string.Format(TSL_ReportingEngine.Sql_INSERT_DBCHANGELOG, this.loadTestRunId, (int)ChangeLogType.SystemInformation, sErr);
                tts.ExecuteNoReturn(insQuery);
                return sErr;
            }

            //Find first interval value greater than loadTestStartingDateTime
            startingColumnIndex = GetStartingTimeStampColumnIndex();

            // Zero means no sample column falls strictly inside the run window; real starting
            // indexes are always 2 or more.
            if (startingColumnIndex == 0) //no new data
            {
                sErr = String.Format("No data added since the sample times for data ({0} to {1}) was outside the range of the test times",
                                          dataToImport.Columns[2].ColumnName, dataToImport.Columns[dataToImport.Columns.Count - 1].ColumnName);
                insQuery = string.Format(TSL_ReportingEngine.Sql_INSERT_DBCHANGELOG, this.loadTestRunId, (int)ChangeLogType.SystemInformation, sErr.Replace("'", "''"));
                tts.ExecuteNoReturn(insQuery);
                return sErr;
            }

            //Find last interval value less than loadTestEndingDateTime
            endingColumnIndex = GetEndingTimeStampColumnIndex(startingColumnIndex);

            //import new data into datatable...
            for (int i = 0; i < dataToImport.Rows.Count; i++) 
            {
                if (AddInstanceToDataTable(i))
                    numberOfCountersInFile++;
            }

            // Only rows that AddInstanceToDataTable accepted are counted, so rows skipped through
            // machineList leave this at zero.
            if (numberOfCountersInFile == 0)
            {
                sErr = String.Format("No data added since the counters in the CSV file had already been added", dataToImport.Columns[2].ColumnName, dataToImport.Columns[dataToImport.Columns.Count - 1].ColumnName);
                insQuery = string.Format(TSL_ReportingEngine.Sql_INSERT_DBCHANGELOG, this.loadTestRunId, (int)ChangeLogType.SystemInformation, sErr);
                tts.ExecuteNoReturn(insQuery);
                return sErr;
            }

            // On a bulk copy error the counter details are not written, so no sample rows are left
            // without metadata.
            string writeError = WriteSampleDataToDatabase();
            if (writeError != "")
                return writeError;

            // The staging rows are applied by an update keyed on this run id.
            writeError = WriteCounterInfoDataToDatabase();
            if (writeError != "")
                return writeError;

            string imported = String.Format("Added {0} unique counter instance sets of data: Starting CategoryId={1} Starting CounterId={2} Starting InstanceId={3}",
                numberOfCountersInFile, this.startingCounterCategoryId, this.startingCounterId, this.startingInstanceId);
            insQuery = string.Format(TSL_ReportingEngine.Sql_INSERT_DBCHANGELOG, this.loadTestRunId, (int)ChangeLogType.SystemInformation, imported);
            tts.ExecuteNoReturn(insQuery);

            return imported;
        }

        private bool AddInstanceToDataTable(int rowId)
        {
            PerfmonObjectProperties perfmonObject = GetNameFromCsvEntry(dataToImport.Rows[rowId][1].ToString());
            perfmonObject.instanceId = (int)dataToImport.Rows[rowId][0];

            // A machine listed in machineList is skipped, not imported.
            if (this.machineList.Count > 0 && this.machineList.Contains(perfmonObject.machineName))
                return false;

            perfmonObjects.Add(perfmonObject);

            //Assume only need first interval id value
            int intervalId = GetStartingTestRunIntervalId(startingColumnIndex);

            long nanoSecinS = (long)Math.Pow(10, 9);                //Nanoseconds in a second
            for (int i = startingColumnIndex; i <= endingColumnIndex; i++)
            {
                double sampleValue = Convert.ToDouble(dataToImport.Rows[rowId][i]);
                // Stored as the value times 10^7, e.g. 12.5 becomes 125000000; fractional parts
                // beyond 7 digits are truncated.
                long rawValue = (long)(sampleValue * (long)Math.Pow(10, 7)); //Within C# they measure ticks in 100ns

                // BaseValue is fixed at 10^9 and the counter type at RawFraction for every
                // imported sample.
                perfmonSamples.Rows.Add(new object[] { loadTestRunId, intervalId++, dataToImport.Rows[rowId][0], sampleValue, rawValue, nanoSecinS,
                                            0,//No counter frequency when reading the csv file...
                                            0,//No counter frequency when reading the csv file...
                                            GetSystemTimeStampForValues(dataToImport.Columns[i].ColumnName, false),
                                            GetSystemTimeStampForValues(dataToImport.Columns[i].ColumnName, true),
                                            PerformanceCounterType.RawFraction,
                                            0 /*no threshold results yet*/
                                          });
            }
            return true;
        }

        private string WriteSampleDataToDatabase()
        {
            string sqlError = "";
            tts.ExecuteSqlBulkCopy("LoadTestPerformanceCounterSample", perfmonSamples, out sqlError);
            return sqlError;
        }

        private string WriteCounterInfoDataToDatabase()
        {
            string sqlError = "";
            DataTable dt = new DataTable();
            dt.Columns.Add("instanceId", Type.GetType("System.Int32"));
            dt.Columns.Add("machineName", Type.GetType("System.String"));
            dt.Columns.Add("categoryName", Type.GetType("System.String"));
            dt.Columns.Add("counterName", Type.GetType("System.String"));
            dt.Columns.Add("instanceName", Type.GetType("System.String"));
            dt.Columns.Add("cumulativeValue", Type.GetType("System.Single"));
            for (int i = 0; i < perfmonObjects.Count; i++)
            {
                dt.Rows.Add(perfmonObjects[i].ReturnItemsAsArray());
            }
            // On a bulk copy error the update is not run and the error goes back to the caller.
            tts.ExecuteSqlBulkCopy("TSL_StagingTableForPerfmonImports", dt, out sqlError);
            if (sqlError != "")
                return sqlError;
            int rowCount;

            string updateSql = String.Format(TSL_ReportingEngine.Sql_UPDATEPERFMONIMPORT, this.loadTestRunId);
            tts.ExecuteAndReturnRowCount(updateSql, out rowCount);

            return sqlError;
        }

        public DataTable ProcessPerfmonFile(string fileName)
        {
            DataTable table = new DataTable();

            using (StreamReader reader = new StreamReader(fileName))
            {
                //Read heading line in a unique fashion, since its column names need to be unique
                string headerLine = reader.ReadLine();
                //Verify correct start to CSV file is there before attempting import
                if (!headerLine.StartsWith("\"(PDH"))
                {
                    throw new InvalidDataException(String.Format("CSV Format does not appear to be valid. Starting line is:\r\n\r\n{0}",
                        headerLine.Substring(0, Math.Min(128, headerLine.Length))));
                }
                // The header row becomes data row 0 with numbered column names, so identical
                // header text cannot collide as column names.
                AddFirstDataRowFromCsvLine(ref table, headerLine.Trim('"'), startingInstanceId);

                //read the rest of the data
                while (reader.Peek() != -1)
                {
                    string line = reader.ReadLine();
                    // Quotes are dropped and empty cells are removed, so a blank value shifts
                    // later values left; values containing commas also split.
                    table.Rows.Add(line.Replace("\"", "").Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            // After pivoting, each row is one counter: column 0 the numeric id, column 1 the
            // header text, then one column per timestamp.
            return PivotTable(table, "InstanceId");
        }

        private void AddFirstDataRowFromCsvLine(ref DataTable _table, string headerLine, int startingIdForColumn)
        {
            int columnId = startingIdForColumn;

            //Use incrementing ids for the column headers; fields are split on the quoted separator,
            //since an instance name such as (0,_Total) holds a comma
            foreach (string s in headerLine.Split(new string[] { "\",\"" }, StringSplitOptions.RemoveEmptyEntries))
            {
                _table.Columns.Add(columnId.ToString());
                columnId++;
            }

            _table.Rows.Add(headerLine.Split(new string[] { "\",\"" }, StringSplitOptions.RemoveEmptyEntries));
        }

        DataTable PivotTable(DataTable source, string colZeroName)
        {
            DataTable result = new DataTable();

            // this is the field that will be the first column header in the final pivoted
            // result set... it is an integer field so we need to make that column accept integers
            result.Columns.Add(colZeroName, Type.GetType("System.Int32"));

            // go through the source and add all of it's rows as the column headers for the
            // final result... these columns will all be string columns since we don't really
            // know what they are and strings can pretty much hold anything...
            foreach (DataRow r in source.Rows)
                result.Columns.Add(r[0].ToString());

            // now go row by row in the source, but column by column across and fill
            // the result set... this will give us a pivot
            for (int row = 1; row < source.Columns.Count; row++)
            {
                DataRow newRow = result.NewRow();
                // Each source column name becomes a row's InstanceId, which is how the numbered
                // header ids carry over.
                newRow[0] = source.Columns[row].ColumnName;
                result.Rows.Add(newRow);
            }
            for (int row = 0; row < source.Rows.Count; row++)
            {
                for (int col = 1; col < source.Columns.Count; col++)
                {
                    // Source row 0 is the header, so result column 1 receives counter paths and
                    // the first timestamp lands in column 2.
                    result.Rows[col - 1][row + 1] = source.Rows[row][col];
                }
            }

            // accept the changes on the table and return
            result.AcceptChanges();
            return result;
        }

        //e.g. from  "InstanceId","\\SERVER01\Process(_Total)\% Processor Time","\\SERVER01\Memory\Page Faults/sec","\\SERVER01\Stops_While_in_GC"
        private PerfmonObjectProperties GetNameFromCsvEntry(string csvEntry)
        {
            int categoryStart, counterStart;
            PerfmonObjectProperties perfmonObject = new PerfmonObjectProperties();

            //Verify that this is a properly formatted Perfmon CSV header line
            if (!csvEntry.StartsWith(@"\\"))
            {
                // Entries must look like \\machine\category\counter; an entry with a fourth
                // backslash is also rejected.
                throw new Exception(String.Format("Invalid csv file entry for Perfmon Import used. {0}", csvEntry));
            }

            //Get machineName and advance to next string     e.g. Catalog or Process
            slashIndex = csvEntry.IndexOf(@"\", 2);
            if (slashIndex == -1)
            {
                throw new Exception(String.Format("Invalid csv file entry for Perfmon Import used. {0}", csvEntry));
            }
            perfmonObject.machineName = csvEntry.Substring(2, slashIndex - 2);
            categoryStart = slashIndex + 1;

            //Get categoryName and advance to next string   e.g. Process(_Total)
            slashIndex = csvEntry.IndexOf(@"\", categoryStart);
            if (slashIndex == -1)
            {
                throw new Exception(String.Format("Invalid csv file entry for Perfmon Import used. {0}", csvEntry));
            }
            perfmonObject.categoryName = csvEntry.Substring(categoryStart, slashIndex - categoryStart);
            counterStart = slashIndex + 1;

            //Get counterName and advance to next string    e.g. % Process Time or SQLRequestHandleSqlStats
            slashIndex = csvEntry.IndexOf(@"\", counterStart);
            if (slashIndex != -1)
            {
                throw new Exception(String.Format("Invalid csv file entry for Perfmon Import used. {0}", csvEntry));
            }
            perfmonObject.counterName = csvEntry.Substring(counterStart);

            //break category down into category and instance...
            int start = perfmonObject.categoryName.IndexOf("(");
            if (start == -1)
            {
                perfmonObject.instanceName = noInstance;
            }
            else
            {
                // Text between the first "(" and the first ")" is the instance, e.g.
                // "Process(_Total)" gives category "Process", instance "_Total".
                int end = perfmonObject.categoryName.IndexOf(")") - (start + 1);
                perfmonObject.instanceName = perfmonObject.categoryName.Substring(start + 1, end);
                perfmonObject.categoryName = perfmonObject.categoryName.Substring(0, start);

            }
            return perfmonObject;
        }

        //Converts the dateTimeStamp to a long, and determines if it's between the loadTestStartingDateTime and loadTestEndingDateTime
        private long GetSystemTimeStampForValues(string dateTimeStamp, bool use100nsec)
        {
            DateTime sampleTime = Convert.ToDateTime(dateTimeStamp);
            // -1 signals the run's window was never loaded; callers treat it as fatal.
            if (loadTestStartingDateTime == DateTime.MinValue || loadTestEndingDateTime == DateTime.MinValue)
                return -1;
            //e.g. 12/11/2012 20:00 < 12/11/2012 20:00:05 < 12/11/2012 20:05:06 
            if (loadTestStartingDateTime >= sampleTime || loadTestEndingDateTime <= sampleTime)
                return 0;

            // Local time converted to UTC file time in 100 ns ticks; the non-100ns form is divided
            // by 1000 into ticks of 100 µs.
            long fileTime = sampleTime.ToFileTime();

            if (use100nsec)    //leave it alone...
                return fileTime;

            return fileTime / 1000;
        }

        private int GetStartingTimeStampColumnIndex()
        {
            long timeStamp = 0;

            for (int i = 2; i < dataToImport.Columns.Count; i++)
            {
                timeStamp = GetSystemTimeStampForValues(dataToImport.Columns[i].ColumnName, false);

                if (timeStamp == -1)
                    throw new ArgumentNullException("Invalid Time stamps from the LoadTestRun results");
                // Columns before index 2 are not timestamps, so the scan starts at 2.
                if (timeStamp != 0) //then found the 1st column in the range of the test
                    return i;
            }
            return 0;
        }

        private int GetEndingTimeStampColumnIndex(int startingColumnIndex)
        {
            long timeStamp = 0;

            for (int i = startingColumnIndex + 1; i < dataToImport.Columns.Count; i++)
            {
                timeStamp = GetSystemTimeStampForValues(dataToImport.Columns[i].ColumnName, false);

                if (timeStamp == -1)
                    throw new ArgumentNullException("Invalid Time stamps from the LoadTestRun results");
                // Stops at the first column outside the window, so in-range samples after a gap
                // are ignored.
                if (timeStamp == 0) //then just found the 1st value outside the range of the test
                    return i - 1;
            }
            //Couldn't find later time for interval, so use entire list, return max index
            return dataToImport.Columns.Count - 1;
        }

        private int GetStartingTestRunIntervalId(int startingColumnIndex)
        {
            // Only when the file's first sample is already in range is the matching interval
            // looked up; otherwise numbering restarts at FIRST_INTERVAL_ID_VALUE.
            if (startingColumnIndex > 2)
                return FIRST_INTERVAL_ID_VALUE;

            string sqlForInterval =
                @"
SELECT TOP 1 TestRunIntervalId FROM LoadTestRunInterval
WHERE LoadTestRunId = {0} AND IntervalEndTime > '{1}'
ORDER BY IntervalEndTime ASC
";
            // Picks the first interval ending after the sample's time; the timestamp text is
            // quote-escaped for the SQL literal.
            string sql = string.Format(sqlForInterval, this.loadTestRunId, dataToImport.Columns[startingColumnIndex].ColumnName.Replace("'", "''"));
            int retVal;
            tts.ExecuteScalarInt32(sql, out retVal);
            return retVal;
        }
    }

    public class PerfmonObjectProperties
    {
        public int instanceId;
        public string machineName;
        public string categoryName;
        public string counterName;
        public string instanceName;
        public float cumulativeValue;

        public object[] ReturnItemsAsArray()
        {
            // Order must match the staging table columns built in WriteCounterInfoDataToDatabase.
            return new object[] {instanceId, machineName, categoryName, counterName, instanceName, cumulativeValue};
        }
    }
}
