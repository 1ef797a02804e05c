/*
 * Builds the Report tab and keeps the ribbon in step with the run list. The Add methods append an
 * underlined heading, blank lines, a bulleted timing list or a chart picture to rtbResults's
 * document, and ClearReportTab empties it. The Create methods each return a separate FlowDocument
 * holding one table built from a DataTable. UpdateActiveButtons sorts dgMainResults's highlighted
 * rows into none, one or many and calls UpdateStatusBarFlagIcons, which sets status-bar icon
 * opacity from the chosen run's flags and calls UpdateButtonsByRunContents. That method reads the
 * opacities back as flags, so icon opacity is the shared state, and each case then overrides some
 * of its choices.
 */
using System.Linq;

namespace IxbeRia
{
public partial class MainWindow : System.Windows.Window
{
    /// <summary>
    /// Appends one underlined paragraph at the end of the report. The CRLF pairs on both sides of
    /// the text put an empty line above and below it inside the same paragraph.
    /// </summary>
    private void AddQuickTextToReport(string textString)
    {
        System.Windows.Documents.FlowDocument document = rtbResults.Document;

        System.Windows.Documents.Run textRun = new System.Windows.Documents.Run();
        System.Windows.Media.FontFamilyValueSerializer fontConvert = new System.Windows.Media.FontFamilyValueSerializer();

        textRun.Text = "\r\n" + textString + "\r\n";

        System.Windows.Documents.Paragraph paragraph = new System.Windows.Documents.Paragraph();
        // WPF FontSize is in device-independent units of 1/96 inch, not in points.
        paragraph.FontSize = 14.66D;
        paragraph.TextDecorations = System.Windows.TextDecorations.Underline;
        paragraph.Inlines.Add(textRun);
        document.Blocks.Add(paragraph);
        // UpdateLayout runs the layout pass now, so the new block is measured and arranged before
        // the method returns rather than at the next render.
        rtbResults.UpdateLayout();
    }

    /// <summary>
    /// Appends one paragraph whose single run holds numberOfLines CRLF pairs; with 3 the run is
    /// three CRLF pairs in a row. With zero or a negative count the loop never runs, and an empty
    /// paragraph is still added.
    /// </summary>
    private void AddSeparatorLinesToReport(int numberOfLines)
    {
        System.Text.StringBuilder lineBreaks = new System.Text.StringBuilder();
        int i;
        for (i = 0; i < numberOfLines; i++)
        {
            lineBreaks.Append("\r\n");
        }

        System.Windows.Documents.FlowDocument document = rtbResults.Document;
        System.Windows.Documents.Run run = new System.Windows.Documents.Run();
        System.Windows.Media.FontFamilyValueSerializer fontConvert = new System.Windows.Media.FontFamilyValueSerializer();

        run.Text = lineBreaks.ToString();

        System.Windows.Documents.Paragraph paragraph = new System.Windows.Documents.Paragraph();
        // The larger font size makes each of these line breaks taller than a line of body text.
        paragraph.FontSize = 21.33D;
        paragraph.Inlines.Add(run);
        document.Blocks.Add(paragraph);
        rtbResults.UpdateLayout();
    }

    /// <summary>
    /// Turns the text gathered in debugTimingInfo into a bulleted List appended to the report, one
    /// item per line. UpdateActiveButtons clears debugTimingInfo on every selection change, so only
    /// timings gathered since then appear.
    /// </summary>
    private void AddDebugTimingInfoToReport()
    {
        // Create FlowDocument of program timings
        System.Windows.Documents.FlowDocument document = rtbResults.Document;
        System.Windows.Documents.List timingList = new System.Windows.Documents.List();
        timingList.MarkerOffset = 15D;
        timingList.MarkerStyle = System.Windows.TextMarkerStyle.Disc;
        string debugTimings = debugTimingInfo.ToString();
        // Only exact CRLF pairs split lines, and RemoveEmptyEntries drops blank lines, so
        // consecutive CRLFs add no empty bullets.
        foreach (string timingLine in debugTimings.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            var paragraph = new System.Windows.Documents.Paragraph();
            // The text up to and including the first colon is bold and the rest is plain: "Query:
            // 120 ms" gives bold "Query:" and plain " 120 ms". With no colon IndexOf returns -1,
            // so the bold part is Substring(0, 0), which is empty, and the whole line is plain.
            paragraph.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run(timingLine.Substring(0, timingLine.IndexOf(":") + 1))));
            paragraph.Inlines.Add(new System.Windows.Documents.Run(timingLine.Substring(timingLine.IndexOf(":") + 1)));
            var listItem = new System.Windows.Documents.ListItem(paragraph);
            timingList.ListItems.Add(listItem);
        }

        document.Blocks.Add(timingList);
        rtbResults.UpdateLayout();
    }

    /// <summary>
    /// Copies the WinForms chart into the report as a picture. The chart is saved to PNG in memory
    /// and reopened as a GDI+ Bitmap to stamp a 300 DPI resolution. It is then saved to PNG again
    /// with that resolution and loaded as a WPF BitmapImage, which goes into a new paragraph at the
    /// end of the document.
    /// </summary>
    private void AddCurrentChartToReport()
    {
        // WPF and WinForms Charts can't cooperate, so have to go through a bitmap
        // Initialize and cast MyWinformChart in the WPF UI as a Windows Forms chart
        System.Windows.Forms.DataVisualization.Charting.Chart winChart = this.FindName("MyWinformChart") as System.Windows.Forms.DataVisualization.Charting.Chart;

        using (var chartStream = new System.IO.MemoryStream())
        {
            winChart.SaveImage(chartStream, System.Windows.Forms.DataVisualization.Charting.ChartImageFormat.Png);
            // SaveImage leaves the stream positioned at its end, and the Bitmap constructor reads
            // from the current position, so the stream is rewound first. The same holds for
            // imageStream below.
            chartStream.Position = 0;
            // At this point it is retouch time 
            System.Drawing.Bitmap img = new System.Drawing.Bitmap(chartStream);

            // You need to specify the image resolution in DPI or the image looks extremely small 
            // when you insert it in the Word document 
            img.SetResolution(300f, 300f);
            using (var imageStream = new System.IO.MemoryStream())
            {
                img.Save(imageStream, System.Drawing.Imaging.ImageFormat.Png);
                imageStream.Position = 0;
                var bitmapSource = new System.Windows.Media.Imaging.BitmapImage();
                bitmapSource.BeginInit();
                // OnLoad decodes the whole stream inside EndInit. This is what lets imageStream be
                // disposed when the using block ends while the image keeps showing.
                bitmapSource.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapSource.StreamSource = imageStream;
                bitmapSource.EndInit();

                System.Windows.Controls.Image chartImage = new System.Windows.Controls.Image();
                chartImage.Source = bitmapSource;
                chartImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                chartImage.Stretch = System.Windows.Media.Stretch.None;
                // BitmapImage Width and Height are in 1/96-inch units, computed as pixels × 96 /
                // DPI, so the 300 DPI set above shrinks the shown size. A 1200-pixel-wide chart
                // becomes 1200 × 96 / 300 = 384 units wide, and Stretch None with these sizes
                // shows it at exactly that size.
                chartImage.Width = bitmapSource.Width;
                chartImage.Height = bitmapSource.Height;

                System.Windows.Documents.Paragraph paragraph = new System.Windows.Documents.Paragraph();
                paragraph.Inlines.Add(chartImage);

                System.Windows.Documents.FlowDocument document = rtbResults.Document;
                document.Blocks.Add(paragraph);
                rtbResults.UpdateLayout();
            }
            // The Bitmap is disposed while chartStream is still open, since GDI+ needs the stream
            // a Bitmap was built from for as long as the Bitmap lives.
            img.Dispose();
        }
    }

    /// <summary>
    /// Replacing the text of a range that spans the whole document removes everything the Add
    /// methods appended, tables and pictures included.
    /// </summary>
    private void ClearReportTab()
    {
        System.Windows.Documents.TextRange wholeDocument = new System.Windows.Documents.TextRange(rtbResults.Document.ContentStart, rtbResults.Document.ContentEnd);
        wholeDocument.Text = "";
    }

    private System.Windows.Documents.FlowDocument CreateXamlTableFromDataTable(string tableTitle, System.Data.DataTable dataTable)
    {
        // Ten widths of 75. Because the column loop cycles through the list with a modulo, every
        // column gets 75 however many columns there are.
        System.Collections.Generic.List<int> defaultColWidths = new System.Collections.Generic.List<int>(new int[] { 75, 75, 75, 75, 75, 75, 75, 75, 75, 75 });
        return CreateXamlTableFromDataTable(tableTitle, dataTable, defaultColWidths);
    }

    /// <summary>
    /// Builds a standalone FlowDocument, not attached to rtbResults, whose only block is a table.
    /// The table has a bold header row of column names, then one row per DataRow showing each
    /// value's ToString().
    /// </summary>
    private System.Windows.Documents.FlowDocument CreateXamlTableFromDataTable(string tableTitle, System.Data.DataTable dataTable, System.Collections.Generic.List<int> columnWidths)
    {
        int rowCounter = 0; // headers are row 0
        var doc = new System.Windows.Documents.FlowDocument();

        // create Table 
        var table = new System.Windows.Documents.Table();
        doc.Blocks.Add(table);

        var tc = new System.Windows.ThicknessConverter();
        table.CellSpacing = 0;
        table.Background = System.Windows.Media.Brushes.White;
        table.BorderBrush = System.Windows.Media.Brushes.Black;

        // columns  
        for (int i = 0, columnCount = dataTable.Columns.Count; i < columnCount; i++)
        {
            var column = new System.Windows.Documents.TableColumn();

            // Widths are reused in a cycle: with widths 50 and 100 and five columns, the columns
            // get 50, 100, 50, 100, 50. An empty columnWidths list makes i % 0 throw
            // DivideByZeroException as soon as the table has a column.
            int widthIndex = i % columnWidths.Count;
            column.Width = new System.Windows.GridLength(columnWidths[widthIndex]); // default is 75
            table.Columns.Add(column);
        }

        // Row Headers  
        { 
            // Row Groups  
            table.RowGroups.Add(new System.Windows.Documents.TableRowGroup());

            // Header    
            table.RowGroups[0].Rows.Add(new System.Windows.Documents.TableRow());
            // Rows[rowCounter++] takes the row just added and then advances, so rowCounter always
            // equals the number of rows already in the group.
            System.Windows.Documents.TableRow currentRow = table.RowGroups[0].Rows[rowCounter++];

            // Global Formatting for Header  
            currentRow.FontSize = 9.0;
            currentRow.FontWeight = System.Windows.FontWeights.Bold;

            // Headers  
            for (int i = 0, columnCount = dataTable.Columns.Count; i < columnCount; i++)
            {
                var currentCell = new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(dataTable.Columns[i].ColumnName)));
                currentCell.BorderBrush = System.Windows.Media.Brushes.Black;
                currentCell.Background = System.Windows.Media.Brushes.Gainsboro;
                // The converter turns "1pt" into device-independent units: 1 point is 96 / 72 ≈
                // 1.33 units on each side.
                currentCell.BorderThickness = (System.Windows.Thickness)tc.ConvertFromString("1pt");
                currentCell.Padding = new System.Windows.Thickness(2);
                currentRow.Cells.Add(currentCell);
            }
        }

        // Rows  
        for (int j = 0, rowCount = dataTable.Rows.Count; j < rowCount; j++)
        {
            // Row 
            table.RowGroups[0].Rows.Add(new System.Windows.Documents.TableRow());
            System.Windows.Documents.TableRow currentRow = table.RowGroups[0].Rows[rowCounter++];

            // Global Formatting for Row  
            currentRow.FontSize = 9.0;
            currentRow.FontWeight = System.Windows.FontWeights.Normal;

            // Cells  
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                var currentCell = new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(dataTable.Rows[j][i].ToString())));
                currentCell.BorderBrush = System.Windows.Media.Brushes.Black;
                // rowCounter has already moved past this row, so the first data row sees 2 and is
                // cyan and the second sees 3 and is white. The bands therefore start with cyan.
                currentCell.Background = (rowCounter % 2 == 0) ? System.Windows.Media.Brushes.Cyan : System.Windows.Media.Brushes.White;
                currentCell.BorderThickness = (System.Windows.Thickness)tc.ConvertFromString("1pt");
                currentCell.Padding = new System.Windows.Thickness(2);
                currentRow.Cells.Add(currentCell);
            }
        }

        return doc;
    }

    /// <summary>
    /// Builds the same table as CreateXamlTableFromDataTable with two differences. Borders are
    /// 0.0125 inch, which is 0.0125 × 96 = 1.2 units, and every data cell is white, with no
    /// banding.
    /// </summary>
    private System.Windows.Documents.FlowDocument CreateXamlDataTableFromDataTable(string tableTitle, System.Data.DataTable dataTable, System.Collections.Generic.List<int> columnWidths)
    {
        int rowCounter = 0; // headers are row 0
        var doc = new System.Windows.Documents.FlowDocument();

        // create Table 
        var table = new System.Windows.Documents.Table();
        doc.Blocks.Add(table);

        var tc = new System.Windows.ThicknessConverter();
        table.CellSpacing = 0;
        table.Background = System.Windows.Media.Brushes.White;
        table.BorderBrush = System.Windows.Media.Brushes.Black;

        // columns  
        for (int i = 0, columnCount = dataTable.Columns.Count; i < columnCount; i++)
        {
            var column = new System.Windows.Documents.TableColumn();

            int widthIndex = i % columnWidths.Count;
            column.Width = new System.Windows.GridLength(columnWidths[widthIndex]); // default is 75
            table.Columns.Add(column);
        }

        // Row Headers  
        { 
            // Row Groups  
            table.RowGroups.Add(new System.Windows.Documents.TableRowGroup());

            // Header    
            table.RowGroups[0].Rows.Add(new System.Windows.Documents.TableRow());
            System.Windows.Documents.TableRow currentRow = table.RowGroups[0].Rows[rowCounter++];

            // Global Formatting for Header  
            currentRow.FontSize = 9.0;
            currentRow.FontWeight = System.Windows.FontWeights.Bold;

            // Headers  
            for (int i = 0, columnCount = dataTable.Columns.Count; i < columnCount; i++)
            {
                var currentCell = new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(dataTable.Columns[i].ColumnName)));
                currentCell.BorderBrush = System.Windows.Media.Brushes.Black;
                currentCell.Background = System.Windows.Media.Brushes.Gainsboro;
                currentCell.BorderThickness = (System.Windows.Thickness)tc.ConvertFromString("0.0125in");
                currentCell.Padding = new System.Windows.Thickness(2);
                currentRow.Cells.Add(currentCell);
            }
        }

        // Rows  
        currentPlotColor = 0;
        for (int j = 0, rowCount = dataTable.Rows.Count; j < rowCount; j++)
        {
            // Row 
            table.RowGroups[0].Rows.Add(new System.Windows.Documents.TableRow());
            System.Windows.Documents.TableRow currentRow = table.RowGroups[0].Rows[rowCounter++];

            // Global Formatting for Row  
            currentRow.FontSize = 9.0;
            currentRow.FontWeight = System.Windows.FontWeights.Normal;

            // Cells  
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                var currentCell = new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(dataTable.Rows[j][i].ToString())));
                currentCell.BorderBrush = System.Windows.Media.Brushes.Black;
                currentCell.Background = System.Windows.Media.Brushes.White;
                currentCell.BorderThickness = (System.Windows.Thickness)tc.ConvertFromString("0.0125in");
                currentCell.Padding = new System.Windows.Thickness(2);
                currentRow.Cells.Add(currentCell);
            }
        }

        return doc;
    }

    /// <summary>
    /// Works like CreateXamlTableFromDataTable but adds a first column, 30 units wide and headed
    /// "Color", whose cell in each data row is filled with the next entry of plotColors.
    /// columnWidths sizes only the data columns: entry 0 goes to the first DataTable column, not to
    /// the color column.
    /// </summary>
    private System.Windows.Documents.FlowDocument CreateXamlChartTableFromDataTable(string tableTitle, System.Data.DataTable dataTable, System.Collections.Generic.List<int> columnWidths)
    {
        int rowCounter = 0; // headers are row 0
        var doc = new System.Windows.Documents.FlowDocument();

        // create Table 
        var table = new System.Windows.Documents.Table();
        doc.Blocks.Add(table);

        var tc = new System.Windows.ThicknessConverter();
        table.CellSpacing = 0;
        table.Background = System.Windows.Media.Brushes.White;
        table.BorderBrush = System.Windows.Media.Brushes.Black;

        // columns  
        // extra first column for color spots
        var colorColumn = new System.Windows.Documents.TableColumn();
        colorColumn.Width = new System.Windows.GridLength(30); 
        table.Columns.Add(colorColumn);
        
        for (int i = 0, columnCount = dataTable.Columns.Count; i < columnCount; i++)
        {
            var column = new System.Windows.Documents.TableColumn();

            int widthIndex = i % columnWidths.Count;
            column.Width = new System.Windows.GridLength(columnWidths[widthIndex]); // default is 75
            table.Columns.Add(column);
        }

        // Row Headers  
        { 
            // Row Groups  
            table.RowGroups.Add(new System.Windows.Documents.TableRowGroup());

            // Header    
            table.RowGroups[0].Rows.Add(new System.Windows.Documents.TableRow());
            System.Windows.Documents.TableRow currentRow = table.RowGroups[0].Rows[rowCounter++];

            // Global Formatting for Header  
            currentRow.FontSize = 9.0;
            currentRow.FontWeight = System.Windows.FontWeights.Bold;

            // Headers  
            {
                var currentCell = new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run("Color")));
                currentCell.BorderBrush = System.Windows.Media.Brushes.Black;
                currentCell.Background = System.Windows.Media.Brushes.Gainsboro;
                currentCell.BorderThickness = (System.Windows.Thickness)tc.ConvertFromString("1pt");
                currentCell.Padding = new System.Windows.Thickness(2);
                currentRow.Cells.Add(currentCell);
            }
            for (int i = 0, columnCount = dataTable.Columns.Count; i < columnCount; i++)
            {
                var currentCell = new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(dataTable.Columns[i].ColumnName)));
                currentCell.BorderBrush = System.Windows.Media.Brushes.Black;
                currentCell.Background = System.Windows.Media.Brushes.Gainsboro;
                currentCell.BorderThickness = (System.Windows.Thickness)tc.ConvertFromString("1pt");
                currentCell.Padding = new System.Windows.Thickness(2);
                currentRow.Cells.Add(currentCell);
            }
        }

        // Rows  
        currentPlotColor = 0;
        // currentPlotColor was just reset, so every table starts from the first plot color
        // whatever tables were built before. After the loop, currentPlotColor equals the number of
        // data rows.
        for (int j = 0, rowCount = dataTable.Rows.Count; j < rowCount; j++)
        {
            // Row 
            table.RowGroups[0].Rows.Add(new System.Windows.Documents.TableRow());
            System.Windows.Documents.TableRow currentRow = table.RowGroups[0].Rows[rowCounter++];

            // Global Formatting for Row  
            currentRow.FontSize = 9.0;
            currentRow.FontWeight = System.Windows.FontWeights.Normal;

            // Cells  
            {
                // The swatch cell holds an empty run; only its background carries information.
                var currentCell = new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run("")));
                currentCell.BorderBrush = System.Windows.Media.Brushes.Black;
                // Row j gets plotColors[j % plotColors.Count]: with three colors and five rows the
                // swatches are colors 0, 1, 2, 0, 1. The color's A, R, G and B go into a new WPF
                // brush. An empty plotColors list makes the modulo throw DivideByZeroException.
                currentCell.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(
                        plotColors[(currentPlotColor % plotColors.Count)].A,
                        plotColors[(currentPlotColor % plotColors.Count)].R,
                        plotColors[(currentPlotColor % plotColors.Count)].G,
                        plotColors[(currentPlotColor % plotColors.Count)].B
                    )
                );
                currentCell.BorderThickness = (System.Windows.Thickness)tc.ConvertFromString("1pt");
                currentCell.Padding = new System.Windows.Thickness(2);
                currentRow.Cells.Add(currentCell);
                currentPlotColor++;
            }
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                var currentCell = new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(dataTable.Rows[j][i].ToString())));
                currentCell.BorderBrush = System.Windows.Media.Brushes.Black;
                currentCell.Background = System.Windows.Media.Brushes.White;
                currentCell.BorderThickness = (System.Windows.Thickness)tc.ConvertFromString("1pt");
                currentCell.Padding = new System.Windows.Thickness(2);
                currentRow.Cells.Add(currentCell);
            }
        }

        return doc;
    }

    /// <summary>
    /// Copies the whole grid with its header row to the clipboard as text. It selects every cell,
    /// runs the grid's Copy command, then clears the selection; whatever the user had selected
    /// before is not restored.
    /// </summary>
    private void CopyRunResultsTableToClipboard()
    {
        dgRunResults.SelectAllCells();
        dgRunResults.ClipboardCopyMode = System.Windows.Controls.DataGridClipboardCopyMode.IncludeHeader;
        System.Windows.Input.ApplicationCommands.Copy.Execute(null, dgRunResults);
        dgRunResults.UnselectAllCells();
    }

    /// <summary>
    /// Same steps as CopyRunResultsTableToClipboard, applied to dgMainResults.
    /// </summary>
    private void CopyMainResultsTableToClipboard()
    {
        dgMainResults.SelectAllCells();
        dgMainResults.ClipboardCopyMode = System.Windows.Controls.DataGridClipboardCopyMode.IncludeHeader;
        System.Windows.Input.ApplicationCommands.Copy.Execute(null, dgMainResults);
        dgMainResults.UnselectAllCells();
    }

    /// <summary>
    /// Builds the scorecard table. It has five fixed columns of 50, 200, 130, 65 and 250 units and
    /// a title row showing tableTitle on light blue at size 16. A header row of column names
    /// follows, then one row per DataRow at size 12.
    /// </summary>
    private System.Windows.Documents.FlowDocument CreateScorecardXamlTableFromDataTable(string tableTitle, System.Data.DataTable dataTable)
    {
        int rowCounter = 0; // headers are row 0
        var doc = new System.Windows.Documents.FlowDocument();

        // create Table 
        var table = new System.Windows.Documents.Table();
        doc.Blocks.Add(table);

        var tc = new System.Windows.ThicknessConverter();
        table.CellSpacing = 0;
        table.Background = System.Windows.Media.Brushes.White;
        table.BorderBrush = System.Windows.Media.Brushes.Black;

        // columns  
        {
            var column = new System.Windows.Documents.TableColumn();
            column.Width = new System.Windows.GridLength(50); // default is 75
            table.Columns.Add(column);
        }
        {
            var column = new System.Windows.Documents.TableColumn();
            column.Width = new System.Windows.GridLength(200); // default is 75
            table.Columns.Add(column);
        }
        {
            var column = new System.Windows.Documents.TableColumn();
            column.Width = new System.Windows.GridLength(130); // default is 75
            table.Columns.Add(column);
        }
        {
            var column = new System.Windows.Documents.TableColumn();
            column.Width = new System.Windows.GridLength(65); // default is 75
            table.Columns.Add(column);
        }
        {
            var column = new System.Windows.Documents.TableColumn();
            column.Width = new System.Windows.GridLength(250); // default is 75
            table.Columns.Add(column);
        }

        // Row Groups
        { 
            table.RowGroups.Add(new System.Windows.Documents.TableRowGroup());

            // Report Header    
            table.RowGroups[0].Rows.Add(new System.Windows.Documents.TableRow());
            System.Windows.Documents.TableRow currentRow = table.RowGroups[0].Rows[rowCounter++];

            // Global Formatting for Header  
            currentRow.Background = System.Windows.Media.Brushes.LightBlue;
            currentRow.FontSize = 16.0;
            currentRow.FontWeight = System.Windows.FontWeights.Bold;
            currentRow.Cells.Add(new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(tableTitle))));
            currentRow.Cells[0].ColumnSpan = 6;
        }

        // Row Headers  
        { 
            // Header    
            table.RowGroups[0].Rows.Add(new System.Windows.Documents.TableRow());
            System.Windows.Documents.TableRow currentRow = table.RowGroups[0].Rows[rowCounter++];

            // Global Formatting for Header  
            currentRow.FontSize = 12.0;
            currentRow.FontWeight = System.Windows.FontWeights.Bold;

            // Headers  
            foreach (System.Data.DataColumn column in dataTable.Columns)
            {
                var currentCell = new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(column.ColumnName)));
                currentCell.BorderBrush = System.Windows.Media.Brushes.Black;
                currentCell.Background = System.Windows.Media.Brushes.Gainsboro;
                currentCell.BorderThickness = (System.Windows.Thickness)tc.ConvertFromString("1pt");
                currentCell.Padding = new System.Windows.Thickness(2);
                currentRow.Cells.Add(currentCell);
            }
        }

        // Rows  
        foreach (System.Data.DataRow dataRow in dataTable.Rows)
        { 
            // Row
            table.RowGroups[0].Rows.Add(new System.Windows.Documents.TableRow());
            System.Windows.Documents.TableRow currentRow = table.RowGroups[0].Rows[rowCounter++];
            
            // Global Formatting for Row  
            currentRow.FontSize = 12.0;
            currentRow.FontWeight = System.Windows.FontWeights.Normal;

            // Cells  
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                var currentCell = new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(dataRow[i].ToString())));
                currentCell.BorderBrush = System.Windows.Media.Brushes.Black;
                // Two rows, title and header, come before the data, so the first data row sees
                // rowCounter 3 and is white and the second sees 4 and is cyan. Unlike
                // CreateXamlTableFromDataTable, the banding here starts with white.
                currentCell.Background = (rowCounter % 2 == 0) ? System.Windows.Media.Brushes.Cyan : System.Windows.Media.Brushes.White;
                currentCell.BorderThickness = (System.Windows.Thickness)tc.ConvertFromString("1pt");
                currentCell.Padding = new System.Windows.Thickness(2);
                currentRow.Cells.Add(currentCell);
            }
        }

        return doc;
    }

    /// <summary>
    /// When clearAllFlags is true, dims all eight status-bar icons and returns -1. Otherwise it
    /// reads the run index from the highlighted row, lights each icon whose flag is set in that
    /// run's resultTypes, and returns the index. Either way it then calls
    /// UpdateButtonsByRunContents, which reads these opacities back.
    /// </summary>
    private int UpdateStatusBarFlagIcons(bool clearAllFlags)
    {
        int selectedRun = -1;
        if (clearAllFlags)
        {
            tsslTestAborted.Opacity = 0.3;
            tsslIsLocalRun.Opacity = 0.3;
            tsslHasPageResults.Opacity = 0.3;
            tsslHasTimingResults.Opacity = 0.3;
            tsslHasTransactionResults.Opacity = 0.3;
            tsslHasStepLoad.Opacity = 0.3;
            tsslHasAnalysisNotes.Opacity = 0.3;
            tsslLoadTestFailed.Opacity = 0.3;
        }
        else
        {
            // Read values from the first one selected which should equal the run index
            int selectedRowIndex = dgMainResults.SelectedIndex;
            // SelectedIndex is the first highlighted row, or -1 when none is. UpdateActiveButtons
            // calls this method with false only when exactly one row is highlighted, so Items is
            // indexed with a real row.
            var selectedRow = (System.Data.DataRowView)dgMainResults.Items[selectedRowIndex];
            // The first column of the highlighted row is parsed as the run index into
            // re.listOfRuns. If parsing fails, runIndex is 0, so run 0 is shown.
            int.TryParse(selectedRow[0].ToString(), out int runIndex);
            selectedRun = runIndex;

            // Each icon tests one bit of the flags enum on its own, so several icons can be lit at
            // once.
            tsslTestAborted.Opacity = re.listOfRuns[runIndex].resultTypes.HasFlag(ReportingEngine.ResultTypesStoredInLoadTest.TestAborted) ? 1.0 : 0.3;
            tsslIsLocalRun.Opacity = re.listOfRuns[runIndex].resultTypes.HasFlag(ReportingEngine.ResultTypesStoredInLoadTest.IsLocalRun) ? 1.0 : 0.3;
            tsslHasPageResults.Opacity = re.listOfRuns[runIndex].resultTypes.HasFlag(ReportingEngine.ResultTypesStoredInLoadTest.ContainsPages) ? 1.0 : 0.3;
            tsslHasTransactionResults.Opacity = re.listOfRuns[runIndex].resultTypes.HasFlag(ReportingEngine.ResultTypesStoredInLoadTest.ContainsTransactions) ? 1.0 : 0.3;
            tsslHasTimingResults.Opacity = re.listOfRuns[runIndex].resultTypes.HasFlag(ReportingEngine.ResultTypesStoredInLoadTest.ContainsDetailedTimingInfo) ? 1.0 : 0.3;
            tsslHasStepLoad.Opacity = re.listOfRuns[runIndex].resultTypes.HasFlag(ReportingEngine.ResultTypesStoredInLoadTest.ContainsStepLoad) ? 1.0 : 0.3;
            tsslHasAnalysisNotes.Opacity = re.listOfRuns[runIndex].resultTypes.HasFlag(ReportingEngine.ResultTypesStoredInLoadTest.ContainsAnalysisNotes) ? 1.0 : 0.3;
            tsslLoadTestFailed.Opacity = re.listOfRuns[runIndex].resultTypes.HasFlag(ReportingEngine.ResultTypesStoredInLoadTest.LoadTestParsingFailed) ? 1.0 : 0.3;
        }

        UpdateButtonsByRunContents();

        return selectedRun;
    }

    /// <summary>
    /// Buttons follow the current highlighting rather than being forced off.
    /// </summary>
    private int UpdateActiveButtons()
    {
        return UpdateActiveButtons(false);
    }
        
    private int UpdateActiveButtons(bool clearAllButtons)
    {
        // Timings gathered for a previous selection are dropped, so AddDebugTimingInfoToReport
        // shows only those gathered after this call.
        debugTimingInfo.Clear();

        int selectedRun = -1;
        RunListHighlighting numberOfRunsSelected = RunListHighlighting.NoRunsHighlighted;
        // clearAllButtons forces the no-run case even when rows are highlighted.
        if (dgMainResults.SelectedItems.Count == 0 || clearAllButtons)
        {
            numberOfRunsSelected = RunListHighlighting.NoRunsHighlighted;
        }
        else if (dgMainResults.SelectedItems.Count == 1)
        {
            numberOfRunsSelected = RunListHighlighting.SingleRunHighlighted;
        }
        else
        {
            numberOfRunsSelected = RunListHighlighting.MultipleRunsHighlighted;
        }
        // The counter tree is emptied in every case; only the single-run case fills it again
        // below.
        tvPerfmonCounters.Items.Clear(); 
        
        switch (numberOfRunsSelected)
        {
            case RunListHighlighting.NoRunsHighlighted:
                // Besides dimming the icons, this runs UpdateButtonsByRunContents with every flag
                // absent, which disables the content-driven buttons. btnShowAnalysisNotes is set
                // nowhere else in these methods.
                selectedRun = UpdateStatusBarFlagIcons(true);

                defaultReportName = "";
                btnSaveRunResults.IsEnabled = false;
                btnPerfmonCountsForRun.IsEnabled = false;
                btnShowRunResults.IsEnabled = false;
                btnShowLoadTest.IsEnabled = false;
                btnSaveLoadTestFile.IsEnabled = false;

                btnGetScorecard.IsEnabled = false;

                btnGenerateReport.IsEnabled = false;
                btnPrintReport.IsEnabled = false;
                btnSaveReport.IsEnabled = false;

                btnAddPerfmonIntervalTablesToReportTab.IsEnabled = false;
                btnAddPageIntervalTablesToReportTab.IsEnabled = false;
                btnAddTestIntervalTablesToReportTab.IsEnabled = false;
                btnAddTransIntervalTablesToReportTab.IsEnabled = false;
                btnHighlightedDay.IsEnabled = false;
                btnHighlightedRange.IsEnabled = false;

                tbComparisonPhrase.Text = "";
                btnGenPage.IsEnabled = false;
                btnGenTest.IsEnabled = false;
                btnGenTransaction.IsEnabled = false;
                btnGenPerfmon.IsEnabled = false;
                btnToggleUseIntervals.IsEnabled = false;
                btnToggleIncludeFailed.IsEnabled = false;
                btnToggleIncludeWarmup.IsEnabled = false;
                btnToggleCombineNames.IsEnabled = false;
                btnExportPerfCounters.IsEnabled = false;
                btnImportPerfCounters.IsEnabled = false;

                break;
            case RunListHighlighting.SingleRunHighlighted:
                // Runs before the assignments below, so the icons and content-driven buttons
                // already reflect this run when btnGenerateReport is set from its aborted flag.
                selectedRun = UpdateStatusBarFlagIcons(false);

                // The format string gets the run's LoadTestName as argument 0 and the run index as
                // argument 1.
                defaultReportName = string.Format(Msg__FILENAMEFORQUICKREPORT, re.listOfRuns[selectedRun].LoadTestName, selectedRun);
                btnPerfmonCountsForRun.IsEnabled = true;
                btnSaveRunResults.IsEnabled = true;
                btnShowRunResults.IsEnabled = true;
                btnShowLoadTest.IsEnabled = true;
                btnSaveLoadTestFile.IsEnabled = true;

                btnGetScorecard.IsEnabled = false;

                // A report is not built or saved for an aborted run, as UpdateButtonsByRunContents has it.
                btnGenerateReport.IsEnabled = !re.listOfRuns[selectedRun].resultTypes.HasFlag(ReportingEngine.ResultTypesStoredInLoadTest.TestAborted);
                btnPrintReport.IsEnabled = false;
                btnSaveReport.IsEnabled = btnGenerateReport.IsEnabled;

                btnHighlightedDay.IsEnabled = true;
                btnHighlightedRange.IsEnabled = false;

                tbComparisonPhrase.Text = re.listOfRuns[selectedRun].LoadTestName;
                btnGenPerfmon.IsEnabled = true;
                btnToggleIncludeFailed.IsEnabled = true;
                btnToggleIncludeWarmup.IsEnabled = true;
                btnToggleCombineNames.IsEnabled = true;
                btnExportPerfCounters.IsEnabled = true;
                btnImportPerfCounters.IsEnabled = true;
                // Refills the trees emptied above, for this run only.
                BuildInitialLoadTestTreeViewItems(selectedRun);
                BuildInitialComputerTreeViewItems(selectedRun);

                break;
            case RunListHighlighting.MultipleRunsHighlighted:
                // With several rows highlighted, no single run's flags are shown. The icons are
                // dimmed, the content-driven buttons are disabled, and -1 is returned.
                selectedRun = UpdateStatusBarFlagIcons(true);

                // selectedRuns supplies the lowest and highest run index for the file name. Min
                // and Max throw InvalidOperationException if it holds no values at this point.
                defaultReportName = string.Format(Msg__FILENAMEFORSCORECARDREPORT, selectedRuns.Min(), selectedRuns.Max());
                btnPerfmonCountsForRun.IsEnabled = false;
                btnSaveRunResults.IsEnabled = false;
                btnShowRunResults.IsEnabled = false;
                btnShowLoadTest.IsEnabled = false;
                btnSaveLoadTestFile.IsEnabled = false;

                // The scorecard is the one report offered only for several runs. The day and range
                // buttons split the same way: day for one run, range for several.
                btnGetScorecard.IsEnabled = true;

                btnGenerateReport.IsEnabled = false;
                btnPrintReport.IsEnabled = false;
                btnSaveReport.IsEnabled = false;

                btnAddPerfmonIntervalTablesToReportTab.IsEnabled = false;
                btnAddPageIntervalTablesToReportTab.IsEnabled = false;
                btnAddTestIntervalTablesToReportTab.IsEnabled = false;
                btnAddTransIntervalTablesToReportTab.IsEnabled = false;
                btnHighlightedDay.IsEnabled = false;
                btnHighlightedRange.IsEnabled = true;

                tbComparisonPhrase.Text = "";
                btnGenPage.IsEnabled = false;
                btnGenTest.IsEnabled = false;
                btnGenTransaction.IsEnabled = false;
                btnGenPerfmon.IsEnabled = false;
                btnToggleUseIntervals.IsEnabled = false;
                btnToggleIncludeFailed.IsEnabled = false;
                btnToggleIncludeWarmup.IsEnabled = false;
                btnToggleCombineNames.IsEnabled = false;
                btnExportPerfCounters.IsEnabled = false;
                btnImportPerfCounters.IsEnabled = false;

                break;
        }

        return selectedRun;
    }

    /// <summary>
    /// Enables buttons from what the run holds, reading the status-bar icons' opacity as its flags.
    /// It sees only what UpdateStatusBarFlagIcons last set.
    /// </summary>
    private void UpdateButtonsByRunContents()
    {
        // A flag counts as present only at an opacity of exactly 1. UpdateStatusBarFlagIcons sets
        // only 1.0 or 0.3, so no tolerance is needed.
        bool resultsHaveTransactionInfo = (tsslHasTransactionResults.Opacity == 1) ? true : false;
        bool resultsHavePageInfo = (tsslHasPageResults.Opacity == 1) ? true : false;
        bool resultsHaveTimingInfo = (tsslHasTimingResults.Opacity == 1) ? true : false;
        bool resultsHaveAnalysisNotes = (tsslHasAnalysisNotes.Opacity == 1) ? true : false;
        bool resultsAreFromAbortedTest = (tsslTestAborted.Opacity == 1) ? true : false;
        bool resultsHaveStepLoadData = (tsslHasStepLoad.Opacity == 1) ? true : false;

        btnGenTest.IsEnabled = resultsHaveTimingInfo;
        // Transaction and page tables need their own data plus detailed timing; the test table
        // needs timing alone. On bools, & gives the same result as && but does not short-circuit.
        btnGenTransaction.IsEnabled = resultsHaveTransactionInfo & resultsHaveTimingInfo;
        btnGenPage.IsEnabled = resultsHavePageInfo & resultsHaveTimingInfo;

        btnToggleUseIntervals.IsEnabled = resultsHaveStepLoadData;
        // Interval tables need step-load data on top of what the matching table needs. For
        // example, a run with pages and timing but no step load gets btnGenPage enabled and
        // btnAddPageIntervalTablesToReportTab disabled.
        btnAddTestIntervalTablesToReportTab.IsEnabled = resultsHaveTimingInfo & resultsHaveStepLoadData;
        btnAddTransIntervalTablesToReportTab.IsEnabled = resultsHaveTransactionInfo & resultsHaveTimingInfo & resultsHaveStepLoadData;
        btnAddPageIntervalTablesToReportTab.IsEnabled = resultsHavePageInfo & resultsHaveTimingInfo & resultsHaveStepLoadData;
        btnShowAnalysisNotes.IsEnabled = resultsHaveAnalysisNotes;

        // Perfmon interval tables need step-load data alone.
        btnAddPerfmonIntervalTablesToReportTab.IsEnabled = resultsHaveStepLoadData;

        // This only disables; the single-run case of UpdateActiveButtons keeps them disabled for an
        // aborted run.
        if (resultsAreFromAbortedTest)
        {
            btnGenerateReport.IsEnabled = false;
            btnSaveReport.IsEnabled = false;
        }
    }

    /// <summary>
    /// Reads Settings.Default directly rather than AppConfiguration. A change made on the
    /// Configuration tab therefore shows here only after SaveConfigValues has copied it back.
    /// </summary>
    private void UpdateTextEditorToolbarVisibility()
    {
        if (IxbeRia.Properties.Settings.Default.ShowTextBoxEditorToolbar)
        {
            rtbEditingToolBar.Visibility = System.Windows.Visibility.Visible;
            rtbEditingToolBar.Height = 30;
        }
        else
        {
            rtbEditingToolBar.Visibility = System.Windows.Visibility.Hidden;
            // Hidden still reserves layout space, so the height is set to 0 as well to close the
            // gap.
            rtbEditingToolBar.Height = 0;
        }
    }
}
}
