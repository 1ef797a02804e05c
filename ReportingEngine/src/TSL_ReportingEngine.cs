/*
 * Builds load-test reports from a SQL Server results database. It installs TSL_ stored procedures,
 * views and tables from .sql script files, and reads every run whose parsing has not failed into
 * an in-memory dictionary of core info. It then answers summary, interval and perfmon questions
 * with format-string queries and stored procedure calls. Most queries go through the shared
 * TalkToSql wrapper, while the methods that read a run's LoadTest XML blob open their own
 * SqlConnection from the same connection string and command timeout. Reporting methods index
 * listOfRuns by run id, so GetAllCoreLoadTestInfo must fill it first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Xml.Serialization;
using System.Xml;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NorvoTro;
using NorvoTro.SqlTools;
using System.IO;
using System.Diagnostics;

namespace ReportingEngine
{
     /// <summary>
     /// Each instance keeps one connection configuration and one XmlDocument buffer.
     /// GetLoadTestXML, GetAllCoreLoadTestInfo and SaveLoadTestXML all load into that buffer, so
     /// each call replaces the document that an earlier call parsed.
     /// </summary>
     public class TSL_ReportingEngine
    {
        #region Static Instructions

        //The sql files are delimited in 2 ways, the first way is to use this value in the file
        public static readonly string Sql_QUERY_SECTION_DELIMITER = "--START CODE--";
        //The second way to delimit Sql files is this value which is placed at the end of each query to process
        public static readonly string Sql_QUERY_DELIMITER = "GO\r\n";
        //The Message information that is returned after an update has completed
        public static readonly string Msg_DATABASEUPDATEINFORMATION = "Visual Studio Load Test database ({0}) was updated.\r\nAdded the following items:\r\n{1}\r\nExecuted a total of {2} queries while processing. NOTE: 2 queries get executed for each stored procedure and one for each view.";


        #endregion

        #region Locals

        /// <summary>
        /// Wrapper used by most queries in this class. Only MyInitialization and
        /// UpdateSqlConfigSettings rebuild it from sqlConn, connTimeout and cmdTimeout.
        /// </summary>
        private NorvoTro.SqlTools.TalkToSql tts;

        #endregion

        #region Properties

        /// <summary>
        /// Setting this property alone does not rebuild tts. Afterwards, the methods that open
        /// their own SqlConnection use the new string while tts queries still use the old one. Call
        /// UpdateSqlConfigSettings to keep both paths on the same server.
        /// </summary>
        public string sqlConn { get; set; }
        /// <summary>
        /// Passed only to the TalkToSql constructor and to the LoadTestCoreInfo scorecard and
        /// perfmon calls. The SqlConnection objects built directly in this class take their timeout
        /// from the connection string instead.
        /// </summary>
        public int connTimeout { get; set; }
        /// <summary>
        /// Applied as SqlCommand.CommandTimeout, in seconds, on the commands built directly in this
        /// class, and passed to TalkToSql for its own commands.
        /// </summary>
        public int cmdTimeout { get; set; }

        //Setting for the smallest number of points allowed for a constant load interval
        public int minimumPointsForConstantInterval { get; set; }
        /// <summary>
        /// An interval is kept only when its end offset minus its start offset is at least this
        /// value and it also reaches minimumPointsForConstantInterval. Both limits must hold
        /// together.
        /// </summary>
        public int minimumSecondsForConstantInterval { get; set; }
        //Setting to remove the user name that is placed by the controller in front of the analysis notes.
        public bool IgnoreUserNameFromAnalysisNotes { get; set; }
        //Settings for the location of the update scripts and DB name
        public string SqlScriptLocation { get; set; }
        /// <summary>
        /// UpdateTheSprocs replaces every occurrence of the literal LoadTest2010 in each script
        /// with this name, but only when the name differs from that literal.
        /// </summary>
        public string LoadTestDatabaseName { get; set; }


        //Holds the list of the load test runs and their core information loaded from the database
        public Dictionary<int, LoadTestCoreInfo> listOfRuns { get; set; }
        //Holds the list of scorecard item definitions
        public List<ScoreCardItem> ScoreCardItems { get; set; }
        /// <summary>
        /// Shared parse buffer for the LoadTest XML blobs. ParseLoadTestXML reads whatever document
        /// was loaded into it most recently.
        /// </summary>
        public XmlDocument xDoc { get; set; }
        //Holds the last query that was sent to the database
        public string mostRecentSqlQuery { get; set; }

        #endregion

        #region Initialization Methods

        /// <summary>
        /// Defaults to a connection timeout of 60 and a command timeout of 300, the same values the
        /// two-argument overload fills in.
        /// </summary>
        public TSL_ReportingEngine(string sqlConnection)
        {
            MyInitialization(sqlConnection, 60, 300);
        }
        public TSL_ReportingEngine(string sqlConnection, int connectionTimeout)
        {
            MyInitialization(sqlConnection, connectionTimeout, 300);
        }
        public TSL_ReportingEngine(string sqlConnection, int connectionTimeout, int commandTimeout)
        {
            MyInitialization(sqlConnection, connectionTimeout, commandTimeout);
        }

        /// <summary>
        /// Runs last during construction, so these values overwrite anything set earlier. Callers
        /// that want other limits, another script folder or another database name must set the
        /// properties after the constructor returns. UpdateSqlConfigSettings does not call this
        /// method, so values set later survive a reconfiguration.
        /// </summary>
        private void SetDefaultConfigValues()
        {
            minimumPointsForConstantInterval = 10;
            minimumSecondsForConstantInterval = 60;
            IgnoreUserNameFromAnalysisNotes = true;
            SqlScriptLocation = @"\SqlScripts\";
            LoadTestDatabaseName = "LoadTest2010";
        }

        /// <summary>
        /// tts and the collections are created before GetExtendedSettings, which fills
        /// ScoreCardItems and so needs the list to exist. If the settings file is missing or
        /// malformed, the exception escapes from the constructor.
        /// </summary>
        private void MyInitialization(string sqlConnection, int connectionTimeout, int commandTimeout)
        {
            sqlConn = sqlConnection;
            connTimeout = connectionTimeout;
            cmdTimeout = commandTimeout;
            tts = new NorvoTro.SqlTools.TalkToSql(sqlConn, connTimeout, cmdTimeout);
            listOfRuns = new Dictionary<int, LoadTestCoreInfo>();
            xDoc = new XmlDocument();
            // A null resolver stops the document from fetching external resources, such as DTDs,
            // while loading blobs from the database.
            xDoc.XmlResolver = null;
            ScoreCardItems = new List<ScoreCardItem>();
            GetExtendedSettings();
            SetDefaultConfigValues();
        }

        /// <summary>
        /// Loads the scorecard item definitions from the extended settings file
        /// </summary>
        private void GetExtendedSettings()
        {
            // Only XmlException is wrapped here. A missing file, a missing attribute (a null
            // Attributes entry throws NullReferenceException) or an unparsable number propagates
            // unchanged.
            try
            {
                XmlDocument settingsDoc = new XmlDocument();
                settingsDoc.XmlResolver = null;
                // The relative path resolves against the process working directory, not the
                // assembly folder.
                settingsDoc.Load(@"Charting\ExtendedSettings.xml");
                // Clearing first lets UpdateSqlConfigSettings call this method again without
                // duplicating entries.
                ScoreCardItems.Clear();
                ScoreCardItem item;
                foreach (XmlNode node in settingsDoc.GetElementsByTagName("ScoreCardItem"))
                {
                    item = new ScoreCardItem();
                    // Every ScoreCardItem element must carry all ten attributes read below, even
                    // when one of them is empty.
                    item.Name = node.Attributes["Name"].Value;
                    item.DataType = node.Attributes["DataType"].Value;
                    // Comparison is case-insensitive. "True" and "TRUE" give true, and any other
                    // text, including an empty value, gives false.
                    item.UseInReport = node.Attributes["UseInReport"].Value.ToLower() == "true";
                    item.ShowGraph = node.Attributes["ShowGraph"].Value.ToLower() == "true";
                    item.ShowGoal = node.Attributes["ShowGoal"].Value.ToLower() == "true";
                    item.Goal = node.Attributes["Goal"].Value != "" ? Convert.ToDouble(node.Attributes["Goal"].Value) : 0d;
                    item.HigherIsBetter = node.Attributes["HigherIsBetter"].Value.ToLower() == "true";
                    // An empty YAxisMax becomes 0. A non-integer such as "1.5" makes
                    // Convert.ToInt32 throw FormatException, which is not caught here.
                    item.YAxisMax = node.Attributes["YAxisMax"].Value != "" ? Convert.ToInt32(node.Attributes["YAxisMax"].Value) : 0;
                    item.Title = node.Attributes["Title"].Value;
                    item.Description = node.Attributes["Description"].Value;
                    ScoreCardItems.Add(item);
                }
            }
            catch (XmlException ex)
            {
                // The original parse error is kept as the inner exception so its line and position
                // stay available.
                throw new XmlException("XML Parsing exception on ExtendedSettings.XML", ex);
            }
        }

        /// <summary>
        /// Changes the Sql connection settings and optionally clears the loaded core info and reloads
        /// the scorecard items
        /// </summary>
        public bool UpdateSqlConfigSettings(string sqlConnection, int connectionTimeout, int commandTimeout, bool reloadCoreInfo)
        {
            bool result = false;
            sqlConn = sqlConnection;
            connTimeout = connectionTimeout;
            cmdTimeout = commandTimeout;
            // Rebuilds the wrapper so that tts queries and the directly opened connections agree
            // again.
            tts = new NorvoTro.SqlTools.TalkToSql(sqlConn, connTimeout, cmdTimeout);
            if (reloadCoreInfo)
            {
                // Only clears listOfRuns; the runs are not read back. GetAllCoreLoadTestInfo must
                // run again before any method that indexes listOfRuns by run id.
                listOfRuns.Clear();
                xDoc.RemoveAll();
                GetExtendedSettings();
            }
            return result;
        }
        #endregion

        #region Update methods

        #region DB update check routines

        /// <summary>
        /// Run only after Sql_CHECKFORINSTALLEDREPORTING has found the procedure, so that a
        /// database without the reporting objects never reaches this EXEC.
        /// </summary>
        public static readonly string Sql_GETTSLREPORTINGVERSION = @"EXEC TSL_prc_Get_TSL_Reporting_Version";    


        /// <summary>
        /// SQL Function to check for proc existence:
        /// SELECT name FROM sysobjects WHERE name = 'TSL_prc_Get_TSL_Reporting_Version' AND type = 'P'
        /// </summary>
        public static readonly string Sql_CHECKFORINSTALLEDREPORTING = @"SELECT name FROM sysobjects WHERE name = 'TSL_prc_Get_TSL_Reporting_Version' AND type = 'P'";



        /// <summary>
        /// Returns if the reporting engine version in the database is the expected version
        /// </summary>
        /// <param name="expectedVersion"></param>
        /// <returns></returns>
        public bool GetReportingEngineVersion(string expectedVersion)
        {
            String results;
            // An empty result means the version procedure does not exist, so the reporting objects
            // are treated as not installed.
            tts.ExecuteScalarString(Sql_CHECKFORINSTALLEDREPORTING, out results, "");
            if (results == "") { return false; }

            //Needed for upgrade from 5.0.0.0 install
            tts.ExecuteScalarString(Sql_GETTSLREPORTINGVERSION, out results, "");
            if (results.ToLower() == expectedVersion.ToLower())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the number of load test runs that are not yet in the core info table
        /// </summary>
        public int GetNumberOfCoreRowsThatNeedUpdating()
        {
            // Counts LoadTestRun rows that have no TSL_LoadTestCoreInfo row yet. A result of 0
            // means the core info table already covers every run.
            string queryToRun = "SELECT COUNT (LoadTestRunId) FROM LoadTestRun WHERE LoadTestRunId NOT IN (SELECT LoadTestRunId FROM TSL_LoadTestCoreInfo)";
            int rowCount;
            tts.ExecuteScalarInt32(queryToRun, out rowCount, 0);
            return rowCount;
        }

        #endregion

        #region Update the Sprocs
        /// <summary>
        /// Declared without readonly, unlike most queries here, so any code holding the type can
        /// replace it before UpdateReportingEngine runs. The cursor drops every procedure whose
        /// name starts with TSL_, MTSL_ or VSLT_, one EXEC per name.
        /// </summary>
        public static string Sql_DELETEALLOLDSTOREDPROCEDURES = @"
                /*== Code to cleanup all old Procs =================================================================*/
	                --START CODE--
                declare @procName varchar(500) 
                declare cur cursor
                FOR SELECT name FROM sysobjects WHERE (name LIKE 'TSL_%' OR name LIKE 'MTSL_%' OR name LIKE 'VSLT_%') AND type = 'P'
                OPEN cur 
                fetch next from cur into @procName
                while @@fetch_status = 0
                begin
                exec('drop procedure ' + @procName)
                fetch next from cur into @procName 
                end
                close cur
                deallocate cur";

        /// <summary>
        /// Views are matched only on the TSL_ and MTSL_ prefixes. The VSLT_ prefix applies only to
        /// the procedure cleanup.
        /// </summary>
        public static string Sql_DELETEALLOLDVIEWS = @"
                /*== Code to cleanup all old Views =================================================================*/
                --START CODE--
                declare @viewName varchar(500)
                declare cur cursor
                FOR SELECT name FROM sysobjects WHERE (name LIKE 'TSL_%' OR name LIKE 'MTSL_%') AND type = 'V'
                OPEN cur
                fetch next from cur into @viewName
                while @@fetch_status = 0
                begin
                exec('drop view ' + @viewName)
                fetch next from cur into @viewName 
                end
                close cur
                deallocate cur";

        /// <summary>
        /// Drops five tables, each behind an existence check, so the script succeeds on a database
        /// that lacks any of them. Dropping TSL_LoadTestCoreInfo empties the core info, which later
        /// calls to UpdateTheCoreInfoTables rebuild.
        /// </summary>
        public static string Sql_DELETEALLOLDTABLES = @"
                /*== Code to cleanup all old Views =================================================================*/
                --START CODE--
				IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'TSL_LoadTestCoreInfo') AND type in (N'U'))
                BEGIN 
				DROP TABLE TSL_LoadTestCoreInfo
				END
				
                IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'TSL_ScoreCardMachineCPU') AND type in (N'U'))
                BEGIN 
				DROP TABLE TSL_ScoreCardMachineCPU
				END
				
                IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'TSL_ScoreCardMachineAvailableMB') AND type in (N'U'))
                BEGIN 
				DROP TABLE TSL_ScoreCardMachineAvailableMB
				END
				
                IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'TSL_StagingTableForPerfmonImports') AND type in (N'U'))
                BEGIN 
				DROP TABLE TSL_StagingTableForPerfmonImports
				END
				
                IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'TSL_DbChangeLogTypes') AND type in (N'U'))
                BEGIN 
				DROP TABLE TSL_DbChangeLogTypes
				END
";

        //Inserts a row to the change log
        public static readonly string Sql_INSERT_DBCHANGELOG = @"
INSERT INTO TSL_DbChangeLogs (LoadTestRunId, ChangeTypeId, ChangeTime, LogComment) 
VALUES ({0}, {1}, GetDate(),'{2}') 
";

        /// <summary>
        /// Removes the old procs, views and tables and then installs the current scripts.
        /// </summary>
        /// <param name="results">The update information message</param>
        /// <returns></returns>
        public TimeSpan UpdateReportingEngine(out string results)
        {
            // The returned TimeSpan covers the three cleanup scripts and all script files
            // together.
            DateTime startProcessingTime = DateTime.Now;
            string sqlQuery = Sql_DELETEALLOLDSTOREDPROCEDURES;
            // Procedures go first, then views, then tables, and only then are the script files
            // run, so every object is recreated from the current scripts.
            tts.ExecuteNoReturn(sqlQuery);
            // Assigned after each execution. If a script throws, mostRecentSqlQuery still holds
            // the previous query, not the one that failed.
            mostRecentSqlQuery = sqlQuery;
            sqlQuery = Sql_DELETEALLOLDVIEWS;
            tts.ExecuteNoReturn(sqlQuery);
            mostRecentSqlQuery = sqlQuery;
            sqlQuery = Sql_DELETEALLOLDTABLES;
            tts.ExecuteNoReturn(sqlQuery);
            mostRecentSqlQuery = sqlQuery;
            // The message built by UpdateTheSprocs lists each CREATE target and the total count of
            // executed sections.
            results = UpdateTheSprocs();
            return (DateTime.Now - startProcessingTime);
        }

        /// <summary>
        /// This function drops and refreshes the procs and views in the current LoadTest database (if it exists).
        /// </summary>
        /// <returns></returns>
        private string UpdateTheSprocs()
        {
            // Collects the text after each CREATE keyword, up to the end of its line, for the
            // update message.
            StringBuilder versionInfo = new StringBuilder();

            // Uses the working directory plus SqlScriptLocation, which must start and end with a
            // separator, as the default does. The file names are not sorted, so scripts that
            // depend on each other rely on the order GetFiles returns.
            string[] files = Directory.GetFiles(Environment.CurrentDirectory + SqlScriptLocation, "*.sql");
            int totalQueriesRun = 0;
            foreach (string file in files)
            {
                using (StreamReader sr = new StreamReader(file))
                {

                    string text = sr.ReadToEnd();


                    // Files without the section marker are skipped entirely and add nothing to the
                    // query count.
                    if (text.Contains(Sql_QUERY_SECTION_DELIMITER))
                    {
                        // Replace works on raw text, so every occurrence of the literal, including
                        // inside longer names, becomes LoadTestDatabaseName.
                        if (LoadTestDatabaseName != "LoadTest2010")
                        {
                            text = text.Replace("LoadTest2010", LoadTestDatabaseName);
                        }
                        // Drops everything before the first marker, such as header comments, so
                        // the split below yields only executable sections.
                        text = text.Substring(text.IndexOf(Sql_QUERY_SECTION_DELIMITER));
                        //Count the executed Queries
                        int queries = 0;
                        // Example: "hdr--START CODE--\r\nCREATE VIEW V1\r\nAS SELECT
                        // 1\r\nGO\r\n--START CODE--\r\nCREATE PROCEDURE P1\r\nAS ...\r\nGO\r\n"
                        // yields two sections. Each section runs once, so totalQueriesRun grows by
                        // 2.
                        foreach (string section in text.Split(new string[] { Sql_QUERY_SECTION_DELIMITER }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // Each section must contain GO followed by CRLF. With LF-only line
                            // endings IndexOf returns -1 and Substring(0, -1) throws
                            // ArgumentOutOfRangeException. Everything from the first GO onward in
                            // a section is discarded.
                            string thisSqlString = section.Substring(0, section.IndexOf(Sql_QUERY_DELIMITER));
                            tts.ExecuteNoReturn(thisSqlString);
                            queries++;

                            //Print out create statement
                            int fnd = thisSqlString.IndexOf("CREATE ", StringComparison.CurrentCulture);
                            // The match is case-sensitive, so a lowercase create adds nothing to
                            // the message while its section is still executed.
                            if (fnd != -1)
                            {
                                // Skips the seven characters of "CREATE ". For "\r\nCREATE VIEW
                                // V1\r\nAS", fnd moves to the V of VIEW.
                                fnd = fnd + 7;
                                // The search stops at the line feed, so on CRLF text the appended
                                // piece keeps its carriage return, giving "VIEW V1\r". That
                                // carriage return is the only separator between entries in the
                                // message.
                                int eol = thisSqlString.IndexOf("\n", fnd);
                                if (eol > fnd)
                                {
                                    versionInfo.Append(thisSqlString.Substring(fnd, eol - fnd));
                                }
                                else
                                {
                                    // No line feed after CREATE means the statement ends the
                                    // section, so the rest of the text is taken.
                                    versionInfo.Append(thisSqlString.Substring(fnd));
                                }
                            }
                        }
                        totalQueriesRun += queries;
                    }
                }
            }
            // Fills database name, CREATE list and query count into Msg_DATABASEUPDATEINFORMATION.
            return String.Format(Msg_DATABASEUPDATEINFORMATION, LoadTestDatabaseName, versionInfo.ToString(), totalQueriesRun);
        }





        #endregion

        #region Delete old and update the core info table


        /// <summary>
        /// Asynchronous version of UpdateTheCoreInfoTables so that it can be run in the background while
        /// detail info is being written.
        /// </summary>
        /// <returns></returns>
        public async Task<TimeSpan> UpdateTheCoreInfoTablesAsync()
        {
            // Runs on a thread-pool thread and uses the same tts instance as any call made while
            // it is still running.
            return await Task.Run(() => UpdateTheCoreInfoTables());
        }

        /// <summary>
        /// Lists finished runs newest first for a grid. Runs still in progress are excluded.
        /// </summary>
        public static readonly string Sql_GETRUNSFORDATAGRID = @"
SELECT LoadTestRunId AS 'Run #', LoadTestName, StartTime, RunDuration, [Description], FLAG_LoadTestParsingFailed AS [ParsingFailed] 
FROM TSL_View_LoadTestSummary WHERE Outcome != 'InProgress' ORDER BY LoadTestRunId DESC
";

        /// <summary>
        /// {0} is a column name, {1} an operator and {2} a value placed inside quotes. For example,
        /// LoadTestName, LIKE and %Login% give WHERE LoadTestName LIKE '%Login%' AND Outcome !=
        /// 'InProgress'. An apostrophe in the value must be doubled first.
        /// </summary>
        public static readonly string Sql_GETFILTEREDRUNLIST = @"
SELECT LoadTestRunId AS 'Run #', LoadTestName, StartTime, RunDuration, [Description], FLAG_LoadTestParsingFailed AS [ParsingFailed] 
FROM TSL_View_LoadTestSummary WHERE {0} {1} '{2}' AND Outcome != 'InProgress' ORDER BY LoadTestRunId DESC
";

        /// <summary>
        /// This function is the insert query to update the LoadTestCoreInfo table.
        /// </summary>
        /// <returns></returns>
        /// 
        public TimeSpan UpdateTheCoreInfoTables()
        {
            // Timing covers only the single stored procedure call that bulk-inserts the missing
            // core info rows.
            DateTime startProcessingTime = DateTime.Now;
 
            //Insert all of the data
            tts.ExecuteNoReturn(Sql_UPDATELOADTESTCOREINFO);
            return (DateTime.Now - startProcessingTime);
        }
        /// <summary>
        /// GetAllCoreLoadTestInfo reads these columns by name, so renaming or dropping one throws
        /// IndexOutOfRangeException from GetOrdinal there. Unlike the grid queries, this one does
        /// not exclude runs still in progress.
        /// </summary>
        public static readonly string Sql_GETCORERUNLIST = @"
SELECT 
LoadTestRunId
,LoadTestName
,Description
,StartTime
,RunDuration
,RunSettingUsed
,ControllerName
,Outcome
,SampleInterval
,IsLocalRun
,FLAG_TestAborted
,FLAG_ContainsDetailedTimingInfo
,FLAG_ContainsPages
,FLAG_ContainsTransactions
,FLAG_LoadTestParsingFailed
,FLAG_ContainsStepLoadProfile
,LoadTest
,Comment
FROM TSL_View_LoadTestSummary ORDER BY LoadTestRunId DESC
";

        #endregion

        #region Read ScoreCard query
        /// <summary>
        /// Reads one run's aggregate row. {0} is the numeric run id.
        /// </summary>
        public static readonly string Sql_GETCORESCORECARDVALUESFORSINGLERUN = @"
SELECT
      [TotalTests]
      ,[PassedTests]
      ,[FailedTests]
      ,[AvgTT_All]
      ,[TestsSec_All]
      ,[TotalTrans]
      ,[AvgTrET_All]
      ,[AvgTrRT_All]
      ,[TransSec_All]
      ,[TotalPages]
      ,[PagesSec_All]
      ,[AvgPgT_All]
      ,[TotalRequests]
      ,[PassedRequests]
      ,[FailedRequests]
      ,[CachedRequests]
      ,[ReqSec_All]
      ,[AvgReqT_All]
      ,[AvgReqLen_All]
      ,[AvgTT_Pass]
      ,[TestsSec_Pass]
      ,[AvgTrET_Pass]
      ,[AvgTrRT_Pass]
      ,[TransSec_Pass]
      ,[PassedPages]
      ,[PagesSec_Pass]
      ,[AvgPgT_Pass]
FROM TSL_LoadTestCoreInfo WHERE LoadTestRunId = {0}
";

        #endregion

        #region Exec Sprocs

        /// <summary>
        /// {1} is a machine name inside quotes. GetSummaryTimingResultsForReportAsTable doubles any
        /// apostrophe before formatting it in.
        /// </summary>
        public static readonly string Sql_AVERAGECPUFORMACHINE = @"
SELECT CAST(CumulativeValue AS Decimal(15,2)) FROM LoadTestComputedCounterSummary
	WHERE LoadTestRunId = {0} AND CategoryName = 'Processor'
	AND CounterName = '% Processor Time' AND InstanceName = '_Total'
	AND MachineName = '{1}'
";

        /// <summary>
        /// {0} is a comma-separated id list such as 12,13 for the IN clause, and {1} is a fragment
        /// matched with LIKE on both sides. Rows come back grouped per run and machine, ordered by
        /// machine and then by run.
        /// </summary>
        public static readonly string Sql_SCORECARDCPUQUERY = @"
SELECT 
	LoadTestRunId
	, MachineName
	, CAST(MIN(ComputedValue) AS Decimal(15,2)) AS [Min CPU] 
	, CAST(AVG(ComputedValue) AS Decimal(15,2)) AS [Avg CPU] 
	, CAST(MAX(ComputedValue) AS Decimal(15,2)) AS [Max CPU] 
FROM dbo.LoadTestComputedCounterSample
WHERE CategoryName = 'Processor' AND CounterName = '% Processor Time' AND InstanceName = '_Total'
AND MachineName LIKE '%{1}%'
AND LoadTestRunId IN ({0})
GROUP BY LoadTestRunId, MachineName
ORDER BY MachineName, LoadTestRunId ASC
";


        //Format parameters for Sql_GETDATABASEINFO: {0}=DatabaseName
        public static readonly string Sql_GETDATABASEINFO = @"EXEC TSL_prc_GetDatabaseInfo @DatabaseName = {0}";

        //Sql_BIGGESTTABLESBYROWS takes no format parameters
        public static readonly string Sql_BIGGESTTABLESBYROWS = @"EXEC TSL_prc_BiggestTablesByRows";

        //Dates will be {0}=Start, {1}=End
        public static readonly string Sql_DAILYSTATUSRUNLIST = @"exec TSL_prc_DailyStatusRunList @StartDate='{0}', @EndDate='{1}'";

        //To perform a bulk load of data into the core info table
        public static readonly string Sql_UPDATELOADTESTCOREINFO = @"EXEC TSL_prc_UpdateLoadTestCoreInfoTable";
        #endregion

        #region Core Load Test Info
       
        /// <summary>
        /// Both counts come from the rows of the double LEFT JOIN. A run with 3 transaction rows
        /// and 4 page rows reports 12 for each, while a run with no transaction rows and 4 page
        /// rows reports 0 and 4.
        /// </summary>
        public static readonly string Sql_GETTRANSANDPAGEMAXQTYCOUNT = @"
SELECT a.LoadTestRunId, COUNT(b.TransactionId) AS [TransactionCount],COUNT(c.PageId) AS [PageCount] FROM LoadTestRun AS a
LEFT JOIN LoadTestTransactionSummaryData AS b ON a.LoadTestRunId = b.LoadTestRunId
LEFT JOIN LoadTestPageSummaryData AS c ON a.LoadTestRunId = c.LoadTestRunId
WHERE a.Outcome != 'InProgress' 
GROUP BY a.LoadTestRunId ORDER BY a.LoadTestRunId ASC
";

        /// <summary>
        /// Queries to get information for the core info table
        /// </summary>

        //Query to get the agents list to be added
        public static readonly string Sql_GETAGENTLIST = @"
SELECT a.LoadTestRunId, a.AgentName FROM LoadTestRunAgent AS a INNER JOIN 
    TSL_View_LoadTestSummary AS b ON a.LoadTestRunId = b.LoadTestRunId
    WHERE b.FLAG_LoadTestParsingFailed != 1 ORDER BY a.LoadTestRunId ASC";



        /// <summary>
        /// {0} appears three times, once for each reference to the run. The result is the machines
        /// that recorded counters but were neither an agent nor the controller of that run.
        /// DISTINCT collapses the duplicates created by the agent join.
        /// </summary>
        public static readonly string Sql_GETPERFMONMACHINELIST = @"
SELECT DISTINCT MachineName FROM LoadTestPerformanceCounterCategory AS a
INNER JOIN LoadTestRunAgent AS b ON a.LoadTestRunId = b.LoadTestRunId
WHERE a.LoadTestRunId = {0} 
AND MachineName NOT IN 
	(SELECT AgentName FROM LoadTestRunAgent WHERE LoadTestRunId = {0}
	UNION SELECT ControllerName AS [AgentName] FROM LoadTestRun WHERE LoadTestRunId = {0})";

        /// <summary>
        /// Loads the xml of a single run and parses it into the core info
        /// </summary>
        public TimeSpan GetLoadTestXML(string runId, ref LoadTestCoreInfo info)
        {
            // The blob query is formatted with a parameter name instead of a value, so the run id
            // reaches SQL Server as a parameter.
            string command = String.Format(Sql_GETLOADTESTBLOB, "@runId");
            DateTime startProcessingTime = DateTime.Now;
            using (SqlConnection connection = new SqlConnection(sqlConn))
            {
                connection.Open();
                SqlCommand myCommand;
                SqlDataReader myDataReader;
                myCommand = new SqlCommand(command, connection);
                myCommand.CommandTimeout = cmdTimeout;
                // A null runId is sent as DBNull, which matches no row, so xDoc is not reloaded.
                myCommand.Parameters.AddWithValue("@runId", (object)runId ?? DBNull.Value);
                myDataReader = myCommand.ExecuteReader();
                // Each returned row reloads xDoc, so only the last row's document is kept.
                while (myDataReader.Read())
                {
                    //Get the blob that stores the binary of the XML from the file
                    System.IO.MemoryStream blob = new System.IO.MemoryStream((byte[])myDataReader.GetValue(0));
                    //Load the blob from the memorystream
                    xDoc.Load(blob);
                }
                myDataReader.Close();
                myCommand.Dispose();
            }
            // Parses whatever xDoc holds after the loop, using the same ParseLoadTestXML path as
            // GetAllCoreLoadTestInfo.
            ParseLoadTestXML(ref info);
            return (DateTime.Now - startProcessingTime);
        }
        /// <summary>
        /// Queries to get the xml and populate the core info
        /// </summary>
        public static readonly string Sql_GETLOADTESTBLOB = @"select LoadTest from LoadTestRun where LoadTestRunId = {0}";

        /// <summary>
        /// Rebuilds listOfRuns from scratch. For each run it parses the XML blob, adds the
        /// scorecard and perfmon machine lists, and finally attaches the agents. The returned
        /// TimeSpan covers the whole pass.
        /// </summary>
        public TimeSpan GetAllCoreLoadTestInfo()
        {
            DateTime startProcessingTime = DateTime.Now;
            // Cleared up front, so a failure partway through leaves only the runs read so far.
            listOfRuns.Clear();
            using (SqlConnection connection = new SqlConnection(sqlConn))
            {
                SqlCommand myCommand;
                SqlDataReader myDataReader;
                LoadTestCoreInfo info;
                connection.Open();
                myCommand = new SqlCommand(Sql_GETCORERUNLIST, connection);
                myCommand.CommandTimeout = cmdTimeout;
                myDataReader = myCommand.ExecuteReader();
                while (myDataReader.Read())
                {
                    // Runs whose parsing had already failed are skipped. The agent query uses the
                    // same filter, so the agent lookup in AddListOfAgents only sees run ids loaded
                    // here.
                    if (myDataReader.GetBoolean(myDataReader.GetOrdinal("FLAG_LoadTestParsingFailed")) == false)
                    {
                        info = new LoadTestCoreInfo();

                        //Reset results flag
                        info.resultTypes = 0;

                        // Null columns fall back to 0 or an empty string. A null StartTime becomes
                        // the current time.
                        info.runId = myDataReader.IsDBNull(myDataReader.GetOrdinal("LoadTestRunId")) ? 0 : myDataReader.GetInt32(myDataReader.GetOrdinal("LoadTestRunId"));
                        info.LoadTestName = myDataReader.IsDBNull(myDataReader.GetOrdinal("LoadTestName")) ? "" : myDataReader.GetString(myDataReader.GetOrdinal("LoadTestName"));
                        info.description = myDataReader.IsDBNull(myDataReader.GetOrdinal("Description")) ? "" : myDataReader.GetString(myDataReader.GetOrdinal("Description"));
                        info.startTime = myDataReader.IsDBNull(myDataReader.GetOrdinal("StartTime")) ? DateTime.Now : myDataReader.GetDateTime(myDataReader.GetOrdinal("StartTime"));
                        info.duration = myDataReader.IsDBNull(myDataReader.GetOrdinal("RunDuration")) ? 0 : myDataReader.GetInt32(myDataReader.GetOrdinal("RunDuration"));
                        info.runSettingsUsed = myDataReader.IsDBNull(myDataReader.GetOrdinal("RunSettingUsed")) ? "" : myDataReader.GetString(myDataReader.GetOrdinal("RunSettingUsed"));
                        info.controllerName = myDataReader.IsDBNull(myDataReader.GetOrdinal("ControllerName")) ? "" : myDataReader.GetString(myDataReader.GetOrdinal("ControllerName"));
                        info.outcome = myDataReader.IsDBNull(myDataReader.GetOrdinal("Outcome")) ? "" : myDataReader.GetString(myDataReader.GetOrdinal("Outcome"));
                        info.sampleRate = myDataReader.IsDBNull(myDataReader.GetOrdinal("SampleInterval")) ? 0 : myDataReader.GetInt32(myDataReader.GetOrdinal("SampleInterval"));

                        // Each true flag column sets its bit. For example, IsLocalRun and
                        // FLAG_ContainsPages true with the rest false gives IsLocalRun |
                        // ContainsPages. These flag columns must not be null, because GetBoolean
                        // throws on DBNull.
                        info.resultTypes = info.resultTypes |
                            (myDataReader.GetBoolean(myDataReader.GetOrdinal("IsLocalRun")) ? ResultTypesStoredInLoadTest.IsLocalRun : 0) |
                            (myDataReader.GetBoolean(myDataReader.GetOrdinal("FLAG_TestAborted")) ? ResultTypesStoredInLoadTest.TestAborted : 0) |
                            (myDataReader.GetBoolean(myDataReader.GetOrdinal("FLAG_ContainsDetailedTimingInfo")) ? ResultTypesStoredInLoadTest.ContainsDetailedTimingInfo : 0) |
                            (myDataReader.GetBoolean(myDataReader.GetOrdinal("FLAG_ContainsPages")) ? ResultTypesStoredInLoadTest.ContainsPages : 0) |
                            (myDataReader.GetBoolean(myDataReader.GetOrdinal("FLAG_ContainsTransactions")) ? ResultTypesStoredInLoadTest.ContainsTransactions : 0) |
                            (myDataReader.GetBoolean(myDataReader.GetOrdinal("FLAG_ContainsStepLoadProfile")) ? ResultTypesStoredInLoadTest.ContainsStepLoad : 0);

                        //Get the blob that stores the binary of the XML from the file
                        System.IO.MemoryStream blob = new System.IO.MemoryStream((byte[])myDataReader.GetValue(myDataReader.GetOrdinal("LoadTest")));
                        //Load the blob from the memorystream
                        xDoc.Load(blob);

                        // Fills run settings, system-under-test machines and scenarios from xDoc.
                        // A scenario failure sets LoadTestParsingFailed on info, but the run is
                        // still added below.
                        ParseLoadTestXML(ref info);

                        string analysisNotes = myDataReader.IsDBNull(myDataReader.GetOrdinal("Comment")) ? "" : myDataReader.GetString(myDataReader.GetOrdinal("Comment"));

                        // Passes "[" and "]" as the delimiters to StripUserNameFromAnalysisNotes.
                        if (IgnoreUserNameFromAnalysisNotes)
                        {
                            info.analysisNotes = LoadTestCoreInfo.StripUserNameFromAnalysisNotes(analysisNotes, "[", "]");
                        }
                        else
                        {
                            info.analysisNotes = analysisNotes;
                        }
                        // Checked after stripping, so notes that contained only the bracketed
                        // prefix may leave the flag unset.
                        if (info.analysisNotes.Length > 0)
                        {
                            info.resultTypes = info.resultTypes | ResultTypesStoredInLoadTest.ContainsAnalysisNotes;
                        }
                        // The scorecard and perfmon calls receive the connection settings while
                        // this reader is still open on the outer connection.
                        info.GetScorecardTable(sqlConn, connTimeout, cmdTimeout);

                        //Update perfmon machine list
                        info.UpdatePerfmonMachinesList(sqlConn, connTimeout, cmdTimeout);

                        //Add this run to the list
                        listOfRuns.Add(info.runId, info.Clone());
                    }
                }//while
            }
            // Runs after the reader's connection is disposed, so it uses tts and its own
            // connection.
            AddListOfAgents();
            return (DateTime.Now - startProcessingTime);
        }

        /// <summary>
        /// Returns four labelled rows, one each for category, counter, instance and sample counts
        /// of run {0}.
        /// </summary>
        public static readonly string Sql_GETPERFMONCOUNTSFORRUN = @"
SELECT 'Category Count' AS [Item], COUNT (*) AS [Qty] FROM LoadTestPerformanceCounterCategory WHERE LoadTestRunId = {0}
    UNION SELECT 'Counter Count', COUNT (*) FROM LoadTestPerformanceCounter WHERE LoadTestRunId = {0}
    UNION SELECT 'Instance Count', COUNT (*) FROM LoadTestPerformanceCounterInstance WHERE LoadTestRunId = {0}
    UNION SELECT 'Sample Count', COUNT (*) FROM LoadTestPerformanceCounterSample WHERE LoadTestRunId = {0}
";
        /// <summary>
        /// Every value except {0} lands inside quotes, so an apostrophe in any of them must be
        /// doubled before formatting.
        /// </summary>
        public static readonly string Sql_GETINSTANCEIDFROMINSTANCENAMEVIEW = @"SELECT InstanceId, InstanceName FROM MTSL_View_PerfmonInstanceNamesAndIds
            WHERE LoadTestRunId = {0} AND CategoryName = '{1}' AND CounterName = '{2}' AND Instance = '{3}' AND MachineName = '{4}'";
        /// <summary>
        /// The odd placeholders are operators and the even ones quoted values. For example, {1} =
        /// and {3} LIKE allow an exact category with a wildcard counter.
        /// </summary>
        public static readonly string Sql_GETINSTANCEIDFROM_MULTI_INSTANCENAMEVIEW = @"SELECT * FROM MTSL_View_PerfmonInstanceNamesAndIds
            WHERE LoadTestRunId = {0} AND CategoryName {1} '{2}' AND CounterName {3} '{4}' AND Instance {5} '{6}' AND MachineName {7} '{8}'";

        //Format for Column creation (need to duplicate data)
        //0 = ChartName
        //1 = fixedScale
        //2 = RunId
        //3 = Category
        //4 = Counter
        //5 = Instance
        //6 = Machine IN list
        //Return record format
        //ChartName, ChartType, LoadTestRunId, InstanceId, Category, Counter, Instance, Machine, SeriesName, fixedScale

        public static readonly string Sql_GETRIGMACHINECHARTOBJECT_INSTANCEIDS = @"SELECT '{0} - Rig' AS [ChartName], 'Rig' AS [ChartType], LoadTestRunId ,InstanceId
	        ,CategoryName AS [Category]	,CounterName AS [Counter] ,Instance, MachineName AS [Machine]
	        ,InstanceName AS [SeriesName], '{1}' AS [fixedScale] FROM MTSL_View_PerfmonInstanceNamesAndIds
            WHERE LoadTestRunId = {2} AND CategoryName = '{3}' AND CounterName = '{4}' AND Instance = '{5}' AND MachineName IN ({6})";

        /// <summary>
        /// {6} is a ready-made quoted list such as 'M1','M2'. Rows are ordered by series name.
        /// </summary>
        public static readonly string Sql_GETSUTMACHINECHARTOBJECT_INSTANCEIDS = @"
SELECT '{0} - SUT' AS [ChartName], 'Sut' AS [ChartType], LoadTestRunId ,InstanceId
    ,CategoryName AS [Category]	,CounterName AS [Counter] ,Instance, MachineName AS [Machine]
    ,InstanceName AS [SeriesName], '{1}' AS [fixedScale] FROM MTSL_View_PerfmonInstanceNamesAndIds
WHERE LoadTestRunId = {2} AND CategoryName = '{3}' AND CounterName = '{4}' AND Instance = '{5}' AND MachineName IN ({6})
ORDER BY [SeriesName] ASC
";
        /// <summary>
        /// Instance is matched with LIKE here, unlike the Rig and SUT queries, so {5} can carry %
        /// wildcards. The machine filter is not applied.
        /// </summary>
        public static readonly string Sql_GETKEYMETRICCHARTOBJECT_INSTANCEIDS = @"
SELECT '{0}' AS [ChartName], 'KeyMetric' AS [ChartType], LoadTestRunId ,InstanceId
    ,CategoryName AS [Category]	,CounterName AS [Counter] ,Instance, MachineName AS [Machine]
    ,InstanceName AS [SeriesName], '{1}' AS [fixedScale] FROM MTSL_View_PerfmonInstanceNamesAndIds
WHERE LoadTestRunId = {2} AND CategoryName = '{3}' AND CounterName = '{4}' AND Instance LIKE'{5}'
ORDER BY [SeriesName] ASC
";
        public static readonly string Sql_GETCOMBOMACHINECHARTOBJECT_INSTANCEIDS = @"
SELECT '{0}' AS [ChartName], 'Combo' AS [ChartType], LoadTestRunId ,InstanceId
    ,CategoryName AS [Category]	,CounterName AS [Counter] ,Instance, MachineName AS [Machine]
    ,InstanceName AS [SeriesName], '{1}' AS [fixedScale] FROM MTSL_View_PerfmonInstanceNamesAndIds
WHERE LoadTestRunId = {2} AND CategoryName = '{3}' AND CounterName = '{4}' AND Instance LIKE'{5}'
ORDER BY [SeriesName] ASC
";

        public static readonly string Sql_GETSCORECARDMACHINECHARTOBJECT_INSTANCEIDS = @"
SELECT '{0}' AS [ChartName], 'ScoreCard' AS [ChartType], LoadTestRunId ,InstanceId
	,CategoryName AS [Category]	,CounterName AS [Counter] ,Instance, MachineName AS [Machine]
	,InstanceName AS [SeriesName], '{1}' AS [fixedScale] FROM MTSL_View_PerfmonInstanceNamesAndIds
WHERE LoadTestRunId = {2} AND CategoryName = '{3}' AND CounterName = '{4}' AND Instance LIKE'{5}'
ORDER BY [SeriesName] ASC
";

        /// <summary>
        /// {1} is the row limit for TOP and {0} the run id. Exception and counter-threshold
        /// messages are excluded, and identical errors are grouped and counted.
        /// </summary>
        public static readonly string Sql_GETTOPERRORSANDCOUNTS = @"
SELECT TOP {1} COUNT (RequestUri) AS Quantity ,TestCaseName ,RequestUri ,MessageText ,RequestId
    FROM LoadTestMessageView
WHERE SubType != 'LoadTestException' AND SubType NOT LIKE 'LoadTestCounter%'
AND LoadTestRunId = {0}
GROUP BY LoadTestRunId, TestCaseName, RequestUri, MessageText, RequestId
ORDER BY LoadTestRunId, Quantity DESC
";

        /// <summary>
        /// Flattens the first row of the summary table into column name and text pairs.
        /// </summary>
        public Dictionary<string, string> GetSummaryTimingResultsForReport(int runId, bool bUsePerfmon)
        {
            Dictionary<string, string> summaryValues = new Dictionary<string, string>();
            DataTable dataTable = GetSummaryTimingResultsForReportAsTable(runId,bUsePerfmon);
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                // Reads only Rows[0]. An empty result throws IndexOutOfRangeException, and the run
                // id must already be a key in listOfRuns.
                summaryValues.Add(dataTable.Columns[i].ColumnName, dataTable.Rows[0][i].ToString());
            }
            return summaryValues;
        }

        /// <summary>
        /// The two procedures take the same parameters, so GetSummaryTimingResultsForReportAsTable
        /// swaps between them with one format call.
        /// </summary>
        public static readonly string Sql_SUMMARYTIMINGRESULTSFORREPORT = @"EXEC TSL_prc_SummaryTimingResultsForReport 
            @runId={0}, @IncludeTest={1}, @IncludeTransaction={2}, @IncludePage={3}";
        public static readonly string Sql_SUMMARYTIMINGRESULTSUSINGPERFMON = @"EXEC TSL_prc_SummaryTimingResultsUsingPerfmon 
            @runId={0}, @IncludeTest={1}, @IncludeTransaction={2}, @IncludePage={3}";

        /// <summary>
        /// {1} is inserted unquoted, so the caller supplies the quotes or NULL.
        /// </summary>
        public static readonly string Sql_SUMMARY_TESTRESULTS = @"EXEC TSL_prc_Summary_TestResults @runId = {0}, @NameFilter = {1},
            @StartOffset = {2}, @EndOffset = {3}, @IncludeFailedTests = {4}, @OrderByAverageTime = {5}, @IncludeWarmupCooldown = {6}, @NumberOfRows = {7}";

        public static readonly string Sql_SUMMARY_TRANSACTIONRESULTS = @"EXEC TSL_prc_Summary_TransactionResults @runId = {0}, @NameFilter = {1},
            @StartOffset = {2}, @EndOffset = {3}, @IncludeFailedTransactions = {4}, @OrderByAverageTime = {5}, @IncludeWarmupCooldown = {6}, @NumberOfRows = {7}";

        public static readonly string Sql_SUMMARY_PAGERESULTS = @"EXEC TSL_prc_Summary_PageResults @runId = {0}, @NameFilter = {1},
            @StartOffset = {2}, @EndOffset = {3}, @IncludeFailedPages = {4}, @OrderByAverageTime = {5}, @IncludeWarmupCooldown = {6}, @NumberOfRows = {7}";

        public static readonly string Sql_INTERVAL_TESTRESULTS = @"exec TSL_prc_Interval_TestResults @runId = {0}, @NameFilter = {1},
            @StartOffset = {2}, @EndOffset = {3}, @IncludeFailedTests = {4}, @OrderByAverageTime = {5}, @IncludeWarmupCooldown = {6}, @NumberOfRows = {7}";

        public static readonly string Sql_INTERVAL_TRANSACTIONRESULTS = @"exec TSL_prc_Interval_TransactionResults @runId = {0}, @NameFilter = {1},
            @StartOffset = {2}, @EndOffset = {3}, @IncludeFailedTransactions = {4}, @OrderByAverageTime = {5}, @IncludeWarmupCooldown = {6}, @NumberOfRows = {7}";

        public static readonly string Sql_TRANSACTIONRESULTS_GROUPEDBYNAME = @"exec TSL_prc_TransactionResults_GroupedByName @runId = {0}, @StartOffset = {1}, @EndOffset = {2}
, @NameFilter = {3},  @NumberOfRows = {4}";

        public static readonly string Sql_INTERVAL_PAGERESULTS = @"exec TSL_prc_Interval_PageResults @runId = {0}, @NameFilter = {1},
            @StartOffset = {2}, @EndOffset = {3}, @IncludeFailedPages = {4}, @OrderByAverageTime = {5}, @IncludeWarmupCooldown = {6}, @NumberOfRows = {7}";

        public static readonly string Sql_PAGERESULTS_GROUPEDBYNAME = @"exec TSL_prc_PageResults_GroupedByName @runId = {0}, @StartOffset = {1}, @EndOffset = {2}
, @NameFilter = {3}, @NumberOfRows = {4}";

        /// <summary>
        /// GetConstantLoadIntervals reads column 0 of each returned row as the user load and column
        /// 1 as the offset.
        /// </summary>
        public static readonly string Sql_USERLOADPROFILE = @"EXEC TSL_prc_UserLoadProfile @RunId = {0}";


        /// <summary>
        /// Shorthand that always picks the detailed path when the run's flags allow it.
        /// </summary>
        public DataTable GetSummaryTimingResultsForReportAsTable(int runId)
        {
            return GetSummaryTimingResultsForReportAsTable(runId, false);
        }

        /// <summary>
        /// Reads the summary view directly. The integer id is concatenated into the text, and
        /// listOfRuns is not used.
        /// </summary>
        public DataTable NEW_GetSummaryTimingResultsForReportAsTable(int runId)
        {
            string queryToRun = "SELECT * FROM TSL_View_LoadTestSummary WHERE LoadTestRunId = " + runId.ToString();
            DataTable summaryTable;
            tts.ExecuteReaderTable(queryToRun, out summaryTable);
            return summaryTable;
        }

        /// <summary>
        /// Returns a formatted datagrid of all summary details associated with a load test
        /// </summary>
        /// <param name="runId">The selected test run result</param>
        /// <param name="bUsePerfmon">This value indicates if the timing results should be gathered from perfmon</param>
        /// <returns></returns>
        public DataTable GetSummaryTimingResultsForReportAsTable(int runId, bool bUsePerfmon)
        {
            string queryToRun = "";

            //Decide if we should run a summary run or if all other options are disabled and we should run a detailed summary
            if (!bUsePerfmon && listOfRuns[runId].resultTypes.HasFlag(ResultTypesStoredInLoadTest.ContainsDetailedTimingInfo) && !listOfRuns[runId].resultTypes.HasFlag(ResultTypesStoredInLoadTest.TestAborted))
            {
                // The detailed path is used only when perfmon was not requested, the run stored
                // detailed timing and it was not aborted. Transaction and page results are then
                // requested only when the run contains them.
                int includeTransactions = listOfRuns[runId].resultTypes.HasFlag(ResultTypesStoredInLoadTest.ContainsTransactions) ? 1 : 0;
                int includePages = listOfRuns[runId].resultTypes.HasFlag(ResultTypesStoredInLoadTest.ContainsPages) ? 1 : 0;
                // Example: run 42 flagged ContainsDetailedTimingInfo | ContainsPages gives
                // @runId=42, @IncludeTest=1, @IncludeTransaction=0, @IncludePage=1.
                queryToRun = string.Format(Sql_SUMMARYTIMINGRESULTSFORREPORT, runId, 1, includeTransactions, includePages);
            }
            else
            {
                // The perfmon path always requests all three result kinds.
                queryToRun = string.Format(Sql_SUMMARYTIMINGRESULTSUSINGPERFMON, runId, 1, 1, 1);
            }

            DataTable tableToGetSummary;

            // The four columns added next are inserted at ordinals 1 to 4, so they follow the
            // first returned column and push the rest to the right.
            tts.ExecuteReaderTable(queryToRun, out tableToGetSummary);

            //Add information to the summary
            tableToGetSummary.Columns.Add("TestName", typeof(string)).SetOrdinal(1);
            tableToGetSummary.Columns.Add("Description", typeof(string)).SetOrdinal(2);
            tableToGetSummary.Columns.Add("StartTime", typeof(DateTime)).SetOrdinal(3);
            tableToGetSummary.Columns.Add("Duration", typeof(int)).SetOrdinal(4);

            // Fills only the first row from the cached core info. Extra rows returned by the
            // procedure keep these columns null.
            tableToGetSummary.Rows[0]["TestName"] = listOfRuns[runId].LoadTestName;
            tableToGetSummary.Rows[0]["Description"] = listOfRuns[runId].description;
            tableToGetSummary.Rows[0]["StartTime"] = listOfRuns[runId].startTime;
            tableToGetSummary.Rows[0]["Duration"] = listOfRuns[runId].duration;


            //Compute average CPU per machine while we are collecting this info
            TimeSpan elapsedTime = new TimeSpan();
            DateTime correctionFactor = DateTime.Now;

            // Adds one column named machine:CPU per perfmon machine. A repeated name in
            // perfmonMachines throws DuplicateNameException.
            foreach (string machineName in listOfRuns[runId].perfmonMachines)
            {
                // Apostrophes are doubled because the name sits inside quotes in
                // Sql_AVERAGECPUFORMACHINE.
                queryToRun = String.Format(Sql_AVERAGECPUFORMACHINE, runId, (machineName ?? "").Replace("'", "''"));

                object averageCpu;

                elapsedTime = elapsedTime + tts.ExecuteScalarSystemObject(queryToRun, out averageCpu);
                //Add the Average CPU Column
                tableToGetSummary.Columns.Add(machineName + ":CPU", typeof(Double));
                // A null scalar, meaning no processor summary for that machine, is stored as
                // DBNull.
                tableToGetSummary.Rows[0][machineName + ":CPU"] = averageCpu != null ? averageCpu : DBNull.Value;
            }

           return tableToGetSummary;
        }

        #region Constant Load Intervals

        /// <summary>
        /// Finds the intervals in a run where the user load stayed constant.
        /// Each interval holds the start offset, end offset, user load and number of data points.
        /// </summary>
        public TimeSpan GetConstantLoadIntervals(out List<int[]> intervals, int runId)
        {
            // Each entry is { start offset, end offset, user load, point count }. The list is new
            // on every call, so earlier results are discarded.
            intervals = new List<int[]>();
            DateTime startProcessingTime = DateTime.Now;
            int minPoints = minimumPointsForConstantInterval;
            int minSeconds = minimumSecondsForConstantInterval;
            string queryToRun = String.Format(Sql_USERLOADPROFILE, runId);
            DataTable loadProfile;
            tts.ExecuteReaderTable(queryToRun, out loadProfile);
            mostRecentSqlQuery = queryToRun;

            // previousLoad starts at 0, so leading rows with a load of 0 already count as a run of
            // equal loads starting at offset 0.
            int previousLoad = 0;
            int currentLoad = 0;
            int intervalLoad = 0;
            int intervalStart = 0;
            int nextStart = 0;
            int currentOffset = 0;
            int intervalEnd = 0;
            // Starting at 1 counts the row that opened the current run of equal loads. Each
            // further equal row adds one.
            int pointCount = 1;
            foreach (DataRow row in loadProfile.Rows)
            {
                // Column 0 may be any numeric type Convert accepts, but column 1 must be a boxed
                // int or the cast throws InvalidCastException.
                currentLoad = Convert.ToInt32(row.ItemArray[0]);
                currentOffset = (int)row.ItemArray[1];
                // A count of 1 means the previous row began a new run, so the interval start moves
                // to that row's offset.
                if (pointCount == 1)
                {
                    intervalStart = nextStart;
                }
                // Extends the current run. With defaults, 13 rows of load 5 at offsets 0, 5 … 60
                // end with pointCount 13 and intervalEnd 60.
                if (previousLoad == currentLoad)
                {
                    pointCount++;
                    intervalEnd = currentOffset;
                    intervalLoad = currentLoad;
                }
                else
                {
                    // A change of load closes the run. The example above passes, because 13 is at
                    // least 10 and 60 minus 0 is at least 60, and it adds { 0, 60, 5, 13 }. Ten
                    // rows at offsets 0 to 45 would fail the 60-second test.
                    if (pointCount >= minPoints && intervalEnd - intervalStart >= minSeconds)
                    {
                        intervals.Add(new int[] { intervalStart, intervalEnd, intervalLoad, pointCount });
                    }
                    // The row with the new load becomes the first point of the next run, and its
                    // offset becomes the next start.
                    pointCount = 1;
                    nextStart = currentOffset;
                    previousLoad = currentLoad;
                }
            }
            //Add the last interval if the load was still constant at the end
            if (previousLoad == currentLoad && pointCount >= minPoints && intervalEnd - intervalStart >= minSeconds)
            {
                // Without this check, a run of equal loads that lasts to the end of the profile
                // would never be recorded, because only a change of load closes a run.
                intervals.Add(new int[] { intervalStart, intervalEnd, currentLoad, pointCount });
            }
            return (DateTime.Now - startProcessingTime);
        }

        /// <summary>
        /// Finds the intervals in a run where the user load stayed constant and adds them as rows to the table.
        /// </summary>
        public TimeSpan GetConstantLoadIntervals(ref DataTable intervals, int runId)
        {
            // Same scan as the list overload, but each kept interval is appended to the caller's
            // table with the run id first. The table therefore accumulates rows across calls.
            DateTime startProcessingTime = DateTime.Now;
            int minPoints = minimumPointsForConstantInterval;
            int minSeconds = minimumSecondsForConstantInterval;
            string queryToRun = String.Format(Sql_USERLOADPROFILE, runId);
            DataTable loadProfile;
            tts.ExecuteReaderTable(queryToRun, out loadProfile);
            mostRecentSqlQuery = queryToRun;

            int previousLoad = 0;
            int currentLoad = 0;
            int intervalLoad = 0;
            int intervalStart = 0;
            int nextStart = 0;
            int currentOffset = 0;
            int intervalEnd = 0;
            int pointCount = 1;
            foreach (DataRow row in loadProfile.Rows)
            {
                currentLoad = Convert.ToInt32(row.ItemArray[0]);
                currentOffset = (int)row.ItemArray[1];
                if (pointCount == 1)
                {
                    intervalStart = nextStart;
                }
                if (previousLoad == currentLoad)
                {
                    pointCount++;
                    intervalEnd = currentOffset;
                    intervalLoad = currentLoad;
                }
                else
                {
                    if (pointCount >= minPoints && intervalEnd - intervalStart >= minSeconds)
                    {
                        // The object array order must match the five columns created in
                        // AddConstantLoadIntervals, or Rows.Add assigns values to the wrong
                        // columns.
                        intervals.Rows.Add(new object[] { runId, intervalStart, intervalEnd, intervalLoad, pointCount });
                    }
                    pointCount = 1;
                    nextStart = currentOffset;
                    previousLoad = currentLoad;
                }
            }
            //Add the last interval if the load was still constant at the end
            if (previousLoad == currentLoad && pointCount >= minPoints && intervalEnd - intervalStart >= minSeconds)
            {
                intervals.Rows.Add(new object[] { runId, intervalStart, intervalEnd, intervalLoad, pointCount });
            }
            return (DateTime.Now - startProcessingTime);
        }

        /// <summary>
        /// Computes the constant load intervals for all step load runs that have none yet and writes them to the database.
        /// </summary>
        public string AddConstantLoadIntervals()
        {
            DateTime startProcessingTime = DateTime.Now;
            List<int> runIds = new List<int>();
            // Selects step-load runs that have no rows in TSL_LoadTestIntervals yet, so runs
            // already processed are not written twice. The -1 argument is the fallback that the
            // loop below skips.
            tts.ExecuteReaderIntList("\r\nSELECT LoadTestRunId FROM TSL_LoadTestCoreInfo \r\nWHERE FLAG_ContainsStepLoadProfile = 1 AND\r\n\tLoadTestRunId NOT IN (SELECT DISTINCT LoadTestRunId FROM TSL_LoadTestIntervals)", out runIds, -1);
            // Returns early with a message and no database write when every step-load run already
            // has intervals.
            if (runIds.Count == 0)
            {
                return "No Data Added from ConstantIntervals";
            }

            // Column names and order match the interval rows added by the DataTable overload of
            // GetConstantLoadIntervals, and the table is bulk-copied into TSL_LoadTestIntervals.
            DataTable intervalTable = new DataTable();
            intervalTable.Columns.Add("LoadTestRunId", typeof(int));
            intervalTable.Columns.Add("StartOffset", typeof(int));
            intervalTable.Columns.Add("EndOffset", typeof(int));
            intervalTable.Columns.Add("UserLoad", typeof(int));
            intervalTable.Columns.Add("NumberOfDataPoints", typeof(int));

            for (int i = 0; i < runIds.Count; i++)
            {
                if (runIds[i] != -1)
                {
                    GetConstantLoadIntervals(ref intervalTable, runIds[i]);
                }
            }
            TimeSpan readTime = DateTime.Now - startProcessingTime;

            string bulkCopyResults;
            // A single bulk copy writes the intervals of all runs at once. Its own timing is
            // reported separately from the read time.
            TimeSpan writeTime = tts.ExecuteSqlBulkCopy("TSL_LoadTestIntervals", intervalTable, out bulkCopyResults);
            return String.Format("{0} seconds getting data and {1} seconds writing data", readTime.TotalSeconds, writeTime.TotalSeconds);
        }

        #endregion

        #region DailyReports

        /// <summary>
        /// Adds the agent list for the core info table
        /// </summary>
        /// <returns></returns>
        private TimeSpan AddListOfAgents()
        {
            //Start Time calc
            DateTime startProcessingTime = DateTime.Now;
            DataTable tableToGetAgents;
            tts.ExecuteReaderTable(Sql_GETAGENTLIST, out tableToGetAgents);
            for (int i = 0; i < tableToGetAgents.Rows.Count; i++)
            {
                // Column 0 must hold an int run id, and that id must already be a key in
                // listOfRuns, or the lookup throws KeyNotFoundException.
                int runNumber = (int)tableToGetAgents.Rows[i][0];
                // Agents are appended in query order. Calling this twice without refilling
                // listOfRuns lists each agent twice.
                listOfRuns[runNumber].agents.Add(tableToGetAgents.Rows[i][1].ToString());
            }
            return (DateTime.Now - startProcessingTime);
        }

        #endregion

        #region Perfmon Import Data

        #region Get Perfmon Counter Data

        /// <summary>
        /// {1} is inserted unquoted, so the caller passes a quoted string or NULL.
        /// </summary>
        public static readonly string Sql_PERFCOUNTEREXPORTTOCSV = @"EXEC TSL_prc_PerfCounterExportToCSV
            @runId={0}, @InstanceName={1}";

        /// <summary>
        /// Returns the sample series of one counter instance. The instance ids come from the chart
        /// object queries above.
        /// </summary>
        public static readonly string Sql_GETPERFMONCOUNTERSERIES = @"EXEC TSL_prc_PerfCounterValuesByInstanceId @RunId = {0}, @InstanceId = {1}";

        /// <summary>
        /// Queries to get perfmon data on the fly
        /// </summary>
        public static readonly string Sql_GETPERFMON_PAGESAMPLES = @"EXEC TSL_prc_PerfCounterValuesFromPageSamples @RunId = {0}, @RequestUri = N'{1}', @RequestId = {2}";
        /// <summary>
        /// The N prefix sends the name as a Unicode literal. Apostrophes in {1} must still be
        /// doubled.
        /// </summary>
        public static readonly string Sql_GETPERFMON_TRANSACTIONSAMPLES = @"EXEC TSL_prc_PerfCounterValuesFromTransactionSamples @RunId = {0}, @TransactionName = N'{1}'";
        public static readonly string Sql_GETPERFMON_TESTCASESAMPLES = @"EXEC TSL_prc_PerfCounterValuesFromTestCaseSamples @RunId = {0}, @TestCaseName = N'{1}'";

        #endregion

        #region Import Perfmon Data

        /// <summary>
        /// {0} is the numeric run id that the perfmon import starts from.
        /// </summary>
        public static readonly string Sql_GETSTARTINGVALUESFORIMPORTINGPERFMON = @"EXEC TSL_prc_GetStartingValuesForImportingPerfmon @RunId = {0}";

        /// <summary>
        /// The procedure takes one positional argument; what it stands for is set by the procedure
        /// itself.
        /// </summary>
        public static readonly string Sql_UPDATEPERFMONIMPORT = @"EXEC TSL_prc_UpdatePerfmonTablesFromImport {0}";

        #endregion

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Fills info from the document currently in xDoc: the attributes and system-under-test
        /// machines of the active run configuration, then one entry per scenario.
        /// </summary>
        private void ParseLoadTestXML(ref LoadTestCoreInfo info)
        {
            try
            {
                // Keeps the full XML text on info before any element is read, so it is stored even
                // if a later step throws.
                info.loadTestRunXmlAsString = xDoc.InnerXml;
                XmlElement loadTestRoot = xDoc.DocumentElement;
                // Only configurations whose Name equals this attribute are read. Two with the same
                // name would add duplicate keys and throw.
                string currentRunConfig = loadTestRoot.GetAttribute("CurrentRunConfig");
                foreach (XmlElement runConfig in loadTestRoot["RunConfigurations"].ChildNodes)
                {
                    if (runConfig.GetAttribute("Name") == currentRunConfig)
                    {
                        GetTheRunSettings(runConfig, ref info);
                    }
                }//Gets the scenarios
                // Every child of Scenarios is treated as an XmlElement. A comment node there makes
                // the cast throw InvalidCastException.
                foreach (XmlElement scenario in loadTestRoot["Scenarios"].ChildNodes)
                {
                    ProcessScenario(scenario, ref info);
                }
            }
            catch (XmlException e)
            {
                // Only XmlException is caught and written to the console. A missing
                // RunConfigurations or Scenarios element throws NullReferenceException to the
                // caller.
                Console.Write(e.ToString());
            }
            return;
        }

        #region XML Parsing

        /// <summary>
        /// Loads the blob of run runId into xDoc and writes it to fileName. XmlDocument.Save
        /// replaces an existing file.
        /// </summary>
        public string SaveLoadTestXML(int runId, string fileName)
        {
            // runId is an int, so formatting it straight into the query text needs no quoting.
            string command = String.Format(Sql_GETLOADTESTBLOB, runId);
            DateTime startProcessingTime = DateTime.Now;
            using (SqlConnection connection = new SqlConnection(sqlConn))
            {
                connection.Open();
                SqlCommand myCommand;
                SqlDataReader myDataReader;
                myCommand = new SqlCommand(command, connection);
                myCommand.CommandTimeout = cmdTimeout;
                myDataReader = myCommand.ExecuteReader();
                // With no matching row, xDoc keeps its previous document and that is what gets
                // saved.
                while (myDataReader.Read())
                {
                    //Get the blob that stores the binary of the XML from the file
                    System.IO.MemoryStream blob = new System.IO.MemoryStream((byte[])myDataReader.GetValue(0));
                    //Load the blob from the memorystream
                    xDoc.Load(blob);
                }
                myDataReader.Close();
                myCommand.Dispose();




            }

            // The returned message does not depend on whether a blob was found.
            xDoc.Save(fileName);

            return String.Format("{0} Saved Successfully", fileName);
        }

        /// <summary>
        /// Parses the XML for Test run configuration and Agent Counter sets
        /// </summary>
        /// <param name="xElement"></param>
        /// <param name="info"></param>
        private static void GetTheRunSettings(XmlElement xElement, ref LoadTestCoreInfo info)
        {
            // Adds each attribute by name. A key already present in runConfiguration throws
            // ArgumentException, which ParseLoadTestXML does not catch, so info must start empty.
            foreach (XmlAttribute att in xElement.Attributes)
            {
                info.runConfiguration.Add(att.Name, att.Value);
            }
            //Getting the Defined Counter Sets
            foreach (XmlElement data in xElement.ChildNodes)
            {
                if (data.Name == "CounterSetMappings")
                {
                    foreach (XmlElement counterSetMapping in data.ChildNodes)
                    {
                        // ComputerName values starting with "[" are skipped, so only literal
                        // machine names reach sutMachines.
                        if (!counterSetMapping.GetAttribute("ComputerName").StartsWith("["))
                        {
                            //Only add if not an array name
                            info.sutMachines.Add(counterSetMapping.GetAttribute("ComputerName"));
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Parses the xml for the scenario settings
        /// </summary>
        /// <param name="xElement"></param>
        /// <param name="info"></param>
        private static void ProcessScenario(XmlElement xElement, ref LoadTestCoreInfo info)
        {
            try
            {
                // Any failure in this block drops the whole scenario and sets
                // LoadTestParsingFailed on info instead of throwing.
                Dictionary<string, string> scenario = new Dictionary<string, string>();
                // The scenario name becomes the key in info.scenarios. A duplicate name throws,
                // and the catch marks the run as failed.
                string name = xElement.Attributes["Name"].Value;
                foreach (XmlAttribute att in xElement.Attributes)
                {
                    scenario.Add(att.Name, att.Value);
                }
                //Add the ThinkTimePattern
                scenario.Add("ThinkPattern", xElement.ChildNodes[0].Attributes["Pattern"].Value);
                //Add the Load profile info to the dictionary
                string loadProfile = "";
                // Relies on the second child node being the load profile. Its attributes become
                // text such as "A"="1", "B"="2", with a trailing comma and space.
                foreach (XmlAttribute loadProfileData in xElement.ChildNodes[1].Attributes)
                {
                    // Expects the first child to carry a Pattern attribute for ThinkPattern.
                    // Otherwise the null access throws and the run is flagged as failed.
                    loadProfile = loadProfile + String.Format("\"{0}\"=\"{1}\", ", loadProfileData.Name, loadProfileData.Value);
                }
                scenario.Add("LoadProfile", loadProfile);
                //Get the test mix for each scenario
                string testMix = "";
                // Collects TestMix, InitializeTest and TerminateTest entries in document order
                // into one semicolon-separated string.
                for (int i = 0; i < xElement.ChildNodes.Count; i++)
                {

                    if (xElement.ChildNodes[i].Name == "TestMix")
                    {
                        foreach (XmlElement data in xElement.ChildNodes[i].ChildNodes)
                        {
                            // Puts the percentage first. A test named Login at 25 becomes
                            // "[25%]\tLogin;".
                            testMix = testMix + String.Format("[{1}%]\t{0};", data.Attributes["Name"].Value, data.Attributes["Percentage"].Value);
                        }
                        continue;
                    }
                    if (xElement.ChildNodes[i].Name == "TerminateTest")
                    {
                        foreach (XmlElement data in xElement.ChildNodes[i].ChildNodes)
                        {
                            // Marks the test as a terminate test, for example "Terminate
                            // Test\tCleanup;".
                            testMix = testMix + String.Format("{1}\t{0};", data.Attributes["Name"].Value, "Terminate Test");
                        }
                        continue;
                    }
                    if (xElement.ChildNodes[i].Name == "InitializeTest")
                    {
                        foreach (XmlElement data in xElement.ChildNodes[i].ChildNodes)
                        {
                            testMix = testMix + String.Format("{1}\t{0};", data.Attributes["Name"].Value, "Initialize Test");
                        }
                        continue;
                    }
                }
                //Add Test Mix info to the dictionary
                scenario.Add("TestMix", testMix.Substring(0, testMix.Length - 1));
                // The trailing semicolon is trimmed just above. A scenario with no entries leaves
                // the mix empty, so Substring(0, -1) throws and the catch flags the run.
                info.scenarios.Add(name, scenario);

                return;
            }
            catch (Exception e)
            {
                string errTxt = String.Format("ProcessScenario failed for run {0}\r\n\r\n Exception:\r\n{1}\r\n{2}", info.runId, e.Message, e.StackTrace);
                // The flag is OR-ed into the run's result types, leaving its other bits unchanged.
                // The scenario itself is not added.
                info.resultTypes = info.resultTypes | ResultTypesStoredInLoadTest.LoadTestParsingFailed;
                return;
            }
        }

        #endregion
    }




}
