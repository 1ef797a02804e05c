/* Timing tables and chart series of a run: the detail timings view, the summary, interval and
   grouped-by-name timing procedures, the perfmon series procedures, the error summary and the
   perfmon instance names view. Each object is one section. */

/* Every test, transaction and page timing of a run: its id, name, scenario and test case, the
   seconds from the start of the run, the time taken, whether its test passed and whether it fell
   in the measurement interval (outside warm-up and cool-down). */
--START CODE--
CREATE VIEW TSL_View_TimingDetails
AS
SELECT d.LoadTestRunId, 'Test' AS ItemType, d.TestCaseId AS Id, c.TestCaseName AS Name, s.ScenarioName, c.TestCaseName
	, DATEDIFF(second, r.StartTime, d.TimeStamp) AS TimeOffset, d.ElapsedTime
	, CASE WHEN d.Outcome = 10 THEN 1 ELSE 0 END AS Passed, d.InMeasurementInterval
FROM LoadTestTestDetail AS d
INNER JOIN LoadTestRun AS r ON r.LoadTestRunId = d.LoadTestRunId
INNER JOIN LoadTestCase AS c ON c.LoadTestRunId = d.LoadTestRunId AND c.TestCaseId = d.TestCaseId
INNER JOIN LoadTestScenario AS s ON s.LoadTestRunId = c.LoadTestRunId AND s.ScenarioId = c.ScenarioId
UNION ALL
SELECT d.LoadTestRunId, 'Transaction', d.TransactionId, t.TransactionName, s.ScenarioName, c.TestCaseName
	, DATEDIFF(second, r.StartTime, d.TimeStamp), d.ElapsedTime
	, CASE WHEN td.Outcome = 10 THEN 1 ELSE 0 END, d.InMeasurementInterval
FROM LoadTestTransactionDetail AS d
INNER JOIN LoadTestTestDetail AS td ON td.LoadTestRunId = d.LoadTestRunId AND td.TestDetailId = d.TestDetailId
INNER JOIN LoadTestRun AS r ON r.LoadTestRunId = d.LoadTestRunId
INNER JOIN WebLoadTestTransaction AS t ON t.LoadTestRunId = d.LoadTestRunId AND t.TransactionId = d.TransactionId
INNER JOIN LoadTestCase AS c ON c.LoadTestRunId = t.LoadTestRunId AND c.TestCaseId = t.TestCaseId
INNER JOIN LoadTestScenario AS s ON s.LoadTestRunId = c.LoadTestRunId AND s.ScenarioId = c.ScenarioId
UNION ALL
SELECT d.LoadTestRunId, 'Page', d.PageId, m.RequestUri, s.ScenarioName, c.TestCaseName
	, DATEDIFF(second, r.StartTime, d.TimeStamp), d.ResponseTime
	, CASE WHEN td.Outcome = 10 THEN 1 ELSE 0 END, d.InMeasurementInterval
FROM LoadTestPageDetail AS d
INNER JOIN LoadTestTestDetail AS td ON td.LoadTestRunId = d.LoadTestRunId AND td.TestDetailId = d.TestDetailId
INNER JOIN LoadTestRun AS r ON r.LoadTestRunId = d.LoadTestRunId
INNER JOIN WebLoadTestRequestMap AS m ON m.LoadTestRunId = d.LoadTestRunId AND m.RequestId = d.PageId
INNER JOIN LoadTestCase AS c ON c.LoadTestRunId = m.LoadTestRunId AND c.TestCaseId = m.TestCaseId
INNER JOIN LoadTestScenario AS s ON s.LoadTestRunId = c.LoadTestRunId AND s.ScenarioId = c.ScenarioId
GO

/* Timing statistics of one item type ('Test', 'Transaction' or 'Page') of a run, from the detail
   timings whose name contains @NameFilter (NULL, or the word NULL that the quoted calls pass, for
   all) and that started at or after @StartOffset and before @EndOffset seconds; a NULL leaves that bound open. Failed iterations and warm-up and cool-down
   are left out unless asked for. Percentiles are nearest-rank. @Layout picks the columns:
   1 test summary, 2 transaction summary, 3 page summary, 4 interval, 5 grouped by name,
   6 name and average. Rows are ordered by average time (slowest first) or by name. */
--START CODE--
CREATE PROCEDURE TSL_prc_TimingResults
	@runId int,
	@ItemType varchar(16),
	@Layout int,
	@NameFilter nvarchar(2048) = NULL,
	@StartOffset int = NULL,
	@EndOffset int = NULL,
	@IncludeFailed bit = 0,
	@OrderByAverageTime bit = 1,
	@IncludeWarmupCooldown bit = 0,
	@NumberOfRows int = NULL
AS
BEGIN
	IF @NumberOfRows IS NULL OR @NumberOfRows < 1
		SET @NumberOfRows = 2147483647

	CREATE TABLE #d (Id int NOT NULL, Name nvarchar(2048) NOT NULL, ScenarioName nvarchar(255) NOT NULL
		, TestCaseName nvarchar(255) NOT NULL, T float NOT NULL)
	INSERT INTO #d (Id, Name, ScenarioName, TestCaseName, T)
	SELECT CASE WHEN @Layout = 5 THEN 0 ELSE Id END, Name
		, CASE WHEN @Layout = 5 THEN '' ELSE ScenarioName END
		, CASE WHEN @Layout = 5 THEN '' ELSE TestCaseName END, ElapsedTime
	FROM TSL_View_TimingDetails
	WHERE LoadTestRunId = @runId AND ItemType = @ItemType
		AND (NULLIF(@NameFilter, 'NULL') IS NULL OR Name LIKE '%' + @NameFilter + '%')
		AND (@StartOffset IS NULL OR TimeOffset >= @StartOffset)
		AND (@EndOffset IS NULL OR TimeOffset < @EndOffset)
		AND (@IncludeFailed = 1 OR Passed = 1)
		AND (@IncludeWarmupCooldown = 1 OR InMeasurementInterval = 1)

	CREATE TABLE #s (Id int NOT NULL, Name nvarchar(2048) NOT NULL, ScenarioName nvarchar(255) NOT NULL
		, TestCaseName nvarchar(255) NOT NULL, Qty int NOT NULL, MinT float NOT NULL, AvgT float NOT NULL
		, MaxT float NOT NULL, StdDevT float NOT NULL, P90 float NOT NULL, P95 float NOT NULL)
	INSERT INTO #s (Id, Name, ScenarioName, TestCaseName, Qty, MinT, AvgT, MaxT, StdDevT, P90, P95)
	SELECT n.Id, n.Name, n.ScenarioName, n.TestCaseName, n.Qty, MIN(r.T), AVG(r.T), MAX(r.T), ISNULL(STDEV(r.T), 0)
		, MIN(CASE WHEN r.Rn * 100 >= n.Qty * 90 THEN r.T END)
		, MIN(CASE WHEN r.Rn * 100 >= n.Qty * 95 THEN r.T END)
	FROM (SELECT Id, Name, T, ROW_NUMBER() OVER (PARTITION BY Id, Name ORDER BY T) AS Rn FROM #d) AS r
	INNER JOIN (SELECT Id, Name, ScenarioName, TestCaseName, COUNT_BIG(*) AS Qty FROM #d
		GROUP BY Id, Name, ScenarioName, TestCaseName) AS n ON n.Id = r.Id AND n.Name = r.Name
	GROUP BY n.Id, n.Name, n.ScenarioName, n.TestCaseName, n.Qty

	IF @Layout = 1
		SELECT TOP (@NumberOfRows) Name, ScenarioName, Name AS TestNameWithId, Qty AS [Count]
			, CAST(MinT AS decimal(15,3)) AS [Min], CAST(AvgT AS decimal(15,3)) AS [Avg], CAST(MaxT AS decimal(15,3)) AS [Max]
			, CAST(StdDevT AS decimal(15,3)) AS [StdDev], CAST(P90 AS decimal(15,3)) AS [90%], CAST(P95 AS decimal(15,3)) AS [95%]
		FROM #s ORDER BY CASE WHEN @OrderByAverageTime = 1 THEN AvgT END DESC, Name, Id
	ELSE IF @Layout = 2
		SELECT TOP (@NumberOfRows) Name, ScenarioName, TestCaseName, Name AS TransactionNameWithId, Qty AS [Count]
			, CAST(MinT AS decimal(15,3)) AS [Min], CAST(AvgT AS decimal(15,3)) AS [Avg], CAST(MaxT AS decimal(15,3)) AS [Max]
			, CAST(StdDevT AS decimal(15,3)) AS [StdDev], CAST(P90 AS decimal(15,3)) AS [90%], CAST(P95 AS decimal(15,3)) AS [95%]
		FROM #s ORDER BY CASE WHEN @OrderByAverageTime = 1 THEN AvgT END DESC, Name, Id
	ELSE IF @Layout = 3
		SELECT TOP (@NumberOfRows) Id, Name, Qty AS [Count]
			, CAST(MinT AS decimal(15,3)) AS [Min], CAST(AvgT AS decimal(15,3)) AS [Avg], CAST(MaxT AS decimal(15,3)) AS [Max]
			, CAST(StdDevT AS decimal(15,3)) AS [StdDev], CAST(P90 AS decimal(15,3)) AS [90%], CAST(P95 AS decimal(15,3)) AS [95%]
		FROM #s ORDER BY CASE WHEN @OrderByAverageTime = 1 THEN AvgT END DESC, Name, Id
	ELSE IF @Layout = 4
		SELECT TOP (@NumberOfRows) Id, Name, Qty AS [Count]
			, CAST(MinT AS decimal(15,3)) AS Minimum, CAST(AvgT AS decimal(15,3)) AS Average, CAST(MaxT AS decimal(15,3)) AS Maximum
			, CAST(StdDevT AS decimal(15,3)) AS StandardDeviation, CAST(P90 AS decimal(15,3)) AS Percentile90, CAST(P95 AS decimal(15,3)) AS Percentile95
		FROM #s ORDER BY CASE WHEN @OrderByAverageTime = 1 THEN AvgT END DESC, Name, Id
	ELSE IF @Layout = 5
		SELECT TOP (@NumberOfRows) Name, Qty AS [Count]
			, CAST(MinT AS decimal(15,3)) AS Minimum, CAST(AvgT AS decimal(15,3)) AS Average, CAST(MaxT AS decimal(15,3)) AS Maximum
			, CAST(StdDevT AS decimal(15,3)) AS StandardDeviation, CAST(P90 AS decimal(15,3)) AS Percentile90, CAST(P95 AS decimal(15,3)) AS Percentile95
		FROM #s ORDER BY CASE WHEN @OrderByAverageTime = 1 THEN AvgT END DESC, Name, Id
	ELSE
		SELECT TOP (@NumberOfRows) Name, CAST(AvgT AS decimal(15,3)) AS Average
		FROM #s ORDER BY CASE WHEN @OrderByAverageTime = 1 THEN AvgT END DESC, Name, Id

	DROP TABLE #s
	DROP TABLE #d
END
GO

/* Summary timing tables of a run, as the report and the Tables ribbon show them. */
--START CODE--
CREATE PROCEDURE TSL_prc_Summary_TestResults
	@runId int, @NameFilter nvarchar(2048) = NULL, @StartOffset int = NULL, @EndOffset int = NULL,
	@IncludeFailedTests bit = 0, @OrderByAverageTime bit = 1, @IncludeWarmupCooldown bit = 0, @NumberOfRows int = NULL
AS
EXEC TSL_prc_TimingResults @runId = @runId, @ItemType = 'Test', @Layout = 1, @NameFilter = @NameFilter,
	@StartOffset = @StartOffset, @EndOffset = @EndOffset, @IncludeFailed = @IncludeFailedTests,
	@OrderByAverageTime = @OrderByAverageTime, @IncludeWarmupCooldown = @IncludeWarmupCooldown, @NumberOfRows = @NumberOfRows
GO

--START CODE--
CREATE PROCEDURE TSL_prc_Summary_TransactionResults
	@runId int, @NameFilter nvarchar(2048) = NULL, @StartOffset int = NULL, @EndOffset int = NULL,
	@IncludeFailedTransactions bit = 0, @OrderByAverageTime bit = 1, @IncludeWarmupCooldown bit = 0, @NumberOfRows int = NULL
AS
EXEC TSL_prc_TimingResults @runId = @runId, @ItemType = 'Transaction', @Layout = 2, @NameFilter = @NameFilter,
	@StartOffset = @StartOffset, @EndOffset = @EndOffset, @IncludeFailed = @IncludeFailedTransactions,
	@OrderByAverageTime = @OrderByAverageTime, @IncludeWarmupCooldown = @IncludeWarmupCooldown, @NumberOfRows = @NumberOfRows
GO

--START CODE--
CREATE PROCEDURE TSL_prc_Summary_PageResults
	@runId int, @NameFilter nvarchar(2048) = NULL, @StartOffset int = NULL, @EndOffset int = NULL,
	@IncludeFailedPages bit = 0, @OrderByAverageTime bit = 1, @IncludeWarmupCooldown bit = 0, @NumberOfRows int = NULL
AS
EXEC TSL_prc_TimingResults @runId = @runId, @ItemType = 'Page', @Layout = 3, @NameFilter = @NameFilter,
	@StartOffset = @StartOffset, @EndOffset = @EndOffset, @IncludeFailed = @IncludeFailedPages,
	@OrderByAverageTime = @OrderByAverageTime, @IncludeWarmupCooldown = @IncludeWarmupCooldown, @NumberOfRows = @NumberOfRows
GO

/* Timing of one interval of a run: the id, the name and the value columns the interval tables offer. */
--START CODE--
CREATE PROCEDURE TSL_prc_Interval_TestResults
	@runId int, @NameFilter nvarchar(2048) = NULL, @StartOffset int = NULL, @EndOffset int = NULL,
	@IncludeFailedTests bit = 0, @OrderByAverageTime bit = 1, @IncludeWarmupCooldown bit = 0, @NumberOfRows int = NULL
AS
EXEC TSL_prc_TimingResults @runId = @runId, @ItemType = 'Test', @Layout = 4, @NameFilter = @NameFilter,
	@StartOffset = @StartOffset, @EndOffset = @EndOffset, @IncludeFailed = @IncludeFailedTests,
	@OrderByAverageTime = @OrderByAverageTime, @IncludeWarmupCooldown = @IncludeWarmupCooldown, @NumberOfRows = @NumberOfRows
GO

--START CODE--
CREATE PROCEDURE TSL_prc_Interval_TransactionResults
	@runId int, @NameFilter nvarchar(2048) = NULL, @StartOffset int = NULL, @EndOffset int = NULL,
	@IncludeFailedTransactions bit = 0, @OrderByAverageTime bit = 1, @IncludeWarmupCooldown bit = 0, @NumberOfRows int = NULL
AS
EXEC TSL_prc_TimingResults @runId = @runId, @ItemType = 'Transaction', @Layout = 4, @NameFilter = @NameFilter,
	@StartOffset = @StartOffset, @EndOffset = @EndOffset, @IncludeFailed = @IncludeFailedTransactions,
	@OrderByAverageTime = @OrderByAverageTime, @IncludeWarmupCooldown = @IncludeWarmupCooldown, @NumberOfRows = @NumberOfRows
GO

--START CODE--
CREATE PROCEDURE TSL_prc_Interval_PageResults
	@runId int, @NameFilter nvarchar(2048) = NULL, @StartOffset int = NULL, @EndOffset int = NULL,
	@IncludeFailedPages bit = 0, @OrderByAverageTime bit = 1, @IncludeWarmupCooldown bit = 0, @NumberOfRows int = NULL
AS
EXEC TSL_prc_TimingResults @runId = @runId, @ItemType = 'Page', @Layout = 4, @NameFilter = @NameFilter,
	@StartOffset = @StartOffset, @EndOffset = @EndOffset, @IncludeFailed = @IncludeFailedPages,
	@OrderByAverageTime = @OrderByAverageTime, @IncludeWarmupCooldown = @IncludeWarmupCooldown, @NumberOfRows = @NumberOfRows
GO

/* Passed transaction and page timings of a run in the measurement interval, one row a name. */
--START CODE--
CREATE PROCEDURE TSL_prc_TransactionResults_GroupedByName
	@runId int, @StartOffset int = NULL, @EndOffset int = NULL, @NameFilter nvarchar(2048) = NULL, @NumberOfRows int = NULL
AS
EXEC TSL_prc_TimingResults @runId = @runId, @ItemType = 'Transaction', @Layout = 5, @NameFilter = @NameFilter,
	@StartOffset = @StartOffset, @EndOffset = @EndOffset, @NumberOfRows = @NumberOfRows
GO

--START CODE--
CREATE PROCEDURE TSL_prc_PageResults_GroupedByName
	@runId int, @StartOffset int = NULL, @EndOffset int = NULL, @NameFilter nvarchar(2048) = NULL, @NumberOfRows int = NULL
AS
EXEC TSL_prc_TimingResults @runId = @runId, @ItemType = 'Page', @Layout = 5, @NameFilter = @NameFilter,
	@StartOffset = @StartOffset, @EndOffset = @EndOffset, @NumberOfRows = @NumberOfRows
GO

/* The slowest passed tests, transactions and pages of one interval of a run, with their average time. */
--START CODE--
CREATE PROCEDURE VSLT_prc_Interval_TestResults
	@RunId int, @NameFilter nvarchar(2048) = NULL, @StartOffset int = NULL, @EndOffset int = NULL, @NumberOfRows int = NULL
AS
EXEC TSL_prc_TimingResults @runId = @RunId, @ItemType = 'Test', @Layout = 6, @NameFilter = @NameFilter,
	@StartOffset = @StartOffset, @EndOffset = @EndOffset, @IncludeWarmupCooldown = 1, @NumberOfRows = @NumberOfRows
GO

--START CODE--
CREATE PROCEDURE VSLT_prc_Interval_TransactionResults
	@RunId int, @NameFilter nvarchar(2048) = NULL, @StartOffset int = NULL, @EndOffset int = NULL, @NumberOfRows int = NULL
AS
EXEC TSL_prc_TimingResults @runId = @RunId, @ItemType = 'Transaction', @Layout = 6, @NameFilter = @NameFilter,
	@StartOffset = @StartOffset, @EndOffset = @EndOffset, @IncludeWarmupCooldown = 1, @NumberOfRows = @NumberOfRows
GO

--START CODE--
CREATE PROCEDURE VSLT_prc_Interval_PageResults
	@RunId int, @NameFilter nvarchar(2048) = NULL, @StartOffset int = NULL, @EndOffset int = NULL, @NumberOfRows int = NULL
AS
EXEC TSL_prc_TimingResults @runId = @RunId, @ItemType = 'Page', @Layout = 6, @NameFilter = @NameFilter,
	@StartOffset = @StartOffset, @EndOffset = @EndOffset, @IncludeWarmupCooldown = 1, @NumberOfRows = @NumberOfRows
GO

/* The average of a perfmon counter on each machine over the samples taken from @StartOffset to
   @EndOffset seconds into the run (both included); @Instance and @Machine are LIKE patterns. */
--START CODE--
CREATE PROCEDURE VSLT_prc_Interval_PerfmonCounters
	@RunId int, @Category nvarchar(255), @Counter nvarchar(255), @Instance nvarchar(255),
	@StartOffset int, @EndOffset int, @Machine nvarchar(255) = NULL
AS
SELECT s.MachineName AS Machine, CAST(AVG(s.ComputedValue) AS decimal(15,2)) AS Average
FROM LoadTestComputedCounterSample AS s
INNER JOIN LoadTestRun AS r ON r.LoadTestRunId = s.LoadTestRunId
WHERE s.LoadTestRunId = @RunId AND s.CategoryName = @Category AND s.CounterName = @Counter
	AND s.InstanceName LIKE @Instance AND (@Machine IS NULL OR s.MachineName LIKE @Machine)
	AND DATEDIFF(second, r.StartTime, s.IntervalEndTime) >= @StartOffset
	AND DATEDIFF(second, r.StartTime, s.IntervalEndTime) <= @EndOffset
GROUP BY s.MachineName
ORDER BY s.MachineName
GO

/* The most frequent messages of a run: how often, the type, the text, the test and the request. */
--START CODE--
CREATE PROCEDURE VSLT_prc_ErrorSummary
	@RunId int, @NumberOfRows int = 10
AS
SELECT TOP (@NumberOfRows) COUNT(*) AS [Count], SubType AS [Type], MessageText AS [Message]
	, TestCaseName AS [Test], RequestUri AS [Request]
FROM LoadTestMessageView
WHERE LoadTestRunId = @RunId
GROUP BY SubType, MessageText, TestCaseName, RequestUri
ORDER BY COUNT(*) DESC, SubType
GO

/* The samples of a perfmon counter instance, or of the LoadTest counter of a test, transaction or
   page, as chart series: the value and the seconds from the start of the run to the sample. */
--START CODE--
CREATE PROCEDURE TSL_prc_PerfCounterValuesByInstanceId
	@RunId int, @InstanceId int
AS
SELECT CAST(s.ComputedValue AS real) AS ComputedValue, DATEDIFF(second, r.StartTime, t.IntervalEndTime) AS [Test Time]
FROM LoadTestPerformanceCounterSample AS s
INNER JOIN LoadTestRunInterval AS t ON t.LoadTestRunId = s.LoadTestRunId AND t.TestRunIntervalId = s.TestRunIntervalId
INNER JOIN LoadTestRun AS r ON r.LoadTestRunId = s.LoadTestRunId
WHERE s.LoadTestRunId = @RunId AND s.InstanceId = @InstanceId
ORDER BY t.IntervalEndTime
GO

--START CODE--
CREATE PROCEDURE TSL_prc_PerfCounterValuesFromTestCaseSamples
	@RunId int, @TestCaseName nvarchar(255)
AS
SELECT CAST(s.ComputedValue AS real) AS ComputedValue, DATEDIFF(second, r.StartTime, s.IntervalEndTime) AS [Test Time]
FROM LoadTestComputedCounterSample AS s
INNER JOIN LoadTestRun AS r ON r.LoadTestRunId = s.LoadTestRunId
WHERE s.LoadTestRunId = @RunId AND s.CategoryName = 'LoadTest:Test' AND s.CounterName = 'Avg. Test Time'
	AND s.InstanceName = @TestCaseName
ORDER BY s.IntervalEndTime
GO

--START CODE--
CREATE PROCEDURE TSL_prc_PerfCounterValuesFromTransactionSamples
	@RunId int, @TransactionName nvarchar(255)
AS
SELECT CAST(s.ComputedValue AS real) AS ComputedValue, DATEDIFF(second, r.StartTime, s.IntervalEndTime) AS [Test Time]
FROM LoadTestComputedCounterSample AS s
INNER JOIN LoadTestRun AS r ON r.LoadTestRunId = s.LoadTestRunId
WHERE s.LoadTestRunId = @RunId AND s.CategoryName = 'LoadTest:Transaction' AND s.CounterName = 'Avg. Transaction Time'
	AND s.InstanceName = @TransactionName
ORDER BY s.IntervalEndTime
GO

/* A page's instance carries its request id; without @RequestId every page of that address counts. */
--START CODE--
CREATE PROCEDURE TSL_prc_PerfCounterValuesFromPageSamples
	@RunId int, @RequestUri nvarchar(2048), @RequestId int = NULL
AS
SELECT CAST(s.ComputedValue AS real) AS ComputedValue, DATEDIFF(second, r.StartTime, t.IntervalEndTime) AS [Test Time]
FROM LoadTestPerformanceCounterSample AS s
INNER JOIN LoadTestRunInterval AS t ON t.LoadTestRunId = s.LoadTestRunId AND t.TestRunIntervalId = s.TestRunIntervalId
INNER JOIN LoadTestRun AS r ON r.LoadTestRunId = s.LoadTestRunId
INNER JOIN LoadTestPerformanceCounterInstance AS i ON i.LoadTestRunId = s.LoadTestRunId AND i.InstanceId = s.InstanceId
INNER JOIN LoadTestPerformanceCounter AS c ON c.LoadTestRunId = i.LoadTestRunId AND c.CounterId = i.CounterId
INNER JOIN LoadTestPerformanceCounterCategory AS cat ON cat.LoadTestRunId = c.LoadTestRunId AND cat.CounterCategoryId = c.CounterCategoryId
WHERE s.LoadTestRunId = @RunId AND cat.CategoryName = 'LoadTest:Page' AND c.CounterName = 'Avg. Page Time'
	AND i.InstanceName = @RequestUri AND (@RequestId IS NULL OR i.LoadTestItemId = @RequestId)
ORDER BY t.IntervalEndTime
GO

/* Every perfmon counter instance of every run with its machine, category, counter and instance
   names, and its counter path (\\machine\category(instance)\counter) as InstanceName. */
--START CODE--
CREATE VIEW MTSL_View_PerfmonInstanceNamesAndIds
AS
SELECT i.LoadTestRunId, i.InstanceId, cat.CategoryName, c.CounterName, i.InstanceName AS Instance, cat.MachineName
	, '\\' + cat.MachineName + '\' + cat.CategoryName + '(' + i.InstanceName + ')\' + c.CounterName AS InstanceName
FROM LoadTestPerformanceCounterInstance AS i
INNER JOIN LoadTestPerformanceCounter AS c ON c.LoadTestRunId = i.LoadTestRunId AND c.CounterId = i.CounterId
INNER JOIN LoadTestPerformanceCounterCategory AS cat ON cat.LoadTestRunId = c.LoadTestRunId AND cat.CounterCategoryId = c.CounterCategoryId
GO
