using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Forms.DataVisualization.Charting;

using IxbeRia;
using IxbeRia.Properties;
using ReportingEngine;

using System.Xml;

namespace IxbeRia
{
  public partial class MainWindow : Window
  {        
    public void GetAllScorecardComboCharts(bool bAddToReport)
    {

      plotColors.Clear();
      // read in the plotColors from the Main Settings file
      GetChartObjectColorsFromXmlFile();

      // Concatenate the selected runs into a comma-delimited string of run IDs
      string listOfRuns = "";
      for (int i = 0; i < selectedRuns.Count; i++)
      {
        if (i < (selectedRuns.Count - 1))
          listOfRuns += selectedRuns[i].ToString() + ",";
        else
          listOfRuns += selectedRuns[i].ToString();
      }

      try
      {

        XmlDocument doc = new XmlDocument();
        doc.Load(Settings.Default.ChartObjectFileName);

        // find the branch for each type of scorecard chart and get the name and chart type
        foreach (XmlNode node in doc.GetElementsByTagName("ScoreCardChartSets"))
        {
          // all the graph sets
          foreach (XmlNode subNode in node.ChildNodes)
          {
            // look at each set - if it is enabled then we can create graphs
            if (subNode.Attributes != null && subNode.Attributes["enabled"].Value.ToLower() == "true")
            {
              // load in a fresh chart template
              System.Windows.Forms.DataVisualization.Charting.Chart ch = FindName("MyWinformChart") as System.Windows.Forms.DataVisualization.Charting.Chart;
              LoadChartTemplate(ref ch, subNode.Attributes["template"].Value);
              // Give it a title
              ch.Titles[0].Text = subNode.Attributes["name"].Value;

              // Clear all the tables in the Chart Table Object because we are going to create a new chart
              ClearChartObjectList();

              // Loop through the children of this node - there we will see the xmlns="" information. (TimingChartValues, ScoreCardItem, TestConditionItem)
              foreach (XmlNode aNode in subNode.ChildNodes)
              {
                if (aNode.Attributes == null)
                  continue;
                if (aNode.Attributes["enabled"].Value.ToLower() == "true" && aNode.Attributes["type"].Value == "ScoreCardColumnCounter")
                {
                  AddScorecardCpuChartObjectsToTable(ref ch, aNode.Attributes["name"].Value, aNode.Attributes["color"].Value, aNode.Attributes["type"].Value,
                    aNode.Attributes["columnToPlot"].Value, listOfRuns, aNode.Attributes["machine"].Value);
                }
                else if (aNode.Attributes["enabled"].Value.ToLower() == "true" && aNode.Attributes["type"].Value == "ScoreCardLineCounter")
                {
                  AddScorecardThroughputChartObjectsToTable(ref ch, aNode.Attributes["name"].Value, aNode.Attributes["color"].Value, aNode.Attributes["type"].Value,
                    aNode.Attributes["columnToPlot"].Value, listOfRuns);

                  // check to see if we should add the goal line as well
                  if (aNode.Attributes["ShowGoal"].Value.ToLower() == "true")
                  {
                    bool higherIsBetter = (aNode.Attributes["HigherIsBetter"].Value.ToLower() == "true");
                    AddScorecardGoalObjectToChart(ref ch, aNode.Attributes["columnToPlot"].Value,
                      "SandyBrown", aNode.Attributes["Goal"].Value, higherIsBetter);
                  }
                }
                else if (aNode.Attributes["enabled"].Value.ToLower() == "true" && aNode.Attributes["type"].Value == "ScoreCardStackedColumnCounter")
                {
                  AddScorecardMemoryObjectsToTable(ref ch, aNode.Attributes["name"].Value, aNode.Attributes["color"].Value, aNode.Attributes["type"].Value,
                    listOfRuns, aNode.Attributes["machine"].Value);
                }
              }// end of loop through ScoreCardItems/TestConditionItems


              // no graphs to create here, this is a combo chart!!!
              if (bAddToReport)
                AddCurrentChartToReport();
            }
          }// end of loop through ChartSets
        }

        // Find the ScoreCardGraphSets and add custom stats to a graph
        foreach (XmlNode node in doc.GetElementsByTagName("ScoreCardGraphSets"))
        {
          // all the graph sets
          foreach (XmlNode subNode in node.ChildNodes)
          {
            // look at each set - if it is enabled then we can create graphs
            if (subNode.Attributes != null && subNode.Attributes["enabled"].Value.ToLower() == "true")
            {
              string[] machines = subNode.Attributes["machineList"].Value.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

              foreach (string machine in machines)
              {
                // load in a fresh chart template
                System.Windows.Forms.DataVisualization.Charting.Chart ch = FindName("MyWinformChart") as System.Windows.Forms.DataVisualization.Charting.Chart;
                LoadChartTemplate(ref ch, subNode.Attributes["template"].Value);
                // Give it a title
                ch.Titles[0].Text = String.Format(subNode.Attributes["title"].Value, machine);

                // Clear all the tables in the Chart Table Object because we are going to create a new chart
                ClearChartObjectList();

                // Add the Charting Data Series objects to the generic ChartObjectTable
                Int32 rowsCounted = AddScoreCardGraphs(ref ch, listOfRuns, machine, subNode.Attributes["category"].Value,
                     subNode.Attributes["counter"].Value, subNode.Attributes["instance"].Value);

                // Only add a report if we have some actual counter rows
                if (rowsCounted > 0)
                {
                  if (bAddToReport)
                    AddCurrentChartToReport();
                }
              }
            }
          }// end of loop through ChartSets        
        }
      }
      catch (XmlException xmle)
      {
        MessageBox.Show(xmle.ToString());
      }
      
    }

    /// <summary>
    /// Formats the Data Series object and adds it to the chart
    /// </summary>
    /// <param name="chart"></param>
    /// <param name="name"></param>
    /// <param name="color"></param>
    /// <param name="seriesType"></param>
    /// <param name="columnToPlot"></param>
    /// <param name="listOfRuns"></param>
    /// <param name="machine"></param>
    private void AddScorecardCpuChartObjectsToTable(ref System.Windows.Forms.DataVisualization.Charting.Chart chart, string name, string color, string seriesType, string columnToPlot, string listOfRuns, string machine)
    {
      // build the SQL statement to return all the data for this chart
      DataTable results = new DataTable();

      string chartValuesSqlStatement = String.Format(Sql_GETSCORECARDCPUCHART, columnToPlot, listOfRuns, machine);      
      tts.ExecuteReaderTable(chartValuesSqlStatement, out results);

      Series ser = new Series();
      ser.ChartType = SeriesChartType.Column;
      ser.Color = (System.Drawing.Color)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString(color);
      ser.Name = name;

      for (int i = 0; i < results.Rows.Count; i++)
      {
        ser.Points.Add(new DataPoint()
        {
          AxisLabel = "Run " + results.Rows[i][0].ToString(),
          YValues = new double[] { Convert.ToDouble(results.Rows[i][1]) }
        });
      }
      chart.Series.Add(ser);
    }

    /// <summary>
    /// Formats the Data Series object and adds it to the chart
    /// </summary>
    /// <param name="chart"></param>
    /// <param name="name"></param>
    /// <param name="color"></param>
    /// <param name="seriesType"></param>
    /// <param name="columnToPlot"></param>
    /// <param name="listOfRuns"></param>
    private void AddScorecardThroughputChartObjectsToTable(ref System.Windows.Forms.DataVisualization.Charting.Chart chart, string name, string color, string seriesType, string columnToPlot, string listOfRuns)
    {
      // build the SQL statement to return all the data for this chart
      DataTable results = new DataTable();

      string chartValuesSqlStatement = String.Format(Sql_GETSCORECARDTHROUGHPUTCHART, columnToPlot, listOfRuns);
      tts.ExecuteReaderTable(chartValuesSqlStatement, out results);

      Series ser = new Series();
      ser.ChartType = SeriesChartType.Line;
      ser.Color = (System.Drawing.Color)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString(color);
      ser.Name = String.Format("{0} {1}", name, columnToPlot);
      ser.YAxisType = AxisType.Secondary;
      ser.Label = "#VAL";
      ser.Font = new System.Drawing.Font("Calibri", 22, System.Drawing.FontStyle.Bold);
      ser.BorderWidth = 3;
      ser.MarkerStyle = MarkerStyle.Circle;
      ser.MarkerSize = 6;
      ser.MarkerColor = System.Drawing.Color.Black;
      ser.LabelBackColor = System.Drawing.Color.Beige;
      for (int i = 0; i < results.Rows.Count; i++)
      {
        ser.Points.Add(new DataPoint()
        {
          AxisLabel = "Run " + results.Rows[i][0].ToString(),
          YValues = new double[] { Convert.ToDouble(results.Rows[i][1]) }
        });
      }
      chart.Series.Add(ser);
      chart.ChartAreas[0].AxisY2.Title = name;
    }

    /// <summary>
    /// Formats the Data Series object and adds it to the chart
    /// </summary>
    /// <param name="chart"></param>
    /// <param name="name"></param>
    /// <param name="color"></param>
    /// <param name="seriesType"></param>
    /// <param name="listOfRuns"></param>
    /// <param name="machine"></param>
    private void AddScorecardMemoryObjectsToTable(ref System.Windows.Forms.DataVisualization.Charting.Chart chart, string name, string color, string seriesType, string listOfRuns, string machine)
    {
      // build the SQL statement to return all the data for this chart
      DataTable results = new DataTable();

      string chartValuesSqlStatement = String.Format(Sql_GETSCORECARDMEMORYTABLE, listOfRuns, machine);
      tts.ExecuteReaderTable(chartValuesSqlStatement, out results);

      Series ser = new Series();
      ser.ChartType = SeriesChartType.StackedColumn;
      ser.Color = System.Drawing.Color.Red;
      ser.Name = name + "_Min";
      ser["StackedGroupName"] = name + "_Stack";
      for (int i = 0; i < results.Rows.Count; i++)
      {
        ser.Points.Add(new DataPoint()
        {
          AxisLabel = "Run " + results.Rows[i][0].ToString(),
          YValues = new double[] { Convert.ToDouble(results.Rows[i][1]) }
        });
      }
      chart.Series.Add(ser);

      ser = new Series();
      ser.ChartType = SeriesChartType.StackedColumn;
      ser.Color = (System.Drawing.Color)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString(color);
      ser.Name = name + "_Avg";
      ser["StackedGroupName"] = name + "_Stack";
      for (int i = 0; i < results.Rows.Count; i++)
      {
        ser.Points.Add(new DataPoint()
        {
          AxisLabel = "Run " + results.Rows[i][0].ToString(),
          YValues = new double[] { Convert.ToDouble(results.Rows[i][2]) }
        });
      }
      chart.Series.Add(ser);

      ser = new Series();
      ser.ChartType = SeriesChartType.StackedColumn;
      ser.Color = System.Drawing.Color.LightGreen;
      ser.Name = name + "_Max";
      ser["StackedGroupName"] = name + "_Stack";
      for (int i = 0; i < results.Rows.Count; i++)
      {
        ser.Points.Add(new DataPoint()
        {
          AxisLabel = "Run " + results.Rows[i][0].ToString(),
          YValues = new double[] { Convert.ToDouble(results.Rows[i][3]) }
        });
      }
      chart.Series.Add(ser);
    }


    private void AddScoreCardCPUGraphs(ref System.Windows.Forms.DataVisualization.Charting.Chart chart,  string listOfRuns, string machine)
    {
      // build the SQL statement to return all the data for this chart
      DataTable results = new DataTable();
      DataTable oneRunResults = new DataTable();
      string chartValuesSqlStatement = @"SELECT LoadTestRunId, InstanceId FROM TSL_ScoreCardMachineCPU 
                WHERE MachineName = {0} AND LoadTestRunId IN ({1})";

      // run this query to get the Performance_Instance_Id that is associated with the run id.
      chartValuesSqlStatement = String.Format(chartValuesSqlStatement, machine, listOfRuns);
      tts.ExecuteReaderTable(chartValuesSqlStatement, out results);

      // Find the timing table and add the line series to the graph table
      currentPlotColor = 0;

      // Loop through each run and pull back the data based on the run id and instance and add it as a series to the existing chart
      for (int i = 0; i < results.Rows.Count; i++)
      {
        // build the SQL statement to get all the run data
        var sqlStatement = String.Format("EXEC TSL_prc_PerfCounterValuesByInstanceId @RunId = {0}, @InstanceId = {1}",
          results.Rows[i][0],
          results.Rows[i][1]);

        // test out the duration of this SQL query - arbitrarily in Div 1
        TimeSpan duration = tts.ExecuteReaderTable(sqlStatement, out oneRunResults);
        AddDebugTimingInfo(duration, " --\tScoreCardGraphItems " + sqlStatement);
        mostRecentSqlQuery = sqlStatement;   // keep track of this in case we need it in the error handler

        // Add to the Chart object List
        ReportingEngine.TSL_ChartingDataSeries chartingDataSeries = new ReportingEngine.TSL_ChartingDataSeries();
        chartingDataSeries.runId = currentlyHighlightedRunId;
        chartingDataSeries.fullCounterName = String.Format("Run {0}", results.Rows[i][0]);
        chartingDataSeries.name = "Avg. CPU";   // name
        chartingDataSeries.machineName = machine;   // machine name
        chartingDataSeries.categoryName = "Processor";   // category name
        chartingDataSeries.counterName = "% Processor Time";   // counter name
        chartingDataSeries.instanceName = "_Total";   // instance name
        // use the next color on the list...
        chartingDataSeries.lineColor = plotColors[currentPlotColor % plotColors.Count];
        chartingDataSeries.chartObjectScale = ChartObjectScale.Percent;
        chartingDataSeries.intervalSpan = re.listOfRuns[currentlyHighlightedRunId].sampleRate;
        currentPlotColor++;
        
        // store the data with this object
        chartingDataSeries.testIntervalValues = oneRunResults.Copy();

        // Actually add the chart to the table
        AddChartSeriesItems(chartingDataSeries, String.Format("Run{0}",results.Rows[i][0]));

      }//end for
    }


    private Int32 AddScoreCardGraphs(ref System.Windows.Forms.DataVisualization.Charting.Chart chart, string listOfRuns, string machine,
      string category, string counter, string instance)
    {
      // build the SQL statement to return all the data for this chart
      DataTable results = new DataTable();
      DataTable oneRunResults = new DataTable();
      string chartValuesSqlStatement;

      if (instance == "%")  // no filtering
        chartValuesSqlStatement = String.Format(@"SELECT LoadTestRunId, InstanceId FROM MTSL_View_PerfmonInstanceNamesAndIds
  WHERE CategoryName = '{0}' AND CounterName = '{1}'
  AND MachineName = {2} AND LoadTestRunId IN ({3})", EscapeSqlLiteral(category), EscapeSqlLiteral(counter), machine, listOfRuns);
      else if (instance.Contains("%"))
        chartValuesSqlStatement = String.Format(@"SELECT LoadTestRunId, InstanceId FROM MTSL_View_PerfmonInstanceNamesAndIds
  WHERE CategoryName = '{0}' AND CounterName = '{1}' AND Instance LIKE '{2}'
  AND MachineName = {3} AND LoadTestRunId IN ({4})", EscapeSqlLiteral(category), EscapeSqlLiteral(counter), EscapeSqlLiteral(instance), machine, listOfRuns);
      else
        chartValuesSqlStatement = String.Format(@"SELECT LoadTestRunId, InstanceId FROM MTSL_View_PerfmonInstanceNamesAndIds
  WHERE CategoryName = '{0}' AND CounterName = '{1}' AND Instance = '{2}'
  AND MachineName = {3} AND LoadTestRunId IN ({4})", EscapeSqlLiteral(category), EscapeSqlLiteral(counter), EscapeSqlLiteral(instance), machine, listOfRuns);

      // run this query to get the Performance_Instance_Id that is associated with the run id.
      tts.ExecuteReaderTable(chartValuesSqlStatement, out results);

      // Find the timing table and add the line series to the graph table
      currentPlotColor = 0;

      // Loop through each run and pull back the data based on the run id and instance and add it as a series to the existing chart
      for (int i = 0; i < results.Rows.Count; i++)
      {
        // build the SQL statement to get all the run data
        var sqlStatement = String.Format("EXEC TSL_prc_PerfCounterValuesByInstanceId @RunId = {0}, @InstanceId = {1}",
          results.Rows[i][0],
          results.Rows[i][1]);

        // test out the duration of this SQL query - arbitrarily in Div 1
        TimeSpan duration = tts.ExecuteReaderTable(sqlStatement, out oneRunResults);
        AddDebugTimingInfo(duration, " --\tScoreCardGraphItems " + sqlStatement);
        mostRecentSqlQuery = sqlStatement;   // keep track of this in case we need it in the error handler

        // Add to the Chart object List
        ReportingEngine.TSL_ChartingDataSeries chartingDataSeries = new ReportingEngine.TSL_ChartingDataSeries();
        chartingDataSeries.runId = currentlyHighlightedRunId;
        chartingDataSeries.fullCounterName = String.Format("Run {0}", results.Rows[i][0]);
        chartingDataSeries.name = counter;   // name
        chartingDataSeries.machineName = machine;   // machine name
        chartingDataSeries.categoryName = category;   // category name
        chartingDataSeries.counterName = counter;   // counter name
        chartingDataSeries.instanceName = instance;   // instance name
        // use the next color on the list...
        chartingDataSeries.lineColor = plotColors[currentPlotColor % plotColors.Count];
        chartingDataSeries.chartObjectScale = ChartObjectScale.Percent;
        chartingDataSeries.intervalSpan = re.listOfRuns[currentlyHighlightedRunId].sampleRate;
        currentPlotColor++;

        // store the data with this object
        chartingDataSeries.testIntervalValues = oneRunResults.Copy();

        // Actually add the chart to the table
        AddChartSeriesItems(chartingDataSeries, String.Format("Run{0}", results.Rows[i][0]));

      }//end for

      return results.Rows.Count;
    }



    private bool BuildScorecardSingleItemChart(ScoreCardItem item)
    {
      if (!item.ShowGraph)
        return false;

      bool buildingChart = false;

      // load in a fresh chart template
      System.Windows.Forms.DataVisualization.Charting.Chart ch = FindName("MyWinformChart") as System.Windows.Forms.DataVisualization.Charting.Chart;
      LoadChartTemplate(ref ch, "Templates\\ScoreCard_Chart_Template.xml");
      
      // Give it a title
      ch.Titles[0].Text = item.Title;
      ch.ChartAreas[0].AxisY.Title = item.Name;
      if (item.YAxisMax == 100)
        ch.ChartAreas[0].AxisY.Maximum = 100;


      // Attach the X and Y values - switching on the type of data we are attaching
      switch (item.DataType.ToLower())
      {
        case "int":
          List<int?> intSource = GetScoreCardIntListForCharting(item.Name);
          foreach(var intItem in intSource)
          {
            if (intItem != null)
            {
              ch.Series[0].Points.DataBindXY(GetScoreCardIntListForCharting("RunId"), intSource);
              buildingChart = true;
              break;
            }
          }
          break;
        case "double":
          List<double?> doubleSource = GetScoreCardDoubleListForCharting(item.Name);
          foreach(var doubleItem in doubleSource)
          {
            if (doubleItem != null)
            {
              ch.Series[0].Points.DataBindXY(GetScoreCardIntListForCharting("RunId"), doubleSource);
              buildingChart = true;
              break;
            }
          }
          break;
        case "single":
          List<float?> singleSource = GetScoreCardSingleListForCharting(item.Name);
          foreach (var singleItem in singleSource)
          {
            double? singleAsDouble = singleItem == null ? null : new double?((double)singleItem.GetValueOrDefault());
            if(singleAsDouble.HasValue)
            {
              ch.Series[0].Points.DataBindXY(GetScoreCardIntListForCharting("RunId"), singleSource);
              buildingChart = true;
              break;
            }
          }
          break;
        case "string":
          List<string> stringSource = GetScoreCardStringListForCharting(item.Name);
          buildingChart = true;
          ch.Series[0].Points.DataBindXY(GetScoreCardIntListForCharting("RunId"), stringSource);
          break;
        default:
          break;
      }

      if (item.ShowGoal)
        AddScorecardGoalObjectToChart(ref ch, item.Name, System.Drawing.Color.Green, item.Goal, item.HigherIsBetter, true);

      return buildingChart;
    }

    private List<int?> GetScoreCardIntListForCharting(string column)
    {
      List<int?> results = new List<int?>();
      // loop through each row as we will eventually need them to truly be integers
      for (int i = 0; i < _scoreCardMetrics.Rows.Count; i++)
      {
        var val = _scoreCardMetrics.Rows[i][column];
        if (val != null && !string.IsNullOrEmpty(val.ToString().Trim()))
          results.Add((int)val);
        else
          results.Add(null);
      }

      return results;
    }


    private List<double?> GetScoreCardDoubleListForCharting(string column)
    {
      List<double?> results = new List<double?>();
      for (int i = 0; i < _scoreCardMetrics.Rows.Count; i++)
      {
        var val = _scoreCardMetrics.Rows[i][column];
        if (val != null && !string.IsNullOrEmpty(val.ToString().Trim()))
          results.Add((double)val);
        else
          results.Add(null);
      }

      return results;
    }

    private List<float?> GetScoreCardSingleListForCharting(string column)
    {
      List<float?> results = new List<float?>();
      for (int i = 0; i < _scoreCardMetrics.Rows.Count; i++)
      {
        var val = _scoreCardMetrics.Rows[i][column];
        if (val != null && !string.IsNullOrEmpty(val.ToString().Trim()))
          results.Add((float)val);
        else
          results.Add(null);
      }

      return results;
    }

    private List<string> GetScoreCardStringListForCharting(string column)
    {
      List<string> results = new List<string>();
      for (int i = 0; i < _scoreCardMetrics.Rows.Count; i++)
      {
        var val = _scoreCardMetrics.Rows[i][column];
        if (val != null && !string.IsNullOrEmpty(val.ToString().Trim()))
          results.Add((string)val);
        else
          results.Add("");
      }

      return results;
    }

    /// <summary>
    /// Adds the series we use to visualize the Goal line(s), taking the colour by name
    /// </summary>
    /// <param name="chart"></param>
    /// <param name="name"></param>
    /// <param name="color"></param>
    /// <param name="goalValue"></param>
    /// <param name="higherIsBetter"></param>
    private void AddScorecardGoalObjectToChart(ref System.Windows.Forms.DataVisualization.Charting.Chart chart, string name, string color, string goalValue, bool higherIsBetter)
    {
      // parse is a little chicken, only take a string if it is actually a number - otherwise default will return a zero for doubles
      double goalValueToUse;
      double.TryParse(goalValue, out goalValueToUse);
      System.Drawing.Color goalColor = (System.Drawing.Color)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Color)).ConvertFromString(color);
      AddScorecardGoalObjectToChart(ref chart, name, goalColor, goalValueToUse, higherIsBetter, false);

    }

    /// <summary>
    /// Adds the series we use to visualize the Goal line(s)
    /// </summary>
    /// <param name="chart"></param>
    /// <param name="name"></param>
    /// <param name="color"></param>
    /// <param name="goalValueToUse"></param>
    /// <param name="higherIsBetter"></param>
    /// <param name="isSingleItemChart"></param>
    private void AddScorecardGoalObjectToChart(ref System.Windows.Forms.DataVisualization.Charting.Chart chart, string name, System.Drawing.Color color, double goalValueToUse, bool higherIsBetter, bool isSingleItemChart)
    {
      System.Windows.Forms.DataVisualization.Charting.Series seriesGoal = new System.Windows.Forms.DataVisualization.Charting.Series();
      seriesGoal.ChartType = SeriesChartType.Area;
      if (isSingleItemChart)
      {
        System.Drawing.Color startColor;
        System.Drawing.Color endColor;
        if (higherIsBetter)
        {
          startColor = System.Drawing.Color.Red;
          endColor = System.Drawing.Color.Green;
        }
        else
        {
          startColor = System.Drawing.Color.Green;
          endColor = System.Drawing.Color.Red;
        }
        seriesGoal.Color = System.Drawing.Color.FromArgb(128, startColor.R, startColor.G, startColor.B);
        seriesGoal.BackSecondaryColor = System.Drawing.Color.FromArgb(128, endColor.R, endColor.G, endColor.B);

        seriesGoal.YAxisType = AxisType.Primary;
      }
      else
      {
        seriesGoal.Color = System.Drawing.Color.FromArgb(128, color.R, color.G, color.B);
        seriesGoal.BackGradientStyle = GradientStyle.TopBottom;
        seriesGoal.BackSecondaryColor = System.Drawing.Color.Transparent;

        seriesGoal.YAxisType = AxisType.Secondary;
      }
      seriesGoal.Name = name;
      seriesGoal.XAxisType = AxisType.Secondary;
      seriesGoal.IsVisibleInLegend = false;


      var pointCount = chart.Series[0].Points.Count + 1;
      for (int i = 0; i < pointCount; i++)
      {
        // assign the line the same value to highlight the goal amount.
        seriesGoal.Points.Add(new DataPoint()
        {
          YValues = new double[] { goalValueToUse }
        });
      }

      chart.Series.Insert(0, seriesGoal);

      // Add a CallOut to have a textbox with an arrow and call out from the goal line
      if (!isSingleItemChart)
      {
        string moreThanOrLessThan = higherIsBetter ? ">" : "<";
        string calloutText = String.Format("Goal Line\r\n{0} {1} {2}", moreThanOrLessThan, goalValueToUse, name);

        AddScorecardGoalAnnotations(ref chart, 0, pointCount - 1, calloutText);
      }


    }

    /// <summary>
    /// Adds a rounded callout annotation anchored to the given point of the given series
    /// </summary>
    /// <param name="chart"></param>
    /// <param name="seriesId"></param>
    /// <param name="pointId"></param>
    /// <param name="text"></param>
    private void AddScorecardGoalAnnotations(ref System.Windows.Forms.DataVisualization.Charting.Chart chart, Int32 seriesId, Int32 pointId, String text)
    {
      System.Windows.Forms.DataVisualization.Charting.CalloutAnnotation calloutAnnotation = new System.Windows.Forms.DataVisualization.Charting.CalloutAnnotation();
      calloutAnnotation.CalloutStyle = CalloutStyle.RoundedRectangle;
      calloutAnnotation.ShadowOffset = 2;
      calloutAnnotation.ShadowColor = System.Drawing.Color.Silver;
      calloutAnnotation.IsMultiline = true;

      calloutAnnotation.AnchorDataPoint = chart.Series[seriesId].Points[pointId];
      calloutAnnotation.Text = text;
      calloutAnnotation.Font = new System.Drawing.Font("Calibri", 22, System.Drawing.FontStyle.Bold);
      calloutAnnotation.BackColor = System.Drawing.Color.FromArgb(255, 255, 224, 192);  // peach puff
      calloutAnnotation.LineColor = System.Drawing.Color.Black;


      calloutAnnotation.AnchorAlignment = System.Drawing.ContentAlignment.BottomRight;

      chart.Annotations.Add(calloutAnnotation);
    }

    private void GetScorecardInfo()
    {
      System.Windows.Input.Cursor previousCursor = this.Cursor;
      this.Cursor = Cursors.Wait;
      if (_scoreCardMetrics != null)
      {
        _scoreCardMetrics.Rows.Clear();
        _scoreCardMetrics.Columns.Clear();
      }
      else
        _scoreCardMetrics = new DataTable();

      // Pull Counter values for the smallest selected run first (it sets the column headers)
      DataTable table;
      bool usePerfmonScorecard = cbUsePerfmonForScorecard.IsChecked.Value;
      _scoreCardMetrics = re.GetSummaryTimingResultsForReportAsTable(selectedRuns.Min(), usePerfmonScorecard);
      // This may NOT pull back the same number of columns if we changed the scorecard metric list!
      for (int i = 1; i < selectedRuns.Count; i++)
      {
        table = re.GetSummaryTimingResultsForReportAsTable(selectedRuns[i], usePerfmonScorecard);
        _scoreCardMetrics.Merge(table);

        // dispose of this extra table
        table.Rows.Clear();
        table.Columns.Clear();
      }

      // Set the data grid to use this table
      dgRunResults.ItemsSource = _scoreCardMetrics.AsDataView();

      CopyRunResultsTableToClipboard();

      //Clear out this section of the report
      ClearReportTab();
      BuildScoreCardTable();
      GetAllScorecardComboCharts(true);

      AddSectionTitleToReport("Individual ScoreCard Charts");
      // individual charts
      this.Cursor = previousCursor;
      foreach (var scoreCardItem in scoreCardFields)
      {
        if (BuildScorecardSingleItemChart(scoreCardItem))
          AddCurrentChartToReport();
      }

      btnSaveReport.IsEnabled = true;
    }
  }
}
