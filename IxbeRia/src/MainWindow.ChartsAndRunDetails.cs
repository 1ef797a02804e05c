/*
 * Builds charts and report sections for the load test runs listed in the main results grid. Chart
 * builders load a template into the hosted WinForms chart and reset the plot color counter. They
 * then add one series per item through AddChartSeriesItems, and either show the chart tab or copy
 * the chart to the end of the report. Run details come from XAML template files named in settings:
 * their {{Key}} placeholders are filled from the reporting engine's data for the run, and the text
 * is loaded into the results rich text box. Grid selection changes rebuild selectedRuns and set
 * currentlyHighlightedRunId, which the perfmon chart queries read, and most query methods record
 * mostRecentSqlQuery and report elapsed time for debug output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Input;
using System.Windows.Media;
using ReportingEngine;
using NorvoTro;

namespace IxbeRia
{
    public partial class MainWindow : Window
    {
        private DataTable _chartObjectsTable;      
        private List<TSL_ChartingDataSeries> chartObjects;
        /// <summary>
        /// Index into plotColors for the next series, reset to 0 at the start of each chart build
        /// and taken modulo plotColors.Count so it wraps; if plotColors held 8 colors, the ninth
        /// series would reuse the first.
        /// </summary>
        private int currentPlotColor;
        private TSL_ReportingEngine re;
        /// <summary>
        /// Run ids of the selected grid rows whose ParsingFailed is false, rebuilt and sorted
        /// ascending on every selection change.
        /// </summary>
        private List<int> selectedRuns;

        public AppConfiguration settings;
        private DataTable _scoreCardMetrics;
        private DataTable _scoreCardPerfmon;
        /// <summary>
        /// Runs every SQL query in this file; ExecuteReaderTable hands back the rows through an out
        /// table and returns a value logged as elapsed time.
        /// </summary>
        private NorvoTro.SqlTools.TalkToSql tts;

        /// <summary>
        /// Builds a chart with a legend and shows it on the chart tab rather than copying it into
        /// the report; the timing result is dropped.
        /// </summary>
        private void BuildNewChart(List<int> listOfItemsToAdd, string chartTitle)
        {
            BuildNewChart(listOfItemsToAdd, chartTitle, false);
        }

        /// <summary>
        /// Returns the time spent building, measured from the start of the call to after the chart
        /// is shown or copied into the report.
        /// </summary>
        private TimeSpan BuildNewChart(List<int> listOfItemsToAdd, string chartTitle, bool copyToEndOfReport)
        {
            var startTime = DateTime.Now;
            tsslMessage.Content = string.Format(Msg_TSSL_BUILDING_CHART, chartTitle);

            var myChart = FindName("MyWinformChart") as Chart;
            // LoadChartTemplate takes the chart by ref, so myChart is read again after it and may
            // refer to a reloaded instance.
            LoadChartTemplate(ref myChart, Properties.Settings.Default.ChartTemplateWithLegendName);
            myChart.Titles[0].Text = chartTitle;

            // Restarting at 0 makes every chart's first series use the first plot color.
            currentPlotColor = 0;
            if (!copyToEndOfReport)
            {
                tabChartControl.IsSelected = true;
            }

            foreach (var id in listOfItemsToAdd)
            {
                AddChartSeriesItems(id);
            }
            var numRows = myChart.Series.Count;
            // Grows the template height by one legend row per series so the legend fits; with 3
            // series and a row height of 20 the chart gets 60 units taller.
            myChart.Height = myChart.Height + numRows*Properties.Settings.Default.Charting_LegendRowHeight;
            if (copyToEndOfReport)
            {
                AddCurrentChartToReport();
            }
            else
            {
                tsslMessage.Content = Msg_TSSL_COMPLETED_CHART;
            }
            return DateTime.Now - startTime;
        }

        /// <summary>
        /// Same steps as BuildNewChart but with the legend-free template, no height growth and no
        /// timing result.
        /// </summary>
        private void BuildNewChartWithoutLegend(List<int> listOfItemsToAdd, string chartTitle, bool copyToEndOfReport)
        {
            tsslMessage.Content = string.Format(Msg_TSSL_BUILDING_CHART, chartTitle);

            var myChart = FindName("MyWinformChart") as Chart;
            LoadChartTemplate(ref myChart,Properties.Settings.Default.ChartTemplateName);

            myChart.Titles[0].Text = chartTitle;

            currentPlotColor = 0;
            if (!copyToEndOfReport)
            {
                tabChartControl.IsSelected = true;
            }

            foreach (var id in listOfItemsToAdd)
            {
                AddChartSeriesItems(id);
            }
            if (copyToEndOfReport)
            {
                AddCurrentChartToReport();
            }
            else
            {
                tsslMessage.Content = Msg_TSSL_COMPLETED_CHART;
            }
        }

        private DataTable BuildLegendDataForChart(List<int> listOfItemsToAdd)
        {
            var dtLegend = new DataTable();

            for (var i = 0; i < listOfItemsToAdd.Count; i++)
            {
            }
            return dtLegend;
        }

        /// <summary>
        /// Because series is passed by ref, assigning testIntervalValues reaches the caller's
        /// variable even if the series type is a struct.
        /// </summary>
        private TimeSpan GetIntervalValues(ref TSL_ChartingDataSeries series)
        {
            var startTime = DateTime.Now;

            string sqlGetCounterSeries = string.Format(TSL_ReportingEngine.Sql_GETPERFMONCOUNTERSERIES, series.runId, series.instanceId);
           
            DataTable counterSeriesTable;
            tts.ExecuteReaderTable(sqlGetCounterSeries, out counterSeriesTable);
            mostRecentSqlQuery = sqlGetCounterSeries;

            // Copy gives the series its own table holding the schema and rows, apart from the
            // table the query returned.
            series.testIntervalValues = counterSeriesTable.Copy();

            return DateTime.Now - startTime;
        }

        private void AddGenericTableAndChartToReport()
        {
        }

        private void BuildGenericTimingChart(ref DataTable genericItems)
        {
        }

        private TimeSpan GetGenericChartObjects(ref DataTable testItems)
        {
            var startTime = DateTime.Now;

            return DateTime.Now - startTime;
        }

        /// <summary>
        /// Puts the chart into the report before the table: BuildPerfmonCounterTimingChart copies
        /// the chart in itself, and only then is the table block appended. The widths list gives
        /// 400 to the first column and 50 to each of the next nine.
        /// </summary>
        private void AddPerfmonCounterTableAndChartToReport(string name)
        {
            // these next two lines create the data table and build the chart
            var dtRunData = new DataTable();

            GenerateRunData(TSL_ReportingEngine.Sql_SUMMARY_TESTRESULTS, ref dtRunData, true, name);
            BuildPerfmonCounterTimingChart(ref dtRunData);

            // this creates a flowdoc with the table in it - it doesn't show in the report yet
            var flowDoc = CreateXamlChartTableFromDataTable(name, dtRunData, new List<int> { 400, 50, 50, 50, 50, 50, 50, 50, 50, 50 });
            // this appends the flowdoc to the main report - this is what puts the table in the report
            rtbResults.Document.Blocks.Add(flowDoc.Blocks.FirstBlock);
            
            // this adds space between the report items
            AddSeparatorLinesToReport(1);
            
            // Forces a layout pass of the rich text box once the new blocks are in place.
            rtbResults.UpdateLayout();
        }

        /// <summary>
        /// The rows of testItems must carry the columns read in GetPerfmonCounterChartObjects; the
        /// chart object list is cleared first so only these rows become series before the chart is
        /// copied to the report.
        /// </summary>
        private void BuildPerfmonCounterTimingChart(ref DataTable testItems)
        {
            tsslMessage.Content = string.Format("Building Test Timing Chart");
            var chartName = "MyWinformChart";
           
            var myChart = FindName(chartName) as Chart; LoadChartTemplate(ref myChart, Properties.Settings.Default.ChartTemplateName);
            var title = myChart.Titles[0];
            title.Text = Msg_CHART_TESTTIMETITLE;

            ClearChartObjectList();
            AddDebugTimingInfo(GetPerfmonCounterChartObjects(ref testItems), " -- GetPerfmonCounterChartObjects Total Time");
            AddCurrentChartToReport();
        }

        /// <summary>
        /// Makes one series per table row, keyed by the row's first column. fullCounterName joins
        /// that key to the row index so repeated keys still differ: key Login at row 2 becomes
        /// Login_2. The statistic casts require decimal values, so a DBNull or other type in those
        /// columns throws InvalidCastException.
        /// </summary>
        private TimeSpan GetPerfmonCounterChartObjects(ref DataTable chartItems)
        {
            var startTime = DateTime.Now;

            currentPlotColor = 0;
            
            // This code creates a series for each row of data in the table
            for (var i = 0; i < chartItems.Rows.Count; i++)
            {
                // Samples are always fetched for currentlyHighlightedRunId, so the table rows are
                // expected to belong to the highlighted run.
                string sqlGetTestItemCounterData = string.Format(TSL_ReportingEngine.Sql_GETPERFMON_TESTCASESAMPLES, currentlyHighlightedRunId, chartItems.Rows[i][0]);

                DataTable samplesTable;
                var timespan = tts.ExecuteReaderTable(sqlGetTestItemCounterData, out samplesTable);
                AddDebugTimingInfo(timespan, " --\tCoreTestChartObjects " + sqlGetTestItemCounterData);

                mostRecentSqlQuery = sqlGetTestItemCounterData;
                
                var tcSeriesForChart = new TSL_ChartingDataSeries()
                {
                    runId = currentlyHighlightedRunId,
                    fullCounterName = string.Format("{0}_{1}", chartItems.Rows[i][0], i),
                    name = "Avg. Test Time",
                    machineName = re.listOfRuns[currentlyHighlightedRunId].controllerName,
                    categoryName = "LoadTest:Test",
                    counterName = "Avg. Test Time",
                    instanceName = "_Total",
                    lineColor = plotColors[currentPlotColor % plotColors.Count],
                    chartObjectScale = ChartObjectScale.Absolute,
                    intervalSpan = re.listOfRuns[currentlyHighlightedRunId].sampleRate

                };
                // Advanced per row so each series takes the next color in plotColors.
                currentPlotColor++;
                tcSeriesForChart.minValue = (decimal)chartItems.Rows[i]["Minimum"];
                tcSeriesForChart.averageValue = (decimal)chartItems.Rows[i]["Average"];
                tcSeriesForChart.maxValue = (decimal)chartItems.Rows[i]["Maximum"];
                tcSeriesForChart.stdDev = (decimal)chartItems.Rows[i]["Std Dev"];
                tcSeriesForChart.ninetyPct = (decimal)chartItems.Rows[i]["90Percent"];
                tcSeriesForChart.ninetyFivePct = (decimal)chartItems.Rows[i]["95Percent"];
                // Stores a separate copy of this row's samples on the series before it is handed
                // to AddChartSeriesItems.
                tcSeriesForChart.testIntervalValues = samplesTable.Copy();

                AddChartSeriesItems(tcSeriesForChart);

            }
            return DateTime.Now - startTime;
        }


        /// <summary>
        /// Only rows whose ParsingFailed text is false, in any case, are used, and the run id is
        /// read from the first column. A value that fails to parse leaves runId at 0, which is
        /// still added.
        /// </summary>
        private void DataGridSelectionChanged() // whenever the data grid selection changes, this method should be called      
        {
            // this prevents a load test run that was selected but couldn't be parsed from being processed.
            selectedRuns.Clear();
            var hasAFailedRun = false;

            int highlightedRunId = -1;

            // for each selected item in the collection of selected items,
            // grab the results from the datagrid and add them into this list
            foreach (var item in dgMainResults.SelectedItems)
            {
                var row = (DataRowView) item;

                if (row["ParsingFailed"].ToString().ToLower() == "false")
                {
                    int runId;
                    int.TryParse(row[0].ToString(), out runId);
                    selectedRuns.Add(runId);
                }
            }
            
            // This also runs when nothing at all is selected, since the list is then empty; the
            // report tab is cleared and the buttons are told a failed run was chosen.
            if (selectedRuns.Count == 0)
            {
                MessageBox.Show("It appears as though you selected a run that was not parsed properly. Please select a different run to get results.", "Attention");
                ClearReportTab();
                hasAFailedRun = true;
            }

            // Ascending order puts the lowest selected run id first.
            selectedRuns.Sort();

            // UpdateActiveButtons returns the run to highlight, or -1 when there is none.
            highlightedRunId = UpdateActiveButtons(hasAFailedRun);

            // if the selected run failed, we just want to update the buttons to let the user know of this fact,
            // then we can do nothing.
            if (highlightedRunId != -1)
            {

                currentlyHighlightedRunId = highlightedRunId;

                // we can get the details of the selected run - these variables reset with each callback to DataGridSelectionChanged
                GetRunInfoForHighlightedRun(highlightedRunId);
                // Shows the highlighted run's object from the reporting engine in the property
                // grid.
                ObjectValidationPropertyGrid.SelectedObject = re.listOfRuns[highlightedRunId];
                
            }
        }

        /// <summary>
        /// Loads every run into the grid from one query, then has the reporting engine load its
        /// core run info and clears the report, all under a wait cursor that is put back at the
        /// end.
        /// </summary>
        private void PopulateDataGridWithRuns()
        {            
            System.Windows.Input.Cursor previousCursorState = Cursor;
            Cursor = Cursors.Wait;
            var sqlSelectStatement = TSL_ReportingEngine.Sql_GETRUNSFORDATAGRID;

            DataTable runsTable;
            
            var elapsed = tts.ExecuteReaderTable(sqlSelectStatement, out runsTable);
            AddDebugTimingInfo(elapsed, "--PopulateDataGridWithRuns  " + sqlSelectStatement);
            mostRecentSqlQuery = sqlSelectStatement;

            // Binding a view of the table lets the grid rows be read back as DataRowView items in
            // DataGridSelectionChanged and dataGrid_LoadingRow.
            dgMainResults.ItemsSource = runsTable.AsDataView();
            tsslMessage.Content = string.Format(Msg_NUMBEROFRESULTSLOADED, runsTable.Rows.Count);

            re.GetAllCoreLoadTestInfo();
                                    
            ClearReportTab();

            tabMainResults.IsSelected = true;
            Cursor = previousCursorState;
        }

        /// <summary>
        /// Joins the run settings template, with its closing tag cut off, to the scenario sections,
        /// which lack an opening tag. The result is one Section that closes once, encoded as UTF-8
        /// and loaded as XAML.
        /// </summary>
        private void GetLoadTestInfoForHighlightedRun(int runId, bool appendTheInfo)
        {
            var fullString = "";

            using (var sr = new StreamReader(Properties.Settings.Default.LoadTestPropertiesTemplateLocation))
            {
                var sIn = sr.ReadToEnd();
                fullString = AddRunSettings(sIn, runId);
            }

            using (var sr = new StreamReader(Properties.Settings.Default.ScenarioTemplateLocation))
            {
                var sIn = sr.ReadToEnd();
                fullString += AddScenarios(sIn, runId);
            }

            // fullString has all the information, with all the places to replace injected. Now we 
            // send it off to the report so that we can get a section added to the document

            var encoding = new UTF8Encoding();
            var stream = new MemoryStream(encoding.GetBytes(fullString));

            if (appendTheInfo)
            {
                // An empty range at the document end, so loading into it adds the section after
                // the existing content.
                TextRange endOfDocument = new TextRange(rtbResults.Document.ContentEnd, rtbResults.Document.ContentEnd);

                endOfDocument.Load(stream, DataFormats.Xaml);
            }
            else
            {

                // Spans the whole document, so loading replaces everything already in the report.
                var wholeDocument = new TextRange(
                rtbResults.Document.ContentStart,
                rtbResults.Document.ContentEnd);

                wholeDocument.Load(stream, DataFormats.Xaml);
            }            
        }

        /// <summary>
        /// The template must end exactly in &lt;/Section&gt; with nothing after it;
        /// "&lt;Section&gt;{{Name}}&lt;/Section&gt;" becomes "&lt;Section&gt;{{Name}}" before
        /// filling, and a text shorter than that tag throws.
        /// </summary>
        private string AddRunSettings(string sIn, int runId)
        {
            // strip out the </Section>
            var retVal = sIn.Substring(0, sIn.Length - "</Section>".Length);
            var config = re.listOfRuns[runId].runConfiguration;

            foreach (var item in config)
            {
                // Each run configuration key fills its "{{Key}}" placeholder with its value escaped
                // for XAML. Placeholders with no matching key stay in the text.
                retVal = retVal.Replace("{{" + item.Key + "}}", SecurityElement.Escape(item.Value));
            }

            return retVal;
        }

        /// <summary>
        /// Takes the template text after the first &gt; and before the trailing &lt;/Section&gt; as
        /// the body, and appends one filled copy per scenario. The result has no opening tag but
        /// does close the section, so it continues the one opened by AddRunSettings.
        /// </summary>
        private string AddScenarios(string sIn, int runId)
        {
            
            var endOfOpeningTag = sIn.IndexOf(">");
            string scenarioSection = sIn.Substring(endOfOpeningTag + 1);
            scenarioSection = scenarioSection.Substring(0, scenarioSection.Length - "</Section>".Length);

            var finalOutputString = new StringBuilder();

            // Scenarios are taken in the collection's order, one per pass, by position.
            for (int scenario = 1; scenario <= re.listOfRuns[runId].scenarios.Count; scenario++)
            {
                var scenarioFields = re.listOfRuns[runId].scenarios.ElementAt(scenario-1).Value;

                finalOutputString.Append(scenarioSection);
                // Replace runs over the whole builder, but earlier copies have had their
                // placeholders filled already, so only the newly appended body matches.
                finalOutputString = finalOutputString.Replace("{{ScenarioName}}", SecurityElement.Escape(scenarioFields.ElementAt(0).Value));
                // The first field is the name and the last holds the test case list.
                var lastFieldIndex = scenarioFields.Count - 1;

                // this code block handles the general scenario info
                for (var i = 1; i < lastFieldIndex; i++)
                {
                    var field = scenarioFields.ElementAt(i);
                    // Double quotes are removed from field values, and the rest escaped, before they
                    // go into the XAML text.
                    var fieldValue = SecurityElement.Escape(field.Value.Replace("\"", ""));
                    finalOutputString = finalOutputString.Replace("{{" + scenarioFields.ElementAt(i).Key + "}}", fieldValue);
                }

                var testCaseList = scenarioFields.ElementAt(lastFieldIndex).Value;

                int testCaseSlot = 1;
                // this code block handles the individual test cases

                string[] testCases = testCaseList.Split(
                    new string[] { ";" },
                    StringSplitOptions.RemoveEmptyEntries);

                foreach (var testCase in testCases)
                {
                    // The placeholder for slot n is {{TestCase}} followed by n and the letter a,
                    // so slot 1 never matches the text of slot 11.
                    finalOutputString = finalOutputString.Replace("{{TestCase}}" + testCaseSlot + "a", SecurityElement.Escape(testCase));
                    testCaseSlot++;
                }

                // Blanks the unused slots up to 12; with 3 test cases, slots 1a to 3a are filled
                // and 4a to 12a are cleared.
                for (; testCaseSlot < 13; testCaseSlot++)
                {
                    finalOutputString = finalOutputString.Replace("{{TestCase}}" + testCaseSlot + "a", "");
                }
            }

            // One closing tag ends the section after all the scenario copies.
            finalOutputString.Append("</Section>");

            return finalOutputString.ToString();

        }

        /// <summary>
        /// Rows whose ParsingFailed text is true, in any case, turn light salmon and are disabled;
        /// every other row is painted white.
        /// </summary>
        private void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            var rowView = e.Row.Item as DataRowView;
            if (rowView != null)
            {
                if (rowView["ParsingFailed"].ToString().ToLower() != "true")
                {
                    e.Row.Background = new SolidColorBrush(Colors.White);
                }
                else
                {
                    e.Row.Background = new SolidColorBrush(Colors.LightSalmon);
                    e.Row.IsEnabled = false;
                }
            }
        }
    }
}
