using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using NorvoTro.SqlTools; //TalkToSql
using System.Drawing;

namespace ReportingEngine
{
    /// <summary>
    /// This object class contains all the data necessary to plot chart values, given a valid instance ID.
    /// </summary>
    public class TSL_ChartingDataSeries
    {
        //
        // Properties
        //
        public string name { get; set; }
        public string fullCounterName { get;  set; }
        public string categoryName { get; set; }
        public string counterName { get; set; }
        public string instanceName { get; set; }
        public Color lineColor { get; set; }
        public int lineWidth { get; set; }
        public int fixedScale { get; set; }
        /// <summary>
        /// Not set by the reporting engine; the program sets it to a ChartObjectScale value.
        /// </summary>
        public int chartObjectScale { get; set; }
        public chartSeriesDataType seriesDataType { get; set; }

        /// <summary>
        /// Not filled by the string/int constructor, which ignores its arguments.
        /// </summary>
        public int runId { get; set; }
        public int instanceId { get; set; }
        public string machineName { get; set; }
        public int intervalSpan { get; set; }
        //
        // Computed Values
        //
        public decimal minValue { get; set; }
        public decimal averageValue { get; set; }
        public decimal maxValue { get; set; }
        public decimal stdDev { get; set; }
        public decimal meanValue { get; set; }
        public decimal ninetyPct { get; set; }
        public decimal ninetyFivePct { get; set; }
        public decimal fivePct { get; set; }
        public DataTable testIntervalValues { get; set; }
        //
        // Methods
        //
        public TSL_ChartingDataSeries() { }
        /// <summary>
        /// TSL_ChartingDataSeries Constructor.
        /// The arguments are currently not stored.
        /// </summary>
        /// <param name="runId">ID of the result set from the current Load Test being executed.
        /// </param>
        /// <param name="instanceId">Instance ID of the Performance Monitor counter.
        /// It is possible for multiple instances of the same perfmon counter to exist if multiple machines are being monitored.
        /// More than one instance of a given perfmon counter can also be associated with a single machine if multiple versions of a process are running (such as multiple instances of the same ASPNET process)
        /// </param>
        public TSL_ChartingDataSeries(String runId, Int32 instanceId)
        {
        }
        /// <summary>
        /// Scaling of the test interval values; currently performs no work.
        /// </summary>
        public void buildScaledValues()
        {
        }

        /// <summary>
        /// Returns the scale factor of a set of data via the order of magnitude of the input value (this is the max value of a range of values).
        /// </summary>
        /// <param name="maxValue">Double - the maximum value in the data series to be evaluated.</param>
        /// <returns>order of magnitude of input value</returns>
        public static Double GetScale(Double maxValue)
        {
            // Gives the next power of ten above the value's magnitude: 347 gives 1000, 1000 gives
            // 10000, 0.05 gives 0.1. Zero gives Log10 of 0 as negative infinity and a result of 0.
            return (Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(maxValue)) + 1)));
        }
        /// <summary>
        /// Shallow copy - allows copies of objects that have no base references to be constructed.
        /// </summary>
        /// <returns>A memberwise copy of this instance.</returns>
        public TSL_ChartingDataSeries ShallowCopy()
        {
            // Reference members such as the DataTables are shared with the copy, so changing their
            // rows affects both.
            return (TSL_ChartingDataSeries)this.MemberwiseClone();
        }
        /// <summary>
        /// Returns a List of Doubles containing the set of data points for charting.
        /// </summary>
        /// <returns>The data point values.</returns>
        public List<Double> GetTestIntervalValuesForCharting()
        {
            List<Double> retList = new List<Double>();
            // testIntervalValues must be set first, or this throws NullReferenceException.
            for (Int32 x = 0; x < testIntervalValues.Rows.Count; x++)
            {
                // Column 0 must hold a boxed float; unboxing a double or decimal cell throws
                // InvalidCastException.
                retList.Add((Double)(float)testIntervalValues.Rows[x][0]);
            }
            return retList;
        }
        /// <summary>
        /// Returns a list of Int32 containing the set of data keys for charting.
        /// </summary>
        /// <returns>The data point keys.</returns>
        public List<Int32> GetTestIntervalKeysForCharting()
        {
            List<Int32> retList = new List<Int32>();
            for (Int32 x = 0; x < testIntervalValues.Rows.Count; x++)
            {
                // Column 1 must hold a boxed Int32; this gives the key for the value at the same
                // row index.
                retList.Add((int)testIntervalValues.Rows[x][1]);
            }
            return retList;
        }
        public TimeSpan timeToRetrieveIntervalValues { get; set; }
        public string lineType { get; set; }
        public int startingOffset { get; set; }
        public int endingOffset { get; set; }
        public int numberOfDataPointsUsed { get; set; }
        public DataTable scaledTestIntervalValues { get; set; }
    }
}
