namespace ReportingEngine
{
    /// <summary>
    /// The kinds of entry in TSL_DbChangeLogs; each value is the ChangeTypeId of a row of TSL_DbChangeLogTypes.
    /// </summary>
    public enum ChangeLogType
    {
        /// <summary>
        /// A change made by the reporting tools themselves, such as a perfmon import.
        /// </summary>
        SystemInformation = 1
    }
}
