using NorvoTro;

namespace ReportingEngine
{
    /// <summary>
    /// Option settings for report tables.
    /// </summary>
    public class TSL_ReportingEngineTables
    {
        public bool byInterval;                         //if true, then do summary By interval...
        public bool detailedTimingAvailable;            //if true, then add complete table of the data...
        public bool includeWarmup;
        public bool includeFailedPages = true;
        /// <summary>
        /// -1 means no run is highlighted.
        /// </summary>
        public int currentlyHighlightedRunId = -1;
        
        /// <summary>
        /// "%" is the SQL LIKE wildcard, so by default no table name is filtered out.
        /// </summary>
        public string TableFilterString = "%";
        public int numTopSlowest = 10;           //if not 0, then add table of the slowest pages in priority order
        public string intervalColumnSelectedValue = "Average";      //set to AVERAGE as the default value
    }
}
