using System;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security;
using NorvoTro.SqlTools;
using System.Text;

namespace ReportingEngine
{
    /// <summary>
    /// Values are distinct bits, so several result types can be combined in one value.
    /// </summary>
    [Flags]
    public enum ResultTypesStoredInLoadTest
    {
        /// <summary>
        /// Load test contained pages in the data collected from the run.
        /// </summary>
        ContainsPages = 0x1,
        /// <summary>
        /// Load test contained transactions in the data collected from the run.
        /// </summary>
        ContainsTransactions = 0x2,
        /// <summary>
        /// Load test contained detailed timing information for objects that were measured.
        /// </summary>
        ContainsDetailedTimingInfo = 0x4,
        /// <summary>
        /// Flag that indicated the load test was run locally, not via a distributed load test.
        /// </summary>
        IsLocalRun = 0x8,
        /// <summary>
        /// Run contained analysis notes entered at test completion for arbitrary later reference by questions or company analysis engines.
        /// </summary>
        ContainsAnalysisNotes = 0x10,
        /// <summary>
        /// Test was aborted before completion.
        /// </summary>
        TestAborted = 0x20,
        /// <summary>
        /// A fatal error in the process of parsing the Load Test xml file impaired logging. Needs DBA attention.
        /// </summary>
        LoadTestParsingFailed = 0x40,
        /// <summary>
        /// Test run contained step load information
        /// </summary>
        ContainsStepLoad = 0x80,
        /// <summary>
        /// The run's perfmon counters hold every machine's, so the agents need not be listed apart.
        /// </summary>
        AllMachinePerfmonCounters = 0x100
    }
    /// <summary>
    /// Core facts of one load test run, with its scorecard and machine lists, used to fill report
    /// templates.
    /// </summary>
    public class LoadTestCoreInfo
    {
        #region Properties
        public Int32 runId { get; set; }
        public String LoadTestName { get; set; }
        public String description { get; set; }
        public String analysisNotes { get; set; }
        public DateTime startTime { get; set; }
        public Int32 duration { get; set; }
        public Int32 sampleRate { get; set; }
        public String outcome { get; set; }
        public String runSettingsUsed { get; set; }
        public String controllerName { get; set; }
        public ResultTypesStoredInLoadTest resultTypes { get; set; }
        public DataTable scorecardItems { get; set; }
        public String loadTestRunXmlAsString { get; set; }
        public Dictionary<string, String> runConfiguration { get; set; }
        public Dictionary<string, Dictionary<string, String>> scenarios { get; set; } //scenario name, dictionary of settings, set of scenarios used for this specific test run
        public Collection<string> agents { get; set; }
        public Collection<string> sutMachines { get; set; } //List of all non-agent machines being monitored - controller included.
        public Collection<string> perfmonMachines { get; set; } // List of all machines that have perfmon running, excluding controller and agents.
        #endregion Properties
        public LoadTestCoreInfo()
        {
            runConfiguration = new Dictionary<string, string>();
            scenarios = new Dictionary<string, Dictionary<string, String>>();
            agents = new Collection<string>();
            sutMachines = new Collection<string>();
            perfmonMachines = new Collection<string>();
            // All collections start empty, so template filling can read agents.Count before any
            // query has run.
            scorecardItems = new DataTable();
        }

        public LoadTestCoreInfo Clone()
        {
            // The copy shares the dictionaries, collections and scorecard table with this
            // instance; every property is copied.
            return new LoadTestCoreInfo
            {
                runId = this.runId,
                LoadTestName = this.LoadTestName,
                description = this.description,
                analysisNotes = this.analysisNotes,
                startTime = this.startTime,
                duration = this.duration,
                sampleRate = this.sampleRate,
                runSettingsUsed = this.runSettingsUsed,
                controllerName = this.controllerName,
                resultTypes = this.resultTypes,
                runConfiguration = this.runConfiguration,
                scenarios = this.scenarios,
                sutMachines = this.sutMachines,
                perfmonMachines = this.perfmonMachines,
                agents = this.agents,
                loadTestRunXmlAsString = this.loadTestRunXmlAsString,
                outcome = this.outcome,
                scorecardItems = this.scorecardItems
            };
        }
        /// <summary>
        /// Acquires the core scorecard values for this test run.
        /// </summary>
        /// <param name="sqlConn">the server/database connection string</param>
        /// <param name="connTimeout">connection timeout in seconds</param>
        /// <param name="cmdTimeout">SQL command timeout</param>
        /// <returns>Timespan indicating amount of time it took to run the query.</returns>
        public TimeSpan GetScorecardTable(string sqlConn, Int32 connTimeout, Int32 cmdTimeout)
        {
            TalkToSql mySql = new TalkToSql(sqlConn, connTimeout, cmdTimeout);
            // runId is inserted into the command text with string.Format, so the query template
            // must have a {0} placeholder.
            string mySqlCmd = string.Format(TSL_ReportingEngine.Sql_GETCORESCORECARDVALUESFORSINGLERUN, this.runId);
            DataTable tmpScorecardItems;
            TimeSpan elapsed = mySql.ExecuteReaderTable(mySqlCmd, out tmpScorecardItems);
            // The scorecard is replaced even if the query returns no rows.
            this.scorecardItems = tmpScorecardItems;
            return elapsed;
        }
        /// <summary>
        /// Default perfmon machines collection from the Core objects is not very useful for reporting and charting. This function updates the list of machines for which perfmon data is stored so that this instance can be used for charting.
        /// </summary>
        /// <param name="sqlConn">the server/database connection string</param>
        /// <param name="connTimeout">connection timeout in seconds</param>
        /// <param name="cmdTimeout">SQL command timeout</param>
        public void UpdatePerfmonMachinesList(string sqlConn, Int32 connTimeout, Int32 cmdTimeout)
        {
            TalkToSql mySql = new TalkToSql(sqlConn, connTimeout, cmdTimeout);
            string mySqlCmd = string.Format(TSL_ReportingEngine.Sql_GETPERFMONMACHINELIST, this.runId);
            this.perfmonMachines = mySql.ExecuteReaderStringCollection(mySqlCmd, "");
        }


        /// <summary>
        /// Substitutes some core load test values for placeholders within an HTML report template string. Returns the string with values inserted in place of placeholders.
        /// </summary>
        /// <param name="inputString">string containing sequences to be replaced with core load test values</param>
        /// <param name="startDelimiter">Substitution strings are preceded by a start delimiter, default = '{{'</param>
        /// <param name="endDelimiter">Substitution strings are followed by end delimiter, default = '}}'</param>
        /// <returns>string containing substitutions inserted.</returns>
        public String UpdateMainReportStringWithValues(String inputString, String startDelimiter = "{{",String endDelimiter = "}}")
        {
            Dictionary<string, string> noTimingInfo = new Dictionary<string, string>();
            // Passes an empty dictionary, so only the core placeholders are replaced.
            return this.UpdateMainReportStringWithValues(inputString, noTimingInfo, startDelimiter, endDelimiter);
        }
        public String UpdateMainReportStringWithValues(String inputString, Dictionary<string, string> timingInfo, String startDelimiter = "{{", String endDelimiter = "}}")
        {
            StringBuilder retString = new StringBuilder(inputString);
            // Core placeholders are replaced before timingInfo, so a timingInfo key with a core
            // name finds nothing left to replace. Text values are escaped for the XAML or HTML
            // template, so a name such as "Login & Browse" keeps it well formed.
            retString = retString.Replace(startDelimiter + "LoadTestName" + endDelimiter, SecurityElement.Escape(this.LoadTestName));
            // Uses the current culture for day and month names.
            retString = retString.Replace(startDelimiter + "LoadTestExecutionDate" + endDelimiter, this.startTime.ToString("dddd, MMMM dd yyyy h:mm:ss tt"));
            retString = retString.Replace(startDelimiter + "StartTimeFormatted" + endDelimiter, this.startTime.ToString());
            // Integer division truncates: a duration of 119 gives "1 minutes".
            retString = retString.Replace(startDelimiter + "DurationFormatted" + endDelimiter, (this.duration / 60).ToString() + " minutes");
            retString = retString.Replace(startDelimiter + "Outcome" + endDelimiter, SecurityElement.Escape(this.outcome));
            retString = retString.Replace(startDelimiter + "RunSettings" + endDelimiter, SecurityElement.Escape(this.runSettingsUsed));
            retString = retString.Replace(startDelimiter + "Controller" + endDelimiter, SecurityElement.Escape(this.controllerName));
            // agents must not be null here, or this throws.
            retString = retString.Replace(startDelimiter + "AgentCount" + endDelimiter, this.agents.Count.ToString());
            retString = retString.Replace(startDelimiter + "TestDescription" + endDelimiter, SecurityElement.Escape(this.description));
            // A null timingInfo is allowed and simply adds no replacements.
            if (timingInfo != null)
            {
                foreach (KeyValuePair<string, string> pair in timingInfo)
                {
                    retString = retString.Replace(startDelimiter + pair.Key + endDelimiter, SecurityElement.Escape(pair.Value));
                }
            }
            return retString.ToString();
        }
        /// <summary>
        /// Analysis notes can contain additional information entered by load test analysts. To preserve the source of the analysis notes, the load test analysis engine adds a user identifier in brackets (i.e. [UserName].) This function will
        /// strip the user identification off, and return the string value without user identifier for display.
        /// Arguments:
        /// </summary>
        /// <param name="inputString">The string that is to be processed, usually the analysisNotes field of a LoadTestCoreInfo instance.</param>
        /// <param name="startDelimiter">The character string identifying the start of the user name that is to be extracted, defaults to usual value of '['</param>
        /// <param name="endDelimiter">The character string identifying the end of the user name that is to be extracted, defaults to usual value of ']'</param>
        /// <returns>A string that is equal to the returned analysisNotes field with the problematic user name stripped out.</returns>
        public static string StripUserNameFromAnalysisNotes(string inputString, string startDelimiter = "[", string endDelimiter = "]")
        {
            // The delimiters are searched with culture-sensitive IndexOf; a null input throws.
            Int32 startDelimiterPos = inputString.IndexOf(startDelimiter);
            Int32 endDelimiterPos = inputString.IndexOf(endDelimiter);
            // A note is stripped only when it starts with the start delimiter and the end delimiter
            // comes later; "[Ann]ok" gives "ok" and "[Ann]" gives "".
            if (startDelimiterPos == 0 && endDelimiterPos > startDelimiterPos)
            {
                return inputString.Substring(endDelimiterPos + 1);
            }
            else
            {
                // Input without a leading user tag is returned as it is.
                return inputString;
            }
        }
    }
}
