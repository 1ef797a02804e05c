/*
 * Handles the main window's chart output, rich-text templates, the database information report and
 * the run-result tables. Chart methods save a chart's settings as XML, copy its image to the
 * clipboard, or add a series bound from a SQL query and restyle it as a histogram or box plot.
 * Template and report methods read text files, replace "{{...}}" placeholders with query results,
 * and load the text into rtbResults. The run-data methods read the toggle buttons, the filter text
 * box and currentlyHighlightedRunId, format a SQL string, and bind the resulting DataTable to
 * dgRunResults, recording the query in mostRecentSqlQuery. Interval reports run one query per time
 * interval and merge the results into one wide table, matching rows by the id in column 0.
 */
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Forms.DataVisualization.Charting;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Forms;
using SqlTools = NorvoTro.SqlTools;
using ReportGenerator;
using System.Windows.Xps.Packaging;
using System.Xml.Linq;

namespace IxbeRia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Writes the chart's serializable state to an XML file through the chart's own serializer.
        /// With saveSettingsOnly it writes only appearance properties; otherwise it writes the
        /// default content, which includes the series data. The chart is passed by ref but is never
        /// reassigned.
        /// </summary>
        void SaveChartTemplate(ref System.Windows.Forms.DataVisualization.Charting.Chart chart1, string fileName, bool saveSettingsOnly)
        {
            ChartSerializer chartSerializer = chart1.Serializer;
            // Template mode is set explicitly, so the saved file depends only on the Content
            // chosen below.
            chartSerializer.IsTemplateMode = false;

            // The serializer belongs to the chart, so Content is set on every call; a full save
            // after a settings-only one writes the series data again.
            if (saveSettingsOnly)
                chartSerializer.Content = SerializationContents.Appearance;
            else
                chartSerializer.Content = SerializationContents.Default;

            // The format, like Content, stays set on this chart's serializer between calls, so it
            // is set here as well.
            chartSerializer.Format = System.Windows.Forms.DataVisualization.Charting.SerializationFormat.Xml;

            chartSerializer.Save(fileName);

            // The status bar shows Msg_CHARTTEMPLATESAVED with the file name as its {0} argument.
            tsslMessage.Content = String.Format(Msg_CHARTTEMPLATESAVED, fileName);
        }

        /// <summary>
        /// Renders the Windows Forms chart registered as "MyWinformChart" to PNG in memory and puts
        /// it on the WPF clipboard. The as-cast gives null when no chart of that type is registered
        /// under that name, and SaveImage then throws.
        /// </summary>
        void CopyChartToClipboard()
        {
            System.Windows.Forms.DataVisualization.Charting.Chart chart1 = FindName("MyWinformChart") as System.Windows.Forms.DataVisualization.Charting.Chart;

            using (MemoryStream imageStream = new MemoryStream())
            {
                // The image is rendered at the chart's current size into the stream, which leaves
                // the stream positioned at its end.
                chart1.SaveImage(imageStream, System.Windows.Forms.DataVisualization.Charting.ChartImageFormat.Png);
                // The image is read from the start of the stream
                imageStream.Position = 0;

                BitmapImage bmp = new BitmapImage();

                // A BitmapImage's source can only be set between BeginInit and EndInit.
                bmp.BeginInit();
                bmp.StreamSource = imageStream;
                bmp.EndInit();

                // The WPF clipboard takes a BitmapSource, which is why the PNG bytes are wrapped
                // in a BitmapImage rather than passed directly.
                System.Windows.Clipboard.SetImage(bmp);

                tsslMessage.Content = Msg_TSSL_CHARTCOPIEDTOCLIPBOARD;
            }
        }

        /// <summary>
        /// Builds one chart for each run of consecutive chartObjects entries that share a name, and
        /// returns the elapsed wall-clock time. Only adjacent entries are grouped. For example, the
        /// names A, A, B, A give charts for [0,1] titled A, [2] titled B and [3] titled A.
        /// chartObjects must not be empty, because index 0 is read before the loop.
        /// </summary>
        TimeSpan BuildChartsForTesting()
        {
            DateTime start = DateTime.Now;

            // listOfSeriesToGroup is a shared field. The same list instance is passed to every
            // build call and then cleared, so it holds only the current group's indexes.
            listOfSeriesToGroup.Clear();

            int idx = 0;
            String chartTitle = chartObjects[idx].name;

            do
            {
                // While the name matches the current title, the index joins the group. A new name
                // first builds the chart for the finished group and then starts a new group with
                // this index.
                if (chartTitle == chartObjects[idx].name)
                {
                    listOfSeriesToGroup.Add(idx);
                }
                else
                {
                    BuildNewChartWithoutLegend(listOfSeriesToGroup, chartTitle, false);

                    chartTitle = chartObjects[idx].name;

                    listOfSeriesToGroup.Clear();

                    listOfSeriesToGroup.Add(idx);
                }

                idx++;

            } while (idx < chartObjects.Count);

            // After the loop, the last group has not been built yet. This call builds it, and with
            // a single entry it is the only chart built.
            BuildNewChartWithoutLegend(listOfSeriesToGroup, chartTitle, false);

            return DateTime.Now - start;
        }

        /// <summary>
        /// Runs the counter-series query for dataSeries' run and instance, binds the result into
        /// chart1 with "Test Time" as the X field, and turns the newest series into a histogram.
        /// Any exception is shown in a message box and not rethrown, so the caller carries on after
        /// a failure.
        /// </summary>
        public void AddHistogramChartSeries(ref System.Windows.Forms.DataVisualization.Charting.Chart chart1, string connString, ReportingEngine.TSL_ChartingDataSeries dataSeries)
        {
            try
            { 
                // Formulate the commands to run.
                string cmdString = String.Format(ReportingEngine.TSL_ReportingEngine.Sql_GETPERFMONCOUNTERSERIES, dataSeries.runId, dataSeries.instanceId);

                // The using block closes the connection, and with it the reader, before the series
                // is restyled. DataBindTable has already copied the points into the chart.
                using (SqlConnection sqlConn = new SqlConnection(connString))
                {
                    // Open the SqlConnection.
                    sqlConn.Open();

                    // Populate a new chart with the resulting rich dataset.
                    using (SqlCommand command = new SqlCommand(cmdString, sqlConn))
                    {
                        SqlDataReader reader;

                        reader = command.ExecuteReader();

                        // DataBindTable adds a series for each column other than the X field,
                        // appended after any series already in the chart.
                        chart1.DataBindTable(reader, "Test Time");
                    }
                }

                {
                    // The newest series is assumed to be the last one. If the query returns
                    // several value columns, only the last of them is restyled here.
                    int idx = chart1.Series.Count - 1;

                    chart1.Series[idx].ChartType = SeriesChartType.Bar;
                    // The new name joins the run id and the series name. Run 12 with the name
                    // "CPU" becomes "12_CPU", and that name is what the histogram helper is given
                    // below.
                    chart1.Series[idx].Name = String.Format("{0}_{1}", dataSeries.runId, dataSeries.name);
                    chart1.Series[idx].Color = dataSeries.lineColor;

                    {
                        // A new helper is created on each call, so its settings never carry over
                        // between series.
                        HistogramChartHelper histHelp = new HistogramChartHelper();

                        histHelp.ShowPercentOnSecondaryYAxis = false;
                        // The segment width comes from the window's SegmentIntervalWidth member,
                        // so every histogram built here uses the same width.
                        histHelp.SegmentIntervalWidth = SegmentIntervalWidth;

                        histHelp.CreateHistogram(chart1, chart1.Series[idx].Name, dataSeries.name);
                    }
                }
            }
            catch (Exception err)
            {
                // ToString includes the exception type and stack trace as well as the message.
                System.Windows.MessageBox.Show(err.ToString());
            }
        }

        /// <summary>
        /// Binds the same counter-series query as AddHistogramChartSeries and renders the newest
        /// series as a box plot. This method has no try/catch, so SQL and binding errors reach the
        /// caller.
        /// </summary>
        public void AddBoxPlotSeries(ref System.Windows.Forms.DataVisualization.Charting.Chart chart1, string connString, ReportingEngine.TSL_ChartingDataSeries dataSeries)
        {
            // Formulate the commands to run.
            string cmdString = String.Format(ReportingEngine.TSL_ReportingEngine.Sql_GETPERFMONCOUNTERSERIES, dataSeries.runId, dataSeries.instanceId);

            using (SqlConnection sqlConn = new SqlConnection(connString))
            {
                // Open the SqlConnection.
                sqlConn.Open();

                // Populate a new chart with the resulting rich dataset.
                using (SqlCommand command = new SqlCommand(cmdString, sqlConn))
                {
                    SqlDataReader reader;

                    reader = command.ExecuteReader();

                    chart1.DataBindTable(reader, "Test Time");
                }
            }

            {
                // As in the histogram method, the last series is taken to be the one just bound.
                int idx = chart1.Series.Count - 1;

                chart1.Series[idx].ChartType = SeriesChartType.BoxPlot;
                // BoxPlotSeries names the series the box is computed from. Pointing it at the
                // series' own name makes the series summarize its own bound values.
                chart1.Series[idx]["BoxPlotSeries"] = chart1.Series[idx].Name;
                // Whiskers at the 5th percentile reach from the 5th to the 95th percentile. A box
                // percentile of 30 spans the 30th to the 70th percentile. Points outside the
                // whiskers are drawn as unusual values.
                chart1.Series[idx]["BoxPlotWhiskerPercentile"] = "5";
                chart1.Series[idx]["BoxPlotPercentile"] = "30";
                chart1.Series[idx]["BoxPlotShowAverage"] = "true";
                chart1.Series[idx]["BoxPlotShowMedian"] = "true";
                chart1.Series[idx]["BoxPlotShowUnusualValues"] = "true";
            }
        }

        void ExitApplication()
        {
            // Closing the window raises its Closing and Closed events.
            Close();
        }

        /// <summary>
        /// Enables or disables the Home, Tables and Charts ribbon tabs and the database information
        /// button together, so they are never left in different states by this method.
        /// </summary>
        void SetTabAvailability(bool IsEnabled)
        {
            this.RibbonTabHome.IsEnabled = IsEnabled;
            this.RibbonTabTables.IsEnabled = IsEnabled;
            this.RibbonTabCharts.IsEnabled = IsEnabled;
            this.btnDatabaseInformation.IsEnabled = IsEnabled;
        }

        /// <summary>
        /// Asks the reporting engine to update its SQL code on the database, then replaces the
        /// whole results document with a completion message.
        /// </summary>
        void InstallSqlCodeOnDatabase()
        {
            String dbNameUsed;
            // The engine reports both the elapsed time and the database name it used. Both go into
            // the message, with the seconds as {1}.
            TimeSpan duration = re.UpdateReportingEngine(out dbNameUsed);

            TextRange tr = new TextRange(rtbResults.Document.ContentStart, rtbResults.Document.ContentEnd);
            // Setting Text on a range that spans the whole document replaces all of its content
            // with plain text.
            tr.Text = String.Format(Msg_DATABASEUPDATE_COMPLETED, dbNameUsed, duration.TotalSeconds);
        }

        /// <summary>
        /// Lets the user pick a template file, then loads it into rtbResults as RTF or XAML
        /// according to the file-type combo box.
        /// </summary>
        void LoadSampleTemplate()
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();

            // If the dialog is cancelled, the file already named in the text box is still read;
            // with no name there, nothing is loaded.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbFileNameForTemplate.Text = openFileDialog.FileName;
            }

            string text;
            string fileToOpen = tbFileNameForTemplate.Text;
            if (fileToOpen == "")
                return;
            // The file is read as text and then encoded to UTF-8 bytes, because TextRange.Load
            // takes a stream rather than a string.
            using (StreamReader streamReader = new StreamReader(fileToOpen))
            {
                text = streamReader.ReadToEnd();
            }

            UTF8Encoding encoding = new UTF8Encoding();
            MemoryStream stream = new MemoryStream(encoding.GetBytes(text));

            TextRange tr = new TextRange(rtbResults.Document.ContentStart, rtbResults.Document.ContentEnd);
            // The format is chosen from the item shown in the combo box. If the item is not a
            // string, the cast throws. If neither extension matches, the document is left
            // unchanged and a message is shown.
            if ((String)cbTemplateFileType.SelectionBoxItem == ".rtf")
                tr.Load(stream, System.Windows.DataFormats.Rtf);
            else if ((String)cbTemplateFileType.SelectionBoxItem == ".xaml")
                tr.Load(stream, System.Windows.DataFormats.Xaml);
            else
                System.Windows.MessageBox.Show(Msg_TSSL_ERROR_DATAFORMAT);
        }

        /// <summary>
        /// Saves the whole content of rtbResults to the file named in the text box, in the format
        /// chosen in the combo box.
        /// </summary>
        void SaveSampleTemplate()
        {
            String fileToSave = tbFileNameForTemplate.Text;

            try
            {
                // The old file is deleted first because File.OpenWrite does not truncate. Writing
                // a shorter document over a longer file would otherwise leave its old trailing
                // bytes. File.Delete does not throw for a missing file, and only IOException is
                // caught here.
                File.Delete(fileToSave);
            }
            catch (IOException ioExc)
            {
                System.Windows.MessageBox.Show(ioExc.Message);
            }

            // OpenWrite creates the file again, so it exists before the format is checked.
            using (FileStream fs = File.OpenWrite(fileToSave))
            {
                TextRange tr = new TextRange(rtbResults.Document.ContentStart, rtbResults.Document.ContentEnd);
                if ((String)cbTemplateFileType.SelectionBoxItem == ".rtf")
                    tr.Save(fs, System.Windows.DataFormats.Rtf);
                else if ((String)cbTemplateFileType.SelectionBoxItem == ".xaml")
                    tr.Save(fs, System.Windows.DataFormats.Xaml);
                else
                {
                    System.Windows.MessageBox.Show(Msg_FILEFORMATERROR);
                    // On an unknown format the method returns before the saved message, so the
                    // status bar keeps its previous text.
                    return;
                }
            }

            tsslMessage.Content = String.Format(Msg_FILESAVED, fileToSave);
        }

        /// <summary>
        /// Reads the top-tables template file and fills Table1–Table5 and Rowcount1–Rowcount5 from
        /// the first five rows of the biggest-tables query. Column 0 holds the table name and
        /// column 1 the row count. With fewer than five rows, indexing dt.Rows throws.
        /// </summary>
        String BuildTopTablesDisplayString(String topTablesTemplate)
        {
            String tableString = "";
            using (StreamReader streamReader = new StreamReader(topTablesTemplate))
            {
                tableString = streamReader.ReadToEnd();
            }

            // Instantiate the StringBuilder class.
            StringBuilder sb = new StringBuilder(tableString);

            string connString = Properties.Settings.Default.sqlConn;

            {
                String query = String.Format(ReportingEngine.TSL_ReportingEngine.Sql_BIGGESTTABLESBYROWS);

                DataTable dt;
                // This uses the window's shared tts member rather than a new TalkToSql, and its
                // timing goes into the debug log.
                System.TimeSpan pass = tts.ExecuteReaderTable(query, out dt);
                AddDebugTimingInfo(pass, "--BuildTopTablesDisplayString  " + query);

                // The query is kept so it can be shown later as the most recent query.
                mostRecentSqlQuery = query;

                // StringBuilder.Replace changes every occurrence in place and returns the same
                // builder.
                sb = sb.Replace("{{Table1}}", dt.Rows[0][0].ToString());
                sb = sb.Replace("{{Table2}}", dt.Rows[1][0].ToString());
                sb = sb.Replace("{{Table3}}", dt.Rows[2][0].ToString());
                sb = sb.Replace("{{Table4}}", dt.Rows[3][0].ToString());
                sb = sb.Replace("{{Table5}}", dt.Rows[4][0].ToString());

                // N0 formats the count with group separators and no decimals in the current
                // culture. For example, 1234567 becomes "1,234,567" in en-US.
                sb = sb.Replace("{{Rowcount1}}", String.Format("{0:N0}", dt.Rows[0][1]));
                sb = sb.Replace("{{Rowcount2}}", String.Format("{0:N0}", dt.Rows[1][1]));
                sb = sb.Replace("{{Rowcount3}}", String.Format("{0:N0}", dt.Rows[2][1]));
                sb = sb.Replace("{{Rowcount4}}", String.Format("{0:N0}", dt.Rows[3][1]));
                sb = sb.Replace("{{Rowcount5}}", String.Format("{0:N0}", dt.Rows[4][1]));

                return sb.ToString();
            }
        }

        /// <summary>
        /// Fills the main XAML template from a six-table result set and loads it into rtbResults.
        /// Table 0 holds server facts, 1 drives, 2 and 4 database and tempdb properties, and 3 and
        /// 5 their file lists. Any other table count shows an error message with the count instead.
        /// </summary>
        void BuildDatabaseInfoDisplayString(DataSet dataSet, String mainTemplatePath, String fileRowTemplatePath, String topTablesText)
        {
            if (dataSet.Tables.Count == 6)
            {
                StringBuilder sb;
                // statusBuilder is reused for the drive list and both file lists. It is cleared
                // before each list.
                StringBuilder statusBuilder = new StringBuilder();

                // Read the entire main template file
                using (StreamReader streamReader = new StreamReader(mainTemplatePath))
                {
                    sb = new StringBuilder(streamReader.ReadToEnd());
                }

                sb = sb.Replace("{{DatabaseName}}", Properties.Settings.Default.LoadTestDatabaseName);

                // All four server values come from the single first row of table 0.
                sb = sb.Replace("{{DBInfoVersion}}", dataSet.Tables[0].Rows[0][0].ToString());
                sb = sb.Replace("{{DBInfoRecoveryModel}}", dataSet.Tables[0].Rows[0][1].ToString());
                sb = sb.Replace("{{DBInfoNumCores}}", dataSet.Tables[0].Rows[0][2].ToString());
                sb = sb.Replace("{{BDInfoMemory}}", dataSet.Tables[0].Rows[0][3].ToString());

                {
                    for (int i = 0; i < dataSet.Tables[1].Rows.Count; i++)
                    {
                        // Each drive row becomes one line of name, a tab and free megabytes, for
                        // example "C:\t1024 MB Free".
                        statusBuilder.AppendLine(String.Format("{0}:\t{1} MB Free", dataSet.Tables[1].Rows[i][0], dataSet.Tables[1].Rows[i][1]));
                    }

                    sb = sb.Replace("{{BDInfoDrives}}", statusBuilder.ToString());
                }

                // Database properties section
                sb = sb.Replace("{{DBInfoDbSize}}", dataSet.Tables[2].Rows[0][1].ToString()); // dbSize
                sb = sb.Replace("{{DBInfoOwner}}", dataSet.Tables[2].Rows[0][2].ToString());
                sb = sb.Replace("{{DBInfoDBID}}", dataSet.Tables[2].Rows[0][3].ToString());
                sb = sb.Replace("{{DBInfoCreatedOn}}", dataSet.Tables[2].Rows[0][4].ToString());
                // Compatibility is read from column 6 and status from column 5, so the
                // placeholders do not follow the column order.
                sb = sb.Replace("{{DBInfoCompat}}", dataSet.Tables[2].Rows[0][6].ToString());
                // Status values are comma-separated. Replacing the commas puts each value on its
                // own line, so "a,b" becomes "a" and "b" on separate lines.
                sb = sb.Replace("{{DBInfoStatus}}", dataSet.Tables[2].Rows[0][5].ToString().Replace(",", "\r\n"));

                // Temp database properties section
                sb = sb.Replace("{{TempDBInfoDbSize}}", dataSet.Tables[4].Rows[0][1].ToString()); // dbSize
                sb = sb.Replace("{{TempDBInfoOwner}}", dataSet.Tables[4].Rows[0][2].ToString());
                sb = sb.Replace("{{TempDBInfoDBID}}", dataSet.Tables[4].Rows[0][3].ToString());
                sb = sb.Replace("{{TempDBInfoCreatedOn}}", dataSet.Tables[4].Rows[0][4].ToString());
                sb = sb.Replace("{{TempDBInfoCompat}}", dataSet.Tables[4].Rows[0][6].ToString());
                sb = sb.Replace("{{TempDBInfoStatus}}", dataSet.Tables[4].Rows[0][5].ToString().Replace(",", "\r\n"));

                {
                    // The per-file template is read once and reused for both the database and
                    // tempdb file lists.
                    string fileEntryTemplate = "";
                    using (StreamReader streamReader = new StreamReader(fileRowTemplatePath))
                    {
                        fileEntryTemplate = streamReader.ReadToEnd();
                    }

                    // Database file entries
                    {
                        statusBuilder.Clear();

                        for (int i = 0; i < dataSet.Tables[3].Rows.Count; i++)
                        {
                            // A fresh builder is made from the template for each row, so every row
                            // starts with all its placeholders intact.
                            StringBuilder newFileEntry = new StringBuilder(fileEntryTemplate);

                            newFileEntry = newFileEntry.Replace("{{DBInfoFileName}}", dataSet.Tables[3].Rows[i][0].ToString());
                            newFileEntry = newFileEntry.Replace("{{DBIfileId}}", dataSet.Tables[3].Rows[i][1].ToString());
                            newFileEntry = newFileEntry.Replace("{{DBInfoFile}}", dataSet.Tables[3].Rows[i][2].ToString());
                            newFileEntry = newFileEntry.Replace("{{DBIfileGroup}}", dataSet.Tables[3].Rows[i][3].ToString());
                            newFileEntry = newFileEntry.Replace("{{DBIfileSize}}", dataSet.Tables[3].Rows[i][4].ToString());
                            newFileEntry = newFileEntry.Replace("{{DBImaxSize}}", dataSet.Tables[3].Rows[i][5].ToString());
                            newFileEntry = newFileEntry.Replace("{{Growth}}", dataSet.Tables[3].Rows[i][6].ToString());
                            newFileEntry = newFileEntry.Replace("{{DBIusage}}", dataSet.Tables[3].Rows[i][7].ToString());

                            // The filled entries are joined with no separator, so the template
                            // itself must carry any line or block breaks between rows.
                            statusBuilder.Append(newFileEntry.ToString());
                        }

                        sb = sb.Replace("{{DatabaseFileRows}}", statusBuilder.ToString());
                    }

                    // TempDB file entries
                    {
                        statusBuilder.Clear();

                        // Same row filling as for table 3, using tempdb's file table.
                        for (int i = 0; i < dataSet.Tables[5].Rows.Count; i++)
                        {
                            StringBuilder newFileEntry = new StringBuilder(fileEntryTemplate);

                            newFileEntry = newFileEntry.Replace("{{DBInfoFileName}}", dataSet.Tables[5].Rows[i][0].ToString());
                            newFileEntry = newFileEntry.Replace("{{DBIfileId}}", dataSet.Tables[5].Rows[i][1].ToString());
                            newFileEntry = newFileEntry.Replace("{{DBInfoFile}}", dataSet.Tables[5].Rows[i][2].ToString());
                            newFileEntry = newFileEntry.Replace("{{DBIfileGroup}}", dataSet.Tables[5].Rows[i][3].ToString());
                            newFileEntry = newFileEntry.Replace("{{DBIfileSize}}", dataSet.Tables[5].Rows[i][4].ToString());
                            newFileEntry = newFileEntry.Replace("{{DBImaxSize}}", dataSet.Tables[5].Rows[i][5].ToString());
                            newFileEntry = newFileEntry.Replace("{{Growth}}", dataSet.Tables[5].Rows[i][6].ToString());
                            newFileEntry = newFileEntry.Replace("{{DBIusage}}", dataSet.Tables[5].Rows[i][7].ToString());

                            statusBuilder.Append(newFileEntry.ToString());
                        }

                        sb = sb.Replace("{{TempDbFileRows}}", statusBuilder.ToString());
                    }

                    // Biggest tables
                    {
                        // topTablesText is inserted as it is, so it must be valid XAML at the
                        // placeholder's position.
                        sb = sb.Replace("{{DbInfoTopTables}}", topTablesText);

                        // Load the entire main template file into the result output
                        UTF8Encoding encoding = new UTF8Encoding();
                        MemoryStream stream = new MemoryStream(encoding.GetBytes(sb.ToString()));

                        TextRange tr = new TextRange(rtbResults.Document.ContentStart, rtbResults.Document.ContentEnd);

                        // The whole template is parsed as XAML and replaces the document.
                        // Malformed markup, including markup formed by the inserted values, makes
                        // Load throw.
                        tr.Load(stream, System.Windows.DataFormats.Xaml);
                    }
                }
            }
            else
            {
                TextRange tr = new TextRange(rtbResults.Document.ContentStart, rtbResults.Document.ContentEnd);
                tr.Text = String.Format(Msg_ERROREXECUTINGDATABASEINFO, dataSet.Tables.Count);
            }
        }

        /// <summary>
        /// Execute the current Generate operation
        /// </summary>
        void GenerateRunData_TEST()
        {
            // Shows test results in the data grid. A per-interval table is built only when
            // intervals are toggled on and the highlighted run stored detailed timing data;
            // otherwise a whole-run summary is built. IsChecked.Value throws if the toggle is in
            // its null state.
            bool useIntervals = btnToggleUseIntervals.IsChecked.Value;

            bool hasPercentileData = re.listOfRuns[currentlyHighlightedRunId].resultTypes.HasFlag(ReportingEngine.ResultTypesStoredInLoadTest.ContainsDetailedTimingInfo);

            DataTable dataTable = new DataTable();
            tabDataGrid.IsSelected = true;

            if (useIntervals)
            {
                if (hasPercentileData)
                {
                    GenerateRunData_interval(ReportingEngine.TSL_ReportingEngine.Sql_INTERVAL_TESTRESULTS, "Test Name");
                    return;
                }
            }

            // GenerateRunData replaces dataTable through its ref parameter. With addToReport
            // false, the table is also bound to the grid.
            GenerateRunData(ReportingEngine.TSL_ReportingEngine.Sql_SUMMARY_TESTRESULTS, ref dataTable, false, "Test Name");
        }

        /// <summary>
        /// Execute the current Generate operation
        /// </summary>
        void GenerateRunData_TRANSACTION()
        {
            // The same routing as for tests, using the transaction queries and the "Transaction
            // Name" column header.
            bool useIntervals = btnToggleUseIntervals.IsChecked.Value;

            bool hasPercentileData = re.listOfRuns[currentlyHighlightedRunId].resultTypes.HasFlag(ReportingEngine.ResultTypesStoredInLoadTest.ContainsDetailedTimingInfo);

            DataTable dataTable = new DataTable();
            tabDataGrid.IsSelected = true;

            if (useIntervals)
            {
                if (hasPercentileData)
                {
                    GenerateRunData_interval(ReportingEngine.TSL_ReportingEngine.Sql_INTERVAL_TRANSACTIONRESULTS, "Transaction Name");
                    return;
                }
            }

            GenerateRunData(ReportingEngine.TSL_ReportingEngine.Sql_SUMMARY_TRANSACTIONRESULTS, ref dataTable, false, "Transaction Name");
        }

        /// <summary>
        /// Execute the current Generate operation
        /// </summary>
        void GenerateRunData_PAGE()
        {
            // The same routing as for tests, using the page queries and the "Page Name" column
            // header.
            bool useIntervals = btnToggleUseIntervals.IsChecked.Value;

            bool hasPercentileData = re.listOfRuns[currentlyHighlightedRunId].resultTypes.HasFlag(ReportingEngine.ResultTypesStoredInLoadTest.ContainsDetailedTimingInfo);

            DataTable dataTable = new DataTable();
            tabDataGrid.IsSelected = true;

            if (useIntervals)
            {
                if (hasPercentileData)
                {
                    GenerateRunData_interval(ReportingEngine.TSL_ReportingEngine.Sql_INTERVAL_PAGERESULTS, "Page Name");
                    return;
                }
            }

            GenerateRunData(ReportingEngine.TSL_ReportingEngine.Sql_SUMMARY_PAGERESULTS, ref dataTable, false, "Page Name");
        }

        /// <summary>
        /// Execute the current Generate operation
        /// </summary>
        void GenerateRunData_TRANSACTION_COMBINED()
        {
            // Shows transaction results grouped by name for the highlighted run in the data grid,
            // with a wait cursor while the query runs. This path never uses intervals.
            System.Windows.Input.Cursor oldCursor = Cursor;

            Cursor = System.Windows.Input.Cursors.Wait;

            tabDataGrid.IsSelected = true;

            int includeFailed = (bool)btnToggleIncludeFailed.IsChecked ? 1 : 0;
            int includeWarmup = (bool)btnToggleIncludeWarmup.IsChecked ? 1 : 0;
            bool useIntervals = (bool)btnToggleUseIntervals.IsChecked;

            int numRowsReturned = 0;

            {
                // Format arguments: {0} is the run id, {1} and {2} are the literal text NULL, {3}
                // is the filter and {4} is the top-slowest count. This order differs from
                // GenerateRunData's.
                string queryString = String.Format(ReportingEngine.TSL_ReportingEngine.Sql_TRANSACTIONRESULTS_GROUPEDBYNAME,
                    currentlyHighlightedRunId,
                    "NULL",
                    "NULL",
                     tbTableFilterString.Text.Replace("'", "''"),
                    Properties.Settings.Default.numTopSlowest);

                // Create and fill a data table
                {
                    DataTable _table;
                    // A new TalkToSql is built on the engine's connection string rather than using
                    // the window's tts member. The timing it returns is not logged.
                    SqlTools.TalkToSql tts = new SqlTools.TalkToSql(re.sqlConn);
                    System.TimeSpan pass = tts.ExecuteReaderTable(queryString, out _table);

                    mostRecentSqlQuery = queryString;

                    dgRunResults.ItemsSource = _table.AsDataView();

                    numRowsReturned = _table.Rows.Count;
                }
            }

            Cursor = oldCursor;

            tsslMessage.Content = String.Format("{0} rows returned", numRowsReturned);
        }

        /// <summary>
        /// Execute the current Generate operation
        /// </summary>
        void GenerateRunData_PAGE_COMBINED()
        {
            // Same as the combined transaction view, using the page query grouped by name.
            System.Windows.Input.Cursor oldCursor = Cursor;

            Cursor = System.Windows.Input.Cursors.Wait;

            tabDataGrid.IsSelected = true;

            int includeFailed = (bool)btnToggleIncludeFailed.IsChecked ? 1 : 0;
            int includeWarmup = (bool)btnToggleIncludeWarmup.IsChecked ? 1 : 0;
            bool useIntervals = (bool)btnToggleUseIntervals.IsChecked;
            int numRowsReturned = 0;

            {
                string queryString = String.Format(ReportingEngine.TSL_ReportingEngine.Sql_PAGERESULTS_GROUPEDBYNAME,
                                                        currentlyHighlightedRunId,
                                                        "NULL",
                                                        "NULL",
                                                        tbTableFilterString.Text.Replace("'", "''"),
                    Properties.Settings.Default.numTopSlowest);

                // Create and fill a data table
                {
                    DataTable _table;
                    SqlTools.TalkToSql tts = new SqlTools.TalkToSql(re.sqlConn);
                    TimeSpan pass = tts.ExecuteReaderTable(queryString, out _table);

                    mostRecentSqlQuery = queryString;

                    dgRunResults.ItemsSource = _table.AsDataView();

                    numRowsReturned = _table.Rows.Count;
                }
            }

            Cursor = oldCursor;

            tsslMessage.Content = String.Format("{0} rows returned", numRowsReturned);
        }

        /// <summary>
        /// Execute the current Generate operation
        /// </summary>
        void GenerateRunData_PERFMON()
        {
            // Lists performance counters for the highlighted run, shows them in the grid and
            // copies the table to the clipboard.
            System.Windows.Input.Cursor oldCursor = Cursor;

            Cursor = System.Windows.Input.Cursors.Wait;

            tabDataGrid.IsSelected = true;

            // The procedure lists the counters whose name contains the name filter.
            string queryString = Sql_SUMMARY_PERFMONCOUNTERS;
            DataTable _table = new DataTable();
            DateTime startProcessingTime = DateTime.Now;
            using (SqlConnection conn = new SqlConnection(re.sqlConn))
            {
                conn.Open();
                SqlCommand myCommand = new SqlCommand(queryString, conn);
                // The timeout comes from the reporting engine's setting instead of the command's
                // default.
                myCommand.CommandTimeout = re.cmdTimeout;
                myCommand.Parameters.AddWithValue("@RunId", currentlyHighlightedRunId);
                // The filter goes in as a parameter, so unlike the formatted queries its quotes
                // are not doubled.
                myCommand.Parameters.AddWithValue("@NameFilter", tbTableFilterString.Text);
                _table.Load(myCommand.ExecuteReader());
            }
            // Timing is measured here because this path runs the command directly instead of
            // through TalkToSql.
            System.TimeSpan pass = DateTime.Now - startProcessingTime;

            AddDebugTimingInfo(pass, "--GenerateRunData_PERFMON  " + queryString);

            mostRecentSqlQuery = queryString;

            dgRunResults.ItemsSource = _table.AsDataView();

            Cursor = oldCursor;

            tsslMessage.Content = String.Format(Msg_ROWSRETURNED, _table.Rows.Count);

            CopyRunResultsTableToClipboard();
        }

        /// <summary>
        /// Execute the current Generate operation
        /// </summary>
        void GenerateRunData(string sqlQuery, ref DataTable _table, bool addToReport, string columnName)
        {
            System.Windows.Input.Cursor oldCursor = Cursor;

            Cursor = System.Windows.Input.Cursors.Wait;

            int includeFailed = (bool)btnToggleIncludeFailed.IsChecked ? 1 : 0;
            int includeWarmup = (bool)btnToggleIncludeWarmup.IsChecked ? 1 : 0;

            int numRowsReturned = 0;

            {
                // Format arguments: {0} is the run id, {1} the escaped filter, {2} and {3} the
                // literal text NULL in place of interval bounds, {4} the include-failed flag, {5}
                // 1, {6} the include-warmup flag and {7} the top-slowest count.
                // GenerateRunData_interval uses the same slots with real bounds and 0 in {5}.
                string queryString = String.Format(sqlQuery,
                                                        currentlyHighlightedRunId,
                                                        tbTableFilterString.Text.Replace("'", "''"),
                                                        "NULL",
                                                        "NULL",
                                                        includeFailed,
                                                        1, // Add times periodResultUsers
                                                        includeWarmup,
                                                        Properties.Settings.Default.numTopSlowest);

                // Create and fill a data table
                {
                    SqlTools.TalkToSql tts = new SqlTools.TalkToSql(re.sqlConn);
                    // The out argument replaces whatever table the caller passed in.
                    System.TimeSpan pass = tts.ExecuteReaderTable(queryString, out _table);

                    AddDebugTimingInfo(pass, "--GenerateRunData  " + queryString);

                    mostRecentSqlQuery = queryString;

                    if (!addToReport)
                    dgRunResults.ItemsSource = _table.AsDataView();

                    numRowsReturned = _table.Rows.Count;
                }
            }

            Cursor = oldCursor;

            tsslMessage.Content = String.Format(Msg_ROWSRETURNED, numRowsReturned);

            CopyRunResultsTableToClipboard();
        }

        /// <summary>
        /// Execute the current Generate operation
        /// </summary>
        TimeSpan GenerateRunData_interval(string baseSqlCmd, string columnName)
        {
            DateTime start = DateTime.Now;

            System.Windows.Input.Cursor oldCursor = Cursor;

            Cursor = System.Windows.Input.Cursors.Wait;

            tabDataGrid.IsSelected = true;

            int includeFailed = (bool)btnToggleIncludeFailed.IsChecked ? 1 : 0;
            int includeWarmup = (bool)btnToggleIncludeWarmup.IsChecked ? 1 : 0;
            bool useIntervals = (bool)btnToggleUseIntervals.IsChecked;

            int numRowsReturned = 0;

            // Create list of timestamps to use
            List<int[]> intervalList = new List<int[]>();

            // Look to see if we should use valid interval value
            if (tbIntervalValue.Text != "")
            {
                int interval = 0;
                bool success = Int32.TryParse(tbIntervalValue.Text, out interval);

                // Fixed intervals run from 0 in steps until the run duration is reached, and the
                // last one may end past it. A duration of 100 with interval 30 gives 0-30, 30-60,
                // 60-90 and 90-120. Text that is not a positive integer leaves the list empty,
                // giving a table with no columns or rows.
                if (success && interval > 0)
                {
                    int runDuration = re.listOfRuns[currentlyHighlightedRunId].duration;

                    for (int i = 0; i < runDuration; )
                    {
                        // The slots are start, end, user count and one more value. Fixed intervals
                        // leave the user count at 0, so their headers read "0 users".
                        intervalList.Add(new int[] { i, i + interval, 0, 0 });
                        i+= interval;
                    }
                }
            }
            else
                re.GetConstantLoadIntervals(out intervalList, currentlyHighlightedRunId);

            // Populate a new data table as we create a select cmd for each interval and join them in a new table.
            {
                DataTable _table = new DataTable();
                {
                    bool firstInterval = true;

                    for (int idx = 0; idx < intervalList.Count; idx++)
                    {
                        int[] currInterval = intervalList[idx];

                        // Only {2} and {3} change between intervals. {5} is 0 here, where the
                        // whole-run query passes 1.
                        string queryString = String.Format(baseSqlCmd,
                            currentlyHighlightedRunId,
                            tbTableFilterString.Text.Replace("'", "''"),
                            currInterval[0],
                            currInterval[1],
                            includeFailed,
                            0,
                            includeWarmup,
                            Properties.Settings.Default.numTopSlowest);

                        // Create and fill a data table
                        DataTable intervalResults;

                        SqlTools.TalkToSql tts = new SqlTools.TalkToSql(re.sqlConn);
                        System.TimeSpan pass = tts.ExecuteReaderTable(queryString, out intervalResults);

                        mostRecentSqlQuery = queryString;

                        // The first interval's result defines the id and name rows; ids that only
                        // later intervals return are added by AddColumnsToExistingTable, so a first
                        // interval without rows (warm-up left out) still shows the later ones.
                        if (firstInterval)
                        {
                            AddNameColumnsToExistingTable(ref intervalResults, ref _table, "Name", columnName);
                            firstInterval = false;
                        }

                        {
                            // Each header has three lines. For the interval {0, 30, 0, 0} it reads
                            // "0 users", then "0-30 sec", then the selected value followed by "
                            // Time".
                            string newColumnString = String.Format("{0} users\r\n{1}-{2} sec\r\n{3} Time",
                                currInterval[2],
                                currInterval[0],
                                currInterval[1],
                                intervalColumnSelectedValue.SelectedValue.ToString());

                            // The query result must contain a column named after the selected
                            // value, since that is the source column copied into the new interval
                            // column.
                            AddColumnsToExistingTable(ref intervalResults, ref _table, intervalColumnSelectedValue.SelectedValue.ToString(), newColumnString);
                        }
                    }

                    // The grid gets the merged table even when the interval list was empty.
                    dgRunResults.ItemsSource = _table.AsDataView();

                    numRowsReturned = _table.Rows.Count;
                }
            }

            Cursor = oldCursor;

            tsslMessage.Content = String.Format("{0} rows returned for {1} values",
                numRowsReturned,
                intervalColumnSelectedValue.SelectedValue.ToString());

            CopyRunResultsTableToClipboard();

            return DateTime.Now - start;
        }

        /// <summary>
        /// Adds "id" and the display-name column to destTable. Rows copied from column 0 and
        /// srcColumnName are added only while destTable has no rows. Calling it again on the same
        /// table throws, because "id" already exists.
        /// </summary>
        void AddNameColumnsToExistingTable(ref DataTable sourceTable, ref DataTable destTable, string srcColumnName, string destColumnName)
        {
            destTable.Columns.Add("id");
            destTable.Columns.Add(destColumnName);

            if (destTable.Rows.Count == 0)
            {
                for (int i = 0; i < sourceTable.Rows.Count; i++)
                {
                    destTable.Rows.Add(
                        sourceTable.Rows[i][0],
                        sourceTable.Rows[i][srcColumnName]);
                }
            }
        }

        /// <summary>
        /// Adds one column named destColumnName and fills it from srcColumnName in sourceTable.
        /// Rows whose id is not in destTable yet are appended. An IndexOutOfRangeException ends the
        /// loop early and is written to the console, leaving the new column partly filled.
        /// </summary>
        void AddColumnsToExistingTable(ref DataTable sourceTable, ref DataTable destTable, string srcColumnName, string destColumnName)
        {
            destTable.Columns.Add(destColumnName);

            try
            {
                for (int i = 0; i < sourceTable.Rows.Count; i++)
                {
                    // Rows are matched by the string form of the id in column 0. Ids not seen in
                    // earlier intervals get a new row with the id, the name (column 1) and this
                    // column filled.
                    int rowNum = GetRowNumberForEntry(ref destTable, 0, sourceTable.Rows[i][0].ToString());

                    if (rowNum != -1)
                    {
                        destTable.Rows[rowNum][destColumnName] = sourceTable.Rows[i][srcColumnName];
                    }
                    else
                    {
                        destTable.Rows.Add(
                        sourceTable.Rows[i][0], sourceTable.Rows[i][1]);

                        // The row just appended is the last one, so its new column is set by
                        // index.
                        destTable.Rows[destTable.Rows.Count - 1][destColumnName] = sourceTable.Rows[i][srcColumnName];
                    }
                }
            }
            catch (IndexOutOfRangeException err)
            {
                Console.Write(err.ToString());
            }
        }

        /// <summary>
        /// Returns the index of the first row whose given column, converted to a string, equals
        /// value, or -1 if none does. The comparison is ordinal and case-sensitive, and a DBNull
        /// cell matches an empty string. Each call scans from the top.
        /// </summary>
        int GetRowNumberForEntry(ref DataTable _table, int column, string value)
        {
            for (int i = 0; i < _table.Rows.Count; i++)
            {
                if (_table.Rows[i][column].ToString() == value)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// The test-results button is disabled while names are being combined and enabled
        /// otherwise. Casting IsChecked to bool throws if the toggle is in its null state.
        /// </summary>
        void CombineNamesButtonToggled()
        {
            if ((bool)btnToggleCombineNames.IsChecked == true)
            {
                btnGenTest.IsEnabled = false;
            }
            else
            {
                btnGenTest.IsEnabled = true;
            }
        }

        /// <summary>
        /// The transaction-results button is disabled while failed iterations are included and
        /// enabled otherwise.
        /// </summary>
        void IncludeFailedIterationsButtonToggled()
        {
            if ((bool)btnToggleIncludeFailed.IsChecked == true)
                btnGenTransaction.IsEnabled = false;
            else
                btnGenTransaction.IsEnabled = true;
        }

        /// <summary>
        /// Re-indents XML text, keeping any declaration on its own first line, because
        /// XDocument.ToString leaves the declaration out. Malformed XML shows a message box and
        /// returns an empty string.
        /// </summary>
        public static String FormatXML(String inputString)
        {
            String stringFormatted = "";

            try
            {
                XDocument document = XDocument.Parse(inputString);
                stringFormatted = (document.Declaration == null ? "" : document.Declaration.ToString() + "\n") + document.ToString(SaveOptions.None);
            }
            catch (System.Xml.XmlException xmlExc)
            {
                System.Windows.MessageBox.Show(String.Format(Msg_XMLFORMATTINGERRORMSG, xmlExc.Message), Msg_XMLFORMATTINGERRORTITLE);
            }

            return stringFormatted;
        }

        /// <summary>
        /// Appends a title block from the report generator to the end of the current results
        /// document, without replacing it. UpdateLayout then runs layout on the box at once.
        /// </summary>
        void AddSectionTitleToReport(String titleString)
        {
            FlowDocument fd = rtbResults.Document;

            fd.Blocks.Add(TSL_ReportGenerator.AddSectionTitleToReport(titleString));

            rtbResults.UpdateLayout();
        }
    } // class MainWindow
} // namespace IxbeRia
