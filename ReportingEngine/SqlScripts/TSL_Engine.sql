/* Reporting engine objects: version, core info tables, run summary view, change logs, intervals,
   user load profile, summary timing results and the daily run list. Each object is one section. */

--START CODE--
CREATE PROCEDURE TSL_prc_Get_TSL_Reporting_Version
AS
SELECT '5.2.5.1 Beta' AS [Version]
GO

--START CODE--
CREATE TABLE TSL_LoadTestCoreInfo (
	LoadTestRunId int NOT NULL PRIMARY KEY,
	TotalTests int NULL,
	PassedTests int NULL,
	FailedTests int NULL,
	AvgTT_All float NULL,
	TestsSec_All float NULL,
	TotalTrans int NULL,
	AvgTrET_All float NULL,
	AvgTrRT_All float NULL,
	TransSec_All float NULL,
	TotalPages int NULL,
	PagesSec_All float NULL,
	AvgPgT_All float NULL,
	TotalRequests int NULL,
	PassedRequests int NULL,
	FailedRequests int NULL,
	CachedRequests int NULL,
	ReqSec_All float NULL,
	AvgReqT_All float NULL,
	AvgReqLen_All float NULL,
	AvgTT_Pass float NULL,
	TestsSec_Pass float NULL,
	AvgTrET_Pass float NULL,
	AvgTrRT_Pass float NULL,
	TransSec_Pass float NULL,
	PassedPages int NULL,
	PagesSec_Pass float NULL,
	AvgPgT_Pass float NULL,
	FLAG_ContainsStepLoadProfile bit NOT NULL
)
GO

--START CODE--
CREATE TABLE TSL_ScoreCardMachineCPU (
	LoadTestRunId int NOT NULL,
	MachineName nvarchar(255) NOT NULL,
	InstanceId int NOT NULL,
	Qty int NOT NULL,
	[Min] float NULL,
	[Avg] float NULL,
	[Max] float NULL
)
GO

--START CODE--
CREATE TABLE TSL_ScoreCardMachineAvailableMB (
	LoadTestRunId int NOT NULL,
	MachineName nvarchar(255) NOT NULL,
	[Min] float NULL,
	[Avg] float NULL,
	[Max] float NULL
)
GO

--START CODE--
CREATE TABLE TSL_DbChangeLogTypes (
	ChangeTypeId int NOT NULL PRIMARY KEY,
	ChangeTypeName nvarchar(64) NOT NULL
)
INSERT INTO TSL_DbChangeLogTypes (ChangeTypeId, ChangeTypeName) VALUES (1, 'SystemInformation')
GO

--START CODE--
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'TSL_DbChangeLogs') AND type in (N'U'))
BEGIN
CREATE TABLE TSL_DbChangeLogs (
	LoadTestRunId int NOT NULL,
	ChangeTypeId int NOT NULL,
	ChangeTime datetime NOT NULL,
	LogComment nvarchar(max) NULL
)
END
GO

--START CODE--
IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'TSL_LoadTestIntervals') AND type in (N'U'))
BEGIN
CREATE TABLE TSL_LoadTestIntervals (
	LoadTestRunId int NOT NULL,
	StartOffset int NOT NULL,
	EndOffset int NOT NULL,
	UserLoad int NOT NULL,
	NumberOfDataPoints int NOT NULL
)
END
GO

/* One row a run. A run without its load test XML cannot be parsed; detailed timing means test
   detail rows; a step load is a LoadProfile with Pattern="Step" in the load test XML. */
--START CODE--
CREATE VIEW TSL_View_LoadTestSummary
AS
SELECT r.LoadTestRunId
	, r.LoadTestName
	, r.Description
	, r.StartTime
	, r.RunDuration
	, r.RunSettingUsed
	, r.ControllerName
	, r.Outcome
	, (SELECT MAX(DATEDIFF(second, i.IntervalStartTime, i.IntervalEndTime)) FROM LoadTestRunInterval AS i
		WHERE i.LoadTestRunId = r.LoadTestRunId) AS SampleInterval
	, r.IsLocalRun
	, CAST(CASE WHEN r.Outcome = 'Aborted' THEN 1 ELSE 0 END AS bit) AS FLAG_TestAborted
	, CAST(CASE WHEN EXISTS (SELECT * FROM LoadTestTestDetail AS d WHERE d.LoadTestRunId = r.LoadTestRunId)
		THEN 1 ELSE 0 END AS bit) AS FLAG_ContainsDetailedTimingInfo
	, CAST(CASE WHEN EXISTS (SELECT * FROM LoadTestPageSummaryData AS p WHERE p.LoadTestRunId = r.LoadTestRunId)
		THEN 1 ELSE 0 END AS bit) AS FLAG_ContainsPages
	, CAST(CASE WHEN EXISTS (SELECT * FROM LoadTestTransactionSummaryData AS t WHERE t.LoadTestRunId = r.LoadTestRunId)
		THEN 1 ELSE 0 END AS bit) AS FLAG_ContainsTransactions
	, CAST(CASE WHEN r.LoadTest IS NULL THEN 1 ELSE 0 END AS bit) AS FLAG_LoadTestParsingFailed
	, CAST(CASE WHEN CAST(CAST(r.LoadTest AS varbinary(max)) AS varchar(max)) LIKE '%Pattern="Step"%'
		THEN 1 ELSE 0 END AS bit) AS FLAG_ContainsStepLoadProfile
	, r.LoadTest
	, r.Comment
FROM LoadTestRun AS r
GO

/* Adds the core info and the scorecard machine rows of every run not in TSL_LoadTestCoreInfo yet.
   The _All values are the run's LoadTest counters; the _Pass values come from the detail rows of
   the tests that passed (test outcome 10). */
--START CODE--
CREATE PROCEDURE TSL_prc_UpdateLoadTestCoreInfoTable
AS
BEGIN
	CREATE TABLE #newRuns (LoadTestRunId int NOT NULL, RunDuration float NULL)
	INSERT INTO #newRuns (LoadTestRunId, RunDuration)
	SELECT LoadTestRunId, CASE WHEN RunDuration > 0 THEN CAST(RunDuration AS float) END FROM LoadTestRun
	WHERE LoadTestRunId NOT IN (SELECT LoadTestRunId FROM TSL_LoadTestCoreInfo)

	INSERT INTO TSL_ScoreCardMachineCPU (LoadTestRunId, MachineName, InstanceId, Qty, [Min], [Avg], [Max])
	SELECT s.LoadTestRunId, cat.MachineName, s.InstanceId, COUNT(s.ComputedValue), MIN(s.ComputedValue), AVG(s.ComputedValue), MAX(s.ComputedValue)
	FROM LoadTestPerformanceCounterSample AS s INNER JOIN #newRuns AS n ON n.LoadTestRunId = s.LoadTestRunId
	INNER JOIN LoadTestPerformanceCounterInstance AS i ON i.LoadTestRunId = s.LoadTestRunId AND i.InstanceId = s.InstanceId
	INNER JOIN LoadTestPerformanceCounter AS c ON c.LoadTestRunId = i.LoadTestRunId AND c.CounterId = i.CounterId
	INNER JOIN LoadTestPerformanceCounterCategory AS cat ON cat.LoadTestRunId = c.LoadTestRunId AND cat.CounterCategoryId = c.CounterCategoryId
	WHERE cat.CategoryName = 'Processor' AND c.CounterName = '% Processor Time' AND i.InstanceName = '_Total'
	GROUP BY s.LoadTestRunId, cat.MachineName, s.InstanceId

	INSERT INTO TSL_ScoreCardMachineAvailableMB (LoadTestRunId, MachineName, [Min], [Avg], [Max])
	SELECT s.LoadTestRunId, s.MachineName, MIN(s.ComputedValue), AVG(s.ComputedValue), MAX(s.ComputedValue)
	FROM LoadTestComputedCounterSample AS s INNER JOIN #newRuns AS n ON n.LoadTestRunId = s.LoadTestRunId
	WHERE s.CategoryName = 'Memory' AND s.CounterName = 'Available MBytes'
	GROUP BY s.LoadTestRunId, s.MachineName

	INSERT INTO TSL_LoadTestCoreInfo (LoadTestRunId, TotalTests, PassedTests, FailedTests, AvgTT_All, TestsSec_All
		, TotalTrans, AvgTrET_All, AvgTrRT_All, TransSec_All, TotalPages, PagesSec_All, AvgPgT_All
		, TotalRequests, PassedRequests, FailedRequests, CachedRequests, ReqSec_All, AvgReqT_All, AvgReqLen_All
		, AvgTT_Pass, TestsSec_Pass, AvgTrET_Pass, AvgTrRT_Pass, TransSec_Pass, PassedPages, PagesSec_Pass, AvgPgT_Pass
		, FLAG_ContainsStepLoadProfile)
	SELECT n.LoadTestRunId, c.TotalTests, c.PassedTests, c.FailedTests, c.AvgTT_All, c.TestsSec_All
		, c.TotalTrans, c.AvgTrET_All, c.AvgTrRT_All, c.TransSec_All, c.TotalPages, c.PagesSec_All, c.AvgPgT_All
		, c.TotalRequests, c.PassedRequests, c.FailedRequests, c.CachedRequests, c.ReqSec_All, c.AvgReqT_All, c.AvgReqLen_All
		, t.AvgTime, t.Qty / n.RunDuration, tr.AvgTime, tr.AvgResponse, tr.Qty / n.RunDuration
		, p.Qty, p.Qty / n.RunDuration, p.AvgTime
		, v.FLAG_ContainsStepLoadProfile
	FROM #newRuns AS n
	INNER JOIN TSL_View_LoadTestSummary AS v ON v.LoadTestRunId = n.LoadTestRunId
	LEFT JOIN (SELECT LoadTestRunId
			, CAST(MAX(CASE WHEN CategoryName = 'LoadTest:Test' AND CounterName = 'Total Tests' THEN CumulativeValue END) AS int) AS TotalTests
			, CAST(MAX(CASE WHEN CategoryName = 'LoadTest:Test' AND CounterName = 'Passed Tests' THEN CumulativeValue END) AS int) AS PassedTests
			, CAST(MAX(CASE WHEN CategoryName = 'LoadTest:Test' AND CounterName = 'Failed Tests' THEN CumulativeValue END) AS int) AS FailedTests
			, MAX(CASE WHEN CategoryName = 'LoadTest:Test' AND CounterName = 'Avg. Test Time' THEN CumulativeValue END) AS AvgTT_All
			, MAX(CASE WHEN CategoryName = 'LoadTest:Test' AND CounterName = 'Tests/Sec' THEN CumulativeValue END) AS TestsSec_All
			, CAST(MAX(CASE WHEN CategoryName = 'LoadTest:Transaction' AND CounterName = 'Total Transactions' THEN CumulativeValue END) AS int) AS TotalTrans
			, MAX(CASE WHEN CategoryName = 'LoadTest:Transaction' AND CounterName = 'Avg. Transaction Time' THEN CumulativeValue END) AS AvgTrET_All
			, MAX(CASE WHEN CategoryName = 'LoadTest:Transaction' AND CounterName = 'Avg. Response Time' THEN CumulativeValue END) AS AvgTrRT_All
			, MAX(CASE WHEN CategoryName = 'LoadTest:Transaction' AND CounterName = 'Transactions/Sec' THEN CumulativeValue END) AS TransSec_All
			, CAST(MAX(CASE WHEN CategoryName = 'LoadTest:Page' AND CounterName = 'Total Pages' THEN CumulativeValue END) AS int) AS TotalPages
			, MAX(CASE WHEN CategoryName = 'LoadTest:Page' AND CounterName = 'Pages/Sec' THEN CumulativeValue END) AS PagesSec_All
			, MAX(CASE WHEN CategoryName = 'LoadTest:Page' AND CounterName = 'Avg. Page Time' THEN CumulativeValue END) AS AvgPgT_All
			, CAST(MAX(CASE WHEN CategoryName = 'LoadTest:Request' AND CounterName = 'Total Requests' THEN CumulativeValue END) AS int) AS TotalRequests
			, CAST(MAX(CASE WHEN CategoryName = 'LoadTest:Request' AND CounterName = 'Passed Requests' THEN CumulativeValue END) AS int) AS PassedRequests
			, CAST(MAX(CASE WHEN CategoryName = 'LoadTest:Request' AND CounterName = 'Failed Requests' THEN CumulativeValue END) AS int) AS FailedRequests
			, CAST(MAX(CASE WHEN CategoryName = 'LoadTest:Request' AND CounterName = 'Cached Requests' THEN CumulativeValue END) AS int) AS CachedRequests
			, MAX(CASE WHEN CategoryName = 'LoadTest:Request' AND CounterName = 'Requests/Sec' THEN CumulativeValue END) AS ReqSec_All
			, MAX(CASE WHEN CategoryName = 'LoadTest:Request' AND CounterName = 'Avg. Response Time' THEN CumulativeValue END) AS AvgReqT_All
			, MAX(CASE WHEN CategoryName = 'LoadTest:Request' AND CounterName = 'Avg. Content Length' THEN CumulativeValue END) AS AvgReqLen_All
		FROM LoadTestComputedCounterSummary WHERE InstanceName = '_Total' GROUP BY LoadTestRunId) AS c
		ON c.LoadTestRunId = n.LoadTestRunId
	LEFT JOIN (SELECT LoadTestRunId, CAST(COUNT(*) AS float) AS Qty, AVG(ElapsedTime) AS AvgTime
		FROM LoadTestTestDetail WHERE Outcome = 10 GROUP BY LoadTestRunId) AS t
		ON t.LoadTestRunId = n.LoadTestRunId
	LEFT JOIN (SELECT d.LoadTestRunId, CAST(COUNT(*) AS float) AS Qty, AVG(d.ElapsedTime) AS AvgTime, AVG(d.ResponseTime) AS AvgResponse
		FROM LoadTestTransactionDetail AS d INNER JOIN LoadTestTestDetail AS td
			ON td.LoadTestRunId = d.LoadTestRunId AND td.TestDetailId = d.TestDetailId
		WHERE td.Outcome = 10 GROUP BY d.LoadTestRunId) AS tr
		ON tr.LoadTestRunId = n.LoadTestRunId
	LEFT JOIN (SELECT d.LoadTestRunId, CAST(COUNT(*) AS float) AS Qty, AVG(d.ResponseTime) AS AvgTime
		FROM LoadTestPageDetail AS d INNER JOIN LoadTestTestDetail AS td
			ON td.LoadTestRunId = d.LoadTestRunId AND td.TestDetailId = d.TestDetailId
		WHERE td.Outcome = 10 GROUP BY d.LoadTestRunId) AS p
		ON p.LoadTestRunId = n.LoadTestRunId

	DROP TABLE #newRuns
END
GO

/* The run's user load (LoadTest:Scenario User Load, _Total) and the seconds from the start of the
   run to the end of each sample interval, in time order. */
--START CODE--
CREATE PROCEDURE TSL_prc_UserLoadProfile
	@RunId int
AS
SELECT CAST(s.ComputedValue AS int) AS UserLoad
	, DATEDIFF(second, r.StartTime, s.IntervalEndTime) AS ElapsedSeconds
FROM LoadTestComputedCounterSample AS s
INNER JOIN LoadTestRun AS r ON r.LoadTestRunId = s.LoadTestRunId
WHERE s.LoadTestRunId = @RunId AND s.CategoryName = 'LoadTest:Scenario' AND s.CounterName = 'User Load'
	AND s.InstanceName = '_Total'
ORDER BY s.IntervalEndTime
GO

/* Summary timing of a run from its detail rows; a part not included comes back as NULL. */
--START CODE--
CREATE PROCEDURE TSL_prc_SummaryTimingResultsForReport
	@runId int,
	@IncludeTest bit = 1,
	@IncludeTransaction bit = 1,
	@IncludePage bit = 1
AS
BEGIN
	DECLARE @duration float
	DECLARE @MaxUserLoad int
	DECLARE @TotalTests int, @PassedTests int, @FailedTests int, @AvgTestTime float, @TestsPerSec float
	DECLARE @TotalTransactions int, @AvgTransactionTime float, @TransactionsPerSec float
	DECLARE @TotalPages int, @AvgPageTime float, @PagesPerSec float

	SELECT @duration = CASE WHEN RunDuration > 0 THEN CAST(RunDuration AS float) END FROM LoadTestRun WHERE LoadTestRunId = @runId
	SELECT @MaxUserLoad = CAST(MAX(ComputedValue) AS int) FROM LoadTestComputedCounterSample
	WHERE LoadTestRunId = @runId AND CategoryName = 'LoadTest:Scenario' AND CounterName = 'User Load' AND InstanceName = '_Total'

	IF @IncludeTest = 1
	BEGIN
		SELECT @TotalTests = COUNT(*), @PassedTests = ISNULL(SUM(CASE WHEN Outcome = 10 THEN 1 ELSE 0 END), 0)
			, @AvgTestTime = AVG(ElapsedTime)
		FROM LoadTestTestDetail WHERE LoadTestRunId = @runId
		SET @FailedTests = @TotalTests - @PassedTests
		SET @TestsPerSec = CAST(@TotalTests AS float) / @duration
	END
	IF @IncludeTransaction = 1
	BEGIN
		SELECT @TotalTransactions = COUNT(*), @AvgTransactionTime = AVG(ElapsedTime)
		FROM LoadTestTransactionDetail WHERE LoadTestRunId = @runId
		SET @TransactionsPerSec = CAST(@TotalTransactions AS float) / @duration
	END
	IF @IncludePage = 1
	BEGIN
		SELECT @TotalPages = COUNT(*), @AvgPageTime = AVG(ResponseTime)
		FROM LoadTestPageDetail WHERE LoadTestRunId = @runId
		SET @PagesPerSec = CAST(@TotalPages AS float) / @duration
	END

	SELECT @runId AS RunId, @MaxUserLoad AS MaxUserLoad
		, @TotalTests AS TotalTests, @PassedTests AS PassedTests, @FailedTests AS FailedTests
		, @AvgTestTime AS AvgTestTime, @TestsPerSec AS TestsPerSec
		, @TotalTransactions AS TotalTransactions, @AvgTransactionTime AS AvgTransactionTime, @TransactionsPerSec AS TransactionsPerSec
		, @TotalPages AS TotalPages, @AvgPageTime AS AvgPageTime, @PagesPerSec AS PagesPerSec
END
GO

/* The same columns as TSL_prc_SummaryTimingResultsForReport, from the run's LoadTest counters. */
--START CODE--
CREATE PROCEDURE TSL_prc_SummaryTimingResultsUsingPerfmon
	@runId int,
	@IncludeTest bit = 1,
	@IncludeTransaction bit = 1,
	@IncludePage bit = 1
AS
BEGIN
	DECLARE @MaxUserLoad int
	DECLARE @TotalTests int, @PassedTests int, @FailedTests int, @AvgTestTime float, @TestsPerSec float
	DECLARE @TotalTransactions int, @AvgTransactionTime float, @TransactionsPerSec float
	DECLARE @TotalPages int, @AvgPageTime float, @PagesPerSec float

	SELECT @MaxUserLoad = CAST(MAX(ComputedValue) AS int) FROM LoadTestComputedCounterSample
	WHERE LoadTestRunId = @runId AND CategoryName = 'LoadTest:Scenario' AND CounterName = 'User Load' AND InstanceName = '_Total'

	IF @IncludeTest = 1
	BEGIN
		SELECT @TotalTests = CAST(MAX(CASE WHEN CounterName = 'Total Tests' THEN CumulativeValue END) AS int)
			, @PassedTests = CAST(MAX(CASE WHEN CounterName = 'Passed Tests' THEN CumulativeValue END) AS int)
			, @FailedTests = CAST(MAX(CASE WHEN CounterName = 'Failed Tests' THEN CumulativeValue END) AS int)
			, @AvgTestTime = MAX(CASE WHEN CounterName = 'Avg. Test Time' THEN CumulativeValue END)
			, @TestsPerSec = MAX(CASE WHEN CounterName = 'Tests/Sec' THEN CumulativeValue END)
		FROM LoadTestComputedCounterSummary
		WHERE LoadTestRunId = @runId AND CategoryName = 'LoadTest:Test' AND InstanceName = '_Total'
	END
	IF @IncludeTransaction = 1
	BEGIN
		SELECT @TotalTransactions = CAST(MAX(CASE WHEN CounterName = 'Total Transactions' THEN CumulativeValue END) AS int)
			, @AvgTransactionTime = MAX(CASE WHEN CounterName = 'Avg. Transaction Time' THEN CumulativeValue END)
			, @TransactionsPerSec = MAX(CASE WHEN CounterName = 'Transactions/Sec' THEN CumulativeValue END)
		FROM LoadTestComputedCounterSummary
		WHERE LoadTestRunId = @runId AND CategoryName = 'LoadTest:Transaction' AND InstanceName = '_Total'
	END
	IF @IncludePage = 1
	BEGIN
		SELECT @TotalPages = CAST(MAX(CASE WHEN CounterName = 'Total Pages' THEN CumulativeValue END) AS int)
			, @AvgPageTime = MAX(CASE WHEN CounterName = 'Avg. Page Time' THEN CumulativeValue END)
			, @PagesPerSec = MAX(CASE WHEN CounterName = 'Pages/Sec' THEN CumulativeValue END)
		FROM LoadTestComputedCounterSummary
		WHERE LoadTestRunId = @runId AND CategoryName = 'LoadTest:Page' AND InstanceName = '_Total'
	END

	SELECT @runId AS RunId, @MaxUserLoad AS MaxUserLoad
		, @TotalTests AS TotalTests, @PassedTests AS PassedTests, @FailedTests AS FailedTests
		, @AvgTestTime AS AvgTestTime, @TestsPerSec AS TestsPerSec
		, @TotalTransactions AS TotalTransactions, @AvgTransactionTime AS AvgTransactionTime, @TransactionsPerSec AS TransactionsPerSec
		, @TotalPages AS TotalPages, @AvgPageTime AS AvgPageTime, @PagesPerSec AS PagesPerSec
END
GO

/* The finished runs that started between @StartDate and @EndDate, in the run list's shape. */
--START CODE--
CREATE PROCEDURE TSL_prc_DailyStatusRunList
	@StartDate datetime,
	@EndDate datetime
AS
SELECT LoadTestRunId AS 'Run #', LoadTestName, StartTime, RunDuration, [Description], FLAG_LoadTestParsingFailed AS [ParsingFailed]
FROM TSL_View_LoadTestSummary
WHERE StartTime >= @StartDate AND StartTime <= @EndDate AND Outcome != 'InProgress'
ORDER BY LoadTestRunId DESC
GO
