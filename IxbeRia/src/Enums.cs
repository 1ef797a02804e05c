namespace IxbeRia
{
    /// <summary>
    /// Which runs the date buttons list: today's, those of the highlighted run's day, those between
    /// the highlighted runs' first and last days, or the highlighted runs.
    /// </summary>
    public enum RunsToRetrieve
    {
        TodayOnly,
        SelectedDay,
        SelectedRange,
        SelectedRuns
    }

    /// <summary>
    /// How many rows of the run list are highlighted; the ribbon buttons follow it.
    /// </summary>
    public enum RunListHighlighting
    {
        NoRunsHighlighted,
        SingleRunHighlighted,
        MultipleRunsHighlighted
    }

    /// <summary>
    /// The section of the chart object file a chart object comes from.
    /// </summary>
    public enum ChartCategory
    {
        CoreMetric,
        SutMachine,
        RigMachine,
        ComboMetric
    }

    /// <summary>
    /// Values of TSL_ChartingDataSeries.chartObjectScale: Percent caps the Y axis at 100.
    /// </summary>
    public static class ChartObjectScale
    {
        public const int Absolute = 0;
        public const int Percent = 100;
    }
}
