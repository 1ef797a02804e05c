/*
 * Checks how TSL_Report_DataSets reads a charting-objects XML file and how TSL_ChartingDataSeries
 * exposes and copies its samples. The XML tests write a text to a fresh temporary file, pass its
 * path to ReadChartingObjectsConfigFile and then inspect plotColors, errorString and
 * DataSetCollectionForCharting. The series tests build a small DataTable or series by hand. Each
 * test makes its own objects and file, so no state passes between them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using ReportingEngine;
using Xunit;

namespace IxbeRia.Tests
{
    public class ChartingDataTests
    {
        /// <summary>
        /// The sample holds cases the reader must handle: XML comments between elements, a category
        /// padded with spaces, a disabled series and a disabled chart, a lowercase data type, a rig
        /// chart naming machines through __RIG, which only DefaultAliasSet defines, and a combo
        /// set.
        /// </summary>
        private const string ChartingObjects = @"<ChartingObjects>
  <PlotColors><!-- colours --><PlotColor color=""Blue"" /><PlotColor color=""#102030"" /></PlotColors>
  <DefaultAliasSet><!-- rig --><Alias name=""__RIG"" machineList=""'AGENT1','AGENT2'"" /></DefaultAliasSet>
  <OtherAliasSet><Alias name=""__OTHER"" machineList=""'AGENT3'"" /></OtherAliasSet>
  <KeyMetricsCounters>
    <Chart name=""CPU"" enabled=""True"">
      <Series enabled=""true"" category="" Processor "" counter=""% Processor Time"" instance=""_Total"" machineName=""WEB1"" fixedscale=""100"" lineWidth=""2"" lineColor=""Red"" chartSeriesDataType=""TestCase"" />
      <Series enabled=""false"" category=""Memory"" />
      <Series enabled=""true"" chartSeriesDataType=""testcase"" />
    </Chart>
    <Chart name=""Disk"" enabled=""false""><Series enabled=""true"" /></Chart>
  </KeyMetricsCounters>
  <SutCounters><Chart name=""Web"" enabled=""true""><Series enabled=""true"" chartSeriesDataType=""Page"" /></Chart></SutCounters>
  <TestRigCounters><!-- rig --><Chart name=""Rig"" enabled=""true"" machineList=""__RIG""><Series enabled=""true"" chartSeriesDataType=""Error"" /></Chart></TestRigCounters>
  <ComboChartSets><!-- combo --><Set name=""Combo"" enabled=""true""><!-- series --><Series enabled=""true"" /></Set></ComboChartSets>
</ChartingObjects>";

        private static string Write(string text)
        {
            // A new GUID in each name gives every call its own file, so tests running in parallel
            // do not share one.
            string file = Path.Combine(Path.GetTempPath(), "chartobjects-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void ReadChartingObjectsConfigFileReadsColoursAndEnabledCharts()
        {
            TSL_Report_DataSets sets = new TSL_Report_DataSets();
            // Called without a set name, the reader still resolves __RIG, so aliases come from
            // DefaultAliasSet.
            sets.ReadChartingObjectsConfigFile(Write(ChartingObjects));

            Assert.Null(sets.errorString);
            // Named colours and #RRGGBB text are both accepted; comparing ToArgb values sidesteps
            // Color equality, which also weighs whether a colour was created by name.
            Assert.Equal(new[] { Color.Blue.ToArgb(), Color.FromArgb(0x10, 0x20, 0x30).ToArgb() }, sets.plotColors.ConvertAll(c => c.ToArgb()));
            // Key metrics, then SUT, then test rig charts; disabled charts and series and the combo sets add nothing.
            Assert.Equal(3, sets.DataSetCollectionForCharting.Count);
            List<TSL_ChartingDataSeries> cpu = sets.DataSetCollectionForCharting[0].SingleChartDataCollection;
            // Two, not three: the series with enabled false is dropped, while the third is kept
            // although its data type is lowercase.
            Assert.Equal(2, cpu.Count);
            // The padded category comes back trimmed, and the boxed 100 and 2 must equal the boxed
            // fixedScale and lineWidth, so those fields hold ints.
            Assert.Equal(new object[] { "Processor", "% Processor Time", "_Total", "WEB1", 100, 2, Color.Red, chartSeriesDataType.TestCase },
                new object[] { cpu[0].categoryName, cpu[0].counterName, cpu[0].instanceName, cpu[0].machineName, cpu[0].fixedScale, cpu[0].lineWidth, cpu[0].lineColor, cpu[0].seriesDataType });
            // Absent attributes give empty names, -1 and Perfmon; the data type is matched case-sensitively.
            Assert.Equal(new object[] { "", "", "", "", -1, -1, Color.Empty, chartSeriesDataType.Perfmon },
                new object[] { cpu[1].categoryName, cpu[1].counterName, cpu[1].instanceName, cpu[1].machineName, cpu[1].fixedScale, cpu[1].lineWidth, cpu[1].lineColor, cpu[1].seriesDataType });
            Assert.Equal(chartSeriesDataType.Page, sets.DataSetCollectionForCharting[1].SingleChartDataCollection[0].seriesDataType);
            Assert.Equal(chartSeriesDataType.Error, sets.DataSetCollectionForCharting[2].SingleChartDataCollection[0].seriesDataType);
        }

        [Fact]
        public void ReadChartingObjectsConfigFileLooksAliasesUpInTheChosenSetOnly()
        {
            // __RIG is not in OtherAliasSet, so choosing that set makes the KeyNotFoundException
            // escape the call instead of landing in errorString, as the XML error does.
            Assert.Throws<KeyNotFoundException>(() => new TSL_Report_DataSets().ReadChartingObjectsConfigFile(Write(ChartingObjects), "OtherAliasSet"));
        }

        [Fact]
        public void ReadChartingObjectsConfigFileSetsErrorStringForMalformedXml()
        {
            TSL_Report_DataSets sets = new TSL_Report_DataSets();
            sets.ReadChartingObjectsConfigFile(Write("<ChartingObjects><PlotColors><PlotColor color=\"Blue\" /></ChartingObjects>"));

            Assert.Contains("XmlException", sets.errorString);
            // Nothing from the broken file is kept, not even the colour that comes before the
            // error.
            Assert.Empty(sets.plotColors);
            Assert.Empty(sets.DataSetCollectionForCharting);
        }

        [Fact]
        public void IntervalValuesAndKeysComeFromTheFirstTwoColumns()
        {
            // Values come from column 0 and keys from column 1 by position, whatever the columns
            // are named.
            DataTable samples = new DataTable();
            samples.Columns.Add("ComputedValue", typeof(float));
            samples.Columns.Add("Test Time", typeof(int));
            samples.Rows.Add(1.5f, 0);
            samples.Rows.Add(2.25f, 5);
            TSL_ChartingDataSeries series = new TSL_ChartingDataSeries { testIntervalValues = samples };

            Assert.Equal(new List<double> { 1.5, 2.25 }, series.GetTestIntervalValuesForCharting());
            Assert.Equal(new List<int> { 0, 5 }, series.GetTestIntervalKeysForCharting());
        }

        [Fact]
        public void ShallowCopiesShareTheirValuesAndAddSeriesKeepsTheSeriesItself()
        {
            TSL_ChartingDataSeries series = new TSL_ChartingDataSeries { name = "CPU", testIntervalValues = new DataTable() };
            // Renaming the copy leaves the original's name alone, while both still point at the
            // same DataTable.
            TSL_ChartingDataSeries copy = series.ShallowCopy();
            copy.name = "Memory";
            TSL_ChartingDataSingleChart chart = new TSL_ChartingDataSingleChart();
            // AddSeries takes the series by ref, and the chart then holds that very instance.
            chart.AddSeries(ref series);

            Assert.Equal("CPU", series.name);
            Assert.Same(series.testIntervalValues, copy.testIntervalValues);
            Assert.Same(series, Assert.Single(chart.SingleChartDataCollection));
        }

        [Theory]
        [InlineData(347, 1000)]
        [InlineData(-347, 1000)]
        [InlineData(0, 0)]
        public void GetScaleGivesThePowerOfTenAboveTheValue(double maxValue, double scale)
        {
            // 347 lies between 100 and 1000, so its scale is 1000; -347 gives the same through its
            // magnitude, and 0 gives 0.
            Assert.Equal(scale, TSL_ChartingDataSeries.GetScale(maxValue), 12);
        }
    }
}
