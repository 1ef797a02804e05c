using System;
using System.Windows.Forms.DataVisualization.Charting;

namespace IxbeRia
{
    /// <summary>
    /// Adds to a chart a histogram of one series' values: a column per interval of
    /// SegmentIntervalWidth, counting the values that fall in it.
    /// </summary>
    public class HistogramChartHelper
    {
        public bool ShowPercentOnSecondaryYAxis;
        public double SegmentIntervalWidth = 1;

        public void CreateHistogram(Chart chartControl, string dataSeriesName, string histogramSeriesName)
        {
            Series dataSeries = chartControl.Series[dataSeriesName];

            double minValue = double.MaxValue;
            double maxValue = double.MinValue;
            foreach (DataPoint point in dataSeries.Points)
            {
                minValue = Math.Min(minValue, point.YValues[0]);
                maxValue = Math.Max(maxValue, point.YValues[0]);
            }

            // Intervals start at the smallest value: with values 3 to 7 and a width of 2 they are
            // 3-5, 5-7 and 7-9.
            int[] counts = new int[(int)Math.Floor((maxValue - minValue) / SegmentIntervalWidth) + 1];
            foreach (DataPoint point in dataSeries.Points)
            {
                counts[(int)Math.Floor((point.YValues[0] - minValue) / SegmentIntervalWidth)]++;
            }

            // The histogram gets a chart area of its own, so it can stand beside a data series of any type.
            string chartArea = chartControl.ChartAreas.Add(histogramSeriesName).Name;
            Series histogramSeries = new Series(histogramSeriesName);
            histogramSeries.ChartType = SeriesChartType.Column;
            histogramSeries.ChartArea = chartArea;
            histogramSeries["PointWidth"] = "1";
            chartControl.Series.Add(histogramSeries);

            Series percentSeries = new Series(histogramSeriesName + " %");
            percentSeries.ChartType = SeriesChartType.Line;
            percentSeries.ChartArea = chartArea;
            percentSeries.YAxisType = AxisType.Secondary;
            if (ShowPercentOnSecondaryYAxis)
                chartControl.Series.Add(percentSeries);

            for (int i = 0; i < counts.Length; i++)
            {
                double intervalStart = minValue + i * SegmentIntervalWidth;
                histogramSeries.Points.AddXY(intervalStart, counts[i]);
                percentSeries.Points.AddXY(intervalStart, 100.0 * counts[i] / dataSeries.Points.Count);
            }
        }
    }
}
