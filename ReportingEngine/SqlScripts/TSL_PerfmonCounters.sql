/* The perfmon counters of a run for the Run Results grid: an instance a row with the minimum,
   average and maximum of its samples, of the counters whose name contains @NameFilter (NULL, or the word NULL, for all). */

--START CODE--
CREATE PROCEDURE TSL_prc_Summary_PerfmonCounters
	@RunId int,
	@NameFilter nvarchar(255) = NULL
AS
SELECT cat.MachineName, cat.CategoryName, c.CounterName, i.InstanceName
	, CAST(MIN(s.ComputedValue) AS decimal(28,3)) AS [Min]
	, CAST(AVG(s.ComputedValue) AS decimal(28,3)) AS [Avg]
	, CAST(MAX(s.ComputedValue) AS decimal(28,3)) AS [Max]
FROM LoadTestPerformanceCounterCategory AS cat
INNER JOIN LoadTestPerformanceCounter AS c ON c.LoadTestRunId = cat.LoadTestRunId AND c.CounterCategoryId = cat.CounterCategoryId
INNER JOIN LoadTestPerformanceCounterInstance AS i ON i.LoadTestRunId = c.LoadTestRunId AND i.CounterId = c.CounterId
INNER JOIN LoadTestPerformanceCounterSample AS s ON s.LoadTestRunId = i.LoadTestRunId AND s.InstanceId = i.InstanceId
WHERE cat.LoadTestRunId = @RunId AND (NULLIF(@NameFilter, 'NULL') IS NULL OR c.CounterName LIKE '%' + @NameFilter + '%')
GROUP BY cat.MachineName, cat.CategoryName, c.CounterName, i.InstanceName
ORDER BY cat.MachineName, cat.CategoryName, c.CounterName, i.InstanceName
GO
