-- Runs 21 and 22: the same window, 20 intervals of 15 s from 2026-01-05 10:00:00.
-- Run 21 holds perfmon counters of its controller CTRL1, with a sample an interval.
INSERT INTO LoadTestRun (LoadTestRunId, LoadTestName, Description, StartTime, EndTime, RunDuration, WarmupTime, RunSettingUsed, IsLocalRun, ControllerName, Outcome, Comment, LoadTestSchemaRev, CooldownTime)
VALUES (21, 'PerfmonRun', 'Perfmon counters', '2026-01-05 10:00:00', '2026-01-05 10:05:00', 300, 0, 'Run Settings1', 0, 'CTRL1', 'Completed', '', 11, 0)
INSERT INTO LoadTestRun (LoadTestRunId, LoadTestName, Description, StartTime, EndTime, RunDuration, WarmupTime, RunSettingUsed, IsLocalRun, ControllerName, Outcome, Comment, LoadTestSchemaRev, CooldownTime)
VALUES (22, 'PerfmonRun', 'No perfmon counters', '2026-01-05 10:00:00', '2026-01-05 10:05:00', 300, 0, 'Run Settings1', 0, 'CTRL1', 'Completed', '', 11, 0)

DECLARE @i int
SET @i = 1
WHILE @i <= 20
BEGIN
	INSERT INTO LoadTestRunInterval (LoadTestRunId, TestRunIntervalId, IntervalStartTime, IntervalEndTime)
	SELECT LoadTestRunId, @i, DATEADD(second, 15 * (@i - 1), StartTime), DATEADD(second, 15 * @i, StartTime) FROM LoadTestRun WHERE LoadTestRunId IN (21, 22)
	SET @i = @i + 1
END

INSERT INTO LoadTestPerformanceCounterCategory (LoadTestRunId, CounterCategoryId, MachineName, CategoryName, StartTimeStamp100nSec) VALUES (21, 1, 'CTRL1', 'LoadTest:Test', 0)
INSERT INTO LoadTestPerformanceCounterCategory (LoadTestRunId, CounterCategoryId, MachineName, CategoryName, StartTimeStamp100nSec) VALUES (21, 2, 'CTRL1', 'Processor', 0)
INSERT INTO LoadTestPerformanceCounter (LoadTestRunId, CounterCategoryId, CounterId, CounterName, HigherIsBetter) VALUES (21, 1, 1, 'Total Tests', 1)
INSERT INTO LoadTestPerformanceCounter (LoadTestRunId, CounterCategoryId, CounterId, CounterName, HigherIsBetter) VALUES (21, 2, 2, '% Processor Time', 0)
INSERT INTO LoadTestPerformanceCounter (LoadTestRunId, CounterCategoryId, CounterId, CounterName, HigherIsBetter) VALUES (21, 2, 3, '% User Time', 0)
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, InstanceName, CumulativeValue) VALUES (21, 1, 1, '_Total', 200)
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, InstanceName, CumulativeValue) VALUES (21, 2, 2, '0', 40)
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, InstanceName, CumulativeValue) VALUES (21, 2, 3, '1', 50)
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, InstanceName, CumulativeValue) VALUES (21, 3, 4, '_Total', 30)

-- Sampled at each interval's end, as file time (100 ns ticks since 1601, the interval time taken as UTC)
INSERT INTO LoadTestPerformanceCounterSample (LoadTestRunId, TestRunIntervalId, InstanceId, ComputedValue, RawValue, BaseValue, CounterFrequency, SystemFrequency, SampleTimeStamp, SampleTimeStamp100nSec, CounterType, ThresholdRuleResult)
SELECT t.LoadTestRunId, t.TestRunIntervalId, n.InstanceId, 10 * n.InstanceId + t.TestRunIntervalId, 10 * n.InstanceId + t.TestRunIntervalId, 1, 0, 0
	,CAST(DATEDIFF(second, '19000101', t.IntervalEndTime) AS bigint) * 10000 + 9435484800000
	,CAST(DATEDIFF(second, '19000101', t.IntervalEndTime) AS bigint) * 10000000 + 94354848000000000, 65536, 0
FROM LoadTestRunInterval AS t INNER JOIN LoadTestPerformanceCounterInstance AS n ON n.LoadTestRunId = t.LoadTestRunId
WHERE t.LoadTestRunId = 21
