/*
 * Runs the main window of a load-test reporting tool. Ribbon, tree and button handlers are thin
 * wrappers that pass control to worker methods, many of them kept in other parts of this partial
 * class. The run-list methods fill SQL templates with dates or filter text and run them with
 * tts.ExecuteReaderTable. They bind the resulting table to dgMainResults, keep the query text in
 * mostRecentSqlQuery, then call re.GetAllCoreLoadTestInfo and clear the report tab. Later actions
 * look runs up in re.listOfRuns by currentlyHighlightedRunId or by the ids in selectedRuns, so a
 * run list must be loaded and a run chosen before them.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Documents;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Media;
using NorvoTro;
using NorvoTro.SqlTools;
using IxbeRia.Properties;
using System.Xml.XPath;
using Xceed.Wpf.Toolkit.PropertyGrid;
using ReportingEngine;

using System.Windows.Xps;

using ReportGenerator;
using System.Windows.Xps.Packaging;

namespace IxbeRia
{
    public partial class MainWindow : Window
    {
        #region Declarations

        /// <summary>
        /// Name offered when the current output is saved; GetDatabaseInformation and
        /// ShowLoadTestForHighlightedRun overwrite it with a formatted name for what they just
        /// displayed.
        /// </summary>
        private string defaultReportName = "";

        /// <summary>
        /// Format string with two slots: {0} takes the minimum number of contiguous equal 'User
        /// Load' samples and {1} the minimum timeframe in seconds.
        /// </summary>
        string MSG_NoIntervalsDetected = "No intervals meeting the 'Constant Load' criteria were detected in this run. The Criteria is that the 'User Load' counter have a minimum of {0} contiguous samples over a minimum timeframe of {1} seconds that contain the same value. Please refer to the 07_Ribbon_Tables Help Topic for more information.";
        StringBuilder debugTimingInfo = new StringBuilder();

        List<System.Drawing.Color> plotColors = new List<System.Drawing.Color>();

        List<int> listOfSeriesToGroup = new List<int>();
        public int SegmentIntervalWidth = 1;

        // this is the id currently highlighted in the runs table
        // perfmon counters are captured based off of the highlighted run
        int currentlyHighlightedRunId = -1;


        // this will be captured for informational purposes so that the queries that produce the chart info can be seen by the user
        string mostRecentSqlQuery = "";


        List<string> machineNamesForRun = new List<string>();

        List<ScoreCardItem> scoreCardFields = new List<ScoreCardItem>();



        /// <summary>
        /// Stays true until the very end of Window_Loaded, so code that reads it during start-up
        /// can tell setup events apart from user actions.
        /// </summary>
        bool appIsInitializing = true;

        #endregion

        #region Window

        public MainWindow()
        {
            // Subscribed before InitializeComponent, so an unhandled exception thrown while the
            // XAML tree is built already reaches the handler.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            InitializeComponent();
            this.WindowState = System.Windows.WindowState.Maximized;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        /// <summary>
        /// The order matters: settings are loaded before InitializeTheApp uses them, and
        /// selectedRuns is created before any run-list action can read it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // No run is highlighted yet, so the buttons that act on one start disabled.
            UpdateActiveButtons(true);
            LoadAppSettings();
            InitializeTheApp();
            this.selectedRuns = new List<int>();
            InitializeHelpFileTopics();

            // Attached only after initialization, so the row handler runs for rows loaded once a
            // run list is bound to the grid.
            this.dgMainResults.LoadingRow += new EventHandler<DataGridRowEventArgs>(dataGrid_LoadingRow);

            this.appIsInitializing = false;
        }

        private void PlayWithSql()
        {
            string conString = @"Data Source=(localdb)\v11.0;Initial Catalog=LoadTest2010;Integrated Security=True";

            using (SqlConnection con = new SqlConnection(conString))
            {
                con.Open();

                string query = "SELECT * FROM LoadTestRun";

                using (SqlCommand cmd = new SqlCommand(query, con))
                {
                    cmd.ExecuteReader();
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Both settings stores are written on every close, including when nothing changed; the
            // base settings are saved first, then the extended ones.
            this.settings.SaveConfigValues();
            this.SaveExtendedSettings();
        }
        #endregion

        #region Ribbon Events

        private void btnMenuHelpTopic0_Click(object sender, RoutedEventArgs e)
        {
            // Help file paths are relative, so they resolve against the process working directory
            // rather than the executable folder.
            LoadHelpFile(@"HelpFiles\00_Getting Started.rtf", ".rtf");
        }
        private void btnMenuHelpTopic1_Click(object sender, RoutedEventArgs e)
        {
            LoadHelpFile(@"HelpFiles\HelpFile_ResultsDifferences.rtf", ".rtf");
        }
        private void btnMenuHelpTopic2_Click(object sender, RoutedEventArgs e)
        {
            LoadHelpFile(@"HelpFiles\HelpFile_ResultsStorage.rtf", ".rtf");
        }
        private void btnMenuHelpTopic3_Click(object sender, RoutedEventArgs e)
        {
            LoadHelpFile(@"HelpFiles\HelpFile_WarmupCooldown.rtf", ".rtf");
        }
        private void btnMenuHelpTopic4_Click(object sender, RoutedEventArgs e)
        {
            LoadHelpFile(@"HelpFiles\02_SQL Changes.rtf", ".rtf");
        }
        private void lvHelpTopics_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ChangeDisplayedHelpTopic();
        }
        
        
        
        
        private void btnOptionsSet_Click(object sender, RoutedEventArgs e)   // the apply button
        {
            ConfigureAppSettings();
        }
        private void btnOptionsSave_Click(object sender, RoutedEventArgs e) // Save Button
        {
            SaveAppSettings();
        }
        private void btnResetAppConfig_Click(object sender, RoutedEventArgs e) // reset button
        {
            ResetAppSettings();
        }
        private void btnUpdateSqlCode_Click(object sender, RoutedEventArgs e)  // Install sql code on db
        {
            InstallSqlCodeOnDatabase();
        }
        
        
        
        
        private void btnLoadRunResults_Click(object sender, RoutedEventArgs e) // load sample template
        {
            LoadSampleTemplate();
        }
        private void btnSaveRunResults_Click(object sender, RoutedEventArgs e)  // save sample template
        {
            SaveSampleTemplate();
        }
        private void btnGetRuns_Click(object sender, RoutedEventArgs e) // get runs
        {
            PopulateDataGridWithRuns();
        }
        private void btnGetScorecard_Click(object sender, RoutedEventArgs e) // get scorecard
        {
            GetScorecardInfo();
        }
        private void btnShowRunResults_Click(object sender, RoutedEventArgs e) // show run results
        {
            DataGridSelectionChanged();
        }
        private void btnShowLoadTest_Click(object sender, RoutedEventArgs e) // show loadtest
        {
            ShowLoadTestForHighlightedRun();
        }
        private void btnShowAnalysisNotes_Click(object sender, RoutedEventArgs e) // show analysis notes
        {
            this.ShowAnalysisNotes();
        }
        private void btnSaveLoadTestFile_Click(object sender, RoutedEventArgs e) // save loadtest file
        {
            // The folder setting is joined by plain concatenation, not Path.Combine, so it needs a
            // trailing separator: with "Results\" and run 42 the file becomes
            // "Results\Run_42.loadtest". The status bar shows whatever string SaveLoadTestXML
            // returns.
            this.tsslMessage.Content = re.SaveLoadTestXML(this.currentlyHighlightedRunId, Properties.Settings.Default.FolderToStoreResults + "Run_" + this.currentlyHighlightedRunId.ToString() + ".loadtest");
        }
        private void btnGenerateReport_Click(object sender, RoutedEventArgs e) // Generate Report
        {
            GenerateTheReport();
        }
        private void btnPrintReport_Click(object sender, RoutedEventArgs e) // print report
        {
            PrintTheReport();
        }
        private void btnSaveReport_Click(object sender, RoutedEventArgs e) // save report
        {
            SaveTheReport();
        }
        
        
        
        
        private void btnAddTestIntervalTablesToReportTab_Click(object sender, RoutedEventArgs e) // add test interval tables to report tab
        {
            AddTestIntervalTablesToReport();
        }
        private void btnAddTransIntervalTablesToReportTab_Click(object sender, RoutedEventArgs e)  // add transaction interval tables to report tab
        {
            AddTransactionIntervalTablesToReport();
        }
        private void btnAddPageIntervalTablesToReportTab_Click(object sender, RoutedEventArgs e) // add page interval tables to report tab
        {
            AddPageIntervalTablesToReport();
        }
        private void btnAddPerfmonIntervalTablesToReportTab_Click(object sender, RoutedEventArgs e)
        {
            // Fixed to the processor counter (category "Processor", counter "% Processor Time",
            // instance "_Total"); the last argument is the table title, and an empty string is
            // passed as the first argument.
            AddPerfmonIntervalTablesToReport(string.Empty, "Processor", "% Processor Time", "_Total", "Processor Values for 'constant load' Intervals"); // add perfmon interval tables to report tab
        }
        
        

        
        private void btnDatabaseInformation_Click(object sender, RoutedEventArgs e) // get database info
        {
            GetDatabaseInformation();
        }
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            ExitApplication();
        }

        
        private void btnToday_Click(object sender, RoutedEventArgs e)
        {
            BuildListOfHighlightedRuns(RunsToRetrieve.TodayOnly);
        }
        private void btnHighlighted_Click(object sender, RoutedEventArgs e)
        {
            BuildListOfHighlightedRuns(RunsToRetrieve.SelectedDay);
        }
        private void btnHighlightedRange_Click(object sender, RoutedEventArgs e)
        {
            BuildListOfHighlightedRuns(RunsToRetrieve.SelectedRange);
        }
        private void btnSelectedRuns_Click(object sender, RoutedEventArgs e)
        {
            BuildListOfHighlightedRuns(RunsToRetrieve.SelectedRuns);
        }
        private void btnGenerateFiltered_Click(object sender, RoutedEventArgs e)
        {
            BuildListOfFilteredRuns();
        }
        
        private void srGenTest_Click(object sender, RoutedEventArgs e)
        {
            GenerateRunData_TEST();
        }
        /// <summary>
        /// The toggle picks between two query variants: the combined one when btnToggleCombineNames
        /// is checked, the per-name one otherwise. srGenPage_Click below makes the same choice for
        /// pages.
        /// </summary>
        private void srGenTransaction_Click(object sender, RoutedEventArgs e)
        {
            if (this.btnToggleCombineNames.IsChecked.Value)
            { GenerateRunData_TRANSACTION_COMBINED(); }
            else
            { GenerateRunData_TRANSACTION(); }
        }
        private void srGenPage_Click(object sender, RoutedEventArgs e)
        {
            if (this.btnToggleCombineNames.IsChecked.Value)
            { GenerateRunData_PAGE_COMBINED(); }
            else
            { GenerateRunData_PAGE(); }
        }
        private void srGenPerfmon_Click(object sender, RoutedEventArgs e)
        {
            GenerateRunData_PERFMON();
        }
        private void srUseIntervals_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the interval-column selector usable only while the intervals toggle is
            // checked.
            this.cbIntervalColumn.IsEnabled = this.btnToggleUseIntervals.IsChecked.Value ;
        }
        private void srCombineNames_Click(object sender, RoutedEventArgs e)
        {
            CombineNamesButtonToggled();
        }
        private void srIncludeFailed_Click(object sender, RoutedEventArgs e)
        {
            IncludeFailedIterationsButtonToggled();
        }

        /// <summary>
        /// Each step reads what the previous one produced: chart objects from XML, then their
        /// colors, then grouping into series sets, then building the charts.
        /// </summary>
        private void TestTheCharting_Click(object sender, RoutedEventArgs e)
        {
            GetChartObjectsFromXmlFile();
            GetChartObjectColorsFromXmlFile();
            AddChartObjectsToSeriesSets();
            BuildChartsForTesting();
        }
        
        private void btnChartLoadTemplate_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.InitialDirectory = Properties.Settings.Default.FolderToStoreResults;

            bool? result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool, so comparing with true treats both cancel
            // (false) and no result (null) as "do nothing".
            if (result == true)
            {
                // Open document 
                string filename = dlg.FileName;
                System.Windows.Forms.DataVisualization.Charting.Chart targetChart;

                // The 'as' cast yields null when no element named MyWinformChart exists or when it
                // is not a WinForms Chart; that value is passed on unchanged.
                targetChart = this.FindName("MyWinformChart") as System.Windows.Forms.DataVisualization.Charting.Chart;
                LoadChartTemplate(ref targetChart, filename);
            }
        }
        private void btnChartSaveTemplate_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.DataVisualization.Charting.Chart targetChart;

            targetChart = this.FindName("MyWinformChart") as System.Windows.Forms.DataVisualization.Charting.Chart;
            // Always writes to the same TempChart.xml in the results folder, so each save replaces
            // the previous template; Path.Combine supplies the separator here.
            SaveChartTemplate(ref targetChart, Path.Combine(Properties.Settings.Default.FolderToStoreResults, "TempChart.xml"), false);
        }
        private void btnSaveChartAsBitmap_Click(object sender, RoutedEventArgs e)
        {
            this.CopyChartToClipboard();
        }
        
        
        
        
        private void tvPerfmonCounters_Expanded(object sender, RoutedEventArgs e)  
        {
            PerfmonNodeExpandedEventHandler(e);
        }
        private void tvPerfmonCounters_Selected(object sender, RoutedEventArgs e)
        {
            HandleNodeItemSelected(e);
        }
        
        
        
        
        private void btnLoadPerfCounters_Click(object sender, RoutedEventArgs e) // load perfcounter from the database
        {
            LoadPerfmonCounters();
        }
        private void btnExportPerfCounters_Click(object sender, RoutedEventArgs e) // save the table as a template
        {
            ExportPerfmonCounters();
        }
        private void btnImportPerfCounters_Click(object sender, RoutedEventArgs e) // load a template into the table
        {
            ImportPerfmonCounters();
        }
        private void btnPerfmonCountsForRun_Click(object sender, RoutedEventArgs e) // get perfmon content for a particular run
        {
            GetPerfmonCountsForRun();
        }
        #endregion

        #region Run Lists and Details

        private void GetDatabaseInformation()
        {
            // The configured database name goes into the query template; the reader returns one
            // DataSet that may hold several result tables.
            string sqlCommand = string.Format(TSL_ReportingEngine.Sql_GETDATABASEINFO, Properties.Settings.Default.LoadTestDatabaseName);
            DataSet databaseInfo;
            tts.ExecuteReaderMultiTable(sqlCommand, out databaseInfo);
            mostRecentSqlQuery = sqlCommand;

            // The top-tables string is built first, while the arguments are evaluated, and passed
            // in as a finished piece for the main display string.
            BuildDatabaseInfoDisplayString(databaseInfo
                , Properties.Settings.Default.DatabaseInfoTemplateLocation
                , Properties.Settings.Default.DatabaseFileInfoLineTemplateLocation
                , BuildTopTablesDisplayString(Properties.Settings.Default.DatabaseInfoTopTablesTemplateLocation));

            defaultReportName = string.Format(Msg__FILENAMEFORDBINFO, Properties.Settings.Default.LoadTestDatabaseName);
        }

        private void BuildListOfHighlightedRuns(RunsToRetrieve runsToRetrieve)
        {
            string startDate = "";
            string endDate = "";

            // TodayOnly spans from midnight today to midnight tomorrow. SelectedDay and
            // SelectedRange end at 23:59:59 on the last day instead. Any other value, such as
            // SelectedRuns, leaves both dates as initialized.
            if (runsToRetrieve == RunsToRetrieve.TodayOnly)
            {
                // ToShortDateString follows the current culture, so the date text placed into the
                // SQL depends on the machine's regional settings.
                startDate = DateTime.Now.ToShortDateString() + " 00:00:00";
                endDate = DateTime.Now.AddDays(1).ToShortDateString() + " 00:00:00";
            }
            else if (runsToRetrieve == RunsToRetrieve.SelectedDay)
            {
                // The highlighted id is used as the key into re.listOfRuns, so this needs a run
                // chosen from a loaded list; the starting value -1 is not a run id.
                startDate = re.listOfRuns[currentlyHighlightedRunId].startTime.ToShortDateString() + " 00:00:00";
                endDate = re.listOfRuns[currentlyHighlightedRunId].startTime.ToShortDateString() + " 23:59:59";
            }
            else if (runsToRetrieve == RunsToRetrieve.SelectedRange)
            {
                // Min and Max over the selected ids pick the earliest and latest start dates. Runs
                // started 3 May and 7 May give a range from 3 May 00:00:00 to 7 May 23:59:59. LINQ
                // Min and Max throw when selectedRuns is empty.
                startDate = selectedRuns.Min(runId => re.listOfRuns[runId].startTime).ToShortDateString() + " 00:00:00";
                endDate = selectedRuns.Max(runId => re.listOfRuns[runId].startTime).ToShortDateString() + " 23:59:59";
            }

            string sqlCommand = string.Format(TSL_ReportingEngine.Sql_DAILYSTATUSRUNLIST, startDate, endDate);
            DataTable runsTable;
            TimeSpan elapsed = tts.ExecuteReaderTable(sqlCommand, out runsTable);
            AddDebugTimingInfo(elapsed, "--PopulateDataGridWithRuns  " + sqlCommand);
            mostRecentSqlQuery = sqlCommand;

            // The grid is bound to a view over the new table, replacing any earlier run list.
            dgMainResults.ItemsSource = runsTable.AsDataView();
            tsslMessage.Content = string.Format(Msg_NUMBEROFRESULTSLOADED, runsTable.Rows.Count);
            // Called after the grid is bound so that re.listOfRuns, which later lookups by run id
            // depend on, is refreshed for the same run list.
            re.GetAllCoreLoadTestInfo();
            ClearReportTab();
        }

        private void BuildListOfFilteredRuns()
        {
            // SelectionBoxItem is the item shown in each combo box, turned to text and placed into
            // the query as it is.
            string nameFilter = cbNameFilter.SelectionBoxItem.ToString();
            string comparisonAdjective = cbComparisonAdjective.SelectionBoxItem.ToString();
            // Doubling each single quote is how T-SQL writes a quote inside a string literal, so a
            // phrase like O'Neil is sent as O''Neil.
            string comparisonPhrase = tbComparisonPhrase.Text.Replace("'", "''");

            string sqlCommand = string.Format(TSL_ReportingEngine.Sql_GETFILTEREDRUNLIST, nameFilter, comparisonAdjective, comparisonPhrase);
            DataTable runsTable;
            TimeSpan elapsed = tts.ExecuteReaderTable(sqlCommand, out runsTable);
            AddDebugTimingInfo(elapsed, "--PopulateDataGridWithRuns  " + sqlCommand);
            mostRecentSqlQuery = sqlCommand;

            dgMainResults.ItemsSource = runsTable.AsDataView();
            tsslMessage.Content = string.Format(Msg_NUMBEROFRESULTSLOADED, runsTable.Rows.Count);
            re.GetAllCoreLoadTestInfo();
            ClearReportTab();
        }

        private void GetRunInfoForHighlightedRun(int runId)
        {
            // The template is XAML with placeholders between {{ and }}; the run object replaces
            // them with values from the summary timing results.
            using (StreamReader reader = new StreamReader(@"Templates\RunOverviewTemplate.xaml"))
            {
                string reportText = reader.ReadToEnd();
                // The scorecard checkbox decides whether the summary timing results draw on
                // perfmon data.
                bool usePerfmon = cbUsePerfmonForScorecard.IsChecked.Value;
                Dictionary<string, string> timingResults = re.GetSummaryTimingResultsForReport(runId, usePerfmon);
                reportText = re.listOfRuns[runId].UpdateMainReportStringWithValues(reportText, timingResults, "{{", "}}");

                UTF8Encoding encoding = new UTF8Encoding();
                // The finished text is encoded as UTF-8 bytes because TextRange.Load reads from a
                // stream.
                MemoryStream stream = new MemoryStream(encoding.GetBytes(reportText));
                // The range covers the whole document, so loading replaces all existing content of
                // rtbResults with the filled template.
                TextRange range = new TextRange(rtbResults.Document.ContentStart, rtbResults.Document.ContentEnd);
                range.Load(stream, DataFormats.Xaml);

                tsslMessage.Content = string.Format("Showing details for run {0}", runId);
            }
        }

        private void ShowLoadTestForHighlightedRun()
        {
            // Loads details for the highest selected id, while the file name below is built from
            // the highlighted run; Max throws if selectedRuns is empty.
            int runId = selectedRuns.Max();
            GetLoadTestInfoForHighlightedRun(runId);
            defaultReportName = string.Format(Msg__FILENAMEFORLOADTESTSETTINGS, re.listOfRuns[currentlyHighlightedRunId].LoadTestName, currentlyHighlightedRunId);
        }

        private void ShowAnalysisNotes()
        {
            TextRange range = new TextRange(rtbResults.Document.ContentStart, rtbResults.Document.ContentEnd);
            // Setting Text on a whole-document range replaces everything shown with the run's
            // notes as plain text, dropping earlier formatting.
            range.Text = re.listOfRuns[currentlyHighlightedRunId].analysisNotes;
        }

        private void GetLoadTestInfoForHighlightedRun(int runId)
        {
            // Forwards with false as the second argument of the two-argument overload.
            GetLoadTestInfoForHighlightedRun(runId, false);
        }

        #endregion
    }
}
