/*
 * Holds an editable copy of the program's persisted settings for binding. GetConfigValues copies
 * every value out of the shared Properties.Settings.Default and then tells listeners to refresh
 * all bindings at once. SaveConfigValues copies the values back and persists them. The two methods
 * mirror each other field by field, except that CurrentVersion is only read. Nothing reaches the
 * settings between the two calls, so edits made on this object are lost if SaveConfigValues is
 * never called.
 */
using System.ComponentModel;

namespace IxbeRia
{
    /// <summary>
    /// The settings a user edits on the Configuration tab. GetConfigValues copies them from
    /// Properties.Settings.Default; SaveConfigValues writes them back and saves them.
    /// </summary>
    public class AppConfiguration : INotifyPropertyChanged
    {
        /// <summary>
        /// Plain auto-properties: assigning one raises no PropertyChanged, so a bound view sees a
        /// change made in code only when GetConfigValues raises the event for all of them.
        /// </summary>
        public string sqlConn { get; set; }
        public int ConnectionTimeout { get; set; }
        public int CommandTimeout { get; set; }
        public string LoadTestDatabaseName { get; set; }
        public string SqlScriptLocation { get; set; }
        public string FolderToStoreResults { get; set; }
        public int numTopSlowest { get; set; }
        public bool includeScenariosInReport { get; set; }
        public bool includeDebugTimingInfoInReport { get; set; }
        public bool Include_GROUPEDBYNAME_TimingsTablesInReport { get; set; }
        public bool AddIntervalTimingsToReportWhenAvailable { get; set; }
        public bool includeTestTimesForIntervalReporting { get; set; }
        public int minimumPointsForConstantInterval { get; set; }
        public int minimumSecondsForConstantInterval { get; set; }
        public bool IgnoreUserNameFromAnalysisNotes { get; set; }
        public string Charting_MachineAliasSetToUse { get; set; }
        public int Charting_LegendRowHeight { get; set; }
        public bool ShowTextBoxEditorToolbar { get; set; }
        public bool ShowHelpFileAtStartup { get; set; }
        public bool ApplicationHasBeenConfigured { get; set; }
        /// <summary>
        /// The version of the SQL objects this program installs; shown, not edited.
        /// </summary>
        public string CurrentVersion { get; private set; }

        /// <summary>
        /// Raised with no property name after GetConfigValues, so the grid shows every new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Overwrites every property, including any unsaved edits, with the values Settings.Default
        /// holds right now.
        /// </summary>
        public void GetConfigValues()
        {
            // Values are copied out of the shared settings object, so later edits to this object
            // leave Settings.Default untouched until SaveConfigValues runs.
            Properties.Settings s = Properties.Settings.Default;
            sqlConn = s.sqlConn;
            ConnectionTimeout = s.ConnectionTimeout;
            CommandTimeout = s.CommandTimeout;
            LoadTestDatabaseName = s.LoadTestDatabaseName;
            SqlScriptLocation = s.SqlScriptLocation;
            FolderToStoreResults = s.FolderToStoreResults;
            numTopSlowest = s.numTopSlowest;
            includeScenariosInReport = s.includeScenariosInReport;
            includeDebugTimingInfoInReport = s.includeDebugTimingInfoInReport;
            Include_GROUPEDBYNAME_TimingsTablesInReport = s.Include_GROUPEDBYNAME_TimingsTablesInReport;
            AddIntervalTimingsToReportWhenAvailable = s.AddIntervalTimingsToReportWhenAvailable;
            includeTestTimesForIntervalReporting = s.includeTestTimesForIntervalReporting;
            minimumPointsForConstantInterval = s.minimumPointsForConstantInterval;
            minimumSecondsForConstantInterval = s.minimumSecondsForConstantInterval;
            IgnoreUserNameFromAnalysisNotes = s.IgnoreUserNameFromAnalysisNotes;
            Charting_MachineAliasSetToUse = s.Charting_MachineAliasSetToUse;
            Charting_LegendRowHeight = s.Charting_LegendRowHeight;
            ShowTextBoxEditorToolbar = s.ShowTextBoxEditorToolbar;
            ShowHelpFileAtStartup = s.ShowHelpFileAtStartup;
            ApplicationHasBeenConfigured = s.ApplicationHasBeenConfigured;
            // CurrentVersion is loaded here but has no counterpart in SaveConfigValues, so it
            // flows only from the settings to this object.
            CurrentVersion = s.CurrentVersion;

            // The null check skips raising when nothing has subscribed; a null property name tells
            // WPF bindings that every property may have changed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// Adding a setting means adding a line here and in GetConfigValues, or that value will not
        /// round-trip.
        /// </summary>
        public void SaveConfigValues()
        {
            Properties.Settings s = Properties.Settings.Default;
            s.sqlConn = sqlConn;
            s.ConnectionTimeout = ConnectionTimeout;
            s.CommandTimeout = CommandTimeout;
            s.LoadTestDatabaseName = LoadTestDatabaseName;
            s.SqlScriptLocation = SqlScriptLocation;
            s.FolderToStoreResults = FolderToStoreResults;
            s.numTopSlowest = numTopSlowest;
            s.includeScenariosInReport = includeScenariosInReport;
            s.includeDebugTimingInfoInReport = includeDebugTimingInfoInReport;
            s.Include_GROUPEDBYNAME_TimingsTablesInReport = Include_GROUPEDBYNAME_TimingsTablesInReport;
            s.AddIntervalTimingsToReportWhenAvailable = AddIntervalTimingsToReportWhenAvailable;
            s.includeTestTimesForIntervalReporting = includeTestTimesForIntervalReporting;
            s.minimumPointsForConstantInterval = minimumPointsForConstantInterval;
            s.minimumSecondsForConstantInterval = minimumSecondsForConstantInterval;
            s.IgnoreUserNameFromAnalysisNotes = IgnoreUserNameFromAnalysisNotes;
            s.Charting_MachineAliasSetToUse = Charting_MachineAliasSetToUse;
            s.Charting_LegendRowHeight = Charting_LegendRowHeight;
            s.ShowTextBoxEditorToolbar = ShowTextBoxEditorToolbar;
            s.ShowHelpFileAtStartup = ShowHelpFileAtStartup;
            s.ApplicationHasBeenConfigured = ApplicationHasBeenConfigured;
            // Until Save runs, the assignments above live only in the in-memory Settings.Default;
            // Save persists them so that the next GetConfigValues after a restart reads them back.
            s.Save();
        }
    }
}
