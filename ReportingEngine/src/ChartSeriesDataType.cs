namespace ReportingEngine
{
    /// <summary>
    /// Starts at 1, so a default (zero) value matches no named member; AddSeriesItem falls back to
    /// Perfmon for unknown names.
    /// </summary>
    public enum chartSeriesDataType
    {
        /// <summary>
        /// A response timer for a test case; i.e. can contain passed, failures, and aborts if some results are unavailable.
        /// </summary>
        TestCase = 1,
        /// <summary>
        /// A transaction timer; contains successful and failed transactions.
        /// </summary>
        TransactionTimer,
        /// <summary>
        /// Response time for an entire page; contains successes and failures.
        /// </summary>
        Page,
        /// <summary>
        /// A running sum of a type of error.
        /// </summary>
        Error,
        /// <summary>
        /// A perfmon counter.
        /// </summary>
        Perfmon
    }
}
