/*
 * Reads ribbon defaults and score-card definitions from the extended-settings XML file, writes the
 * ribbon values back, loads the plot colors, builds timing charts and tables for the report, and
 * shows help files. Each core report method follows the same path. A summary DataTable is filled
 * by GenerateRunData and passed to a Build*TimingChart method. That method reloads the chart
 * template, sets the title and clears chartObjects. A GetCore*ChartObjects method then queries
 * samples for each row through tts and turns them into TSL_ChartingDataSeries lines on
 * MyWinformChart, and the finished chart goes to the report before the trimmed table is appended
 * to rtbResults. The chart methods share currentPlotColor, mostRecentSqlQuery, debugTimingInfo and
 * currentlyHighlightedRunId, and they need tts set and plotColors non-empty before they run.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Xml;
using NorvoTro;
using NorvoTro.SqlTools;
using ReportingEngine;


namespace IxbeRia
{
    public partial class MainWindow : Window
    {
        //EVENT HANDLERS

        #region // WINDOWS EVENT TRIGGERS //


        private void UpdateTheReportingEngineConfigValues()
        {
            // Rebuilds the SQL helper and pushes the same connection string and timeouts into the
            // reporting engine, so chart queries made through tts and engine queries use one
            // connection setup.
            tts = new TalkToSql(Properties.Settings.Default.sqlConn, Properties.Settings.Default.ConnectionTimeout, Properties.Settings.Default.CommandTimeout);

            re.UpdateSqlConfigSettings(Properties.Settings.Default.sqlConn, Properties.Settings.Default.ConnectionTimeout, Properties.Settings.Default.CommandTimeout, false);
            // The remaining engine options are copied one for one from the application settings,
            // so a settings change only reaches the engine after this method runs again.
            re.minimumPointsForConstantInterval = Properties.Settings.Default.minimumPointsForConstantInterval;
            re.minimumSecondsForConstantInterval = Properties.Settings.Default.minimumSecondsForConstantInterval;
            re.IgnoreUserNameFromAnalysisNotes = Properties.Settings.Default.IgnoreUserNameFromAnalysisNotes;
            re.SqlScriptLocation = Properties.Settings.Default.SqlScriptLocation;
            re.LoadTestDatabaseName = Properties.Settings.Default.LoadTestDatabaseName;
        }


        /// <summary>
        /// Only XmlException is caught and shown. A missing file, a node without one of the read
        /// attributes (a null attribute gives a NullReferenceException) or a bad number gives an
        /// exception that is not caught here.
        /// </summary>
        private void GetExtendedSettings()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(Properties.Settings.Default.ExtendedSettingsFileName);

                // retrieve the RibbonBarItemDefaultValues from the XML file
                foreach (XmlNode Node in xmlDoc.GetElementsByTagName("RibbonBarItemDefaultValue"))
                {
                    // Ribbon values are matched by their Name attribute; names not listed fall to
                    // the default case and are ignored, and listed names absent from the file
                    // leave their control unchanged.
                    switch (Node.Attributes["Name"].Value)
                    {
                        case "cbNameFilterSelectedValue":
                            // Setting SelectedValue only selects an item when the combo box holds
                            // a matching value; otherwise the selection is left without a match.
                            cbNameFilterSelectedValue.SelectedValue = Node.InnerText;
                            break;
                        case "cbComparisonAdjectiveSelectedValue":
                            cbComparisonAdjectiveSelectedValue.SelectedValue = Node.InnerText;
                            break;
                        case "tbComparisonPhrase":
                            tbComparisonPhrase.Text = Node.InnerText;
                            break;
                        case "tbTableFilterString":
                            tbTableFilterString.Text = Node.InnerText;
                            break;
                        case "intervalColumnSelectedValue":
                            intervalColumnSelectedValue.SelectedValue = Node.InnerText;
                            break;
                        case "tbIntervalValue":
                            tbIntervalValue.Text = Node.InnerText;
                            break;
                        default:
                            break;
                    }
                }

                // retrieve the ScoreCardItems from the XML file
                scoreCardFields.Clear();
                // scoreCardFields is cleared just before this loop, so calling this method again
                // replaces the score-card list instead of appending duplicates.
                foreach (XmlNode Node in xmlDoc.GetElementsByTagName("ScoreCardItem"))
                {
                    ScoreCardItem tScoreCardItem = new ScoreCardItem();
                    tScoreCardItem.Name = Node.Attributes["Name"].Value;
                    tScoreCardItem.DataType = Node.Attributes["DataType"].Value;
                    // The flag is true only when the attribute reads "true" in any letter case;
                    // any other text, such as "yes" or "1", gives false. The same rule applies to
                    // ShowGraph, ShowGoal and HigherIsBetter.
                    tScoreCardItem.UseInReport = (Node.Attributes["UseInReport"].Value.ToLower() == "true") ? (true) : false;
                    tScoreCardItem.ShowGraph = (Node.Attributes["ShowGraph"].Value.ToLower() == "true") ? (true) : false;
                    tScoreCardItem.ShowGoal = (Node.Attributes["ShowGoal"].Value.ToLower() == "true") ? (true) : false;
                    tScoreCardItem.Goal = Node.Attributes["Goal"].Value != "" ? Convert.ToDouble(Node.Attributes["Goal"].Value) : 0.0;
                    tScoreCardItem.HigherIsBetter = (Node.Attributes["HigherIsBetter"].Value.ToLower() == "true") ? (true) : false;
                    // An empty YAxisMax becomes 0. Convert.ToInt32 only accepts whole numbers, so
                    // a value such as "12.5" throws a FormatException.
                    tScoreCardItem.YAxisMax = Node.Attributes["YAxisMax"].Value != "" ? Convert.ToInt32(Node.Attributes["YAxisMax"].Value) : 0;
                    tScoreCardItem.Title = Node.Attributes["Title"].Value;
                    tScoreCardItem.Description = Node.Attributes["Description"].Value;
                    scoreCardFields.Add(tScoreCardItem);
                }
            }
            catch (XmlException e)
            {
                MessageBox.Show(e.ToString());
            }
        }


        /// <summary>
        /// Loads the existing file and rewrites only the text of the known ribbon nodes, so
        /// ScoreCardItem elements and any other content are saved back unchanged. A combo box with
        /// no selection makes SelectedValue null, and the following ToString call then throws an
        /// exception that is not caught here.
        /// </summary>
        private void SaveExtendedSettings()
        {
            try // saves current Ribbon Item settings to XML file
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(Properties.Settings.Default.ExtendedSettingsFileName);

                // update the original xml document to record 
                foreach (XmlNode Node in xmlDoc.GetElementsByTagName("RibbonBarItemDefaultValue"))
                {
                    // Same name matching as in GetExtendedSettings; nodes with unlisted names keep
                    // their current text.
                    switch (Node.Attributes["Name"].Value)
                    {
                        case "cbNameFilterSelectedValue":
                            Node.InnerText = cbNameFilterSelectedValue.SelectedValue.ToString();
                            break;
                        case "cbComparisonAdjectiveSelectedValue":
                            Node.InnerText = cbComparisonAdjectiveSelectedValue.SelectedValue.ToString();
                            break;
                        case "tbComparisonPhrase":
                            Node.InnerText = tbComparisonPhrase.Text;
                            break;
                        case "tbTableFilterString":
                            Node.InnerText = tbTableFilterString.Text;
                            break;
                        case "intervalColumnSelectedValue":
                            Node.InnerText = intervalColumnSelectedValue.SelectedValue.ToString();
                            break;
                        case "tbIntervalValue":
                            Node.InnerText = tbIntervalValue.Text;
                            break;
                        default:
                            break;
                    }
                }

                // Overwrites the settings file in place with the updated document.
                xmlDoc.Save(Properties.Settings.Default.ExtendedSettingsFileName);
            }
            catch (XmlException e)
            {
                MessageBox.Show(e.ToString());
            }
        }


        // loads default chart colors from XmlFile into a List<String> datagrid
        private void GetChartObjectColorsFromXmlFile()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Colors come from a separate chart-object file, not from the extended-settings
                // file.
                xmlDoc.Load(Properties.Settings.Default.ChartObjectFileName);

                // retrieve the colors in order test-1, test-2 from the XML file
                foreach (XmlNode plotColorsNode in xmlDoc.GetElementsByTagName("PlotColors"))
                {
                    // Every element of PlotColors must have a color attribute. A child without
                    // attributes, such as an XML comment, is skipped.
                    foreach (XmlNode colorNode in plotColorsNode.ChildNodes)
                    {
                        // Non-element children such as comments or text nodes have a null
                        // Attributes collection.
                        if (colorNode.Attributes == null)
                            continue;
                        // The Color type converter accepts named colors such as "Red" as well as
                        // hex forms such as "#FF0000"; text it cannot parse throws an exception
                        // that the XmlException handler does not catch.
                        var plotColor = (Color)TypeDescriptor.GetConverter(typeof(Color)).ConvertFromString(colorNode.Attributes["color"].Value);
                        // Colors are appended in document order and the list is not cleared first,
                        // so a second call adds a second copy of every color. The order decides
                        // which color each chart line gets.
                        plotColors.Add(plotColor);
                    }
                }
            }
            catch (XmlException e)
            {
                MessageBox.Show(e.ToString());
            }
        }
        #endregion


        #region // CHART OBJECT LIST FUNCTIONS //
        /// <summary>
        /// Creates the list on first use and empties it afterwards, so callers can rely on
        /// chartObjects being non-null and empty after this call.
        /// </summary>
        void ClearChartObjectList()
        {
            if (chartObjects == null)
                chartObjects = new List<TSL_ChartingDataSeries>();
            else
                chartObjects.Clear();
        }

        /// <summary>
        /// Looks up a stored series by its position in chartObjects; an index outside the list
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        void AddChartSeriesItems(int chartObjectId)
        {
            AddChartSeriesItems(chartObjects[chartObjectId]);
        }

        void AddChartSeriesItems(TSL_ChartingDataSeries chartingDataSeries)
        {
            // The series name joins run id and counter name. Run 5 with counter "Login_0" gives
            // "Run5_Login_0". Chart series names must be unique within a chart, and the row index
            // that the GetCore* methods append to fullCounterName keeps two rows with the same
            // Name apart.
            AddChartSeriesItems(chartingDataSeries, string.Format("Run{0}_{1}", chartingDataSeries.runId, chartingDataSeries.fullCounterName));
        }

        void AddChartSeriesItems(TSL_ChartingDataSeries chartingDataSeries, string seriesName)
        {
            // The chart is looked up by name on every call rather than held in a field.
            var MyWinformChart = FindName("MyWinformChart") as System.Windows.Forms.DataVisualization.Charting.Chart;

            // These appearance settings are reapplied each time a series is added; repeating them
            // gives the same result.
            MyWinformChart.BackColor = Color.White;
            MyWinformChart.BackSecondaryColor = Color.SkyBlue;
            MyWinformChart.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
            MyWinformChart.BorderColor = Color.Black;
            MyWinformChart.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            MyWinformChart.BorderWidth = 1;

            MyWinformChart.ChartAreas[0].BackColor = Color.White;
            MyWinformChart.ChartAreas[0].BorderColor = Color.Black;
            MyWinformChart.ChartAreas[0].BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            MyWinformChart.ChartAreas[0].BorderWidth = 1;
            MyWinformChart.ChartAreas[0].ShadowOffset = 3;

            // Only percent-scaled series pin the Y axis top at 100. Absolute series leave the
            // maximum as the template or an earlier series set it.
            if (chartingDataSeries.chartObjectScale == ChartObjectScale.Percent)
                MyWinformChart.ChartAreas[0].AxisY.Maximum = 100;

            ///////////////////////////////////////////////////
            // define the Series
            System.Windows.Forms.DataVisualization.Charting.Series series = new System.Windows.Forms.DataVisualization.Charting.Series(seriesName);
            series.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
            series.MarkerStyle = System.Windows.Forms.DataVisualization.Charting.MarkerStyle.Square;
            series.MarkerSize = 3;
            // A 36-point font set on the series affects series text such as point labels, not the
            // axes or the legend.
            System.Drawing.Font seriesFont = new System.Drawing.Font("Microsoft Sans Serif", (float)36, System.Drawing.FontStyle.Regular, GraphicsUnit.Point);
            series.Font = seriesFont;

            MyWinformChart.Series.Add(series);
            // Series.Add appends, so the new series is always the last one in the collection.
            int seriesIndex = (MyWinformChart.Series.Count - 1);
            MyWinformChart.Series[seriesIndex].XValueMember = "Test Time";
            MyWinformChart.Series[seriesIndex].YValueMembers = "ComputedValue";

            System.Windows.Forms.DataVisualization.Charting.DataPointCollection seriesPoints = MyWinformChart.Series[seriesIndex].Points;
            // Binds X and Y from the series' own key and value lists. The next step,
            // InsertEmptyPoints, uses intervalSpan as the spacing: with a span of 5 and X values
            // 0, 5 and 15, an empty point goes in at 10, so the line breaks there instead of
            // joining across the gap.
            seriesPoints.DataBindXY(chartingDataSeries.GetTestIntervalKeysForCharting(), chartingDataSeries.GetTestIntervalValuesForCharting());

            // this code will insert "spaces" in the data where it is not continuous
            MyWinformChart.DataManipulator.InsertEmptyPoints(chartingDataSeries.intervalSpan,
                System.Windows.Forms.DataVisualization.Charting.IntervalType.Number,
                MyWinformChart.Series[seriesIndex]
                );
            // The line color is set last, after binding and gap filling.
            MyWinformChart.Series[seriesIndex].Color = chartingDataSeries.lineColor;
        }
        #endregion


        /// <summary>
        /// The order of steps matters. The chart must be built while the TestNameWithId column
        /// still exists, because the sample query reads it, and before the scenario is merged into
        /// Name, so series names use the plain test name.
        /// </summary>
        private void AddCoreTestCaseTableAndChartToReport()
        {
            // Build a temp data table to store LoadTest General information
            DataTable testItems = new DataTable();
            GenerateRunData(TSL_ReportingEngine.Sql_SUMMARY_TESTRESULTS, ref testItems, true, "Test Name");

            BuildTestTimingChart(ref testItems);

            // This helper column is only needed for the sample queries and is dropped before the
            // table is shown.
            testItems.Columns.Remove("TestNameWithId");

            for (int i = 0; i < testItems.Rows.Count; i++)
            {
                // Prefixes each name with its scenario: scenario "Checkout" and test "Login"
                // become "<Checkout>: Login".
                testItems.Rows[i]["Name"] = string.Format("<{0}>: {1}", testItems.Rows[i]["ScenarioName"], testItems.Rows[i]["Name"]);
            }

            // ScenarioName is removed once it is part of Name, so the table does not show it
            // twice.
            testItems.Columns.Remove("ScenarioName");

            // Ten column widths are passed: 326 for the name column and 38 for each of the nine
            // value columns.
            FlowDocument resultsDocument = CreateXamlChartTableFromDataTable("Test Timings", testItems, new List<int>() { 326, 38, 38, 38, 38, 38, 38, 38, 38, 38 });

            // Only the first block of the generated FlowDocument is added to the results box.
            rtbResults.Document.Blocks.Add(resultsDocument.Blocks.FirstBlock);
            rtbResults.UpdateLayout();
        }


        // fills the previously configured MyWinformChart with data pulled from the Database
        // resets the chartObjectList
        private void BuildTestTimingChart(ref DataTable testItems)
        {
            tsslMessage.Content = string.Format("Building Test Timing Chart");

            var MyWinformChart = FindName("MyWinformChart") as System.Windows.Forms.DataVisualization.Charting.Chart;

            // Reloading the template resets the chart before anything is added. The template must
            // define at least one title, since Titles[0] is written next.
            LoadChartTemplate(ref MyWinformChart, Properties.Settings.Default.ChartTemplateName);
            MyWinformChart.Titles[0].Text = Msg_CHART_TESTTIMETITLE;
            // Clears the series list so this chart starts empty.
            ClearChartObjectList();

            // The elapsed time that GetCoreTestChartObjects returns is written to the debug timing
            // log.
            AddDebugTimingInfo(GetCoreTestChartObjects(ref testItems), " -- GetCoreTestChartObjects Total Time");
            // The chart is added to the report only after all series have been bound.
            AddCurrentChartToReport();
        }

        // iterates through the datatable and adds a chart series with each test name and the data from the LoadTestPerformanceCounterSample
        private TimeSpan GetCoreTestChartObjects(ref DataTable testItems)
        {
            DateTime startTime = DateTime.Now;

            // The color index restarts for every chart. The modulo cycles through plotColors: with
            // 4 colors the fifth row gets the first color again. An empty plotColors list makes
            // the modulo throw DivideByZeroException.
            currentPlotColor = 0;
            for (int rowIndex = 0; rowIndex < testItems.Rows.Count; rowIndex++)
            {
                // The run id and the row's TestNameWithId fill the {0} and {1} placeholders of the
                // query template.
                string sql = string.Format(TSL_ReportingEngine.Sql_GETPERFMON_TESTCASESAMPLES, currentlyHighlightedRunId, testItems.Rows[rowIndex]["TestNameWithId"].ToString());
                DataTable sampleTable = null;
                // ExecuteReaderTable returns the query's own elapsed time and hands the rows back
                // through the out parameter.
                TimeSpan incrementalTime = tts.ExecuteReaderTable(sql, out sampleTable);
                AddDebugTimingInfo(incrementalTime, " --\tCoreTestChartObjects " + sql);
                // Holds the last query issued, so after the loop btnQueryDebug copies the query
                // for the final row.
                mostRecentSqlQuery = sql;

                TSL_ChartingDataSeries chartingDataSeries = new TSL_ChartingDataSeries();
                chartingDataSeries.runId = currentlyHighlightedRunId;
                // Adding the row index keeps names unique: two rows named "Login" give "Login_0"
                // and "Login_1".
                chartingDataSeries.fullCounterName = string.Format("{0}_{1}", testItems.Rows[rowIndex]["Name"], rowIndex);
                chartingDataSeries.name = "Avg. Test Time";
                // The controller name and the sample rate both come from the run entry keyed by
                // the highlighted run id.
                chartingDataSeries.machineName = re.listOfRuns[currentlyHighlightedRunId].controllerName;
                chartingDataSeries.categoryName = "LoadTest:Test";
                chartingDataSeries.counterName = "Avg. Test Time";
                chartingDataSeries.instanceName = "_Total";
                chartingDataSeries.lineColor = plotColors[currentPlotColor % plotColors.Count];
                chartingDataSeries.chartObjectScale = ChartObjectScale.Absolute;
                // The run's sample rate becomes the gap spacing that AddChartSeriesItems passes to
                // InsertEmptyPoints.
                chartingDataSeries.intervalSpan = re.listOfRuns[currentlyHighlightedRunId].sampleRate;
                currentPlotColor++;

                // These casts unbox directly, so each statistics column must hold decimal values;
                // DBNull or another numeric type throws InvalidCastException.
                chartingDataSeries.minValue = (decimal)testItems.Rows[rowIndex]["Min"];
                chartingDataSeries.averageValue = (decimal)testItems.Rows[rowIndex]["Avg"];
                chartingDataSeries.maxValue = (decimal)testItems.Rows[rowIndex]["Max"];
                chartingDataSeries.stdDev = (decimal)testItems.Rows[rowIndex]["StdDev"];
                chartingDataSeries.ninetyPct = (decimal)testItems.Rows[rowIndex]["90%"];
                chartingDataSeries.ninetyFivePct = (decimal)testItems.Rows[rowIndex]["95%"];

                // A copy is stored so the series owns its own table of samples.
                chartingDataSeries.testIntervalValues = sampleTable.Copy();

                AddChartSeriesItems(chartingDataSeries);
            }
            return DateTime.Now - startTime;
        }


        /// <summary>
        /// Nothing is added to the report when the run's result types lack the transaction flag.
        /// </summary>
        private void AddCoreTransactionTableAndChartToReport()
        {
            DataTable transactionItems = new DataTable();

            //only performs a perfmon export if the transaction type exists within the run
            if (re.listOfRuns[currentlyHighlightedRunId].resultTypes.HasFlag(ResultTypesStoredInLoadTest.ContainsTransactions) == true)
            {
                GenerateRunData(TSL_ReportingEngine.Sql_SUMMARY_TRANSACTIONRESULTS, ref transactionItems, true, "Transaction Name");

                // Id is removed before the chart is built because the transaction sample query
                // reads TransactionNameWithId, not Id.
                if (transactionItems.Columns.Contains("Id") == true)
                {
                    transactionItems.Columns.Remove("Id");
                }

                BuildTransactionTimingChart(ref transactionItems);

                // TransactionNameWithId is removed only after the chart is built, because the
                // sample query reads it for every row.
                if (transactionItems.Columns.Contains("TransactionNameWithId") == true)
                {
                    transactionItems.Columns.Remove("TransactionNameWithId");
                }
                // Unlike the guarded removals above, these two columns are removed without
                // checking, and DataColumnCollection.Remove throws ArgumentException when a column
                // is missing.
                transactionItems.Columns.Remove("ScenarioName");
                transactionItems.Columns.Remove("TestCaseName");

                FlowDocument resultsDocument = CreateXamlChartTableFromDataTable("Transaction Timings", transactionItems, new List<int>() { 326, 38, 38, 38, 38, 38, 38, 38, 38, 38 });

                rtbResults.Document.Blocks.Add(resultsDocument.Blocks.FirstBlock);
                rtbResults.UpdateLayout();

            }
        }


        // fills the previously configured MyWinformChart with data pulled from the Database
        private void BuildTransactionTimingChart(ref DataTable transactionItems)
        {
            tsslMessage.Content = string.Format("Building Transaction Timing Chart");

            var MyWinformChart = FindName("MyWinformChart") as System.Windows.Forms.DataVisualization.Charting.Chart;
            LoadChartTemplate(ref MyWinformChart, Properties.Settings.Default.ChartTemplateName);
            MyWinformChart.Titles[0].Text = Msg_CHART_TRANSACTIONTIMETITLE;
            ClearChartObjectList();

            AddDebugTimingInfo(GetCoreTransactionChartObjects(ref transactionItems), " -- GetCoreTransactionChartObjects Total Time");
            AddCurrentChartToReport();
        }

        // iterates through the datatable and adds a chart series with each name and the data from the LoadTestPerformanceCounterSample
        private TimeSpan GetCoreTransactionChartObjects(ref DataTable transactionItems)
        {
            DateTime startTime = DateTime.Now;

            // The color index restarts at the first color for every chart, as in the test-case
            // chart.
            currentPlotColor = 0;
            for (int rowIndex = 0; rowIndex < transactionItems.Rows.Count; rowIndex++)
            {
                // The run id and TransactionNameWithId fill the template's two placeholders.
                string sql = string.Format(TSL_ReportingEngine.Sql_GETPERFMON_TRANSACTIONSAMPLES,
                    currentlyHighlightedRunId, transactionItems.Rows[rowIndex]["TransactionNameWithId"].ToString()
                    );
                DataTable sampleTable = null;
                TimeSpan incrementalTime = tts.ExecuteReaderTable(sql, out sampleTable);
                AddDebugTimingInfo(incrementalTime, " --\tCoreTransactionChartObjects " + sql);
                mostRecentSqlQuery = sql;

                TSL_ChartingDataSeries chartingDataSeries = new TSL_ChartingDataSeries();
                chartingDataSeries.runId = currentlyHighlightedRunId;
                // The row index keeps each series name unique within the chart.
                chartingDataSeries.fullCounterName = string.Format("{0}_{1}", transactionItems.Rows[rowIndex]["Name"], rowIndex);
                chartingDataSeries.name = "Avg. Transaction Time";
                chartingDataSeries.machineName = re.listOfRuns[currentlyHighlightedRunId].controllerName;
                chartingDataSeries.categoryName = "LoadTest:Transaction";
                chartingDataSeries.counterName = "Avg. Transaction Time";
                chartingDataSeries.instanceName = "_Total";
                chartingDataSeries.lineColor = plotColors[currentPlotColor % plotColors.Count];
                chartingDataSeries.chartObjectScale = ChartObjectScale.Absolute;
                chartingDataSeries.intervalSpan = re.listOfRuns[currentlyHighlightedRunId].sampleRate;
                currentPlotColor++;

                // Unlike the test-case series, no min, average, max or percentile values are set
                // on transaction series; only the samples are attached.
                chartingDataSeries.testIntervalValues = sampleTable.Copy();

                AddChartSeriesItems(chartingDataSeries);
            }
            return DateTime.Now - startTime;
        }


        /// <summary>
        /// Runs only when the run stores page results. Id is removed after the chart is built,
        /// because the page sample query reads it.
        /// </summary>
        private void AddCorePageTableAndChartToReport()
        {
            //only performs a perfmon export if the page details type exists within the run
            if (re.listOfRuns[currentlyHighlightedRunId].resultTypes.HasFlag(ResultTypesStoredInLoadTest.ContainsPages))
            {
                DataTable pageItems = new DataTable();

                GenerateRunData(TSL_ReportingEngine.Sql_SUMMARY_PAGERESULTS, ref pageItems, true, "Page Name");

                BuildPageTimingChart(ref pageItems);

                if (pageItems.Columns.Contains("Id"))
                {
                    pageItems.Columns.Remove("Id");
                }

                FlowDocument resultsDocument = CreateXamlChartTableFromDataTable("Page Timings", pageItems, new List<int>() { 326, 38, 38, 38, 38, 38, 38, 38, 38, 38 });

                rtbResults.Document.Blocks.Add(resultsDocument.Blocks.FirstBlock);
                rtbResults.UpdateLayout();
            }
        }

        // fills the previously configured MyWinformChart with data pulled from the Database
        private void BuildPageTimingChart(ref DataTable pageItems)
        {
            tsslMessage.Content = string.Format("Building Page Timing Chart");

            var MyWinformChart = FindName("MyWinformChart") as System.Windows.Forms.DataVisualization.Charting.Chart;

            LoadChartTemplate(ref MyWinformChart, Properties.Settings.Default.ChartTemplateName);
            MyWinformChart.Titles[0].Text = Msg_CHART_PAGETIMETITLE;
            ClearChartObjectList();

            AddDebugTimingInfo(GetCorePageChartObjects(ref pageItems), " -- GetCorePageChartObjects Total Time");
            AddCurrentChartToReport();
        }

        // iterates through the datatable and adds a chart series with each name and the data from the LoadTestPerformanceCounterSample
        private TimeSpan GetCorePageChartObjects(ref DataTable pageItems)
        {
            DateTime startTime = DateTime.Now;

            currentPlotColor = 0;
            // One query and one chart line are made per page row, so the number of lines equals
            // the number of rows.
            for (int rowIndex = 0; rowIndex < pageItems.Rows.Count; rowIndex++)
            {
                // The page query takes three values: run id, page Name and page Id.
                string sql = string.Format(TSL_ReportingEngine.Sql_GETPERFMON_PAGESAMPLES,
                    currentlyHighlightedRunId, pageItems.Rows[rowIndex]["Name"].ToString(), pageItems.Rows[rowIndex]["Id"].ToString()
                    );
                DataTable sampleTable = null;
                TimeSpan incrementalTime = tts.ExecuteReaderTable(sql, out sampleTable);
                AddDebugTimingInfo(incrementalTime, " --\tCorePageChartObjects " + sql);
                mostRecentSqlQuery = sql;

                TSL_ChartingDataSeries chartingDataSeries = new TSL_ChartingDataSeries();
                chartingDataSeries.runId = currentlyHighlightedRunId;
                // The label comes from the second column by position, not by name, so changing the
                // column order of the page summary changes the series names.
                chartingDataSeries.fullCounterName = string.Format("{0}_{1}", pageItems.Rows[rowIndex][1], rowIndex);
                chartingDataSeries.name = "Avg. Page Time";
                chartingDataSeries.machineName = re.listOfRuns[currentlyHighlightedRunId].controllerName;
                chartingDataSeries.categoryName = "LoadTest:Page";
                chartingDataSeries.counterName = "Avg. Page Time";
                chartingDataSeries.instanceName = "_Total";
                chartingDataSeries.lineColor = plotColors[currentPlotColor % plotColors.Count];
                chartingDataSeries.chartObjectScale = ChartObjectScale.Absolute;
                chartingDataSeries.intervalSpan = re.listOfRuns[currentlyHighlightedRunId].sampleRate;
                currentPlotColor++;

                chartingDataSeries.testIntervalValues = sampleTable.Copy();

                AddChartSeriesItems(chartingDataSeries);
            }
            return DateTime.Now - startTime;
        }


        private void AddPerfmonInstanceToTable(string machineName, string category, string counter, string instance)
        {


        }


        /// <summary>
        /// Builds and appends a perfmon chart with the given title and then refreshes the results
        /// layout; unlike the core report methods, it does not add a table to the document.
        /// </summary>
        private void AddPerfmonTableAndChartToReport(string chartTitle, int instanceId, int runId)
        {
            DataTable perfmonItems = new DataTable();
            BuildPerfmonTimingChart(ref perfmonItems, chartTitle);

            rtbResults.UpdateLayout();
        }


        // fills the previously configured MyWinformChart with data pulled from the Database
        private void BuildPerfmonTimingChart(ref DataTable perfmonItems, string chartTitle)
        {
            tsslMessage.Content = string.Format("Building Perfmon Timing Chart");

            var MyWinformChart = FindName("MyWinformChart") as System.Windows.Forms.DataVisualization.Charting.Chart;
            LoadChartTemplate(ref MyWinformChart, Properties.Settings.Default.ChartTemplateName);
            // The caller's title replaces the template title, where the core charts use fixed
            // message strings.
            MyWinformChart.Titles[0].Text = chartTitle;
            ClearChartObjectList();

            AddDebugTimingInfo(GetCorePerfmonChartObjects(ref perfmonItems), " -- GetCorePerfmonChartObjects Total Time");
            // Each series adds one legend row, so the chart grows by that many row heights. For
            // example, 6 series at a legend row height of 20 add 120 to the height.
            int numberOfRows = MyWinformChart.Series.Count;
            MyWinformChart.Height += (numberOfRows * Properties.Settings.Default.Charting_LegendRowHeight);
            AddCurrentChartToReport();
        }

        // iterates through the datatable and adds a chart series with each name and the data from the LoadTestPerformanceCounterSample
        private TimeSpan GetCorePerfmonChartObjects(ref DataTable perfmonItems)
        {
            DateTime startTime = DateTime.Now;

            currentPlotColor = 0;
            for (int rowIndex = 0; rowIndex < perfmonItems.Rows.Count; rowIndex++)
            {
                // SampleTimeStamp minus @offset is divided by 10,000,000, the number of
                // 100-nanosecond ticks in a second, so a difference of 25,000,000 ticks becomes 2
                // whole seconds. Rows are sorted by that time so the points run left to right.
                string sqlTemplate = "\r\nSELECT ComputedValue, CAST((SampleTimeStamp - @offset) / 10000000 AS INT) AS [Page Time]  \r\nFROM LoadTestPerformanceCounterSample WHERE LoadTestRunId = {0}\r\nAND InstanceId = {1} ORDER BY [Page Time] ASC\r\n";
                // Each row's instanceId selects one counter instance within the highlighted run.
                string sql = string.Format(sqlTemplate, currentlyHighlightedRunId, perfmonItems.Rows[rowIndex]["instanceId"].ToString());
                DataTable sampleTable = null;
                TimeSpan incrementalTime = tts.ExecuteReaderTable(sql, out sampleTable);
                AddDebugTimingInfo(incrementalTime, " --\tCorePerfmonChartObjects " + sql);
                mostRecentSqlQuery = sql;

                TSL_ChartingDataSeries chartingDataSeries = new TSL_ChartingDataSeries();
                chartingDataSeries.runId = currentlyHighlightedRunId;
                chartingDataSeries.fullCounterName = string.Format("{0}_{1}", perfmonItems.Rows[rowIndex]["Name"], rowIndex);
                // The machine, category, counter and instance names come from the row, not from
                // fixed text as in the core charts.
                chartingDataSeries.name = perfmonItems.Rows[rowIndex]["Name"].ToString();
                chartingDataSeries.machineName = perfmonItems.Rows[rowIndex]["machineName"].ToString();
                chartingDataSeries.categoryName = perfmonItems.Rows[rowIndex]["categoryName"].ToString();
                chartingDataSeries.counterName = perfmonItems.Rows[rowIndex]["counterName"].ToString();
                chartingDataSeries.instanceName = perfmonItems.Rows[rowIndex]["instanceName"].ToString();
                chartingDataSeries.lineColor = plotColors[currentPlotColor % plotColors.Count];
                chartingDataSeries.chartObjectScale = ChartObjectScale.Absolute;
                chartingDataSeries.intervalSpan = re.listOfRuns[currentlyHighlightedRunId].sampleRate;
                currentPlotColor++;

                // As with test cases, these statistics columns must hold decimal values or the
                // unboxing cast throws.
                chartingDataSeries.minValue = (decimal)perfmonItems.Rows[rowIndex]["Min"];
                chartingDataSeries.averageValue = (decimal)perfmonItems.Rows[rowIndex]["Avg"];
                chartingDataSeries.maxValue = (decimal)perfmonItems.Rows[rowIndex]["Max"];
                chartingDataSeries.stdDev = (decimal)perfmonItems.Rows[rowIndex]["StdDev"];
                chartingDataSeries.ninetyPct = (decimal)perfmonItems.Rows[rowIndex]["90%"];
                chartingDataSeries.ninetyFivePct = (decimal)perfmonItems.Rows[rowIndex]["95%"];

                chartingDataSeries.testIntervalValues = sampleTable.Copy();

                AddChartSeriesItems(chartingDataSeries);
            }
            return DateTime.Now - startTime;
        }


        /// <summary>
        /// Reads the whole file as text, encodes it again as UTF-8 and loads it into a TextRange
        /// spanning the entire rtbResults document, so the help text replaces everything the box
        /// held. The extension check is case-sensitive; any type other than ".rtf" or ".xaml" shows
        /// an error and leaves the content as it was.
        /// </summary>
        private void LoadHelpFile(string helpFileName, string helpFileType)
        {
            string helpText = "";

            using (StreamReader reader = new StreamReader(helpFileName))
            {
                helpText = reader.ReadToEnd();
            }
            UTF8Encoding enc = new UTF8Encoding();
            MemoryStream helpStream = new MemoryStream(enc.GetBytes(helpText));

            TextRange range = new TextRange(rtbResults.Document.ContentStart, rtbResults.Document.ContentEnd);

            if (helpFileType == ".rtf")
                range.Load(helpStream, DataFormats.Rtf);
            else if (helpFileType == ".xaml")
                range.Load(helpStream, DataFormats.Xaml);
            else MessageBox.Show(Msg_TSSL_ERROR_DATAFORMAT);

            // The results tab is selected even when the format was rejected.
            tabRichTextBox.IsSelected = true;
        }


        private void InitializeHelpFileTopics()
        {
            // The position of each title must match a case number in ChangeDisplayedHelpTopic;
            // inserting or reordering a title here without changing the switch opens the wrong
            // file.
            lvHelpTopics.ItemsSource = new[] { "Getting Started", "Editing DefaultChartingObjects", "Editing ExtendedSettings",
                "Main Screen", "SQL Changes", "Options Ribbon", "Home Ribbon", "Tables Ribbon", "Charts Ribbon", "Perfmon Ribbon",
                "Sample: Update DB", "Sample: Summary Results", "Sample: Build Report", "Sample: Scenario and Run Info",
                "Sample: Database Information", "Results Differences", "Results Storage", "Warmup and Cooldown" };
        }

        private void ChangeDisplayedHelpTopic()
        {
            // SelectedIndex is -1 when nothing is selected, and that value, like any index above
            // 17, matches no case, so nothing is loaded.
            int selectedIndex = lvHelpTopics.SelectedIndex;

            // A relative folder, so the help files resolve against the process's current
            // directory.
            string helpDirectory = "HelpFiles\\";
            switch (selectedIndex)
            {
                case 0: // Getting Started
                    LoadHelpFile(helpDirectory + @"00_Getting Started.rtf", ".rtf");
                    break;

                case 1: // Editing DefaultChartingObjects.rtf
                    LoadHelpFile(helpDirectory + @"01_Editing DefaultChartingObjects.rtf", ".rtf");
                    break;
                case 2: // Editing ExtendedSettings.rtf
                    LoadHelpFile(helpDirectory + @"01_Editing ExtendedSettings.rtf", ".rtf");
                    break;

                case 3: // main screen
                    LoadHelpFile(helpDirectory + @"02_Main Screen.rtf", ".rtf");
                    break;
                case 4: // SQL Changes
                    LoadHelpFile(helpDirectory + @"02_SQL Changes.rtf", ".rtf");
                    break;

                case 5: // Options Ribbon 
                    LoadHelpFile(helpDirectory + @"03_Ribbon_Options.rtf", ".rtf");
                    break;
                case 6: // Home Ribbon
                    LoadHelpFile(helpDirectory + @"04_Ribbon_Home.rtf", ".rtf");
                    break;
                case 7: // Tables Ribbon
                    LoadHelpFile(helpDirectory + @"05_Ribbon_Tables.rtf", ".rtf");
                    break;
                case 8: // Charts Ribbon
                    LoadHelpFile(helpDirectory + @"06_Ribbon_Charts.rtf", ".rtf");
                    break;
                case 9: // Perfmon Ribbon
                    LoadHelpFile(helpDirectory + @"07_Ribbon_Perfmon.rtf", ".rtf");
                    break;

                case 10:
                    LoadHelpFile(helpDirectory + @"08_Sample_UpdateDB.rtf", ".rtf");
                    break;
                case 11:
                    LoadHelpFile(helpDirectory + @"09_Sample_SummaryResults.rtf", ".rtf");
                    break;
                case 12:
                    LoadHelpFile(helpDirectory + @"10_Sample_BuildReport.rtf", ".rtf");
                    break;
                case 13:
                    LoadHelpFile(helpDirectory + @"11_Sample_Scenario_RunInfo.rtf", ".rtf");
                    break;
                case 14:
                    LoadHelpFile(helpDirectory + @"12_Sample_Database_Information.rtf", ".rtf");
                    break;

                case 15:
                    LoadHelpFile(helpDirectory + @"HelpFile_ResultsDifferences.rtf", ".rtf");
                    break;
                case 16:
                    LoadHelpFile(helpDirectory + @"HelpFile_ResultsStorage.rtf", ".rtf");
                    break;
                case 17:
                    LoadHelpFile(helpDirectory + @"HelpFile_WarmupCooldown.rtf", ".rtf");
                    break;
            }
        }

        private void AddDebugTimingInfo(TimeSpan elapsed, string message)
        {
            // gets rid of line breaks in the message
            var singleLineMessage = new StringBuilder();
            // Splits on CRLF, drops empty pieces, trims each one and joins them with no separator,
            // so "SELECT a\r\nFROM t" becomes "SELECT aFROM t".
            foreach (var piece in message.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                singleLineMessage.Append(piece.Trim());

            // Seconds are written with two decimals in the current culture, so 1.234 seconds is
            // logged as "1.23 seconds:" followed by a tab and the message.
            debugTimingInfo.AppendLine(String.Format("{0} seconds: \t{1}", elapsed.TotalSeconds.ToString("N2"), singleLineMessage.ToString()));
        }


        #region // WINDOWS GUI EVENT TRIGGERS //

        private void dgMainResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection handling is delegated so the same logic can be called from elsewhere.
            DataGridSelectionChanged();
        }


        private void rtbResults_TextChanged(object sender, TextChangedEventArgs e)
        {
            // any time the information in the RTB changes, select the tab
            tabRichTextBox.IsSelected = true;
        }


        private void DataGridTab_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // any time the information in the DataGrid changes, select the tab
            tabDataGrid.IsSelected = true;
        }


        private void btnQueryDebug_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Copies the query most recently set by one of the GetCore* chart methods.
            Clipboard.SetText(mostRecentSqlQuery);

            tsslMessage.Content = "copied Sql Query To ClipBoard";
        }


        private void cbFontStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!appIsInitializing)
            {
                string selectedText = rtbResults.Selection.Text;
            }
        }
        #endregion


        private void LoadChartTemplate(ref System.Windows.Forms.DataVisualization.Charting.Chart chart1, string fileName)
        {
            // Loading through the chart's serializer applies the settings stored in the template
            // file to this chart; the Build*TimingChart methods use it to reset the chart.
            var chartSerializer = chart1.Serializer;
            chartSerializer.Load(fileName);
        }


        private void SaveChartTemplate(ref System.Windows.Forms.DataVisualization.Charting.Chart chart1, string fileName)
        {
            // Passes true as the third argument to the three-argument overload.
            SaveChartTemplate(ref chart1, fileName, true);
        }
    }
}
