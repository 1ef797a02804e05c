/*== Perfmon import and export ==*/
--START CODE--
CREATE TABLE TSL_StagingTableForPerfmonImports (
	instanceId int NOT NULL,
	machineName nvarchar(255) NOT NULL,
	categoryName nvarchar(255) NOT NULL,
	counterName nvarchar(255) NOT NULL,
	instanceName nvarchar(255) NOT NULL,
	cumulativeValue real NULL
)
GO
--START CODE--
CREATE PROCEDURE TSL_prc_GetStartingValuesForImportingPerfmon
	@RunId int
AS
BEGIN
	SET NOCOUNT ON
	-- The run's time window, the next free ids of the run and its sample interval
	SELECT MIN(IntervalStartTime) AS FirstIntervalTime, MAX(IntervalEndTime) AS LastIntervalTime
		,(SELECT ISNULL(MAX(CounterCategoryId), 0) + 1 FROM LoadTestPerformanceCounterCategory WHERE LoadTestRunId = @RunId) AS CounterCategoryId
		,(SELECT ISNULL(MAX(CounterId), 0) + 1 FROM LoadTestPerformanceCounter WHERE LoadTestRunId = @RunId) AS CounterId
		,(SELECT ISNULL(MAX(InstanceId), 0) + 1 FROM LoadTestPerformanceCounterInstance WHERE LoadTestRunId = @RunId) AS InstanceId
		,(SELECT TOP 1 DATEDIFF(second, IntervalStartTime, IntervalEndTime) FROM LoadTestRunInterval
			WHERE LoadTestRunId = @RunId ORDER BY TestRunIntervalId) AS IntervalSpan
		,COUNT(*) AS IntervalQty
	FROM LoadTestRunInterval WHERE LoadTestRunId = @RunId
END
GO
--START CODE--
CREATE PROCEDURE TSL_prc_UpdatePerfmonTablesFromImport
	@RunId int
AS
BEGIN
	DECLARE @CategoryId int, @CounterId int
	SELECT @CategoryId = ISNULL(MAX(CounterCategoryId), 0) FROM LoadTestPerformanceCounterCategory WHERE LoadTestRunId = @RunId
	SELECT @CounterId = ISNULL(MAX(CounterId), 0) FROM LoadTestPerformanceCounter WHERE LoadTestRunId = @RunId

	-- Categories (a machine's category) the run does not hold yet, started when their first sample was taken
	INSERT INTO LoadTestPerformanceCounterCategory (LoadTestRunId, CounterCategoryId, CategoryName, MachineName, StartTimeStamp100nSec)
	SELECT @RunId, @CategoryId + ROW_NUMBER() OVER (ORDER BY s.machineName, s.categoryName), s.categoryName, s.machineName
		,ISNULL((SELECT MIN(p.SampleTimeStamp100nSec) FROM LoadTestPerformanceCounterSample AS p
			INNER JOIN TSL_StagingTableForPerfmonImports AS t ON t.instanceId = p.InstanceId
			WHERE p.LoadTestRunId = @RunId AND t.machineName = s.machineName AND t.categoryName = s.categoryName), 0)
	FROM (SELECT DISTINCT machineName, categoryName FROM TSL_StagingTableForPerfmonImports) AS s
	WHERE NOT EXISTS (SELECT * FROM LoadTestPerformanceCounterCategory AS c
		WHERE c.LoadTestRunId = @RunId AND c.MachineName = s.machineName AND c.CategoryName = s.categoryName)

	-- Counters of those categories the run does not hold yet
	INSERT INTO LoadTestPerformanceCounter (LoadTestRunId, CounterCategoryId, CounterId, CounterName)
	SELECT @RunId, s.CounterCategoryId, @CounterId + ROW_NUMBER() OVER (ORDER BY s.CounterCategoryId, s.counterName), s.counterName
	FROM (SELECT DISTINCT c.CounterCategoryId, t.counterName FROM TSL_StagingTableForPerfmonImports AS t
		INNER JOIN LoadTestPerformanceCounterCategory AS c
			ON c.LoadTestRunId = @RunId AND c.MachineName = t.machineName AND c.CategoryName = t.categoryName) AS s
	WHERE NOT EXISTS (SELECT * FROM LoadTestPerformanceCounter AS p
		WHERE p.LoadTestRunId = @RunId AND p.CounterCategoryId = s.CounterCategoryId AND p.CounterName = s.counterName)

	-- An instance a staging row, with the id its samples were written with and their average as its cumulative value
	INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, InstanceName, CumulativeValue)
	SELECT @RunId, p.CounterId, t.instanceId, t.instanceName
		,(SELECT AVG(s.ComputedValue) FROM LoadTestPerformanceCounterSample AS s WHERE s.LoadTestRunId = @RunId AND s.InstanceId = t.instanceId)
	FROM TSL_StagingTableForPerfmonImports AS t
	INNER JOIN LoadTestPerformanceCounterCategory AS c
		ON c.LoadTestRunId = @RunId AND c.MachineName = t.machineName AND c.CategoryName = t.categoryName
	INNER JOIN LoadTestPerformanceCounter AS p
		ON p.LoadTestRunId = @RunId AND p.CounterCategoryId = c.CounterCategoryId AND p.CounterName = t.counterName

	DELETE FROM TSL_StagingTableForPerfmonImports
END
GO
--START CODE--
CREATE PROCEDURE TSL_prc_PerfCounterExportToCSV
	@runId int,
	@InstanceName nvarchar(1000)
AS
BEGIN
	SET NOCOUNT ON
	-- The samples of the counters whose path (\\machine\category(instance)\counter) is LIKE @InstanceName
	CREATE TABLE #samples (TestRunIntervalId int, InstanceId int, CounterPath nvarchar(1000), ComputedValue real, SampleTimeStamp100nSec bigint)
	INSERT INTO #samples (TestRunIntervalId, InstanceId, CounterPath, ComputedValue, SampleTimeStamp100nSec)
	SELECT s.TestRunIntervalId, s.InstanceId, n.CounterPath, s.ComputedValue, s.SampleTimeStamp100nSec
	FROM LoadTestPerformanceCounterSample AS s
	INNER JOIN (SELECT i.InstanceId, '\\' + c.MachineName + '\' + c.CategoryName
			+ CASE WHEN i.InstanceName = 'systemdiagnosticsperfcounterlibsingleinstance' THEN '' ELSE '(' + i.InstanceName + ')' END
			+ '\' + p.CounterName AS CounterPath
		FROM LoadTestPerformanceCounterInstance AS i
		INNER JOIN LoadTestPerformanceCounter AS p ON p.LoadTestRunId = i.LoadTestRunId AND p.CounterId = i.CounterId
		INNER JOIN LoadTestPerformanceCounterCategory AS c ON c.LoadTestRunId = p.LoadTestRunId AND c.CounterCategoryId = p.CounterCategoryId
		WHERE i.LoadTestRunId = @runId) AS n ON n.InstanceId = s.InstanceId
	WHERE s.LoadTestRunId = @runId AND n.CounterPath LIKE @InstanceName

	-- A row an interval, timed by its first sample (UTC file time in 100 ns ticks, shown as server local time)
	CREATE TABLE #times (TestRunIntervalId int, SampleTime datetime)
	INSERT INTO #times (TestRunIntervalId, SampleTime)
	SELECT TestRunIntervalId, DATEADD(minute, DATEDIFF(minute, GETUTCDATE(), GETDATE()),
		DATEADD(millisecond, CAST((MIN(SampleTimeStamp100nSec) - 94354848000000000) % 864000000000 / 10000 AS int),
		DATEADD(day, CAST((MIN(SampleTimeStamp100nSec) - 94354848000000000) / 864000000000 AS int), '19000101')))
	FROM #samples GROUP BY TestRunIntervalId

	-- A column a counter path (its first 128 characters, the most a column name holds); only ids and quoted names go into the statement
	DECLARE @sql nvarchar(max), @id int, @path nvarchar(1000)
	SET @sql = 'SELECT t.SampleTime AS [(PDH-CSV 4.0)]'
	DECLARE cur CURSOR FOR SELECT DISTINCT InstanceId, CounterPath FROM #samples ORDER BY InstanceId
	OPEN cur
	FETCH NEXT FROM cur INTO @id, @path
	WHILE @@FETCH_STATUS = 0
	BEGIN
		SET @sql = @sql + ', MAX(CASE WHEN s.InstanceId = ' + CAST(@id AS varchar(12)) + ' THEN s.ComputedValue END) AS [' + REPLACE(LEFT(@path, 128), ']', ']]') + ']'
		FETCH NEXT FROM cur INTO @id, @path
	END
	CLOSE cur
	DEALLOCATE cur
	SET @sql = @sql + ' FROM #samples AS s INNER JOIN #times AS t ON t.TestRunIntervalId = s.TestRunIntervalId'
		+ ' GROUP BY t.TestRunIntervalId, t.SampleTime ORDER BY t.TestRunIntervalId'
	EXEC (@sql)
END
GO
