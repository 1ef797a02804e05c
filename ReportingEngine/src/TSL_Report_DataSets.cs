/*
 * Reads an XML chart configuration file into this instance's lists: plot colors, and charts that
 * each hold one series per enabled child node. ReadChartingObjectsConfigFile reads plot colors
 * first, then the selected machine alias set, then the chart groups. AddChart turns each enabled
 * chart node into a TSL_ChartingDataSingleChart, and AddSeriesItem turns each enabled child into a
 * TSL_ChartingDataSeries. The lists are filled in the constructor and only appended to, so reading
 * a second file adds to what is already there. Only an XmlException is caught; it is recorded in
 * errorString, and the elapsed time is returned either way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.ComponentModel;
using System.Linq;
using System.Drawing;

using NorvoTro.SqlTools;

namespace ReportingEngine
{
    /// <summary>
    /// Holds the chart and table definitions built from a configuration file;
    /// DataSetCollectionForTables and plotColors start empty and are not filled by the chart
    /// groups.
    /// </summary>
    public class TSL_Report_DataSets
    {
        #region Properties
        public List<TSL_ChartingDataSingleChart> DataSetCollectionForCharting { get; set; } //List of TSL_ChartingDataSets - this is the set of charts to be constructed in the report.
        public List<TSL_ChartingDataSeries> DataSetCollectionForTables { get; set; } //List of TSL_ChartingDataSeries - this is the set of data series used for tables in the report.
        public List<Color> plotColors { get; set; } //List of colors used for plotting the chart lines.
        /// <summary>
        /// Set only when the configuration file raised an XmlException; it holds the full exception
        /// text and stays null after a clean read.
        /// </summary>
        public string errorString { get; private set; }
        #endregion
        //Constructor - also instantiates lists of data objects.
        public TSL_Report_DataSets()
        {
            // The lists are created here so the reader can append without null checks.
            this.DataSetCollectionForCharting = new List<TSL_ChartingDataSingleChart>();
            this.DataSetCollectionForTables = new List<TSL_ChartingDataSeries>();
            this.plotColors = new List<Color>();
        }
        #region Methods
        /// <summary>
        /// Reads definitions of charts from an XML source.
        /// </summary>
        /// <param name="fileName">An XML document containing chart data set definitions. This parameter is required</param>
        /// <param name="machineAliasSet">An optional string parameter that defines which machine alias set should be used. This defaults to "DefaultAliasSet" if not specified.</param>
        /// <returns>The time taken to read the definitions.</returns>
        public TimeSpan ReadChartingObjectsConfigFile( string fileName, string machineAliasSet = "DefaultAliasSet")
        {
            // The timing covers loading and parsing, and is stopped after the catch, so a failed
            // parse still reports its elapsed time.
            Stopwatch timingStopwatch = new Stopwatch();
            timingStopwatch.Start();
            try
            {
                // Maps an alias name to its comma-separated machine list; Dictionary.Add throws
                // ArgumentException if the same alias name appears twice.
                Dictionary<string, string> aliasLookup = new Dictionary<string, string>();

                XmlDocument configFile = new XmlDocument();
                // Malformed XML raises XmlException here, which the handler below records in
                // errorString.
                configFile.Load(fileName);
                //
                //Extract plot colors
                //
                foreach (XmlNode plotColorNode in configFile.GetElementsByTagName("PlotColors"))
                {
                    // Nodes without attributes, such as comments, are skipped.
                    foreach (XmlNode plotColor in plotColorNode.ChildNodes)
                    {
                        if (plotColor.Attributes == null) continue;
                        // Colors are added in document order, and ColorConverter accepts names
                        // such as "Red" as well as hex forms such as "#FF0000".
                        Color lineColor = (Color)TypeDescriptor.GetConverter(typeof(Color)).ConvertFromString(plotColor.Attributes["color"].Value);
                        this.plotColors.Add(lineColor);
                    }
                }
                //
                //Extract machine alias definitions.
                //
                foreach (XmlNode aliasSet in configFile.GetElementsByTagName(machineAliasSet))
                {
                    // Aliases come from every element named after machineAliasSet, and each child
                    // with attributes must carry both name and machineList.
                    foreach (XmlNode alias in aliasSet.ChildNodes)
                    {
                        if (alias.Attributes != null) aliasLookup.Add(alias.Attributes["name"].Value, alias.Attributes["machineList"].Value);
                    }
                }
                //
                //Walk the chart list
                //
                foreach (XmlNode keyMetricCounters in configFile.GetElementsByTagName("KeyMetricsCounters"))
                {
                    foreach (XmlNode counter in keyMetricCounters.ChildNodes)
                    {
                        // The enabled test lowercases the value, so "True" and "TRUE" both enable
                        // a chart; other values skip it.
                        if (counter.Attributes != null && counter.Attributes["enabled"].Value.ToLower() == "true") this.DataSetCollectionForCharting.Add(AddChart(counter, "KeyMetricsCounters"));
                    }
                }
                foreach (XmlNode sutCounters in configFile.GetElementsByTagName("SutCounters"))
                {
                    foreach (XmlNode counter in sutCounters.ChildNodes)
                    {
                        if (counter.Attributes != null && counter.Attributes["enabled"].Value.ToLower() == "true") this.DataSetCollectionForCharting.Add(AddChart(counter, "SutCounters"));
                    }
                }
                //
                //Walk the Test Rig List
                //
                foreach (XmlNode testRigCounters in configFile.GetElementsByTagName("TestRigCounters"))
                {
                    foreach (XmlNode testRigCounter in testRigCounters.ChildNodes)
                    {
                        if (testRigCounter.Attributes != null && testRigCounter.Attributes["enabled"].Value.ToLower() == "true")
                        {
                            string aliasedMachineNameList;
                            // A machineList containing "__" is taken as an alias name and replaced
                            // by that alias's list. This works because the alias loop above runs
                            // before this one, and the alias must exist in the chosen set.
                            if (testRigCounter.Attributes["machineList"].Value.Contains("__"))
                            {
                                aliasedMachineNameList = aliasLookup[testRigCounter.Attributes["machineList"].Value];
                            }
                            else
                            {
                                aliasedMachineNameList = testRigCounter.Attributes["machineList"].Value;
                            }
                            // Test rig charts are added under the "KeyMetricsCounters" category, with
                            // the machines of their (aliased) list.
                            TSL_ChartingDataSingleChart rigChart = AddChart(testRigCounter, "KeyMetricsCounters");
                            // The list is split on commas and each name trimmed of spaces and
                            // single quotes, so "'web1', 'web2'" gives web1 and web2; an empty
                            // entry such as in "a,,b" is kept as "".
                            rigChart.machineList.AddRange(aliasedMachineNameList.Split(',').Select(m => m.Trim(' ', '\'')));
                            this.DataSetCollectionForCharting.Add(rigChart);
                        }
                    }
                }
                //
                //Walk the Combinations of Charts List
                //
                foreach (XmlNode comboChartSets in configFile.GetElementsByTagName("ComboChartSets"))
                {
                    foreach (XmlNode comboChartSet in comboChartSets.ChildNodes)
                    {
                        if (comboChartSet.Attributes != null && comboChartSet.Attributes["enabled"].Value.ToLower() == "true")
                        {
                            string chartName = comboChartSet.Attributes["name"].Value;
                            foreach (XmlNode singleMachineChart in comboChartSet.ChildNodes)
                            {
                                if (singleMachineChart.Attributes != null && singleMachineChart.Attributes["enabled"].Value.ToLower() == "true")
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (XmlException excep)
            {
                // Charts and colors added before the failure stay in the lists, so a partial
                // result can follow an error.
                errorString = excep.ToString();
            }
            timingStopwatch.Stop();
            return timingStopwatch.Elapsed;
        }

        /// <summary>
        /// Builds one chart of the given category with a series for each enabled child.
        /// </summary>
        private TSL_ChartingDataSingleChart AddChart(XmlNode xNode, string chartCategory)
        {
            // Only chartCategory and the series are set; title, axis labels, topQty and sortOrder
            // stay at their defaults.
            TSL_ChartingDataSingleChart retChart = new TSL_ChartingDataSingleChart();
            retChart.chartCategory = chartCategory;
            foreach (XmlNode machine in xNode.ChildNodes)
            {
                // Each child needs an enabled attribute with the same case-insensitive "true" test
                // as the chart itself.
                if (machine.Attributes != null && machine.Attributes["enabled"].Value.ToLower() == "true") retChart.SingleChartDataCollection.Add(AddSeriesItem(machine));
            }
            return retChart;
        }
        /// <summary>
        /// Builds one series from a node's attributes; attribute names are matched
        /// case-sensitively, so "fixedscale" must be lowercase.
        /// </summary>
        private TSL_ChartingDataSeries AddSeriesItem(XmlNode xNode)
        {
            TSL_ChartingDataSeries newSeriesItem = new TSL_ChartingDataSeries();
            if (xNode.Attributes["category"] == null)
            {
                // Missing text attributes become "", and values that are present are trimmed of
                // surrounding whitespace.
                newSeriesItem.categoryName = "";
            }
            else
            {
                newSeriesItem.categoryName = xNode.Attributes["category"].Value.Trim();
            }
            if (xNode.Attributes["counter"] == null)
            {
                newSeriesItem.counterName = "";
            }
            else
            {
                newSeriesItem.counterName = xNode.Attributes["counter"].Value.Trim();
            }
            if (xNode.Attributes["instance"] == null)
            {
                newSeriesItem.instanceName = "";
            }
            else
            {
                newSeriesItem.instanceName = xNode.Attributes["instance"].Value.Trim();
            }
            if (xNode.Attributes["machineName"] == null)
            {
                newSeriesItem.machineName = "";
            }
            else
            {
                newSeriesItem.machineName = xNode.Attributes["machineName"].Value.Trim();
            }
            if (xNode.Attributes["fixedscale"] == null)
            {
                // -1 marks a fixed scale that was not given; a present but non-numeric value
                // throws FormatException, which the reader does not catch.
                newSeriesItem.fixedScale = -1;
            }
            else
            {
                newSeriesItem.fixedScale = Convert.ToInt32(xNode.Attributes["fixedscale"].Value.ToString());
            }
            if (xNode.Attributes["lineWidth"] == null)
            {
                // As with fixedscale, -1 marks an absent line width.
                newSeriesItem.lineWidth = -1;
            }
            else
            {
                newSeriesItem.lineWidth = Convert.ToInt32(xNode.Attributes["lineWidth"].Value.ToString());
            }
            // Without a lineColor attribute the series keeps Color.Empty.
            if (xNode.Attributes["lineColor"] != null)
            {
                Color lineColor = (Color)TypeDescriptor.GetConverter(typeof(Color)).ConvertFromString(xNode.Attributes["lineColor"].Value);
                newSeriesItem.lineColor = lineColor;
            }
            if (xNode.Attributes["chartSeriesDataType"] == null)
            {
                // A series with no chartSeriesDataType attribute is treated as a perfmon counter.
                newSeriesItem.seriesDataType = chartSeriesDataType.Perfmon;
            }
            else
            {
                // Matching is case-sensitive after trimming, so "Page" selects Page, while "page"
                // or any unknown name falls to Perfmon.
                switch (xNode.Attributes["chartSeriesDataType"].Value.Trim())
                {
                    case "TestCase":
                        newSeriesItem.seriesDataType = chartSeriesDataType.TestCase;
                        break;
                    case "TransactionTimer":
                        newSeriesItem.seriesDataType = chartSeriesDataType.TransactionTimer;
                        break;
                    case "Page":
                        newSeriesItem.seriesDataType = chartSeriesDataType.Page;
                        break;
                    case "Error":
                        newSeriesItem.seriesDataType = chartSeriesDataType.Error;
                        break;
                    default:
                        newSeriesItem.seriesDataType = chartSeriesDataType.Perfmon;
                        break;
                }
            }
            return newSeriesItem;
        }
        #endregion
    }
}
