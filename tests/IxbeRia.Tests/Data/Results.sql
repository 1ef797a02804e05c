-- Run 11: a step load (10 users for the first minute, 20 for the second) with timing details of
-- two tests, their transactions and pages, messages and perfmon samples of CTRL1 and WEB1 every
-- 5 seconds. Offsets are seconds from the start of the run.
INSERT INTO LoadTestRun (LoadTestRunId, LoadTestName, Description, StartTime, EndTime, RunDuration, WarmupTime,
    RunSettingUsed, IsLocalRun, ControllerName, Outcome, CooldownTime)
VALUES (11, 'StepLoad', 'Two steps', '2026-04-01T10:00:00', '2026-04-01T10:02:00', 120, 10,
    'Run Settings1', 0, 'CTRL1', 'Completed', 0)
INSERT INTO LoadTestRunAgent (LoadTestRunId, AgentId, AgentName) VALUES (11, 1, 'AGENT1')
INSERT INTO LoadTestScenario (LoadTestRunId, ScenarioId, ScenarioName) VALUES (11, 1, 'Shop')
INSERT INTO LoadTestCase (LoadTestRunId, TestCaseId, ScenarioId, TestCaseName) VALUES (11, 1, 1, 'Login')
INSERT INTO LoadTestCase (LoadTestRunId, TestCaseId, ScenarioId, TestCaseName) VALUES (11, 2, 1, 'Browse')
INSERT INTO WebLoadTestTransaction (LoadTestRunId, TransactionId, TestCaseId, TransactionName) VALUES (11, 1, 1, 'OpenHome')
INSERT INTO WebLoadTestTransaction (LoadTestRunId, TransactionId, TestCaseId, TransactionName) VALUES (11, 2, 2, 'OpenHome')
INSERT INTO WebLoadTestTransaction (LoadTestRunId, TransactionId, TestCaseId, TransactionName) VALUES (11, 3, 1, 'SignIn')
INSERT INTO WebLoadTestRequestMap (LoadTestRunId, RequestId, TestCaseId, RequestUri) VALUES (11, 1, 1, 'http://web1/home')
INSERT INTO WebLoadTestRequestMap (LoadTestRunId, RequestId, TestCaseId, RequestUri) VALUES (11, 2, 2, 'http://web1/home')
INSERT INTO WebLoadTestRequestMap (LoadTestRunId, RequestId, TestCaseId, RequestUri) VALUES (11, 3, 1, 'http://web1/login')

-- Tests (id, test case, offset, seconds, outcome 10 = passed, in measurement interval): Login at
-- 2 (warm-up), 20, 40, 70 passed and 90 failed; Browse at 30 and 80.
CREATE TABLE #t (Id int, RefId int, N int, Seconds float, Outcome int, InMeasurement bit)
INSERT INTO #t VALUES (1, 1, 2, 1.0, 10, 0)
INSERT INTO #t VALUES (2, 1, 20, 2.0, 10, 1)
INSERT INTO #t VALUES (3, 1, 40, 4.0, 10, 1)
INSERT INTO #t VALUES (4, 1, 70, 6.0, 10, 1)
INSERT INTO #t VALUES (5, 1, 90, 8.0, 1, 1)
INSERT INTO #t VALUES (6, 2, 30, 1.0, 10, 1)
INSERT INTO #t VALUES (7, 2, 80, 3.0, 10, 1)
INSERT INTO LoadTestTestDetail (LoadTestRunId, TestDetailId, TimeStamp, TestCaseId, ElapsedTime, AgentId, Outcome, InMeasurementInterval)
SELECT 11, Id, DATEADD(second, N, '2026-04-01T10:00:00'), RefId, Seconds, 1, Outcome, InMeasurement FROM #t

-- Transactions and pages (id, test detail, item id, seconds) start a second after their test.
DELETE FROM #t
INSERT INTO #t VALUES (1, 2, 1, 0.5, 0, 1)
INSERT INTO #t VALUES (2, 3, 1, 1.5, 0, 1)
INSERT INTO #t VALUES (3, 4, 1, 1.0, 0, 1)
INSERT INTO #t VALUES (4, 6, 2, 2.0, 0, 1)
INSERT INTO #t VALUES (5, 2, 3, 0.25, 0, 1)
INSERT INTO #t VALUES (6, 5, 3, 0.75, 0, 1)
INSERT INTO LoadTestTransactionDetail (LoadTestRunId, TransactionDetailId, TestDetailId, TimeStamp, TransactionId, ElapsedTime, InMeasurementInterval)
SELECT 11, t.Id, t.RefId, DATEADD(second, 1, d.TimeStamp), t.N, t.Seconds, d.InMeasurementInterval
FROM #t AS t INNER JOIN LoadTestTestDetail AS d ON d.LoadTestRunId = 11 AND d.TestDetailId = t.RefId
DELETE FROM #t
INSERT INTO #t VALUES (1, 2, 1, 0.4, 0, 1)
INSERT INTO #t VALUES (2, 4, 1, 0.6, 0, 1)
INSERT INTO #t VALUES (3, 7, 2, 1.0, 0, 1)
INSERT INTO #t VALUES (4, 3, 3, 0.2, 0, 1)
INSERT INTO LoadTestPageDetail (LoadTestRunId, PageDetailId, TestDetailId, TimeStamp, PageId, ResponseTime, Outcome, InMeasurementInterval)
SELECT 11, t.Id, t.RefId, DATEADD(second, 1, d.TimeStamp), t.N, t.Seconds, 0, d.InMeasurementInterval
FROM #t AS t INNER JOIN LoadTestTestDetail AS d ON d.LoadTestRunId = 11 AND d.TestDetailId = t.RefId
DROP TABLE #t

-- Messages: three 404s of Login and one exception of Browse.
INSERT INTO LoadTestMessage (LoadTestRunId, AgentId, MessageId, TestCaseId, MessageTimeStamp, MessageType, SubType, MessageText, RequestUri)
VALUES (11, 1, 1, 1, '2026-04-01T10:00:20', 1, '404 - NotFound', 'Not Found', 'http://web1/missing')
INSERT INTO LoadTestMessage (LoadTestRunId, AgentId, MessageId, TestCaseId, MessageTimeStamp, MessageType, SubType, MessageText, RequestUri)
VALUES (11, 1, 2, 1, '2026-04-01T10:00:40', 1, '404 - NotFound', 'Not Found', 'http://web1/missing')
INSERT INTO LoadTestMessage (LoadTestRunId, AgentId, MessageId, TestCaseId, MessageTimeStamp, MessageType, SubType, MessageText, RequestUri)
VALUES (11, 1, 3, 1, '2026-04-01T10:01:10', 1, '404 - NotFound', 'Not Found', 'http://web1/missing')
INSERT INTO LoadTestMessage (LoadTestRunId, AgentId, MessageId, TestCaseId, MessageTimeStamp, MessageType, SubType, MessageText)
VALUES (11, 1, 4, 2, '2026-04-01T10:01:20', 2, 'TimeoutException', 'Timed out')

-- Perfmon: instance 1 user load, 2 and 3 test time, 4 and 9 transaction time, 5 and 10 page time,
-- 6 and 7 CPU, 8 available memory.
INSERT INTO LoadTestPerformanceCounterCategory (LoadTestRunId, CounterCategoryId, MachineName, CategoryName) VALUES (11, 1, 'CTRL1', 'LoadTest:Scenario')
INSERT INTO LoadTestPerformanceCounterCategory (LoadTestRunId, CounterCategoryId, MachineName, CategoryName) VALUES (11, 2, 'CTRL1', 'LoadTest:Test')
INSERT INTO LoadTestPerformanceCounterCategory (LoadTestRunId, CounterCategoryId, MachineName, CategoryName) VALUES (11, 3, 'CTRL1', 'LoadTest:Transaction')
INSERT INTO LoadTestPerformanceCounterCategory (LoadTestRunId, CounterCategoryId, MachineName, CategoryName) VALUES (11, 4, 'CTRL1', 'LoadTest:Page')
INSERT INTO LoadTestPerformanceCounterCategory (LoadTestRunId, CounterCategoryId, MachineName, CategoryName) VALUES (11, 5, 'WEB1', 'Processor')
INSERT INTO LoadTestPerformanceCounterCategory (LoadTestRunId, CounterCategoryId, MachineName, CategoryName) VALUES (11, 6, 'CTRL1', 'Processor')
INSERT INTO LoadTestPerformanceCounterCategory (LoadTestRunId, CounterCategoryId, MachineName, CategoryName) VALUES (11, 7, 'WEB1', 'Memory')
INSERT INTO LoadTestPerformanceCounter (LoadTestRunId, CounterCategoryId, CounterId, CounterName) VALUES (11, 1, 1, 'User Load')
INSERT INTO LoadTestPerformanceCounter (LoadTestRunId, CounterCategoryId, CounterId, CounterName) VALUES (11, 2, 2, 'Avg. Test Time')
INSERT INTO LoadTestPerformanceCounter (LoadTestRunId, CounterCategoryId, CounterId, CounterName) VALUES (11, 3, 3, 'Avg. Transaction Time')
INSERT INTO LoadTestPerformanceCounter (LoadTestRunId, CounterCategoryId, CounterId, CounterName) VALUES (11, 4, 4, 'Avg. Page Time')
INSERT INTO LoadTestPerformanceCounter (LoadTestRunId, CounterCategoryId, CounterId, CounterName) VALUES (11, 5, 5, '% Processor Time')
INSERT INTO LoadTestPerformanceCounter (LoadTestRunId, CounterCategoryId, CounterId, CounterName) VALUES (11, 6, 6, '% Processor Time')
INSERT INTO LoadTestPerformanceCounter (LoadTestRunId, CounterCategoryId, CounterId, CounterName) VALUES (11, 7, 7, 'Available MBytes')
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, LoadTestItemId, InstanceName) VALUES (11, 1, 1, NULL, '_Total')
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, LoadTestItemId, InstanceName) VALUES (11, 2, 2, 1, 'Login')
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, LoadTestItemId, InstanceName) VALUES (11, 2, 3, NULL, '_Total')
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, LoadTestItemId, InstanceName) VALUES (11, 3, 4, 1, 'OpenHome')
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, LoadTestItemId, InstanceName) VALUES (11, 4, 5, 1, 'http://web1/home')
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, LoadTestItemId, InstanceName) VALUES (11, 5, 6, NULL, '_Total')
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, LoadTestItemId, InstanceName) VALUES (11, 6, 7, NULL, '_Total')
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, LoadTestItemId, InstanceName) VALUES (11, 7, 8, NULL, '')
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, LoadTestItemId, InstanceName) VALUES (11, 3, 9, NULL, '_Total')
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, LoadTestItemId, InstanceName) VALUES (11, 4, 10, NULL, '_Total')

-- Sample k (1 to 24) ends 5k seconds into the run. WEB1's CPU is 20 at 10 users and 40 at 20;
-- the LoadTest counters and the memory follow k.
DECLARE @k int
SET @k = 1
WHILE @k <= 24
BEGIN
    INSERT INTO LoadTestRunInterval (LoadTestRunId, TestRunIntervalId, IntervalStartTime, IntervalEndTime)
    VALUES (11, @k, DATEADD(second, 5 * @k - 5, '2026-04-01T10:00:00'), DATEADD(second, 5 * @k, '2026-04-01T10:00:00'))
    INSERT INTO LoadTestPerformanceCounterSample (LoadTestRunId, TestRunIntervalId, InstanceId, ComputedValue, RawValue,
        BaseValue, CounterFrequency, SystemFrequency, SampleTimeStamp, SampleTimeStamp100nSec, CounterType, ThresholdRuleResult)
    SELECT 11, @k, InstanceId, CASE InstanceId WHEN 1 THEN CASE WHEN @k <= 12 THEN 10 ELSE 20 END
        WHEN 6 THEN CASE WHEN @k <= 12 THEN 20 ELSE 40 END WHEN 7 THEN 5 WHEN 8 THEN 1000 - @k ELSE @k * 0.5 END,
        0, 0, 0, 0, 0, 0, 0, 0
    FROM LoadTestPerformanceCounterInstance WHERE LoadTestRunId = 11
    SET @k = @k + 1
END
