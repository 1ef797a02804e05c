using System;
using System.Collections.Generic;
namespace ReportingEngine
{
    /// <summary>
    /// This class contains all the necessary data to construct a set of TSL_Chart_Objects to represent the same data for multiple machines or instances within a single chart.
    /// </summary>
    public class TSL_ChartingDataSingleChart
    {
        #region Properties
        /// <summary>
        /// Series plotted together in this one chart, in the order added.
        /// </summary>
        public List<TSL_ChartingDataSeries> SingleChartDataCollection { get; set; }
        public List<string> machineList { get; set; }
        public string chartTemplate { get; set; }
        public string chartTitle { get; set; }
        public string y_axisLabel { get; set; }
        public string x_axisLabel { get; set; }
        public Int32 topQty { get; set; }
        public string sortOrder { get; set; }
        public string chartCategory { get; set; }
        #endregion
        #region "Constructors"
        /// <summary>
        /// Class Constructor
        /// </summary>
        public TSL_ChartingDataSingleChart()
        {
            this.SingleChartDataCollection = new List<TSL_ChartingDataSeries>();
            // Both constructors create the lists, so they are never null on a new instance.
            this.machineList = new List<string>();
        }
        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="title">A string specifying the chart title.</param>
        /// <param name="y_axis">A string specifying the y-axis label</param>
        /// <param name="x_axis">A string specifying the x-axis label</param>
        /// <param name="top">Number of items to return.</param>
        /// <param name="order">The sort order - varies with chart type.</param>
        public TSL_ChartingDataSingleChart(string title, string y_axis, string x_axis, int top, string order)
        {
            this.SingleChartDataCollection = new List<TSL_ChartingDataSeries>();
            this.machineList = new List<string>();
            chartTitle = title;
            y_axisLabel = y_axis;
            x_axisLabel = x_axis;
            topQty = top;
            sortOrder = order;
        }
        #endregion
        /// <summary>
        /// Adds a TSL_ChartingDataSeries object to an instance of TSL_ChartingDataSingleChart
        /// </summary>
        /// <param name="series">A TSL_ChartingDataSeries object</param>
        public void AddSeries(ref TSL_ChartingDataSeries series) {
            // The ref parameter is not reassigned, so the caller's variable is unchanged; the
            // chart holds the same object, not a copy.
            this.SingleChartDataCollection.Add(series);
        }
    }
}
