namespace IxbeRia.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsDescriptionAttribute("Indicates whether the application has been executed on this system with this u" +
            "ser before")]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ApplicationHasBeenConfigured {
            get {
                return ((bool)(this["ApplicationHasBeenConfigured"]));
            }
            set {
                this["ApplicationHasBeenConfigured"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=(localdb)\\v11.0;Initial Catalog=LoadTest2010;Integrated Security=" +
            "True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string sqlConn {
            get {
                return ((string)(this["sqlConn"]));
            }
            set {
                this["sqlConn"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5.2.5.1 Beta")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string CurrentVersion {
            get {
                return ((string)(this["CurrentVersion"]));
            }
            set {
                this["CurrentVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LoadTest2010")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string LoadTestDatabaseName {
            get {
                return ((string)(this["LoadTestDatabaseName"]));
            }
            set {
                this["LoadTestDatabaseName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<My Documents>\\Load Test Reports\\")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string FolderToStoreResults {
            get {
                return ((string)(this["FolderToStoreResults"]));
            }
            set {
                this["FolderToStoreResults"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("600")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int CommandTimeout {
            get {
                return ((int)(this["CommandTimeout"]));
            }
            set {
                this["CommandTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int ConnectionTimeout {
            get {
                return ((int)(this["ConnectionTimeout"]));
            }
            set {
                this["ConnectionTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<My Documents>\\Chart Templates\\")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ChartTemplateLocation {
            get {
                return ((string)(this["ChartTemplateLocation"]));
            }
            set {
                this["ChartTemplateLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Templates\\ChartTemplate.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ChartTemplateName {
            get {
                return ((string)(this["ChartTemplateName"]));
            }
            set {
                this["ChartTemplateName"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("\\Templates\\00_ReportTemplate_Simple.docx")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TemplateLocation {
            get {
                return ((string)(this["TemplateLocation"]));
            }
            set {
                this["TemplateLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("\\Templates\\01_TopXXTemplate.docx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string TopTenTemplateLocation {
            get {
                return ((string)(this["TopTenTemplateLocation"]));
            }
            set {
                this["TopTenTemplateLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Templates\\ScenarioTemplate.xaml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ScenarioTemplateLocation {
            get {
                return ((string)(this["ScenarioTemplateLocation"]));
            }
            set {
                this["ScenarioTemplateLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Templates\\RunSettingsTemplate.xaml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string LoadTestPropertiesTemplateLocation {
            get {
                return ((string)(this["LoadTestPropertiesTemplateLocation"]));
            }
            set {
                this["LoadTestPropertiesTemplateLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("\\Templates\\01_AppendixTemplate.docx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string AppendixTemplateLocation {
            get {
                return ((string)(this["AppendixTemplateLocation"]));
            }
            set {
                this["AppendixTemplateLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Run XXX TestReport.docx")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string DefaultReportName {
            get {
                return ((string)(this["DefaultReportName"]));
            }
            set {
                this["DefaultReportName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int numTopSlowest {
            get {
                return ((int)(this["numTopSlowest"]));
            }
            set {
                this["numTopSlowest"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool includeScenariosInReport {
            get {
                return ((bool)(this["includeScenariosInReport"]));
            }
            set {
                this["includeScenariosInReport"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool includeAppendixInReport {
            get {
                return ((bool)(this["includeAppendixInReport"]));
            }
            set {
                this["includeAppendixInReport"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool includeChartsInReport {
            get {
                return ((bool)(this["includeChartsInReport"]));
            }
            set {
                this["includeChartsInReport"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool includeDebugTimingInfoInReport {
            get {
                return ((bool)(this["includeDebugTimingInfoInReport"]));
            }
            set {
                this["includeDebugTimingInfoInReport"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int maxMachinesToChartWithoutPrompting {
            get {
                return ((int)(this["maxMachinesToChartWithoutPrompting"]));
            }
            set {
                this["maxMachinesToChartWithoutPrompting"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("\\SqlScripts\\")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string SqlScriptLocation {
            get {
                return ((string)(this["SqlScriptLocation"]));
            }
            set {
                this["SqlScriptLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int minimumPointsForConstantInterval {
            get {
                return ((int)(this["minimumPointsForConstantInterval"]));
            }
            set {
                this["minimumPointsForConstantInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int minimumSecondsForConstantInterval {
            get {
                return ((int)(this["minimumSecondsForConstantInterval"]));
            }
            set {
                this["minimumSecondsForConstantInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool IgnoreUserNameFromAnalysisNotes {
            get {
                return ((bool)(this["IgnoreUserNameFromAnalysisNotes"]));
            }
            set {
                this["IgnoreUserNameFromAnalysisNotes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Templates\\DatabaseInfoTemplate.xaml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string DatabaseInfoTemplateLocation {
            get {
                return ((string)(this["DatabaseInfoTemplateLocation"]));
            }
            set {
                this["DatabaseInfoTemplateLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Templates\\DatabaseFileInfoLineTemplate.xaml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string DatabaseFileInfoLineTemplateLocation {
            get {
                return ((string)(this["DatabaseFileInfoLineTemplateLocation"]));
            }
            set {
                this["DatabaseFileInfoLineTemplateLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Templates\\DatabaseInfoTopTablesTemplate.xaml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string DatabaseInfoTopTablesTemplateLocation {
            get {
                return ((string)(this["DatabaseInfoTopTablesTemplateLocation"]));
            }
            set {
                this["DatabaseInfoTopTablesTemplateLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Charting\\DefaultChartingObjects.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ChartObjectFileName {
            get {
                return ((string)(this["ChartObjectFileName"]));
            }
            set {
                this["ChartObjectFileName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool includeRigMachinesInUtilizationCharts {
            get {
                return ((bool)(this["includeRigMachinesInUtilizationCharts"]));
            }
            set {
                this["includeRigMachinesInUtilizationCharts"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("640")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Windows.GridLength GridSplitterWidthSetting {
            get {
                return ((global::System.Windows.GridLength)(this["GridSplitterWidthSetting"]));
            }
            set {
                this["GridSplitterWidthSetting"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool UseDetailedTimingsForReportWhenAvailable {
            get {
                return ((bool)(this["UseDetailedTimingsForReportWhenAvailable"]));
            }
            set {
                this["UseDetailedTimingsForReportWhenAvailable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowTextBoxEditorToolbar {
            get {
                return ((bool)(this["ShowTextBoxEditorToolbar"]));
            }
            set {
                this["ShowTextBoxEditorToolbar"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Templates\\chartTemplateWithLegend.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ChartTemplateWithLegendName {
            get {
                return ((string)(this["ChartTemplateWithLegendName"]));
            }
            set {
                this["ChartTemplateWithLegendName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowHelpFileAtStartup {
            get {
                return ((bool)(this["ShowHelpFileAtStartup"]));
            }
            set {
                this["ShowHelpFileAtStartup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool UseDetailedTimingsForTablesWhenAvailable {
            get {
                return ((bool)(this["UseDetailedTimingsForTablesWhenAvailable"]));
            }
            set {
                this["UseDetailedTimingsForTablesWhenAvailable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Charting\\ExtendedSettings.xml")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ExtendedSettingsFileName {
            get {
                return ((string)(this["ExtendedSettingsFileName"]));
            }
            set {
                this["ExtendedSettingsFileName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool Include_GROUPEDBYNAME_TimingsTablesInReport {
            get {
                return ((bool)(this["Include_GROUPEDBYNAME_TimingsTablesInReport"]));
            }
            set {
                this["Include_GROUPEDBYNAME_TimingsTablesInReport"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool Order_GROUPEDBYNAME_Timings_ByAvgTime {
            get {
                return ((bool)(this["Order_GROUPEDBYNAME_Timings_ByAvgTime"]));
            }
            set {
                this["Order_GROUPEDBYNAME_Timings_ByAvgTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DefaultAliasSet")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Charting_MachineAliasSetToUse {
            get {
                return ((string)(this["Charting_MachineAliasSetToUse"]));
            }
            set {
                this["Charting_MachineAliasSetToUse"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("48")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int Charting_LegendRowHeight {
            get {
                return ((int)(this["Charting_LegendRowHeight"]));
            }
            set {
                this["Charting_LegendRowHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool AddIntervalTimingsToReportWhenAvailable {
            get {
                return ((bool)(this["AddIntervalTimingsToReportWhenAvailable"]));
            }
            set {
                this["AddIntervalTimingsToReportWhenAvailable"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool includeTestTimesForIntervalReporting {
            get {
                return ((bool)(this["includeTestTimesForIntervalReporting"]));
            }
            set {
                this["includeTestTimesForIntervalReporting"] = value;
            }
        }
    }
}
