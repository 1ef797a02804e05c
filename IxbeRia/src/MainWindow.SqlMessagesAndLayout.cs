/*
 * Holds the main window's SQL command templates and its user-facing message strings, and builds
 * the whole window in code. The SQL and message fields are composite format strings; callers fill
 * the {0}, {1} and later placeholders before running or showing them. The layout builder creates
 * every control and stores it in an internal field, so the rest of the partial class can reach it.
 * It wires click and selection events to handler methods of the class, nests the controls through
 * four small helpers, and then assigns the finished grid as the window content. The control fields
 * stay null until the layout builder has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Ribbon;

namespace IxbeRia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Eight positional placeholders, in this order: run id, name filter, start offset, end
        /// offset, include-failed flag, order-by-average flag, include warmup/cooldown flag, and
        /// row count. Each value is inserted as raw text, so it must already be a valid SQL
        /// literal. For example, a name filter needs its own quotes, as in N'%Login%', while a flag
        /// is written as 0 or 1.
        /// </summary>
        public static readonly string Sql_SUMMARY_TESTRESULTS =
#region Sql_SUMMARY_TESTRESULTS
 @"EXEC TSL_prc_Summary_TestResults @runId = {0}, @NameFilter = {1},
            @StartOffset = {2}, @EndOffset = {3}, @IncludeFailedTests = {4}, @OrderByAverageTime = {5}, @IncludeWarmupCooldown = {6}, @NumberOfRows = {7}";
#endregion
        /// <summary>
        /// Same placeholder order and meaning as the test summary, so one argument list fits both
        /// templates; only the procedure and the failed-items parameter name differ.
        /// </summary>
        public static readonly string Sql_SUMMARY_TRANSACTIONRESULTS =
#region Sql_SUMMARY_TRANSACTIONRESULTS
 @"EXEC TSL_prc_Summary_TransactionResults @runId = {0}, @NameFilter = {1},
            @StartOffset = {2}, @EndOffset = {3}, @IncludeFailedTransactions = {4}, @OrderByAverageTime = {5}, @IncludeWarmupCooldown = {6}, @NumberOfRows = {7}";
#endregion
        /// <summary>
        /// Same eight-placeholder layout as the test and transaction summaries, applied to page
        /// results.
        /// </summary>
        public static readonly string Sql_SUMMARY_PAGERESULTS =
#region Sql_SUMMARY_PAGERESULTS
 @"EXEC TSL_prc_Summary_PageResults @runId = {0}, @NameFilter = {1},
            @StartOffset = {2}, @EndOffset = {3}, @IncludeFailedPages = {4}, @OrderByAverageTime = {5}, @IncludeWarmupCooldown = {6}, @NumberOfRows = {7}";
#endregion
        public static readonly string Sql_SUMMARY_PERFMONCOUNTERS =
#region Sql_SUMMARY_PERFMONCOUNTERS
 @"EXEC TSL_prc_Summary_PerfmonCounters @RunId = @RunId, @NameFilter = @NameFilter";
#endregion

        /// <summary>
        /// {0} is the run id and {1} is the request URI. {1} is placed inside an N'...' Unicode
        /// literal, so the value must be bare text without quotes of its own.
        /// </summary>
        public static readonly string Sql_GETPERFMON_PAGESAMPLES =
#region Sql_GETPERFMON_PAGESAMPLES
 @"EXEC TSL_prc_PerfCounterValuesFromPageSamples @RunId = {0}, @RequestUri = N'{1}'";
#endregion
        /// <summary>
        /// Same shape as the page-sample query: {1} is a transaction name written inside the quoted
        /// Unicode literal.
        /// </summary>
        public static readonly string Sql_GETPERFMON_TRANSACTIONSAMPLES =
#region Sql_GETPERFMON_TRANSACTIONSAMPLES
 @"EXEC TSL_prc_PerfCounterValuesFromTransactionSamples @RunId = {0}, @TransactionName = N'{1}'";
#endregion
        /// <summary>
        /// Same shape again, with {1} a test case name placed inside the Unicode literal.
        /// </summary>
        public static readonly string Sql_GETPERFMON_TESTCASESAMPLES =
#region Sql_GETPERFMON_TESTCASESAMPLES
 @"EXEC TSL_prc_PerfCounterValuesFromTestCaseSamples @RunId = {0}, @TestCaseName = N'{1}'";
#endregion

        /// <summary>
        /// {0} is a comma-separated list of run ids dropped into IN (...). For example, "12,15,18"
        /// yields WHERE LoadTestRunId IN (12,15,18), and an empty list produces IN (), which SQL
        /// Server rejects as a syntax error.
        /// </summary>
        public static readonly string Sql_GETSCORECARDSUMMARYTABLE =
#region Sql_GETSCORECARDSUMMARYTABLE
 @"
SELECT 
	  [LoadTestRunId]
      ,[LoadTestName]
      ,[Description]
      ,[StartTime]
      ,[RunDuration]
      ,[TotalTests]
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
      ,[EndTime]
      ,[WarmupTime]
      ,[MaxUsers]
      ,[RunSettingUsed]
      ,[IsLocalRun]
      ,[ControllerName]
      ,[Outcome]
      ,[CooldownTime]
      ,[AgentCount]
FROM MTSL_View_LoadTestSummary
WHERE LoadTestRunId IN ({0})
";
#endregion

        /// <summary>
        /// {0} is the same run-id list. Rows are sorted by run and then by machine, so each run's
        /// machines come out together.
        /// </summary>
        public static readonly string Sql_GETSCORECARDCPUTABLE =
#region Sql_GETSCORECARDCPUTABLE
 @"
SELECT 
	  [LoadTestRunId]
      ,[MachineName]
      ,[Qty]
      ,[Min]
      ,[Avg]
      ,[Max]
FROM TSL_ScoreCardMachineCPU
WHERE LoadTestRunId IN ({0})
ORDER BY LoadTestRunId, MachineName ASC        
";
#endregion

        /// <summary>
        /// {0} names a statistic column and is used both inside AVG and as the result alias. For
        /// example, "Avg" gives CAST(AVG([Avg]) AS Decimal(15,2)) AS [Avg]. {1} is the run-id list
        /// and {2} is a LIKE pattern, so '%' averages over all machines. The query returns one row
        /// per run, rounded to two decimals.
        /// </summary>
        public static readonly string Sql_GETSCORECARDCPUCHART =
#region Sql_GETSCORECARDCPUCHART
 @"
SELECT 
	LoadTestRunId
	,CAST(AVG([{0}]) AS Decimal(15,2)) AS [{0}]
FROM TSL_ScoreCardMachineCPU 
WHERE LoadTestRunId IN ({1})
AND MachineName LIKE '{2}'
GROUP BY LoadTestRunId ORDER BY LoadTestRunId ASC
";
#endregion

        /// <summary>
        /// {0} is a raw select-list fragment of one or more columns, inserted after LoadTestRunId;
        /// {1} is the run-id list.
        /// </summary>
        public static readonly string Sql_GETSCORECARDTHROUGHPUTCHART =
#region Sql_GETSCORECARDTHROUGHPUTCHART
 @"
SELECT
	LoadTestRunId,
	{0}  
FROM TSL_LoadTestCoreInfo
WHERE LoadTestRunId IN ({1})
ORDER BY LoadTestRunId ASC
";
#endregion

        /// <summary>
        /// Like the CPU chart query but with fixed Min, Avg and Max columns. {0} is the run-id list
        /// and {1} the machine LIKE pattern; each statistic is averaged across the matching
        /// machines for every run.
        /// </summary>
        public static readonly string Sql_GETSCORECARDMEMORYTABLE =
#region Sql_GETSCORECARDMEMORYTABLE
 @"
SELECT 
    [LoadTestRunId]
	,CAST(AVG([Min]) AS Decimal(15,2)) AS [Min]
	,CAST(AVG([Avg]) AS Decimal(15,2)) AS [Avg]
	,CAST(AVG([Max]) AS Decimal(15,2)) AS [Max]
FROM TSL_ScoreCardMachineAvailableMB
WHERE LoadTestRunId IN ({0})
AND MachineName LIKE '{1}'
GROUP BY LoadTestRunId
ORDER BY LoadTestRunId ASC
";
#endregion

        public static readonly string Msg_NOTYETIMPLEMENTED = "This feature is not yet implemented";
        public static readonly string Msg_XMLFORMATTINGERRORTITLE = "Error Formatting  Document as XML";
        public static readonly string Msg_FILEEXISTS = "The file already exists. Do you want to overwrite it?";
        public static readonly string Msg_WARNING = "Warning";
        public static readonly string Msg_FILEFORMATERROR = "Error in the data format chosen";
        public static readonly string Msg_TSSL_COMPLETED_CHART = "Completed the chart";
        public static readonly string Msg_TSSL_CHARTCOPIEDTOCLIPBOARD = "Chart copied to clipboard";
        public static readonly string Msg_TSSL_ERROR_DATAFORMAT = "Error in the data format chosen";
        public static readonly string Msg_TSSL_TIMINGTABLESNOTADDED = "Timing Tables not added to report";
        public static readonly string Msg_CHART_TESTTIMETITLE = "Average Test Time";
        public static readonly string Msg_CHART_TRANSACTIONTIMETITLE = "Average Transaction Time";
        public static readonly string Msg_CHART_PAGETIMETITLE = "Average Page Time";
        /// <summary>
        /// {0} receives the number of runs loaded.
        /// </summary>
        public static readonly string Msg_NUMBEROFRESULTSLOADED = "{0} test run results loaded from DB";
        /// <summary>
        /// {0} receives the error text, which appears on its own line between the two sentences.
        /// </summary>
        public static readonly string Msg_XMLFORMATTINGERRORMSG = "Error attempting to reformat document as XML.\n{0}\nMost likely cause is that the document is not an XML document";
        public static readonly string Msg_DBUPDATED = "Updated {0} stored procedures and views in {1} seconds";
        public static readonly string Msg_REPORTINGENGINEVERSION = "Reporting Engine Version {0}";
        public static readonly string Msg_ROWSRETURNED = "{0} rows returned";
        /// <summary>
        /// {0} receives the number of result tables that actually came back.
        /// </summary>
        public static readonly string Msg_ERROREXECUTINGDATABASEINFO = "Failed to properly retrieve all of the Database Info. Only {0} Tables were found in the result set.";
        public static readonly string Msg_CREATEDRESULTSDIRECTORY = "Created the folder '{0}' to store results";
        public static readonly string Msg_FILESAVED = "File '{0}' Successfully Saved";
        public static readonly string Msg_CHARTTEMPLATESAVED = "Chart Schema saved as {0}";
        /// <summary>
        /// Builds a report file name; for example, "LoadTest" and 42 give "LoadTest Run42".
        /// </summary>
        public static readonly string Msg__FILENAMEFORREPORT = "{0} Run{1}";
        public static readonly string Msg__FILENAMEFORQUICKREPORT = "{0} Run{1} SUMMARY";
        /// <summary>
        /// {0} and {1} bound the run range; for example, 10 and 14 give "SCORECARD Runs10-14".
        /// </summary>
        public static readonly string Msg__FILENAMEFORSCORECARDREPORT = "SCORECARD Runs{0}-{1}";
        public static readonly string Msg__FILENAMEFORLOADTESTSETTINGS = "{0} Run{1} TEST SETTINGS";
        public static readonly string Msg__FILENAMEFORDBINFO = "{0} Database Info";
        public static readonly string Msg_TSSL_BUILDING_CHART = "Building {0} Chart";
        /// <summary>
        /// {0} is placed above the timing line, separated by a CRLF break.
        /// </summary>
        public static readonly string Msg_DATABASEUPDATE_COMPLETED = "{0}\r\nUpdate completed in {1} seconds.";
        public static readonly string Msg_TIMINGRESULTSTABLE_BUTTON = "{0} Timing Results Table (click to copy to clipboard)";

        #region Layout

        /// <summary>
        /// Row heights are Auto, 1*, Auto: the ribbon and status bar take what they need, and the
        /// middle row takes the rest.
        /// </summary>
        internal RowDefinition gridRibbonBarRow;
        internal RowDefinition gridMainAppRow;
        internal RowDefinition gridStatusBarRow;
        /// <summary>
        /// Column widths are 1*, Auto, 3*. In a 1005-pixel-wide grid with the 5-pixel splitter, the
        /// left side gets 250 and the right side 750.
        /// </summary>
        internal ColumnDefinition gridMainWindowLeftSide;
        internal ColumnDefinition gridSplitterColumn;
        internal ColumnDefinition gridMainWindowRightSide;

        internal Ribbon RibbonWin;
        /// <summary>
        /// The help menu is placed in the ribbon's help pane instead of on a tab.
        /// </summary>
        internal RibbonMenuButton mbHelp;
        internal RibbonMenuItem btnMenuHelpTopic0;
        internal RibbonMenuItem btnMenuHelpTopic1;
        internal RibbonMenuItem btnMenuHelpTopic2;
        internal RibbonMenuItem btnMenuHelpTopic3;
        internal RibbonMenuItem btnMenuHelpTopic4;

        internal RibbonTab RibbonTabOptions;
        internal RibbonGroup Configuration;
        internal RibbonButton btnOptionsSet;
        internal RibbonButton btnOptionsSave;
        internal RibbonButton btnUpdateSqlCode;
        internal RibbonGroup Debugging;
        internal RibbonButton btnResetAppConfig;
        internal RibbonGroup SaveAndFormatGroup;
        internal RibbonTwoLineText tltFileNameForTemplate;
        /// <summary>
        /// Together with the file type gallery below, this names the report template to load or
        /// save; the gallery offers .rtf and .xaml.
        /// </summary>
        internal RibbonTextBox tbFileNameForTemplate;
        internal RibbonComboBox cbTemplateFileType;
        internal RibbonButton btnLoadRunResults;
        internal RibbonButton btnSaveRunResults;
        internal RibbonGroup DatabaseGroup;
        internal RibbonButton btnDatabaseInformation;

        internal RibbonTab RibbonTabHome;
        internal RibbonGroup RunsGroup;
        internal RibbonButton btnExit;
        internal RibbonButton btnGetRuns;
        internal RibbonGroup InfoGroup;
        internal RibbonButton btnShowRunResults;
        internal RibbonButton btnShowLoadTest;
        internal RibbonButton btnShowAnalysisNotes;
        internal RibbonButton btnSaveLoadTestFile;
        internal RibbonGroup ReportGroup;
        internal RibbonButton btnGenerateReport;
        internal RibbonButton btnPrintReport;
        internal RibbonButton btnSaveReport;
        internal RibbonButton btnAddTestIntervalTablesToReportTab;
        internal RibbonButton btnAddTransIntervalTablesToReportTab;
        internal RibbonButton btnAddPageIntervalTablesToReportTab;
        internal RibbonButton btnAddPerfmonIntervalTablesToReportTab;
        internal RibbonGroup ScoreCardGroup;
        internal RibbonButton btnGetScorecard;
        internal RibbonCheckBox cbUsePerfmonForScorecard;
        internal RibbonGroup RunSummaryReportsByFilterGroup;
        internal RibbonButton btnGenerateFiltered;
        /// <summary>
        /// The three filter controls supply a column name, a comparison operator and a phrase; each
        /// combo box holds its choices in the paired gallery field that follows it.
        /// </summary>
        internal RibbonComboBox cbNameFilter;
        internal RibbonGallery cbNameFilterSelectedValue;
        internal RibbonComboBox cbComparisonAdjective;
        internal RibbonGallery cbComparisonAdjectiveSelectedValue;
        internal RibbonTextBox tbComparisonPhrase;
        internal RibbonGroup RunSummaryReportsByDateGroup;
        internal RibbonButton btnToday;
        internal RibbonButton btnHighlightedDay;
        internal RibbonButton btnHighlightedRange;

        internal RibbonTab RibbonTabTables;
        internal RibbonGroup tqrSingleRunGroup;
        internal RibbonToggleButton btnToggleIncludeFailed;
        internal RibbonToggleButton btnToggleIncludeWarmup;
        internal RibbonToggleButton btnToggleCombineNames;
        internal RibbonButton btnGenTest;
        internal RibbonButton btnGenTransaction;
        internal RibbonButton btnGenPage;
        internal RibbonButton btnGenPerfmon;
        internal RibbonTextBox tbTableFilterString;
        internal RibbonToggleButton btnToggleUseIntervals;
        /// <summary>
        /// The gallery offers the statistic columns Count through Percentile95 for interval tables,
        /// and the text box below takes the interval in seconds.
        /// </summary>
        internal RibbonComboBox cbIntervalColumn;
        internal RibbonGallery intervalColumnSelectedValue;
        internal RibbonTextBox tbIntervalValue;

        internal RibbonTab RibbonTabCharts;
        internal RibbonGroup OptionsGroup;
        /// <summary>
        /// Starts empty; the layout builder adds no items to it.
        /// </summary>
        internal RibbonComboBox cbMachines;
        internal RibbonGroup CreateGroup;
        internal RibbonMenuButton mbSingleRun;
        internal RibbonMenuItem btnMenuSingleRunCPU;
        internal RibbonMenuButton mbMultiRun;
        internal RibbonButton TestTheCharting;
        internal RibbonButton btnSaveChartAsBitmap;
        internal RibbonGroup ChartTemplateGroup;
        internal RibbonButton btnChartLoadTemplate;
        internal RibbonButton btnChartSaveTemplate;

        internal RibbonTab RibbonTabPerfmon;
        internal RibbonGroup PerfmonGroup;
        internal RibbonButton btnPerfmonCountsForRun;
        internal RibbonButton btnLoadPerfCounters;
        internal RibbonButton btnImportPerfCounters;
        internal RibbonGroup PalGroup;
        internal RibbonTwoLineText tltPalMachineName;
        internal RibbonComboBox cbPalMachine;
        internal RibbonGallery cbPalMachineName;
        internal RibbonTextBox tbPalMachineName;
        internal RibbonButton btnExportPerfCounters;
        internal RibbonButton btnRunPal;

        internal TabControl tcData;
        internal TabItem tabMainResults;
        internal DataGrid dgMainResults;
        internal TabItem tabHelpFileTopics;
        internal ListView lvHelpTopics;
        internal TabItem tabPerfmonTreeView;
        internal TreeView tvPerfmonCounters;
        /// <summary>
        /// Sits alone in the Auto-width middle column, so its 5-pixel width sets that column's
        /// width; dragging it moves space between the two star columns.
        /// </summary>
        internal System.Windows.Controls.GridSplitter _gridSplitter;

        internal TabControl tcDisplay;
        internal TabItem tabRichTextBox;
        internal DockPanel mainPanel;
        internal ToolBar rtbEditingToolBar;
        internal ComboBox cbFontStyle;
        internal RichTextBox rtbResults;
        internal TabItem tabDataGrid;
        internal DataGrid dgRunResults;
        internal TabItem tabChartControl;
        /// <summary>
        /// A Windows Forms chart hosted through a WindowsFormsHost. It is registered in the
        /// window's name scope, so FindName("MyWinformChart") can locate it.
        /// </summary>
        internal System.Windows.Forms.DataVisualization.Charting.Chart MyWinformChart;
        internal TabItem tabConfiguration;
        /// <summary>
        /// Each property grid has its own tab on the right side: application settings, run
        /// properties and chart style.
        /// </summary>
        internal Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid ApplicationSettingsPropertyGrid;
        internal TabItem tabListOfRunsValidation;
        internal Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid ObjectValidationPropertyGrid;
        internal TabItem tabChartStyleProperties;
        internal Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid ChartPropertyGrid;
        internal TabItem tabScrollViewer;
        internal WebBrowser wbResults;

        /// <summary>
        /// The status bar items are laid out left to right in this order: message, progress, flags,
        /// engine version, debug text and query debug.
        /// </summary>
        internal StatusBarItem sbiMessageItem;
        internal Label tsslMessage;
        internal StatusBarItem sbiProgressBar;
        internal StatusBarItem sbiFlagsText;
        internal TextBlock tsslFlags;
        /// <summary>
        /// These flag images get no image source in the layout builder; they sit in one horizontal
        /// panel after the flags text.
        /// </summary>
        internal Image tsslTestAborted;
        internal Image tsslHasPageResults;
        internal Image tsslHasTransactionResults;
        internal Image tsslHasTimingResults;
        internal Image tsslHasStepLoad;
        internal Image tsslIsLocalRun;
        internal Image tsslHasAnalysisNotes;
        internal Image tsslLoadTestFailed;
        internal StatusBarItem sbiAppVersionText;
        internal Label tsslEngineVersion;
        internal StatusBarItem sbiDebugText;
        internal TextBlock tsslDebug;
        internal StatusBarItem sbiQueryDebug;
        /// <summary>
        /// A plain Image that works as a button through its MouseUp handler.
        /// </summary>
        internal Image btnQueryDebug;

        /// <summary>
        /// Builds the window layout and wires up its event handlers
        /// </summary>
        private void InitializeComponent()
        {
            NameScope.SetNameScope(this, new NameScope());
            Loaded += Window_Loaded;
            Closing += Window_Closing;

            Grid mainGrid = new Grid();
            gridRibbonBarRow = new RowDefinition { Height = GridLength.Auto };
            gridMainAppRow = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };
            gridStatusBarRow = new RowDefinition { Height = GridLength.Auto };
            mainGrid.RowDefinitions.Add(gridRibbonBarRow);
            mainGrid.RowDefinitions.Add(gridMainAppRow);
            mainGrid.RowDefinitions.Add(gridStatusBarRow);
            gridMainWindowLeftSide = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
            gridSplitterColumn = new ColumnDefinition { Width = GridLength.Auto };
            gridMainWindowRightSide = new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) };
            mainGrid.ColumnDefinitions.Add(gridMainWindowLeftSide);
            mainGrid.ColumnDefinitions.Add(gridSplitterColumn);
            mainGrid.ColumnDefinitions.Add(gridMainWindowRightSide);

            // Ribbon
            RibbonWin = new Ribbon();
            Grid.SetRow(RibbonWin, 0);
            Grid.SetColumnSpan(RibbonWin, 3);

            mbHelp = new RibbonMenuButton { Label = "Help" };
            btnMenuHelpTopic0 = NewRibbonMenuItem("Getting Started", btnMenuHelpTopic0_Click);
            btnMenuHelpTopic1 = NewRibbonMenuItem("Results Differences", btnMenuHelpTopic1_Click);
            btnMenuHelpTopic2 = NewRibbonMenuItem("Results Storage", btnMenuHelpTopic2_Click);
            btnMenuHelpTopic3 = NewRibbonMenuItem("Warmup and Cooldown", btnMenuHelpTopic3_Click);
            btnMenuHelpTopic4 = NewRibbonMenuItem("SQL Changes", btnMenuHelpTopic4_Click);
            AddItems(mbHelp, btnMenuHelpTopic0, btnMenuHelpTopic1, btnMenuHelpTopic2, btnMenuHelpTopic3, btnMenuHelpTopic4);
            RibbonWin.HelpPaneContent = mbHelp;

            // Options tab
            RibbonTabOptions = new RibbonTab { Header = "Options" };
            Configuration = new RibbonGroup { Header = "Configuration" };
            btnOptionsSet = NewRibbonButton("Apply Options", btnOptionsSet_Click);
            btnOptionsSave = NewRibbonButton("Save Options", btnOptionsSave_Click);
            btnUpdateSqlCode = NewRibbonButton("Update SQL Code", btnUpdateSqlCode_Click);
            AddItems(Configuration, btnOptionsSet, btnOptionsSave, btnUpdateSqlCode);
            Debugging = new RibbonGroup { Header = "Debugging" };
            btnResetAppConfig = NewRibbonButton("Reset Options", btnResetAppConfig_Click);
            AddItems(Debugging, btnResetAppConfig);
            SaveAndFormatGroup = new RibbonGroup { Header = "Report Template" };
            tltFileNameForTemplate = new RibbonTwoLineText { Text = "Template File" };
            tbFileNameForTemplate = new RibbonTextBox { Label = "File Name" };
            cbTemplateFileType = new RibbonComboBox { Label = "File Type" };
            AddItems(cbTemplateFileType, NewRibbonGallery(".rtf", ".xaml"));
            btnLoadRunResults = NewRibbonButton("Load Template", btnLoadRunResults_Click);
            btnSaveRunResults = NewRibbonButton("Save Template", btnSaveRunResults_Click);
            AddItems(SaveAndFormatGroup, tltFileNameForTemplate, tbFileNameForTemplate, cbTemplateFileType, btnLoadRunResults, btnSaveRunResults);
            DatabaseGroup = new RibbonGroup { Header = "Database" };
            btnDatabaseInformation = NewRibbonButton("Database Information", btnDatabaseInformation_Click);
            AddItems(DatabaseGroup, btnDatabaseInformation);
            AddItems(RibbonTabOptions, Configuration, Debugging, SaveAndFormatGroup, DatabaseGroup);

            // Home tab
            RibbonTabHome = new RibbonTab { Header = "Home" };
            RunsGroup = new RibbonGroup { Header = "Runs" };
            btnExit = NewRibbonButton("Exit", btnExit_Click);
            btnGetRuns = NewRibbonButton("Get Runs", btnGetRuns_Click);
            AddItems(RunsGroup, btnExit, btnGetRuns);
            InfoGroup = new RibbonGroup { Header = "Run Info" };
            btnShowRunResults = NewRibbonButton("Show Run Results", btnShowRunResults_Click);
            btnShowLoadTest = NewRibbonButton("Show Load Test", btnShowLoadTest_Click);
            btnShowAnalysisNotes = NewRibbonButton("Show Analysis Notes", btnShowAnalysisNotes_Click);
            btnSaveLoadTestFile = NewRibbonButton("Save Load Test File", btnSaveLoadTestFile_Click);
            AddItems(InfoGroup, btnShowRunResults, btnShowLoadTest, btnShowAnalysisNotes, btnSaveLoadTestFile);
            ReportGroup = new RibbonGroup { Header = "Report" };
            btnGenerateReport = NewRibbonButton("Generate Report", btnGenerateReport_Click);
            btnPrintReport = NewRibbonButton("Print Report", btnPrintReport_Click);
            btnSaveReport = NewRibbonButton("Save Report", btnSaveReport_Click);
            btnAddTestIntervalTablesToReportTab = NewRibbonButton("Add Test Intervals", btnAddTestIntervalTablesToReportTab_Click);
            btnAddTransIntervalTablesToReportTab = NewRibbonButton("Add Transaction Intervals", btnAddTransIntervalTablesToReportTab_Click);
            btnAddPageIntervalTablesToReportTab = NewRibbonButton("Add Page Intervals", btnAddPageIntervalTablesToReportTab_Click);
            btnAddPerfmonIntervalTablesToReportTab = NewRibbonButton("Add Perfmon Intervals", btnAddPerfmonIntervalTablesToReportTab_Click);
            AddItems(ReportGroup, btnGenerateReport, btnPrintReport, btnSaveReport,
                btnAddTestIntervalTablesToReportTab, btnAddTransIntervalTablesToReportTab,
                btnAddPageIntervalTablesToReportTab, btnAddPerfmonIntervalTablesToReportTab);
            ScoreCardGroup = new RibbonGroup { Header = "Scorecard" };
            btnGetScorecard = NewRibbonButton("Get Scorecard", btnGetScorecard_Click);
            cbUsePerfmonForScorecard = new RibbonCheckBox { Label = "Use Perfmon" };
            AddItems(ScoreCardGroup, btnGetScorecard, cbUsePerfmonForScorecard);
            RunSummaryReportsByFilterGroup = new RibbonGroup { Header = "Runs Filtered" };
            btnGenerateFiltered = NewRibbonButton("Get Runs Filtered", btnGenerateFiltered_Click);
            cbNameFilter = new RibbonComboBox { Label = "Column" };
            cbNameFilterSelectedValue = NewRibbonGallery("LoadTestName", "Description", "LoadTestRunId", "StartTime", "RunDuration",
                "RunSettingUsed", "ControllerName", "Outcome");
            AddItems(cbNameFilter, cbNameFilterSelectedValue);
            cbComparisonAdjective = new RibbonComboBox { Label = "Comparison" };
            cbComparisonAdjectiveSelectedValue = NewRibbonGallery("=", "!=", "LIKE", "NOT LIKE", "<", ">");
            AddItems(cbComparisonAdjective, cbComparisonAdjectiveSelectedValue);
            tbComparisonPhrase = new RibbonTextBox { Label = "Phrase" };
            AddItems(RunSummaryReportsByFilterGroup, btnGenerateFiltered, cbNameFilter, cbComparisonAdjective, tbComparisonPhrase);
            RunSummaryReportsByDateGroup = new RibbonGroup { Header = "Runs By Date" };
            btnToday = NewRibbonButton("Today", btnToday_Click);
            btnHighlightedDay = NewRibbonButton("Highlighted Day", btnHighlighted_Click);
            btnHighlightedRange = NewRibbonButton("Highlighted Range", btnHighlightedRange_Click);
            AddItems(RunSummaryReportsByDateGroup, btnToday, btnHighlightedDay, btnHighlightedRange);
            AddItems(RibbonTabHome, RunsGroup, InfoGroup, ReportGroup, ScoreCardGroup, RunSummaryReportsByFilterGroup, RunSummaryReportsByDateGroup);

            // Tables tab
            RibbonTabTables = new RibbonTab { Header = "Tables" };
            tqrSingleRunGroup = new RibbonGroup { Header = "Single Run Tables" };
            btnToggleIncludeFailed = new RibbonToggleButton { Label = "Include Failed" };
            btnToggleIncludeFailed.Click += srIncludeFailed_Click;
            btnToggleIncludeWarmup = new RibbonToggleButton { Label = "Include Warmup" };
            btnToggleCombineNames = new RibbonToggleButton { Label = "Combine Names" };
            btnToggleCombineNames.Click += srCombineNames_Click;
            btnGenTest = NewRibbonButton("Gen Test", srGenTest_Click);
            btnGenTransaction = NewRibbonButton("Gen Transaction", srGenTransaction_Click);
            btnGenPage = NewRibbonButton("Gen Page", srGenPage_Click);
            btnGenPerfmon = NewRibbonButton("Gen Perfmon", srGenPerfmon_Click);
            tbTableFilterString = new RibbonTextBox { Label = "Name Filter" };
            btnToggleUseIntervals = new RibbonToggleButton { Label = "Use Intervals" };
            btnToggleUseIntervals.Click += srUseIntervals_Click;
            cbIntervalColumn = new RibbonComboBox { Label = "Interval Column" };
            intervalColumnSelectedValue = NewRibbonGallery("Count", "Minimum", "Average", "Maximum", "StandardDeviation",
                "Percentile90", "Percentile95");
            AddItems(cbIntervalColumn, intervalColumnSelectedValue);
            tbIntervalValue = new RibbonTextBox { Label = "Interval (sec)" };
            AddItems(tqrSingleRunGroup, btnToggleIncludeFailed, btnToggleIncludeWarmup, btnToggleCombineNames,
                btnGenTest, btnGenTransaction, btnGenPage, btnGenPerfmon,
                tbTableFilterString, btnToggleUseIntervals, cbIntervalColumn, tbIntervalValue);
            AddItems(RibbonTabTables, tqrSingleRunGroup);

            // Charts tab
            RibbonTabCharts = new RibbonTab { Header = "Charts" };
            OptionsGroup = new RibbonGroup { Header = "Chart Options" };
            cbMachines = new RibbonComboBox { Label = "Machines" };
            AddItems(OptionsGroup, cbMachines);
            CreateGroup = new RibbonGroup { Header = "Create" };
            mbSingleRun = new RibbonMenuButton { Label = "Single Run" };
            btnMenuSingleRunCPU = new RibbonMenuItem { Header = "CPU" };
            AddItems(mbSingleRun, btnMenuSingleRunCPU);
            mbMultiRun = new RibbonMenuButton { Label = "Multiple Runs" };
            TestTheCharting = NewRibbonButton("Test The Charting", TestTheCharting_Click);
            btnSaveChartAsBitmap = NewRibbonButton("Save Chart As Bitmap", btnSaveChartAsBitmap_Click);
            AddItems(CreateGroup, mbSingleRun, mbMultiRun, TestTheCharting, btnSaveChartAsBitmap);
            ChartTemplateGroup = new RibbonGroup { Header = "Chart Template" };
            btnChartLoadTemplate = NewRibbonButton("Load Chart Template", btnChartLoadTemplate_Click);
            btnChartSaveTemplate = NewRibbonButton("Save Chart Template", btnChartSaveTemplate_Click);
            AddItems(ChartTemplateGroup, btnChartLoadTemplate, btnChartSaveTemplate);
            AddItems(RibbonTabCharts, OptionsGroup, CreateGroup, ChartTemplateGroup);

            // Perfmon tab
            RibbonTabPerfmon = new RibbonTab { Header = "Perfmon" };
            PerfmonGroup = new RibbonGroup { Header = "Perfmon Counters" };
            btnPerfmonCountsForRun = NewRibbonButton("Counts For Run", btnPerfmonCountsForRun_Click);
            btnLoadPerfCounters = NewRibbonButton("Load Perf Counters", btnLoadPerfCounters_Click);
            btnImportPerfCounters = NewRibbonButton("Import Perf Counters", btnImportPerfCounters_Click);
            AddItems(PerfmonGroup, btnPerfmonCountsForRun, btnLoadPerfCounters, btnImportPerfCounters);
            PalGroup = new RibbonGroup { Header = "Export" };
            tltPalMachineName = new RibbonTwoLineText { Text = "Machine" };
            cbPalMachine = new RibbonComboBox { Label = "Machine" };
            cbPalMachineName = new RibbonGallery();
            AddItems(cbPalMachine, cbPalMachineName);
            tbPalMachineName = new RibbonTextBox { Label = "Machine Name" };
            btnExportPerfCounters = NewRibbonButton("Export Perf Counters", btnExportPerfCounters_Click);
            btnRunPal = new RibbonButton { Label = "Run PAL" };
            AddItems(PalGroup, tltPalMachineName, cbPalMachine, tbPalMachineName, btnExportPerfCounters, btnRunPal);
            AddItems(RibbonTabPerfmon, PerfmonGroup, PalGroup);

            AddItems(RibbonWin, RibbonTabOptions, RibbonTabHome, RibbonTabTables, RibbonTabCharts, RibbonTabPerfmon);
            mainGrid.Children.Add(RibbonWin);

            // Left side data tabs
            tcData = new TabControl();
            Grid.SetRow(tcData, 1);
            Grid.SetColumn(tcData, 0);
            dgMainResults = new DataGrid();
            dgMainResults.SelectionChanged += dgMainResults_SelectionChanged;
            tabMainResults = new TabItem { Header = "Runs", Content = dgMainResults };
            lvHelpTopics = new ListView();
            lvHelpTopics.SelectionChanged += lvHelpTopics_SelectionChanged;
            tabHelpFileTopics = new TabItem { Header = "Help Topics", Content = lvHelpTopics };
            tvPerfmonCounters = new TreeView();
            tvPerfmonCounters.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(tvPerfmonCounters_Expanded));
            tvPerfmonCounters.AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler(tvPerfmonCounters_Selected));
            tabPerfmonTreeView = new TabItem { Header = "Perfmon Counters", Content = tvPerfmonCounters };
            AddItems(tcData, tabMainResults, tabHelpFileTopics, tabPerfmonTreeView);
            mainGrid.Children.Add(tcData);

            _gridSplitter = new System.Windows.Controls.GridSplitter
            {
                Width = 5,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            Grid.SetRow(_gridSplitter, 1);
            Grid.SetColumn(_gridSplitter, 1);
            mainGrid.Children.Add(_gridSplitter);

            // Right side display tabs
            tcDisplay = new TabControl();
            Grid.SetRow(tcDisplay, 1);
            Grid.SetColumn(tcDisplay, 2);
            mainPanel = new DockPanel();
            rtbEditingToolBar = new ToolBar();
            cbFontStyle = new ComboBox();
            cbFontStyle.SelectionChanged += cbFontStyle_SelectionChanged;
            rtbEditingToolBar.Items.Add(cbFontStyle);
            DockPanel.SetDock(rtbEditingToolBar, Dock.Top);
            mainPanel.Children.Add(rtbEditingToolBar);
            rtbResults = new RichTextBox();
            rtbResults.TextChanged += rtbResults_TextChanged;
            mainPanel.Children.Add(rtbResults);
            tabRichTextBox = new TabItem { Header = "Report", Content = mainPanel };
            dgRunResults = new DataGrid();
            tabDataGrid = new TabItem { Header = "Run Results", Content = dgRunResults };
            tabDataGrid.SourceUpdated += DataGridTab_SourceUpdated;
            MyWinformChart = new System.Windows.Forms.DataVisualization.Charting.Chart();
            RegisterName("MyWinformChart", MyWinformChart);
            tabChartControl = new TabItem { Header = "Chart", Content = new System.Windows.Forms.Integration.WindowsFormsHost { Child = MyWinformChart } };
            ApplicationSettingsPropertyGrid = new Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid();
            tabConfiguration = new TabItem { Header = "Configuration", Content = ApplicationSettingsPropertyGrid };
            ObjectValidationPropertyGrid = new Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid();
            tabListOfRunsValidation = new TabItem { Header = "Run Properties", Content = ObjectValidationPropertyGrid };
            ChartPropertyGrid = new Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid();
            tabChartStyleProperties = new TabItem { Header = "Chart Properties", Content = ChartPropertyGrid };
            wbResults = new WebBrowser();
            tabScrollViewer = new TabItem { Header = "Web View", Content = wbResults };
            AddItems(tcDisplay, tabRichTextBox, tabDataGrid, tabChartControl, tabConfiguration,
                tabListOfRunsValidation, tabChartStyleProperties, tabScrollViewer);
            mainGrid.Children.Add(tcDisplay);

            // Status bar
            StatusBar statusBar = new StatusBar();
            Grid.SetRow(statusBar, 2);
            Grid.SetColumnSpan(statusBar, 3);
            tsslMessage = new Label();
            sbiMessageItem = new StatusBarItem { Content = tsslMessage };
            sbiProgressBar = new StatusBarItem();
            tsslFlags = new TextBlock();
            tsslTestAborted = new Image();
            tsslHasPageResults = new Image();
            tsslHasTransactionResults = new Image();
            tsslHasTimingResults = new Image();
            tsslHasStepLoad = new Image();
            tsslIsLocalRun = new Image();
            tsslHasAnalysisNotes = new Image();
            tsslLoadTestFailed = new Image();
            StackPanel flagsPanel = new StackPanel { Orientation = Orientation.Horizontal };
            flagsPanel.Children.Add(tsslFlags);
            flagsPanel.Children.Add(tsslTestAborted);
            flagsPanel.Children.Add(tsslHasPageResults);
            flagsPanel.Children.Add(tsslHasTransactionResults);
            flagsPanel.Children.Add(tsslHasTimingResults);
            flagsPanel.Children.Add(tsslHasStepLoad);
            flagsPanel.Children.Add(tsslIsLocalRun);
            flagsPanel.Children.Add(tsslHasAnalysisNotes);
            flagsPanel.Children.Add(tsslLoadTestFailed);
            sbiFlagsText = new StatusBarItem { Content = flagsPanel };
            tsslEngineVersion = new Label();
            sbiAppVersionText = new StatusBarItem { Content = tsslEngineVersion };
            tsslDebug = new TextBlock();
            sbiDebugText = new StatusBarItem { Content = tsslDebug };
            btnQueryDebug = new Image();
            btnQueryDebug.MouseUp += btnQueryDebug_MouseUp;
            sbiQueryDebug = new StatusBarItem { Content = btnQueryDebug };
            AddItems(statusBar, sbiMessageItem, sbiProgressBar, sbiFlagsText, sbiAppVersionText, sbiDebugText, sbiQueryDebug);
            mainGrid.Children.Add(statusBar);

            Content = mainGrid;
        }

        /// <summary>
        /// Builds a new ribbon button with the given label and attaches the click handler, so each
        /// call gives a separate, already-wired instance.
        /// </summary>
        private static RibbonButton NewRibbonButton(string label, RoutedEventHandler click)
        {
            RibbonButton button = new RibbonButton { Label = label };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Same pattern as the button helper, but the text goes into Header, which is where a menu
        /// item shows its caption.
        /// </summary>
        private static RibbonMenuItem NewRibbonMenuItem(string header, RoutedEventHandler click)
        {
            RibbonMenuItem item = new RibbonMenuItem { Header = header };
            item.Click += click;
            return item;
        }

        /// <summary>
        /// Wraps all strings in one gallery category whose ItemsSource is the params array itself.
        /// Called with no arguments, it returns a gallery holding one empty category.
        /// </summary>
        private static RibbonGallery NewRibbonGallery(params string[] items)
        {
            RibbonGallery gallery = new RibbonGallery();
            gallery.Items.Add(new RibbonGalleryCategory { ItemsSource = items });
            return gallery;
        }

        /// <summary>
        /// Appends the items in argument order, and that order becomes the display order. A WPF
        /// element can have only one logical parent, so each control may be passed here only once.
        /// </summary>
        private static void AddItems(ItemsControl parent, params object[] items)
        {
            foreach (object item in items)
                parent.Items.Add(item);
        }

        #endregion
    }
}
