/*
 * Builds chart series and interval report tables for the run in currentlyHighlightedRunId, and
 * handles start-up and application settings. GetChartObjectsFromXmlFile reads the chart definition
 * XML and runs one SQL query for each enabled counter through the Add*ChartObjectsToTable helpers,
 * merging every result into _chartObjectsTable and binding it to the grid.
 * AddChartObjectsToSeriesSets must run after that, because it turns those rows into series objects
 * with colours and interval values. The Add*IntervalTablesToReport methods share one pattern:
 * check the run's result-type flags, split the run into constant-load intervals, run one stored
 * procedure per interval, and append each result as a table to rtbResults. Start-up and settings
 * flow through LoadAppSettings, InitializeTheApp and SaveAppSettings; the last re-enters
 * InitializeTheApp while the engine re is still unset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using ReportingEngine;
using ReportGenerator;
using IxbeRia.Dialog_Boxes;
using Colors = System.Windows.Media.Colors;
using Color = System.Drawing.Color;

namespace IxbeRia
{
    public partial class MainWindow : System.Windows.Window
    {

        #region Private methods

        #region EscapeSqlLiteral

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. it's
        /// becomes it''s. Null passes through as null, and string.Format renders null as nothing,
        /// so a quoted slot then becomes ''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion

        #region GetChartObjectsFromXmlFile

        /// <summary>
        /// Rebuilds _chartObjectsTable from scratch, so rows from an earlier run or an earlier call
        /// are discarded. The XML sections are read in a fixed order: key metrics, then SUT
        /// counters, then rig counters, then combo sets. That order becomes the row order, and
        /// therefore the chart order in AddChartObjectsToSeriesSets.
        /// </summary>
        private void GetChartObjectsFromXmlFile()
        {
            // Elapsed time from here is passed to AddDebugTimingInfo once the grid is bound.
            var startTime = System.DateTime.Now; // Used to track efficiency of this proc
            var machineListByAlias = new Dictionary<string, string>();

            _chartObjectsTable = new DataTable(); // clear out the contents of any previous objects
            // Column names match the aliases used in the SELECT queries, so DataTable.Merge lines
            // each result up by name. Position matters too: AddChartObjectsToSeriesSets reads
            // columns by index, with 0 ChartName, 2 LoadTestRunId, 3 InstanceId and 9 fixedScale.
            _chartObjectsTable.Columns.Add("ChartName");
            _chartObjectsTable.Columns.Add("ChartType");
            // The run and instance ids are typed Int32 so the later (int) casts on merged rows
            // hold.
            _chartObjectsTable.Columns.Add("LoadTestRunId", Type.GetType("System.Int32"));
            _chartObjectsTable.Columns.Add("InstanceId", Type.GetType("System.Int32"));
            _chartObjectsTable.Columns.Add("Category");
            _chartObjectsTable.Columns.Add("Counter");
            _chartObjectsTable.Columns.Add("Instance");
            _chartObjectsTable.Columns.Add("Machine");
            _chartObjectsTable.Columns.Add("SeriesName");
            _chartObjectsTable.Columns.Add("fixedScale");
            _chartObjectsTable.Columns.Add("topQty", Type.GetType("System.Int32"));
            _chartObjectsTable.Columns.Add("sortOrder");

            BuildListOfTestRigMachines(currentlyHighlightedRunId);

            try
            {
                // Only XmlException is caught below. A missing attribute (null reference) or an
                // unknown alias key is not caught, so it leaves this method uncaught and the grid
                // is not rebound.
                var chartObjectFile = new XmlDocument();
                chartObjectFile.Load(Properties.Settings.Default.ChartObjectFileName);

                // Map each machine alias to its list of machines
                foreach (XmlNode machineAliasNode in chartObjectFile.GetElementsByTagName(
                    Properties.Settings.Default.Charting_MachineAliasSetToUse))
                {
                    // Each alias name must be unique within the chosen alias set; Dictionary.Add
                    // throws on a repeated name.
                    foreach (XmlNode machineAlias in machineAliasNode.ChildNodes)
                        if (machineAlias.Attributes != null)
                            machineListByAlias.Add(machineAlias.Attributes["name"].Value,
                                machineAlias.Attributes["machineList"].Value);
                }

                // Grab Key Metrics first, then SUT, then Rig Metrics, then Combo metrics
                foreach (XmlNode keyNode in chartObjectFile.GetElementsByTagName("KeyMetricsCounters"))
                {
                    // Every child element needs enabled, name, category, counter, instance and
                    // fixedscale attributes. The enabled test ignores case, so TRUE and True both
                    // count as on; nodes without attributes, such as comments, are skipped.
                    foreach (XmlNode counterNode in keyNode.ChildNodes)
                        if (counterNode.Attributes != null && counterNode.Attributes["enabled"].Value.ToLower() ==
                            "true")
                            AddKeyMetricChartObjectsToTable(
                                counterNode.Attributes["name"].Value
                                , counterNode.Attributes["category"].Value
                                , counterNode.Attributes["counter"].Value
                                , counterNode.Attributes["instance"].Value
                                , counterNode.Attributes["fixedscale"].Value
                                , ChartCategory.CoreMetric);
                }
                foreach (XmlNode sutNode in chartObjectFile.GetElementsByTagName("SutCounters"))
                {
                    foreach (XmlNode counterNode in sutNode.ChildNodes)
                        if (counterNode.Attributes != null && counterNode.Attributes["enabled"].Value.ToLower() == "true")
                        {
                            // A machineList value containing a double underscore is treated as an
                            // alias name and swapped for that alias's machine list from the set
                            // read above. Any other value is used as the list itself. Either way,
                            // it goes into the SQL IN (...) clause as written.
                            var machineList = counterNode.Attributes["machineList"].Value.Contains("__")
                                ? machineListByAlias[counterNode.Attributes["machineList"].Value]
                                : counterNode.Attributes["machineList"].Value;

                            // SutMachine selects the SUT query form in
                            // AddMachineChartObjectsToTable.
                            AddMachineChartObjectsToTable(
                                counterNode.Attributes["name"].Value
                                , counterNode.Attributes["category"].Value
                                , counterNode.Attributes["counter"].Value
                                , counterNode.Attributes["instance"].Value
                                , machineList
                                , counterNode.Attributes["fixedscale"].Value
                                , ChartCategory.SutMachine);
                        }
                }
                foreach (XmlNode rigCountersNode in chartObjectFile.GetElementsByTagName("TestRigCounters"))
                {
                    foreach (XmlNode counterNode in rigCountersNode.ChildNodes)
                        if (counterNode.Attributes != null && counterNode.Attributes["enabled"].Value.ToLower() == "true")
                        {
                            var machineList = counterNode.Attributes["machineList"].Value.Contains("__")
                                ? machineListByAlias[counterNode.Attributes["machineList"].Value]
                                : counterNode.Attributes["machineList"].Value;

                            // RigMachine is the only category that selects the rig query form.
                            AddMachineChartObjectsToTable(
                                counterNode.Attributes["name"].Value
                                , counterNode.Attributes["category"].Value
                                , counterNode.Attributes["counter"].Value
                                , counterNode.Attributes["instance"].Value
                                , machineList
                                , counterNode.Attributes["fixedscale"].Value
                                , ChartCategory.RigMachine);
                        }
                }
                // A combo set must itself be enabled before its children are read. All enabled
                // children share the set's name as display name, so their rows end up under one
                // chart name.
                foreach (XmlNode comboSetsNode in chartObjectFile.GetElementsByTagName("ComboChartSets"))
                {
                    foreach (XmlNode comboSet in comboSetsNode.ChildNodes)
                        if (comboSet.Attributes != null && comboSet.Attributes["enabled"].Value.ToLower() == "true")
                        {
                            var comboSetName = comboSet.Attributes["name"].Value;
                            foreach (XmlNode counterNode in comboSet.ChildNodes)
                                if (counterNode.Attributes != null && counterNode.Attributes["enabled"].Value.ToLower() == "true")
                                    AddComboChartObjectsToTable(
                                        comboSetName
                                        , counterNode.Attributes["category"].Value
                                        , counterNode.Attributes["counter"].Value
                                        , counterNode.Attributes["instance"].Value
                                        , counterNode.Attributes["fixedscale"].Value
                                        , ChartCategory.ComboMetric);
                        }
                }

                // The grid is bound only after every query has merged, so it shows the complete
                // set in one step.
                dgRunResults.ItemsSource = _chartObjectsTable.AsDataView();

                AddDebugTimingInfo(System.DateTime.Now - startTime, "-----     NewGetChartObjectsFromXmlFile");
            }
            catch (XmlException exc)
            {
                MessageBox.Show(exc.ToString());
            }
        }

        #endregion

        #region AddMachineChartObjectsToTable

        /// <summary>
        /// Builds a SELECT against the per-instance view for one counter on the given machines and
        /// merges its rows into _chartObjectsTable. Placeholders are {0} display name, {1} scale,
        /// {2} run id, {3} category, {4} counter, {5} instance pattern matched with LIKE (so %
        /// wildcards apply) and {6} the machine list.
        /// </summary>
        private void AddMachineChartObjectsToTable(string displayName, string categoryName, string counterName
        , string instanceName, string rigMachineNames, string scale, ChartCategory chartCategory)
        {
            // The rig form labels rows with the suffix " - Rig" and has no ORDER BY. The SUT form
            // adds " - SUT" and sorts by series name, so SUT series get colours in name order.
            var rigSqlFormat = @"SELECT '{0} - Rig' AS [ChartName], 'Rig' AS [ChartType], LoadTestRunId ,InstanceId
	            ,CategoryName AS [Category]	,CounterName AS [Counter] ,Instance, MachineName AS [Machine]
	            ,InstanceName AS [SeriesName], '{1}' AS [fixedScale] FROM MTSL_View_PerfmonInstanceNamesAndIds
                WHERE LoadTestRunId = {2} AND CategoryName = '{3}' AND CounterName = '{4}' AND Instance LIKE '{5}' AND MachineName IN ({6})";
            var sutSqlFormat = @"SELECT '{0} - SUT' AS [ChartName], 'Sut' AS [ChartType], LoadTestRunId ,InstanceId
                    ,CategoryName AS [Category]	,CounterName AS [Counter] ,Instance, MachineName AS [Machine]
                    ,InstanceName AS [SeriesName], '{1}' AS [fixedScale] FROM MTSL_View_PerfmonInstanceNamesAndIds
                WHERE LoadTestRunId = {2} AND CategoryName = '{3}' AND CounterName = '{4}' AND Instance LIKE '{5}' AND MachineName IN ({6})
                ORDER BY [SeriesName] ASC";
            string sql;

            // The machine list is not passed through the escape step. It is placed inside IN ( )
            // as given, so it must already be a comma-separated list of quoted names, like the one
            // BuildListOfTestRigMachines produces.
            displayName = EscapeSqlLiteral(displayName);
            scale = EscapeSqlLiteral(scale);
            categoryName = EscapeSqlLiteral(categoryName);
            counterName = EscapeSqlLiteral(counterName);
            instanceName = EscapeSqlLiteral(instanceName);

            // Any category other than RigMachine falls through to the SUT query.
            if (chartCategory == ChartCategory.RigMachine)
                sql = string.Format(
                    rigSqlFormat, displayName, scale, currentlyHighlightedRunId, categoryName, counterName, instanceName,
                    rigMachineNames);
            else
                sql = string.Format(
                    sutSqlFormat, displayName, scale, currentlyHighlightedRunId, categoryName, counterName, instanceName,
                    rigMachineNames);


            DataTable currCounterObjs;

            tts.ExecuteReaderTable(sql, out currCounterObjs);
            // The query is recorded after it runs, so mostRecentSqlQuery holds the last statement
            // sent from any of these helpers.
            mostRecentSqlQuery = sql;
            _chartObjectsTable.Merge(currCounterObjs); // Add the results of this object query to the growing _chartObjectsTable
        }

        #endregion

        #region AddKeyMetricChartObjectsToTable

        /// <summary>
        /// Fills the shared key-metric query text from TSL_ReportingEngine. It uses the same
        /// placeholder order as the machine queries, minus the machine list. The chartCategory
        /// argument does not enter the query.
        /// </summary>
        private void AddKeyMetricChartObjectsToTable(string displayName, string categoryName, string counterName,
            string instanceName, string scale, ChartCategory chartCategory)
        {
            var sql = string.Format(ReportingEngine.TSL_ReportingEngine.Sql_GETKEYMETRICCHARTOBJECT_INSTANCEIDS
                , EscapeSqlLiteral(displayName), EscapeSqlLiteral(scale), currentlyHighlightedRunId
                , EscapeSqlLiteral(categoryName), EscapeSqlLiteral(counterName), EscapeSqlLiteral(instanceName));

            DataTable currCounterObjs;
            tts.ExecuteReaderTable(sql, out currCounterObjs);
            mostRecentSqlQuery = sql;
            _chartObjectsTable.Merge(currCounterObjs); // Add the results of this object query to the growing _chartObjectsTable
        }

        #endregion

        #region AddComboChartObjectsToTable

        /// <summary>
        /// Same flow as the key-metric helper, using the combo query text. Each call adds one
        /// counter's rows under the combo set's display name.
        /// </summary>
        private void AddComboChartObjectsToTable(string displayName, string categoryName, string counterName
        , string instanceName, string scale, ChartCategory chartCategory)
        {
            var sql = string.Format(TSL_ReportingEngine.Sql_GETCOMBOMACHINECHARTOBJECT_INSTANCEIDS
                , EscapeSqlLiteral(displayName), EscapeSqlLiteral(scale), currentlyHighlightedRunId
                , EscapeSqlLiteral(categoryName), EscapeSqlLiteral(counterName), EscapeSqlLiteral(instanceName));

            DataTable currCounterObjs;
            tts.ExecuteReaderTable(sql, out currCounterObjs);
            mostRecentSqlQuery = sql;
            _chartObjectsTable.Merge(currCounterObjs); // Add the results of this object query to the growing _chartObjectsTable
        }

        #endregion

        #region AddChartObjectsToSeriesSets

        /// <summary>
        /// Turns each row of _chartObjectsTable into a TSL_ChartingDataSeries, loads its interval
        /// values and adds a copy to chartObjects. It returns the time the whole pass took.
        /// </summary>
        private TimeSpan AddChartObjectsToSeriesSets()
        {
            var startTime = System.DateTime.Now; // Used to track efficiency of this proc

            // Clears existing series first, so calling this twice does not duplicate charts.
            ClearChartObjectList(); // Get rid of any existing chart objects

            // Colour numbering restarts whenever the chart name changes from the previous row.
            // This keeps colours stable per chart only because rows with the same ChartName are
            // adjacent, which holds since each query's rows are appended as one block.
            var prevChartName = "";
            for (var x = 0; x < _chartObjectsTable.Rows.Count; x++)
            {
                var currChartObject = new TSL_ChartingDataSeries();
                currChartObject.name = _chartObjectsTable.Rows[x][0].ToString();

                // Reset the plotColor so it will match up with the same color for any charts with the same name
                // i.e. so Response Time comparison charts have the same color for each run
                if (prevChartName != currChartObject.name)
                {
                    prevChartName = currChartObject.name;
                    currentPlotColor = 0;
                }

                // Indices follow the column order set up in GetChartObjectsFromXmlFile: 2 run id,
                // 3 instance id, 4 category, 5 counter, 6 instance, 7 machine, 8 series name.
                currChartObject.runId = (int) _chartObjectsTable.Rows[x][2];
                currChartObject.instanceId = (int) _chartObjectsTable.Rows[x][3];
                currChartObject.fullCounterName = _chartObjectsTable.Rows[x][8].ToString();
                currChartObject.name = _chartObjectsTable.Rows[x][0].ToString();
                currChartObject.machineName = _chartObjectsTable.Rows[x][7].ToString();
                currChartObject.categoryName = _chartObjectsTable.Rows[x][4].ToString();
                currChartObject.counterName = _chartObjectsTable.Rows[x][5].ToString();
                currChartObject.instanceName = _chartObjectsTable.Rows[x][6].ToString();
                // Colours wrap around the palette. For example, with 8 colours the tenth series of
                // one chart (currentPlotColor 9) gets colour 9 % 8 = 1.
                currChartObject.lineColor = plotColors[currentPlotColor % plotColors.Count];
                // Only the text false, in any case, gives an absolute scale; true, an empty value
                // or anything else gives a percent scale.
                currChartObject.chartObjectScale =
                    _chartObjectsTable.Rows[x][9].ToString().ToLower() == "false" ? ChartObjectScale.Absolute : ChartObjectScale.Percent;

                // re.listOfRuns is indexed by run id, so the row's run must be in that list or the
                // lookup fails. Each series takes its interval span from that run's sample rate.
                currChartObject.intervalSpan = re.listOfRuns[(int) _chartObjectsTable.Rows[x][2]].sampleRate;

                currentPlotColor++;

                // GetIntervalValues receives the series by reference, fills its values and returns
                // the time it spent. The series is then stored as a shallow copy.
                currChartObject.timeToRetrieveIntervalValues = GetIntervalValues(ref currChartObject);
                chartObjects.Add(currChartObject.ShallowCopy());
            }

            return DateTime.Now - startTime;
        }

        #endregion

        #region BuildListOfTestRigMachines

        /// <summary>
        /// Builds a quoted, comma-separated machine list for a SQL IN clause. Agents are added only
        /// when the run's result types do not include every AllMachinePerfmonCounters bit, and the
        /// controller always comes last with no trailing comma. For example, agents A1 and A2 with
        /// controller C give 'A1','A2','C'; with the flag set, the result is just 'C'.
        /// </summary>
        private string BuildListOfTestRigMachines(int runId)
        {
            var sb = new StringBuilder();
            if ((re.listOfRuns[runId].resultTypes & ResultTypesStoredInLoadTest.AllMachinePerfmonCounters) !=
                ResultTypesStoredInLoadTest.AllMachinePerfmonCounters)
                foreach (var agent in re.listOfRuns[runId].agents)
                    sb.Append(string.Format("'{0}',", EscapeSqlLiteral(agent)));
            // make sure to add in the controller name, which is how the collector references the computer
            // running the test
            sb.Append(string.Format("'{0}'", EscapeSqlLiteral(re.listOfRuns[runId].controllerName)));

            return sb.ToString();
        }

        #endregion

        #region AddTestIntervalTablesToReport

        /// <summary>
        /// Adds one table of test timings per constant-load interval, after a section title, and
        /// ends with a separator line. It does nothing when the setting is off or the run lacks
        /// detailed timing info. When no intervals exist, it writes one red message instead.
        /// </summary>
        private void AddTestIntervalTablesToReport()
        {
            // if the user doesn't care about test intervals, get out now
            if (Properties.Settings.Default.includeTestTimesForIntervalReporting == false)
                return;

            // first, validate the DB has the info needed to run those queries (needs to be logged at the 'all' or
            // 'everything' level and the ResultTypesStoredInLoadTest for this test run needs to include the Test_Times
            if ((re.listOfRuns[currentlyHighlightedRunId].resultTypes & ResultTypesStoredInLoadTest.ContainsDetailedTimingInfo) ==
                0)
                return;

            // if that all checks out, split the test run into chunks where load is constant
            var listOfIntervals = new List<int[]>();
            // Each interval array is used as [0] start offset and [1] end offset, both in seconds,
            // and [2] the user count shown in the label.
            re.GetConstantLoadIntervals(out listOfIntervals, currentlyHighlightedRunId);

            if (listOfIntervals.Count == 0)
            {
                // The message is filled with the minimum point count and minimum seconds settings,
                // so the user sees the thresholds that no interval met.
                var failureMessage =
                    string.Format(MSG_NoIntervalsDetected
                        , Properties.Settings.Default.minimumPointsForConstantInterval
                        , Properties.Settings.Default.minimumSecondsForConstantInterval);

                rtbResults.Document.Blocks.Add(failureMessage.AddCommentLineToReport(Colors.Red));
                rtbResults.UpdateLayout();

                return;
            }

            rtbResults.Document.Blocks.Add("Test Timings Split Into Constant Intervals".AddSectionTitleToReport());

            var sqlOutput =
                "EXEC VSLT_prc_Interval_TestResults @RunId = {0}, @NameFilter = '{1}', @StartOffset = {2}, @EndOffset = {3}, @NumberOfRows = {4}";

            foreach (var interval in listOfIntervals)
            {
                // The name filter comes from the filter text box and is escaped. The row limit is
                // the numTopSlowest setting, so every interval table is capped at the same length.
                var sql = string.Format(sqlOutput, currentlyHighlightedRunId, EscapeSqlLiteral(tbTableFilterString.Text),
                    interval[0],
                    interval[1], Properties.Settings.Default.numTopSlowest);

                DataTable dt;
                // A new TalkToSql on re.sqlConn is made for each interval. This local hides the
                // tts field used by the chart object helpers.
                var tts = new NorvoTro.SqlTools.TalkToSql(re.sqlConn);
                tts.ExecuteReaderTable(sql, out dt);
                mostRecentSqlQuery = sql;
                var label = string.Format("Test Timing Info for {0} Users: {1}-{2} Second Time Range",
                    interval[2],
                    interval[0], interval[1]);

                var tf = new Typeface("Arial");
                var
                xamlTable = ReportGenerator.TSL_ReportGenerator.CreateXamlTableFromDataTable(label, dt,
                    new List<int> {20, -1}, tf, fontSize: 10, topMarginForTable: 40, tableWidth: 350);

                rtbResults.Document.Blocks.Add(xamlTable.Blocks.FirstBlock);
            }

            // Add the line to show tests are done
            rtbResults.Document.Blocks.Add(TSL_ReportGenerator.AddSeparatorLineToReport().Blocks.FirstBlock);
            rtbResults.UpdateLayout();
        }

        #endregion

        #region AddTransactionIntervalTablesToReport

        /// <summary>
        /// Same flow as the test interval tables, but it needs both the detailed timing and the
        /// transaction flags, and it has no settings switch to turn it off. If either flag is
        /// missing, it returns without writing anything.
        /// </summary>
        private void AddTransactionIntervalTablesToReport()
        {
            // test, validate the DB has the info needed to run those queries 
            // (needs to be logged at the 'all' or 'everything' level, and the ResultTypesStoredInLoadTest
            // for this test run needs to include the Test_Times AND TransactionResults
            if ((re.listOfRuns[currentlyHighlightedRunId].resultTypes & ResultTypesStoredInLoadTest.ContainsDetailedTimingInfo) ==
                0 ||
                (re.listOfRuns[currentlyHighlightedRunId].resultTypes & ResultTypesStoredInLoadTest.ContainsTransactions) ==
                0)
                return;

            // if that all checks out, split the test run into chunks where load is constant
            var listOfIntervals = new List<int[]>();
            re.GetConstantLoadIntervals(out listOfIntervals, currentlyHighlightedRunId);

            if (listOfIntervals.Count == 0)
            {
                var failureMessage =
                    string.Format(MSG_NoIntervalsDetected
                        , Properties.Settings.Default.minimumPointsForConstantInterval
                        , Properties.Settings.Default.minimumSecondsForConstantInterval);

                rtbResults.Document.Blocks.Add(failureMessage.AddCommentLineToReport(Colors.Red));
                rtbResults.UpdateLayout();

                return;
            }

            rtbResults.Document.Blocks.Add(
                "Transaction Timings Split Into Constant Intervals".AddSectionTitleToReport());

            var sqlOutput =
                "EXEC VSLT_prc_Interval_TransactionResults @RunId = {0}, @NameFilter = '{1}', @StartOffset = {2}, @EndOffset = {3}, @NumberOfRows = {4}";

            foreach (var interval in listOfIntervals)
            {
                // Placeholders are {0} run, {1} escaped filter, {2} and {3} interval start and end
                // seconds, and {4} the top-N row limit.
                var sql = string.Format(sqlOutput, currentlyHighlightedRunId, EscapeSqlLiteral(tbTableFilterString.Text),
                    interval[0],
                    interval[1], Properties.Settings.Default.numTopSlowest);

                DataTable dt;
                var tts = new NorvoTro.SqlTools.TalkToSql(re.sqlConn);
                tts.ExecuteReaderTable(sql, out dt);
                mostRecentSqlQuery = sql;
                var label = string.Format("Transaction Timing Info for {0} Users: {1}-{2} Second Time Range",
                    interval[2],
                    interval[0], interval[1]);

                var tf = new Typeface("Arial");
                var
                xamlTable = ReportGenerator.TSL_ReportGenerator.CreateXamlTableFromDataTable(label, dt,
                    new List<int> {20, -1}, tf, fontSize: 10, topMarginForTable: 32, tableWidth: 350);

                rtbResults.Document.Blocks.Add(xamlTable.Blocks.FirstBlock);
            }

            // Add the line to show transactions are done
            rtbResults.Document.Blocks.Add(TSL_ReportGenerator.AddSeparatorLineToReport().Blocks.FirstBlock);
            rtbResults.UpdateLayout();
        }

        #endregion

        #region AddPageIntervalTablesToReport

        /// <summary>
        /// Same flow as the transaction tables, gated on the detailed timing and page flags. A
        /// small beige spacer paragraph is added after each page table.
        /// </summary>
        private void AddPageIntervalTablesToReport()
        {
            // test, validate the DB has the info needed to run those queries 
            // (needs to be logged at the 'all' or 'everything' level, and the ResultTypesStoredInLoadTest
            // for this test run needs to include the Test_Times AND PageResults
            if ((re.listOfRuns[currentlyHighlightedRunId].resultTypes & ResultTypesStoredInLoadTest.ContainsDetailedTimingInfo) ==
                0 ||
                (re.listOfRuns[currentlyHighlightedRunId].resultTypes & ResultTypesStoredInLoadTest.ContainsPages) == 0)
                return;

            // if that all checks out, split the test run into chunks where load is constant
            var listOfIntervals = new List<int[]>();
            re.GetConstantLoadIntervals(out listOfIntervals, currentlyHighlightedRunId);

            if (listOfIntervals.Count == 0)
            {
                var failureMessage =
                    string.Format(MSG_NoIntervalsDetected
                        , Properties.Settings.Default.minimumPointsForConstantInterval
                        , Properties.Settings.Default.minimumSecondsForConstantInterval);

                rtbResults.Document.Blocks.Add(failureMessage.AddCommentLineToReport(Colors.Red));
                rtbResults.UpdateLayout();

                return;
            }

            rtbResults.Document.Blocks.Add("Page Timings Split Into Constant Intervals".AddSectionTitleToReport());

            var sqlOutput =
                "EXEC VSLT_prc_Interval_PageResults @RunId = {0}, @NameFilter = '{1}', @StartOffset = {2}, @EndOffset = {3}, @NumberOfRows = {4}";

            foreach (var interval in listOfIntervals)
            {
                var sql = string.Format(sqlOutput, currentlyHighlightedRunId, EscapeSqlLiteral(tbTableFilterString.Text),
                    interval[0],
                    interval[1], Properties.Settings.Default.numTopSlowest);

                DataTable dt;
                var tts = new NorvoTro.SqlTools.TalkToSql(re.sqlConn);
                tts.ExecuteReaderTable(sql, out dt);
                mostRecentSqlQuery = sql;
                var label = string.Format("Page Timing Info for {0} Users: {1}-{2} Second Time Range",
                    interval[2],
                    interval[0], interval[1]);

                var tf = new Typeface("Arial");
                var
                xamlTable = ReportGenerator.TSL_ReportGenerator.CreateXamlTableFromDataTable(label, dt,
                    new List<int> {20, -1}, tf, fontSize: 10, topMarginForTable: 32, tableWidth: 350);

                rtbResults.Document.Blocks.Add(xamlTable.Blocks.FirstBlock);
                // The helper's result is cast to Paragraph, so it must return a Paragraph or the
                // cast throws.
                var spacerParagraph = (Paragraph) "   \r\n".AddCommentLineToReport(Colors.Beige, 6);
                rtbResults.Document.Blocks.Add(spacerParagraph);
            }

            // Add the line to show pages are done
            rtbResults.Document.Blocks.Add(TSL_ReportGenerator.AddSeparatorLineToReport().Blocks.FirstBlock);
            rtbResults.UpdateLayout();
        }

        #endregion

        #region AddPerfmonIntervalTablesToReport

        /// <summary>
        /// Adds one perfmon counter table per constant-load interval under the caller's section
        /// title. An empty machineFilter queries all machines; any other value restricts the
        /// procedure to that machine.
        /// </summary>
        private void AddPerfmonIntervalTablesToReport(string machineFilter, string category, string counter,
        string instance, string sectionTitle)
        {
            // test, validate the DB has the info needed to run those queries 
            // (needs to be logged at the 'all' or 'everything' level, and the ResultTypesStoredInLoadTest
            // for this test run needs to include the Test_Times
            if ((re.listOfRuns[currentlyHighlightedRunId].resultTypes & ResultTypesStoredInLoadTest.ContainsDetailedTimingInfo) ==
                0)
                return;

            // if that all checks out, split the test run into chunks where load is constant
            var listOfIntervals = new List<int[]>();
            re.GetConstantLoadIntervals(out listOfIntervals, currentlyHighlightedRunId);

            if (listOfIntervals.Count == 0)
            {
                var failureMessage =
                    string.Format(MSG_NoIntervalsDetected
                        , Properties.Settings.Default.minimumPointsForConstantInterval
                        , Properties.Settings.Default.minimumSecondsForConstantInterval);

                rtbResults.Document.Blocks.Add(failureMessage.AddCommentLineToReport(Colors.Red));
                rtbResults.UpdateLayout();

                return;
            }

            rtbResults.Document.Blocks.Add(sectionTitle.AddSectionTitleToReport());

            string sqlOutput;

            // Only the exact empty string selects the form without @Machine. A null filter takes
            // the second form and sends @Machine = '', because string.Format writes null as
            // nothing.
            if (machineFilter == "")
                sqlOutput = "EXEC VSLT_prc_Interval_PerfmonCounters @RunId = {0}" +
                            "\r\n                    , @Category = '{1}', @Counter = '{2}', @Instance = '{3}'" +
                            "\r\n                    , @StartOffset = {4}, @EndOffset = {5}";
            else
                sqlOutput = "EXEC VSLT_prc_Interval_PerfmonCounters @RunId = {0}" +
                            "\r\n                    , @Category = '{1}', @Counter = '{2}', @Instance = '{3}'" +
                            "\r\n                    , @StartOffset = {4}, @EndOffset = {5}, @Machine = '{6}'";

            foreach (var interval in listOfIntervals)
            {
                // Seven arguments are always passed. In the form without a machine, {6} does not
                // appear, so string.Format simply ignores the escaped machine filter.
                var sql = string.Format(sqlOutput, currentlyHighlightedRunId, EscapeSqlLiteral(category),
                    EscapeSqlLiteral(counter), EscapeSqlLiteral(instance),
                    interval[0], interval[1], EscapeSqlLiteral(machineFilter));

                DataTable dt;
                var tts = new NorvoTro.SqlTools.TalkToSql(re.sqlConn);
                tts.ExecuteReaderTable(sql, out dt);
                mostRecentSqlQuery = sql;
                var label = string.Format("{0} Users: {1}-{2} Second Time Range", interval[2], interval[0]
                    , interval[1]);

                var tf = new Typeface("Arial");
                var
                xamlTable = ReportGenerator.TSL_ReportGenerator.CreateXamlTableFromDataTable(label, dt,
                    new List<int> {20, -1}, tf, fontSize: 10, topMarginForTable: 32, tableWidth: 350);

                rtbResults.Document.Blocks.Add(xamlTable.Blocks.FirstBlock);
            }

            // Add the line to show perfmon counters are done
            rtbResults.Document.Blocks.Add(TSL_ReportGenerator.AddSeparatorLineToReport().Blocks.FirstBlock);
            rtbResults.UpdateLayout();
        }

        #endregion

        #region InitializeTheApp

        /// <summary>
        /// Start-up order: engine, config values, toolbar, optional help file, first-run
        /// confirmation, connectivity and version check, extended settings. If the engine
        /// constructor throws, the error is shown and start-up stops with re unset; saving the
        /// options then starts it again.
        /// </summary>
        private void InitializeTheApp()
        {
            try
            {
                // If this throws, re stays null and the method stops. SaveAppSettings checks for
                // that null to run start-up again.
                re = new TSL_ReportingEngine(Properties.Settings.Default.sqlConn);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
                return;
            }

            // Engine config values are pushed before any database work below uses the engine.
            UpdateTheReportingEngineConfigValues();

            UpdateTextEditorToolbarVisibility();

            if (Properties.Settings.Default.ShowHelpFileAtStartup)
            {
                LoadHelpFile(@"HelpFiles\00_Getting Started.rtf", ".rtf");
                tabHelpFileTopics.IsSelected = true; // show that open as quickly as possible
            }

            // check if the key properties have been configured. If not, ask the user to confirm the configuration
            if (Properties.Settings.Default.ApplicationHasBeenConfigured == false)
            {
                var appConConfirm = new AppConfigConfirmation();
                appConConfirm.sqlConn = Properties.Settings.Default.sqlConn;
                appConConfirm.ShowDialog();

                // Cancelling the first-run dialog returns early, skipping the connectivity check,
                // the core table load and GetExtendedSettings.
                if (appConConfirm.userClickedOK == false)
                    return;

                // re is already set here, so SaveAppSettings takes its update branch rather than
                // calling back into this method.
                settings.ApplicationHasBeenConfigured = appConConfirm.doNotShowAgain;
                SaveAppSettings();
            }

            // If the user did check that they wanted to keep the config settings or chose to keep the existing
            // settings then run this code. Mostly it just sees if everything in the config is valid & gets version #
            if (!CheckConnectivityAndDBVersion(false))
                UpdateDbAndCoreInfoTables(false);

            GetExtendedSettings();
        }

        #endregion

        #region UpdateDbAndCoreInfoTables

        /// <summary>
        /// Called once the version check and install have run on the window's thread. LoadCoreTables
        /// updates the core info tables on a pool task and sets the window's controls once it ends.
        /// </summary>
        private void UpdateDbAndCoreInfoTables(bool loadRunList)
        {
            LoadCoreTables(loadRunList);
        }

        #endregion

        #region CheckConnectivityAndDBVersion

        /// <summary>
        /// Returns true when SQL cannot be reached, which is the reverse of what the name suggests.
        /// If the stored engine version does not match CurrentVersion, it runs the engine update
        /// and replaces the whole results document with the update messages.
        /// </summary>
        private bool CheckConnectivityAndDBVersion(bool loadRunList)
        {
            var cantConnectToSql = false;
            // The cursor and status text are restored in the finally block, so an exception other
            // than SqlException still resets the UI before it propagates.
            var holdCursor = Cursor;                     // grab the current cursor
            Cursor = Cursors.Wait;
            tsslMessage.Content = "Checking Database Version...";

            try
            {
                if (re.GetReportingEngineVersion(Properties.Settings.Default.CurrentVersion) == false)
                {
                    string returnMessages;

                    re.UpdateReportingEngine(out returnMessages);
                    var resultsRange = new TextRange(rtbResults.Document.ContentStart, rtbResults.Document.ContentEnd);
                    resultsRange.Text = returnMessages;
                }

                cantConnectToSql = false;
            }
            catch (System.Data.SqlClient.SqlException exc)
            {
                MessageBox.Show(exc.ToString());
                var message = string.Format(
                    "The application could not connect to the SQL database. Either the SQL instance is not reachable, or the connection string is invalid. The current connection string is:" +
                    "\r\n\r\n{0}\r\n\r\n Please update it on the Configuration tab by changing the string, move to a differnt field to commit the change, and then Save the Config update using the Options tab > Save Options button."
                    , Properties.Settings.Default.sqlConn);
                MessageBox.Show(message);
                tabConfiguration.IsSelected = true;
                RibbonTabOptions.IsSelected = true;
                ApplicationSettingsPropertyGrid.Focus();
                cantConnectToSql = true;
            }
            finally
            {
                Cursor = holdCursor;
                tsslMessage.Content = "Database Version check is complete....";
            }

            return cantConnectToSql;
        }

        #endregion

        #region ConfigureAppSettings

        /// <summary>
        /// The configuration tab is revealed and the save button enabled only from the Hidden
        /// state; a Collapsed tab is left as it is. The Options ribbon tab is selected in every
        /// case.
        /// </summary>
        private void ConfigureAppSettings()
        {
            // Show the config tab and save button on the Options tab
            // only bring them out if they aren't already shown
            if (tabConfiguration.Visibility == Visibility.Hidden)
            {
                tabConfiguration.Visibility = Visibility.Visible;
                tabConfiguration.IsSelected = true;
                btnOptionsSave.IsEnabled = true;
            }

            RibbonTabOptions.IsSelected = true; // make sure the ribbon is showing the right tab in case user wasn't there already
        }

        #endregion  ConfigureAppSettings

        #region SaveAppSettings

        private void SaveAppSettings()
        {
            // Set to true on every save; SaveConfigValues then writes the Configuration tab's value,
            // which the first-run dialog sets from its "Do not show this again" box.
            Properties.Settings.Default.ApplicationHasBeenConfigured = true;
            // re is still null after a failed start-up, so saving then reruns the whole of
            // InitializeTheApp. In that case it returns before the toolbar and tab changes below.
            settings.SaveConfigValues();

            if (re == null)
            {
                InitializeTheApp();
                return;
            }
            else
            {
                UpdateTheReportingEngineConfigValues();
                // With an engine present, new config values reach it before the tabs are enabled.
                SetTabAvailability(true);
            }

            UpdateTextEditorToolbarVisibility();

            // Move back to the default Home tab
            RibbonTabHome.IsSelected = true;

            this.tabRichTextBox.IsSelected = true;
        }

        #endregion

        #region LoadAppSettings

        /// <summary>
        /// Expands the &lt;My Documents&gt; placeholder in both folder settings to the user's
        /// Personal folder before AppConfiguration reads them. For example, &lt;My
        /// Documents&gt;\Results becomes the Personal folder path followed by \Results. The
        /// property grid and version label then show the loaded values.
        /// </summary>
        private void LoadAppSettings()
        {
            Properties.Settings.Default.FolderToStoreResults =
                Properties.Settings.Default.FolderToStoreResults.Replace("<My Documents>",
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            Properties.Settings.Default.ChartTemplateLocation =
                Properties.Settings.Default.ChartTemplateLocation.Replace("<My Documents>",
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            settings = new AppConfiguration();
            settings.GetConfigValues();
            ApplicationSettingsPropertyGrid.SelectedObject = settings;

            tsslEngineVersion.Content = String.Format(Msg_REPORTINGENGINEVERSION, settings.CurrentVersion);

            // Make sure the Results directory exists and create it if it doesn't exist
            // The template folder is created only when the results folder is missing.
            // CreateDirectory does nothing if the folder already exists.
            if (!Directory.Exists(Properties.Settings.Default.FolderToStoreResults))
            {
                Directory.CreateDirectory(Properties.Settings.Default.FolderToStoreResults);
                Directory.CreateDirectory(Properties.Settings.Default.ChartTemplateLocation);
                tsslMessage.Content = String.Format(Msg_CREATEDRESULTSDIRECTORY,
                    Properties.Settings.Default.FolderToStoreResults);
            }
        }

        #endregion

        #region ResetAppSettings

        private void ResetAppSettings()
        {
            // Restores the default setting values, which can contain the <My Documents>
            // placeholder again. LoadAppSettings runs next to expand it and refresh the grid.
            Properties.Settings.Default.Reset();

            LoadAppSettings(); // Now move that info back into the settings window
            // The engine exists only after a successful start-up, so config values are pushed to
            // it only when re is set.
            if (re != null)
                UpdateTheReportingEngineConfigValues();
        }

        #endregion

        #endregion
    }
}
