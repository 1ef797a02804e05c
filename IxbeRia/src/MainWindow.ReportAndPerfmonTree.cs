/*
 * Builds a load-test report in the rtbResults rich text box, saves or prints it, and runs a tree
 * of performance counters that is filled from SQL one level at a time. The tree starts with two
 * roots, LoadTest categories and Computers. Each node that can grow gets a "*" placeholder child
 * so WPF shows an expander, and on expansion the node's PerfmonTreeViewItemId tag (id, level,
 * load-test flag) picks the query whose rows replace its children. GenerateTheReport appends
 * sections to the current document in a fixed order, with settings turning sections on or off, and
 * the row helpers turn DataTables into XAML strings from template files. Most methods share
 * currentlyHighlightedRunId, the re engine's connection, a TalkToSql instance and the status label
 * tsslMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

using System.Xml;

using ReportingEngine;
using NorvoTro;

using ReportGenerator;
using NorvoTro.SqlTools;
using Microsoft.Win32;
using System.Windows.Input;

namespace IxbeRia
{
    public partial class MainWindow : Window
    {
        #region Scorecard

        private void BuildScoreCardTable()
        {
            // Copies the five scorecard columns into a new table with fixed column types, then
            // renders it. The result replaces the whole document rather than being appended to it.
            DataTable tblScoreCardMetrics = new DataTable();
            tblScoreCardMetrics.Columns.Add("RunId", typeof(int));
            tblScoreCardMetrics.Columns.Add("TestName", typeof(string));
            tblScoreCardMetrics.Columns.Add("StartTime", typeof(DateTime));
            tblScoreCardMetrics.Columns.Add("Duration", typeof(int));
            tblScoreCardMetrics.Columns.Add("Description", typeof(string));

            // Rows.Add() appends an empty row at index row because the new table starts empty, so
            // the two tables stay index-aligned. A value that cannot be converted to the target
            // column type throws here.
            for (int row = 0; row < _scoreCardMetrics.Rows.Count; row++)
            {
                tblScoreCardMetrics.Rows.Add();
                tblScoreCardMetrics.Rows[row]["RunId"] = _scoreCardMetrics.Rows[row]["RunId"];
                tblScoreCardMetrics.Rows[row]["TestName"] = _scoreCardMetrics.Rows[row]["TestName"];
                tblScoreCardMetrics.Rows[row]["StartTime"] = _scoreCardMetrics.Rows[row]["StartTime"];
                tblScoreCardMetrics.Rows[row]["Duration"] = _scoreCardMetrics.Rows[row]["Duration"];
                tblScoreCardMetrics.Rows[row]["Description"] = _scoreCardMetrics.Rows[row]["Description"];
            }

            // The empty first argument passes no title text to the scorecard renderer.
            rtbResults.Document = CreateScorecardXamlTableFromDataTable("", tblScoreCardMetrics);
        }
        #endregion

        #region Perfmon
        private void ImportPerfmonCounters()
        {
            // Nothing happens unless the user confirms a .csv file in the dialog.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".csv";
            dlg.Filter = "Perfmon CSV Files (.csv)|*.csv";
            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                // The machine names recorded for the highlighted run are read first so the
                // importer can be given that list along with the run id and timeouts.
                string sqlGetMachines = $"SELECT DISTINCT MachineName FROM LoadTestPerformanceCounterCategory WHERE LoadTestRunId = {currentlyHighlightedRunId}";
                // A local TalkToSql is built on re.sqlConn here instead of using the shared tts
                // field.
                TalkToSql tts = new TalkToSql(re.sqlConn);
                List<string> listOfMachines = new List<string>();
                // The empty list created above is replaced through the out parameter.
                tts.ExecuteReaderStringList(sqlGetMachines, out listOfMachines, "");
                PerfmonImportClass perfImporter = new PerfmonImportClass(currentlyHighlightedRunId,re.sqlConn,re.connTimeout,re.cmdTimeout, listOfMachines);
                string importResult = perfImporter.PerformTheImport(dlg.FileName);
                // The report tab is cleared and shows only the text the importer returned.
                ClearReportTab();
                AddQuickTextToReport(importResult);
            }
        }

        private void ExportPerfmonCounters()
        {
            string machine = tbPalMachineName.Text;
            // An empty machine-name box makes the call do nothing, and no message is shown.
            if (machine != "")
            {
                ExportPerfmonCounters(machine);
            }
        }

        public void ExportPerfmonCounters(string machine)
        {
            // The current cursor is saved and the wait cursor is shown while the export runs, then
            // the saved cursor is restored.
            Cursor _cursor;
            _cursor = Cursor;
            Cursor = Cursors.Wait;

            PerfmonExportClass perfmonExporter = new PerfmonExportClass(re.sqlConn, re.connTimeout, re.cmdTimeout);
            // The exporter gets the run id, the results folder and the connection string from
            // settings, and returns the name of the file it wrote. That name is shown in the
            // status bar.
            string fileName = perfmonExporter.ExportPerfmonCounters(machine, currentlyHighlightedRunId, Properties.Settings.Default.FolderToStoreResults, Properties.Settings.Default.sqlConn);
            
            Cursor = _cursor;
            tsslMessage.Content = string.Format("File Created: {0}", fileName);
        }

        private void BuildInitialLoadTestTreeViewItems(int runId)
        {
            TreeViewItem tviLoadTest = new TreeViewItem();
            tviLoadTest.Header = "LoadTest";
            // The LoadTest root is tagged level 0 with the load-test flag set.
            // HandleLoadTestNodeExpanded returns at once for level 0, so expanding the root never
            // triggers a query.
            tviLoadTest.Tag = new PerfmonTreeViewItemId(0, 0, true);

            // LIKE 'LoadTest:%' keeps only categories whose name begins with "LoadTest:". Each one
            // becomes a level-1 node keyed by its CounterCategoryId from column 0.
            string sqlCategoryNames = string.Format("SELECT CounterCategoryId, CategoryName FROM LoadTestPerformanceCounterCategory WHERE LoadTestRunId = {0} AND CategoryName LIKE 'LoadTest:%'", runId);
            DataTable tblCategoryNames;
            tts.ExecuteReaderTable(sqlCategoryNames, out tblCategoryNames);

            for (int rowIdx = 0; rowIdx < tblCategoryNames.Rows.Count; rowIdx++)
            {
                TreeViewItem tviItem = new TreeViewItem();
                tviItem.Header = tblCategoryNames.Rows[rowIdx][1].ToString();
                // Column 0 is cast straight to int, so the query must return CounterCategoryId as
                // an int.
                tviItem.Tag = new PerfmonTreeViewItemId((int) tblCategoryNames.Rows[rowIdx][0], 1, true);

                // The "*" child only makes the node expandable. ReadAndSetSubNode clears it when
                // the node is first expanded.
                TreeViewItem tviDummy = new TreeViewItem();
                tviDummy.Header = "*";
                tviItem.Items.Add(tviDummy);

                tviLoadTest.Items.Add(tviItem);
            }
            tvPerfmonCounters.Items.Add(tviLoadTest);
        }

        private void BuildInitialComputerTreeViewItems(int runId)
        {
            TreeViewItem tviComputers = new TreeViewItem();
            tviComputers.Header = "Computers";
            // The Computers root gets level -1, which falls to the default case in
            // HandleComputerNodeExpanded and does nothing, because its machine children are loaded
            // here up front.
            tviComputers.Tag = new PerfmonTreeViewItemId(0, -1, false);

            string sqlComputers = string.Format("SELECT DISTINCT MachineName FROM LoadTestPerformanceCounterCategory WHERE LoadTestRunId = {0}", runId);
            DataTable tblComputers;
            tts.ExecuteReaderTable(sqlComputers, out tblComputers);

            for (int machineIdx = 0; machineIdx < tblComputers.Rows.Count; machineIdx++)
            {
                TreeViewItem tviItem = new TreeViewItem();
                tviItem.Header = tblComputers.Rows[machineIdx][0].ToString();
                // Machine nodes carry id 0 because the machine is identified by its Header text,
                // which the level-0 query in HandleComputerNodeExpanded reads.
                tviItem.Tag = new PerfmonTreeViewItemId(0, 0, false);

                TreeViewItem tviDummy = new TreeViewItem();
                tviDummy.Header = "*";
                tviItem.Items.Add(tviDummy);

                tviComputers.Items.Add(tviItem);
            }
            tvPerfmonCounters.Items.Add(tviComputers);
        }


        private void PerfmonNodeExpandedEventHandler(RoutedEventArgs e)
        {
            // OriginalSource is the TreeViewItem that was actually expanded, even when the routed
            // event reaches this handler from a nested node.
            System.Windows.Controls.TreeViewItem item = (TreeViewItem) e.OriginalSource;
            PerfmonTreeViewItemId viItemId = (PerfmonTreeViewItemId) item.Tag;

            // The load-test flag set when the node was built decides which of the two level maps
            // applies.
            if (viItemId.isLoadTestItem == true)
            {
                HandleLoadTestNodeExpanded(item);
                return;
            }

            HandleComputerNodeExpanded(item);
        }

        private void HandleLoadTestNodeExpanded(System.Windows.Controls.TreeViewItem item)
        {
            PerfmonTreeViewItemId viItemId = (PerfmonTreeViewItemId) item.Tag;
            string sqlCmd = "";
            // Levels 1 and 2 trigger a query. Level 0 (the root), levels 3 and 4, and any other
            // level return without touching the node.
            switch (viItemId.itemLevel)
            {
                case 0:
                    // no action
                    return;
                case 1:
                    // First click on a LoadTest category node.
                    // Give me the Performance Counters for that category
                    sqlCmd = string.Format("SELECT CounterId, CounterName FROM dbo.LoadTestPerformanceCounter WHERE LoadTestRunId = {0} AND CounterCategoryId = {1} ORDER BY CounterName ASC", currentlyHighlightedRunId, viItemId.itemId);
                    break;
                case 2:
                    // First click on a Performance Counter node.
                    // Give me the PerformanceCounter Instances for that counter
                    sqlCmd = string.Format("SELECT InstanceId, InstanceName FROM dbo.LoadTestPerformanceCounterInstance WHERE LoadTestRunId = {0} AND CounterID = {1} ORDER BY InstanceName ASC", currentlyHighlightedRunId,viItemId.itemId);
                    break;
                case 3:
                    // this is already the last level.
                    return;
                case 4:
                    // this is already the last level.
                    return;
                default:
                    {
                        return;

                    }
            }


            // Every expansion that runs a query also copies that SQL to the Windows clipboard,
            // overwriting what was there.
            Clipboard.SetText(sqlCmd);
            // Children get one level more than their parent: a category (1) loads counters as
            // level 2, and a counter (2) loads instances as level 3.
            ReadAndSetSubNode(ref item, sqlCmd,viItemId.itemLevel + 1, viItemId.isLoadTestItem);
        }

        private void HandleComputerNodeExpanded(System.Windows.Controls.TreeViewItem item)
        {
            PerfmonTreeViewItemId viItemId = (PerfmonTreeViewItemId)item.Tag;
            string sqlCmd = "";
            switch (viItemId.itemLevel)
            {
                // On the Computers side, level 0 is a machine node, so categories are filtered by
                // its Header text rather than an id.
                case 0:
                    // First click on a Computer node.
                    // Give me the Performance Counter Categories for that computer
                    sqlCmd = string.Format("SELECT CounterCategoryId, CategoryName FROM LoadTestPerformanceCounterCategory WHERE LoadTestRunId = {0} AND MachineName = '{1}' ORDER BY CategoryName ASC", currentlyHighlightedRunId, item.Header.ToString().Replace("'", "''"));
                    break;
                case 1:
                    // First click on a performance counter category node.
                    // Give me the Performance Counters for that category
                    sqlCmd = string.Format("SELECT CounterId, CounterName FROM dbo.LoadTestPerformanceCounter WHERE LoadTestRunId = {0} AND CounterCategoryId = {1} ORDER BY CounterName ASC", currentlyHighlightedRunId, viItemId.itemId);
                    break;
                case 2:
                    // First click on a performance counter node.
                    // Give me the Performance Counter Instances for that counter
                    sqlCmd = string.Format("SELECT InstanceId, InstanceName FROM dbo.LoadTestPerformanceCounterInstance WHERE LoadTestRunId = {0} AND CounterID = {1} ORDER BY InstanceName ASC", currentlyHighlightedRunId, viItemId.itemId);
                    break;
                case 3:
                    // This is already the last Level
                    return;
                case 4:
                    // this is already the last level.
                    return;
                default:
                    {
                        return;

                    }
            }


            Clipboard.SetText(sqlCmd);
            // This runs on every expansion, not only the first, so collapsing and reopening a node
            // reloads its children and discards any expanded grandchildren.
            ReadAndSetSubNode(ref item, sqlCmd, viItemId.itemLevel + 1, viItemId.isLoadTestItem);
        }

        private void ReadAndSetSubNode(ref System.Windows.Controls.TreeViewItem item, string sqlCmd, int itemLevel, bool loadTestItem)
        {
            // Callers here always pass a level from 1 to 3, so clearing always runs and removes
            // the "*" placeholder or any earlier results before the new rows are added.
            if (itemLevel > 0)
            {
                item.Items.Clear();
            }

            DataTable tblSubNodes;
            // Each query must return the id in column 0 (cast to int) and the display name in
            // column 1.
            tts.ExecuteReaderTable(sqlCmd, out tblSubNodes);

            for (int rowIdx = 0; rowIdx < tblSubNodes.Rows.Count; rowIdx++)
            {
                TreeViewItem tviItem = new TreeViewItem();
                tviItem.Header = tblSubNodes.Rows[rowIdx][1].ToString();
                // The load-test flag is passed down unchanged, so a whole branch keeps using the
                // same expansion map.
                tviItem.Tag = new PerfmonTreeViewItemId((int)tblSubNodes.Rows[rowIdx][0], itemLevel, loadTestItem);

                // Only levels 1 and 2 get a placeholder. Level-3 instance nodes are leaves and
                // show no expander.
                if (itemLevel < 3)
                {
                    TreeViewItem tviDummy = new TreeViewItem();
                    tviDummy.Header = "*";
                    tviItem.Items.Add(tviDummy);
                }

                item.Items.Add(tviItem);

            }

        }


        private void HandleNodeItemSelected(RoutedEventArgs e)
        {
            System.Windows.Controls.TreeViewItem item = (System.Windows.Controls.TreeViewItem)e.OriginalSource;
            // The status text shows the node's level from its tag and its header, for example
            // "SELECTED: Level 2 - Item Requests/Sec".
            PerfmonTreeViewItemId itemIdentifier = item.Tag as PerfmonTreeViewItemId;
            string tipText = string.Format("SELECTED: Level {0} - Item {1}", itemIdentifier.itemLevel, item.Header);
            tsslMessage.Content = tipText;
        }
        #endregion


        private void GetPerfmonCountsForRun()
        {
            // The SQL template's {0} placeholder receives the run id. The resulting table replaces
            // the document rather than being added to it.
            string sqlCmd = string.Format(ReportingEngine.TSL_ReportingEngine.Sql_GETPERFMONCOUNTSFORRUN, currentlyHighlightedRunId);

            DataTable tblPerfmonCounts;
            tts.ExecuteReaderTable(sqlCmd, out tblPerfmonCounts);

            rtbResults.Document = CreateXamlTableFromDataTable("Perfmon Counts for the run",tblPerfmonCounts);
        }

        private void LoadPerfmonCounters()
        {
            // The tree is emptied first so switching runs does not stack roots. Then both roots
            // are rebuilt for the highlighted run and the tree tab is brought forward.
            tvPerfmonCounters.Items.Clear();
            BuildInitialLoadTestTreeViewItems(currentlyHighlightedRunId);
            BuildInitialComputerTreeViewItems(currentlyHighlightedRunId);
            tabPerfmonTreeView.IsSelected = true;
        }

        // ***************************************************************************************
        // ***************************************************************************************
        // ***************************************************************************************
        private void GenerateTheReport()
        {
            // The report is appended to whatever rtbResults already holds, and sections are added
            // in a fixed order. Each section starts with a separator block taken from a fresh
            // document returned by AddSeparatorLineToReport.
            Cursor _cursor;
            _cursor = Cursor;
            Cursor = Cursors.Wait;

            // Chart colors are read from the XML file before any section is built.
            GetChartObjectColorsFromXmlFile();

            rtbResults.Document.Blocks.Add(TSL_ReportGenerator.AddSeparatorLineToReport().Blocks.FirstBlock);
            AddSectionTitleToReport("Core Timing Tables and Charts");
            AddCoreTimingTablesAndChartsToReport();

            rtbResults.Document.Blocks.Add(TSL_ReportGenerator.AddSeparatorLineToReport().Blocks.FirstBlock);
            AddSectionTitleToReport("Error Summary");
            AddErrorSummaryToReport();


            rtbResults.Document.Blocks.Add(TSL_ReportGenerator.AddSeparatorLineToReport().Blocks.FirstBlock);
            // Each grouped-by-name table also checks on its own whether the run holds that result
            // type and whether its query returned rows.
            if (Properties.Settings.Default.Include_GROUPEDBYNAME_TimingsTablesInReport == true)
            {
                AddTransactionTimingTable_GroupedByName_ToReport();
                AddPageTimingTable_GroupedByName_ToReport();
            }
            if (Properties.Settings.Default.AddIntervalTimingsToReportWhenAvailable == true)
            {
                // Interval tables are added only when the setting allows it. The Processor "%
                // Processor Time" "_Total" call is passed an empty first argument.
                AddTestIntervalTablesToReport();
                AddTransactionIntervalTablesToReport();
                AddPageIntervalTablesToReport();
                // Add PerfmonTables 
                AddPerfmonIntervalTablesToReport("", "Processor", "% Processor Time", "_Total", "Processor Values for 'constant load' Intervals");
            }

            AddSectionTitleToReport("Other Charts");
            // These three steps must run in this order: load the chart objects, assign them to
            // series sets, then draw. BuildReportCharts reads chartObjects[0], so the list must
            // not be empty by then.
            GetChartObjectsFromXmlFile();
            AddChartObjectsToSeriesSets();
            BuildReportCharts();

            rtbResults.Document.Blocks.Add(TSL_ReportGenerator.AddSeparatorLineToReport().Blocks.FirstBlock);
            if (Properties.Settings.Default.includeScenariosInReport == true)
            {
                AddSectionTitleToReport("Loadtest Run Settings and Scenarios");
                GetLoadTestInfoForHighlightedRun(currentlyHighlightedRunId, true);
                rtbResults.Document.Blocks.Add(TSL_ReportGenerator.AddSeparatorLineToReport().Blocks.FirstBlock);
            }

            if (Properties.Settings.Default.includeDebugTimingInfoInReport == true)
            {
                AddSectionTitleToReport("Report Generation Timing Info");
                AddDebugTimingInfoToReport();
                rtbResults.Document.Blocks.Add(TSL_ReportGenerator.AddSeparatorLineToReport().Blocks.FirstBlock);
            }

            Cursor = _cursor;

            // The default save name is filled from the run's load-test name and id, with
            // re.listOfRuns indexed by the run id.
            defaultReportName = string.Format(Msg__FILENAMEFORREPORT, re.listOfRuns[currentlyHighlightedRunId].LoadTestName, currentlyHighlightedRunId);
            // Saving becomes possible and Generate is disabled once a report exists.
            btnSaveReport.IsEnabled = true;
            btnGenerateReport.IsEnabled = false;

            // Copy the debug info straight to the windows clipboard for very simple importing into excel for analysis
            System.Windows.Clipboard.SetText(debugTimingInfo.ToString());
        }



        // ***********************************************************************************************
        //                                       Printing and Saving
        // ***********************************************************************************************


        private void PrintTheReport()
        {
            // The document is printed directly through its own paginator. The second argument is
            // the job description shown in the print queue.
            System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();

            if (printDialog.ShowDialog() == true)
            {
                printDialog.PrintDocument(((IDocumentPaginatorSource)rtbResults.Document).DocumentPaginator, "printing as paginator");
            }

        }

        private void SaveTheReport(string fileName)
        {
            // An existing file is overwritten only after the user answers Yes.
            if (File.Exists(fileName))
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(Msg_FILEEXISTS, Msg_WARNING, MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                    return;
            }

            // The extension is compared in lower case, so "report.RTF" is saved as RTF.
            string fileType = Path.GetExtension(fileName).ToLower();
            // XPS goes through its own writer. Other types are written from a TextRange that
            // covers the whole document.
            if (fileType == ".xps")
                SaveToXps(fileName);
            else
                using (FileStream stream = File.Create(fileName))
                {
                    TextRange range = new TextRange(rtbResults.Document.ContentStart, rtbResults.Document.ContentEnd);
                    if (fileType == ".rtf")
                    {
                        range.Save(stream, DataFormats.Rtf);
                    }
                    else if (fileType == ".xaml")
                    {
                        range.Save(stream, DataFormats.Xaml);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(Msg_FILEFORMATERROR);
                        return;
                    }
                }


            tsslMessage.Content = String.Format(Msg_FILESAVED, fileName);
        }

        private void SaveToXps(string fileName)
        {
            FlowDocument fd = new FlowDocument();
            // The FlowDocument created on the line above is replaced at once by the window's live
            // document, which is the one actually written.
            fd = rtbResults.Document;

            // The XpsDocument is opened for writing, and Close at the end completes the package on
            // disk.
            XpsDocument doc = new XpsDocument(fileName, System.IO.FileAccess.Write);
            XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(doc);
            DocumentPaginator paginator = ((IDocumentPaginatorSource)fd).DocumentPaginator;
            // WPF measures in 1/96-inch units, so the page is 816 by 1056 units (8.5 by 11 inches)
            // and each margin is 48 units (half an inch).
            paginator = new DocumentPaginatorWrapper(paginator,
                       new System.Windows.Size(8.5 * 96, 11 * 96),   //page size  
                       new System.Windows.Size(0.5 * 96, 0.5 * 96)   //page margin  
                       );
            writer.Write(paginator);

            doc.Close();
        }

        private void SaveTheReport()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            // The dialog suggests the results folder and the generated report name with .rtf.
            dlg.InitialDirectory = Properties.Settings.Default.FolderToStoreResults;
            dlg.FileName = defaultReportName + ".rtf";
            // The filter offers only RTF and all files, but a typed .xps or .xaml name is still
            // saved in that format by the overload.
            dlg.Filter = "RTF Documents|*.rtf|All Files|*.*";
            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                SaveTheReport(dlg.FileName);
            }
        }

        // ***********************************************************************************************
        //                                   Lots of Table Support
        // ***********************************************************************************************
        private void AddCoreTimingTablesAndChartsToReport()
        {
            XmlDocument xmlObj = new XmlDocument();
            // The file named in settings is loaded on each call. Its KeyMetricsCounters elements
            // decide which core tables appear, and in what order.
            xmlObj.Load(Properties.Settings.Default.ChartObjectFileName);
            foreach (XmlNode node in xmlObj.GetElementsByTagName("KeyMetricsCounters"))
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    // Non-element children such as XML comments have null Attributes and are
                    // skipped. The else-if chain is nested inside this if.
                    if (childNode.Attributes != null)
                        if ((childNode.Attributes["name"].Value == "Average Test Time") && (childNode.Attributes["enabled"].Value.ToLower() == "true"))
                        {
                            AddCoreTestCaseTableAndChartToReport();
                        }
                        else if ((childNode.Attributes["name"].Value == "Average Transaction Time") && (childNode.Attributes["enabled"].Value.ToLower() == "true"))
                        {
                            AddCoreTransactionTableAndChartToReport();
                        }
                        else if ((childNode.Attributes["name"].Value == "Average Page Time") && (childNode.Attributes["enabled"].Value.ToLower() == "true"))
                        {
                            AddCorePageTableAndChartToReport();
                        }

                }
            }
        }


        private void AddErrorSummaryToReport()
        {
            // The stored procedure receives the run id and the numTopSlowest setting as its row
            // count. The \t is only whitespace inside the SQL text.
            string sqlCmd = string.Format("EXEC VSLT_prc_ErrorSummary @RunId = {0},\t@NumberOfRows = {1}", currentlyHighlightedRunId, Properties.Settings.Default.numTopSlowest);

            DataTable resultsTable;
            TalkToSql tts = new TalkToSql(re.sqlConn);

            tts.ExecuteReaderTable(sqlCmd, out resultsTable);
            // The last query text is kept in a field so it can be inspected.
            mostRecentSqlQuery = sqlCmd;  // for debugging

            if (resultsTable.Rows.Count > 0)
            {
                System.Windows.Media.Typeface regFont = new System.Windows.Media.Typeface("Arial");
                // The list gives five column widths, and the table is titled "Error Summary".
                FlowDocument fd = TSL_ReportGenerator.CreateXamlTableFromDataTable("Error Summary", resultsTable, new List<int> { 32, 150, 250, 150, 150 }, regFont, 11, 50, 350);
                rtbResults.Document.Blocks.Add(fd.Blocks.FirstBlock);
                rtbResults.Document.Blocks.Add(TSL_ReportGenerator.AddSeparatorLineToReport().Blocks.FirstBlock);
                rtbResults.UpdateLayout();
            }
            else
            {
                // When no rows come back, a blue 12-point note is added in place of a table. Both
                // branches end with a separator and a layout update.
                System.Windows.Media.Color noteColor = System.Windows.Media.Colors.Blue;
                Paragraph paragraph = TSL_ReportGenerator.AddCommentLineToReport("No Errors found in the run", noteColor, 12.0);
                rtbResults.Document.Blocks.Add(paragraph);

                rtbResults.Document.Blocks.Add(TSL_ReportGenerator.AddSeparatorLineToReport().Blocks.FirstBlock);
                rtbResults.UpdateLayout();

            }

        }


        private void AddTransactionTimingTable_GroupedByName_ToReport()
        {
            // Perform and display the results of the query.
            if (re.listOfRuns[currentlyHighlightedRunId].resultTypes.HasFlag(ResultTypesStoredInLoadTest.ContainsTransactions))
            {
                // Template arguments are the run id, the literal text NULL twice, the filter box
                // text with single quotes doubled, and the numTopSlowest row count.
                string sqlCmd = string.Format(ReportingEngine.TSL_ReportingEngine.Sql_TRANSACTIONRESULTS_GROUPEDBYNAME, currentlyHighlightedRunId, "NULL", "NULL", tbTableFilterString.Text.Replace("'", "''"), Properties.Settings.Default.numTopSlowest);

                DataTable resultsTable;
                TalkToSql tts = new TalkToSql(re.sqlConn);

                tts.ExecuteReaderTable(sqlCmd, out resultsTable);
                mostRecentSqlQuery = sqlCmd;  // for debugging

                if (resultsTable.Rows.Count > 0)
                {
                    // The section title is added only when rows exist, so an empty result leaves
                    // no heading behind.
                    AddSectionTitleToReport("Transaction Summaries Grouped By Name");
                    System.Windows.Media.Typeface regFont = new System.Windows.Media.Typeface("Arial");
                    FlowDocument fd = TSL_ReportGenerator.CreateXamlTableFromDataTable("", resultsTable, regFont, 10, 32);
                    rtbResults.Document.Blocks.Add(fd.Blocks.FirstBlock);
                    rtbResults.Document.Blocks.Add(TSL_ReportGenerator.AddSeparatorLineToReport().Blocks.FirstBlock);
                    rtbResults.UpdateLayout();
                }
            }
        }

        private void AddPageTimingTable_GroupedByName_ToReport()
        {
            // Perform and display the results of the query.
            if (re.listOfRuns[currentlyHighlightedRunId].resultTypes.HasFlag(ResultTypesStoredInLoadTest.ContainsPages))
            {
                string sqlCmd = string.Format(ReportingEngine.TSL_ReportingEngine.Sql_PAGERESULTS_GROUPEDBYNAME, currentlyHighlightedRunId, "NULL", "NULL", tbTableFilterString.Text.Replace("'", "''"), Properties.Settings.Default.numTopSlowest);

                DataTable resultsTable;
                TalkToSql tts = new TalkToSql(re.sqlConn);

                tts.ExecuteReaderTable(sqlCmd, out resultsTable);
                mostRecentSqlQuery = sqlCmd;  // for debugging

                if (resultsTable.Rows.Count > 0)
                {
                    AddSectionTitleToReport("Page Summaries Grouped By Name");
                    System.Windows.Media.Typeface regFont = new System.Windows.Media.Typeface("Arial");
                    FlowDocument fd = TSL_ReportGenerator.CreateXamlTableFromDataTable("", resultsTable, regFont, 10, 32);
                    rtbResults.Document.Blocks.Add(fd.Blocks.FirstBlock);
                    rtbResults.Document.Blocks.Add(TSL_ReportGenerator.AddSeparatorLineToReport().Blocks.FirstBlock);
                    rtbResults.UpdateLayout();
                }
            }
        }



        string BuildRunDataWithChartTableForReport(ref DataTable _table, string tableType)
        {
            //Build the report from the XAML template
            StringBuilder reportString = new StringBuilder();
            // Template paths are relative, so they are resolved against the process's current
            // directory.
            tsslMessage.Content = string.Format("Building {0} Results Table",tableType);

            // get the report template
            using (StreamReader reader = new StreamReader("Templates\\ChartTablePassHeader.xaml"))
            {
                reportString.Append(reader.ReadToEnd());
                // The header template's {{TableType}} marker receives the table name.
                reportString.Replace("{{TableType}}", tableType);
            }

            string passDarkRow;
            using (StreamReader reader = new StreamReader("Templates\\ChartTablePassDarkRow.xaml"))
            {
                passDarkRow = reader.ReadToEnd();
            }

            string passLightRow;
            using (StreamReader reader = new StreamReader("Templates\\ChartTablePassLightRow.xaml"))
            {
                passLightRow = reader.ReadToEnd();
            }

            // The color index is a shared field reset for each table, so row colors always start
            // from the first plot color.
            currentPlotColor = 0;
            // cycle through the data in the datasource
            for (int i = 0; i < _table.Rows.Count; i++)
            {
                // apply the template to the datasource
                StringBuilder rowString = new StringBuilder();
                // Even rows (0, 2, ...) get the dark row template and odd rows the light one.
                if ((i % 2) == 0)
                    rowString.Append(passDarkRow);
                else
                    rowString.Append(passLightRow);

                // Colors cycle by modulo: with 4 plot colors, rows 0 to 5 use colors 0, 1, 2, 3,
                // 0, 1. Rebuilding the color from its ARGB value makes Name give its hex ARGB
                // text, for example ff0000ff for opaque blue.
                rowString.Replace("{{CellColor}}", System.Drawing.Color.FromArgb(plotColors[currentPlotColor % plotColors.Count].ToArgb()).Name.ToString());
                currentPlotColor++;

                for (int k = 0; k < _table.Columns.Count; k++)
                {
                    // This chart template numbers placeholders from 1, so a 3-column table fills
                    // {{1}}, {{2}} and {{3}} from columns 0, 1 and 2.
                    rowString.Replace("{{" + (k + 1).ToString() + "}}", _table.Rows[i][k].ToString());
                }

                // concatenate the string
                reportString.Append(rowString.ToString());                
            }
            // The closing tags match a Table and TableRowGroup that the header template is
            // expected to open.
            reportString.Append("</TableRowGroup></Table>");

            // Any placeholder left unfilled, for example when the template has more slots than the
            // table has columns, becomes a fixed marker.
            return (CleanUpExtraContextsInReportString(reportString.ToString()));
        }

        string BuildRunDataWithoutChartTableForReport(ref DataTable _table, string tableType)
        {
            //Build the report from the XAML template
            StringBuilder reportString = new StringBuilder();
            tsslMessage.Content = string.Format("Building {0} Results Table",tableType);

            // get the report template
            using (StreamReader reader = new StreamReader("Templates\\TablePassHeader.xaml"))
            {
                reportString.Append(reader.ReadToEnd());
                reportString.Replace("{{TableType}}", tableType);
            }

            string passDarkRow;
            using (StreamReader reader = new StreamReader("Templates\\TablePassDarkRow.xaml"))
            {
                passDarkRow = reader.ReadToEnd();
            }

            string passLightRow;
            using (StreamReader reader = new StreamReader("Templates\\TablePassLightRow.xaml"))
            {
                passLightRow = reader.ReadToEnd();
            }

            // The color index is reset here too, but this table variant never reads it.
            currentPlotColor = 0;
            // cycle through the data in the datasource
            for (int i = 0; i < _table.Rows.Count; i++)
            {
                // apply the template to the datasource
                StringBuilder rowString = new StringBuilder();
                if ((i % 2) == 0)
                    rowString.Append(passDarkRow);
                else
                    rowString.Append(passLightRow);

                for (int k = 0; k < _table.Columns.Count; k++)
                {
                    // Unlike the chart version, these templates are numbered from 0, so column k
                    // fills {{k}}.
                    rowString.Replace("{{" + k.ToString() + "}}", _table.Rows[i][k].ToString());
                }

                // concatenate the string
                reportString.Append(rowString.ToString());
            }
            reportString.Append("</TableRowGroup></Table>");

            return (CleanUpExtraContextsInReportString(reportString.ToString()));
        }

        string CleanUpExtraContextsInReportString(string reportText)
        {
            // The lazy pattern matches from "{{" to the first "}}" on one line, so "{{5}}" or
            // "{{Total}}" each become "[[RegexReplaced]]" while the text around them is kept.
            string placeholderPattern = @"\{\{.+?}}";
            string marker = "[[RegexReplaced]]";
            Regex placeholderRegex = new Regex(placeholderPattern);

            return (placeholderRegex.Replace(reportText, marker));
        }



        private TimeSpan BuildReportCharts()
        {
            DateTime startTimeForThisRun = System.DateTime.Now;

            // The shared grouping list is cleared so no indices left over from a previous report
            // remain.
            listOfSeriesToGroup.Clear();
            

            int seriesCounter = 0;
            // chartObjects[0] is read before the loop, so an empty list throws here.
            string currentName = chartObjects[seriesCounter].name;
            string prevName = currentName;

            // Runs of adjacent chart objects with the same name are merged into one chart. For
            // names A, A, B, indices 0 and 1 are grouped, index 2 triggers the chart for A and
            // starts a new group [2], and B is drawn after the loop. The same name appearing again
            // later, not adjacent, produces a separate chart.
            do
            {
                if (currentName == chartObjects[seriesCounter].name)
                {
                    listOfSeriesToGroup.Add(seriesCounter);
                }
                else
                {
                    // prevName takes the name of the group just finished before currentName moves
                    // on to the new one.
                    prevName = currentName;
                    // Each chart's build time is recorded with its name through
                    // AddDebugTimingInfo.
                    AddDebugTimingInfo(BuildNewChart(listOfSeriesToGroup, prevName, true), " -- BuildNewChart " + prevName);
                    currentName = chartObjects[seriesCounter].name;
                    listOfSeriesToGroup.Clear();
                    listOfSeriesToGroup.Add(seriesCounter);
                }
                seriesCounter++;
            }
            while (seriesCounter < chartObjects.Count);

            // since the last iteration won't perform the group/draw call as there is no 'next record' to trigger the group/draw call
            // we need to do it now to add the last chart.
            prevName = currentName;
            // The loop only draws a group when the name changes, so the final group is drawn here.
            AddDebugTimingInfo(BuildNewChart(listOfSeriesToGroup, prevName, true), " -- BuildNewChart " + prevName);

            // The total time spent building every chart is returned.
            return (System.DateTime.Now - startTimeForThisRun);
        }

    }
}
