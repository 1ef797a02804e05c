using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace ReportGenerator
{
    /// <summary>
    /// Builds the blocks the report adds: separator lines, comment lines, section titles and tables.
    /// Each FlowDocument returned holds one block, which the caller moves into the report.
    /// </summary>
    public static class TSL_ReportGenerator
    {
        public static FlowDocument AddSeparatorLineToReport()
        {
            var doc = new FlowDocument();
            var separatorLine = new Paragraph();
            // An empty paragraph with only a bottom border draws a line across the page.
            separatorLine.BorderBrush = Brushes.Black;
            separatorLine.BorderThickness = (Thickness)new ThicknessConverter().ConvertFromString("0,0,0,1pt");
            separatorLine.Margin = new Thickness(0, 6, 0, 12);
            doc.Blocks.Add(separatorLine);
            return doc;
        }

        public static Paragraph AddCommentLineToReport(this string commentText, Color color, double fontSize = 12.0)
        {
            var commentLine = new Paragraph(new Run(commentText));
            commentLine.Foreground = new SolidColorBrush(color);
            commentLine.FontSize = fontSize;
            return commentLine;
        }

        public static Block AddSectionTitleToReport(this string titleText)
        {
            var titleLine = new Paragraph(new Run(titleText));
            // 21.33 is 16pt at 96 units per inch.
            titleLine.FontSize = 21.33D;
            titleLine.FontWeight = FontWeights.Bold;
            titleLine.Foreground = Brushes.DarkBlue;
            return titleLine;
        }

        /// <summary>
        /// With no widths given, every column takes an equal share of the page.
        /// </summary>
        public static FlowDocument CreateXamlTableFromDataTable(string tableTitle, DataTable dataTable, Typeface typeface, double fontSize, double topMarginForTable)
        {
            return CreateXamlTableFromDataTable(tableTitle, dataTable, null, typeface, fontSize, topMarginForTable, 0);
        }

        /// <summary>
        /// Widths cycle through columnWidths. A width of -1 takes what tableWidth leaves after the
        /// other widths of the list: {20, -1} in 350 gives columns of 20 and 330. An empty title
        /// adds no title row.
        /// </summary>
        public static FlowDocument CreateXamlTableFromDataTable(string tableTitle, DataTable dataTable, List<int> columnWidths, Typeface typeface, double fontSize, double topMarginForTable, double tableWidth)
        {
            var doc = new FlowDocument();
            var table = new Table();
            doc.Blocks.Add(table);

            var thicknessConverter = new ThicknessConverter();
            table.CellSpacing = 0;
            table.Background = Brushes.White;
            table.BorderBrush = Brushes.Black;
            table.Margin = new Thickness(0, topMarginForTable, 0, 0);
            table.FontFamily = typeface.FontFamily;
            table.FontStyle = typeface.Style;
            table.FontStretch = typeface.Stretch;

            // columns
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                var tableColumn = new TableColumn();
                if (columnWidths != null)
                {
                    int width = columnWidths[i % columnWidths.Count];
                    tableColumn.Width = new GridLength(width == -1 ? tableWidth - columnWidths.Where(w => w != -1).Sum() : width);
                }
                table.Columns.Add(tableColumn);
            }

            var rowGroup = new TableRowGroup();
            table.RowGroups.Add(rowGroup);

            // Title row across all columns
            if (tableTitle != "")
            {
                var titleRow = new TableRow();
                titleRow.Background = Brushes.LightBlue;
                titleRow.FontSize = fontSize + 2;
                titleRow.FontWeight = FontWeights.Bold;
                titleRow.Cells.Add(new TableCell(new Paragraph(new Run(tableTitle))) { ColumnSpan = dataTable.Columns.Count });
                rowGroup.Rows.Add(titleRow);
            }

            // Headers
            var headerRow = new TableRow();
            headerRow.FontSize = fontSize;
            headerRow.FontWeight = FontWeights.Bold;
            foreach (DataColumn dataColumn in dataTable.Columns)
            {
                headerRow.Cells.Add(NewCell(dataColumn.ColumnName, Brushes.Gainsboro, thicknessConverter));
            }
            rowGroup.Rows.Add(headerRow);

            // Rows, striped from the first data row on
            for (int j = 0; j < dataTable.Rows.Count; j++)
            {
                var currentRow = new TableRow();
                currentRow.FontSize = fontSize;
                currentRow.FontWeight = typeface.Weight;
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    currentRow.Cells.Add(NewCell(dataTable.Rows[j][i].ToString(), (j % 2 == 0) ? Brushes.Cyan : Brushes.White, thicknessConverter));
                }
                rowGroup.Rows.Add(currentRow);
            }

            return doc;
        }

        private static TableCell NewCell(string text, Brush background, ThicknessConverter thicknessConverter)
        {
            var cell = new TableCell(new Paragraph(new Run(text)));
            cell.BorderBrush = Brushes.Black;
            cell.Background = background;
            cell.BorderThickness = (Thickness)thicknessConverter.ConvertFromString("1pt");
            cell.Padding = new Thickness(2);
            return cell;
        }
    }
}
