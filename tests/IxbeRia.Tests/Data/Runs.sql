-- Four runs. Run 1: step load on two agents with detailed timing, pages, transactions, perfmon of
-- WEB1 and SQL1 and analysis notes. Run 2: a local constant load that was aborted. Run 3: no load
-- test XML. Run 4: still in progress.
INSERT INTO LoadTestRun (LoadTestRunId, LoadTestName, Description, StartTime, EndTime, RunDuration, WarmupTime,
    RunSettingUsed, IsLocalRun, ControllerName, Outcome, LoadTest, Comment, LoadTestSchemaRev, CooldownTime, RunId)
VALUES (1, 'WebLoad', 'Step load of the web shop', '2026-03-02T10:00:00', '2026-03-02T10:04:00', 240, 0,
    'Run Settings1', 0, 'CTRL1', 'Completed', CAST('<LoadTest Name="WebLoad" CurrentRunConfig="Run Settings1" xmlns="http://microsoft.com/schemas/VisualStudio/TeamTest/2010">
  <Scenarios>
    <Scenario Name="Browse" DelayBetweenIterations="0">
      <ThinkProfile Value="0.2" Pattern="NormalDistribution" />
      <LoadProfile Pattern="Step" InitialUsers="10" MaxUsers="20" StepUsers="10" StepDuration="120" />
      <TestMix>
        <TestProfile Name="BrowseTest" Percentage="100" />
      </TestMix>
    </Scenario>
    <Scenario Name="Checkout" DelayBetweenIterations="5">
      <ThinkProfile Value="0" Pattern="Off" />
      <LoadProfile Pattern="Constant" InitialUsers="2" />
      <TestMix>
        <TestProfile Name="CheckoutTest" Percentage="100" />
      </TestMix>
      <InitializeTest>
        <TestProfile Name="LoginTest" Percentage="0" />
      </InitializeTest>
    </Scenario>
  </Scenarios>
  <RunConfigurations>
    <RunConfiguration Name="Run Settings1" TimingDetailsStorage="AllIndividualDetails" SampleRate="10" RunDuration="240">
      <CounterSetMappings>
        <CounterSetMapping ComputerName="[CONTROLLER MACHINE]" />
        <CounterSetMapping ComputerName="WEB1" />
        <CounterSetMapping ComputerName="SQL1" />
      </CounterSetMappings>
    </RunConfiguration>
    <RunConfiguration Name="Run Settings2" TimingDetailsStorage="None" SampleRate="5" RunDuration="60" />
  </RunConfigurations>
</LoadTest>' AS varbinary(max)), '[DOMAIN\tester] Slow checkout', 1, 0, NULL)

INSERT INTO LoadTestRun (LoadTestRunId, LoadTestName, Description, StartTime, EndTime, RunDuration, WarmupTime,
    RunSettingUsed, IsLocalRun, ControllerName, Outcome, LoadTest, Comment, LoadTestSchemaRev, CooldownTime, RunId)
VALUES (2, 'ApiLoad', 'Constant load of the API', '2026-03-03T09:00:00', '2026-03-03T09:02:00', 120, 0,
    'Local', 1, 'LOCALBOX', 'Aborted', CAST('<LoadTest Name="ApiLoad" CurrentRunConfig="Local">
  <Scenarios>
    <Scenario Name="Api">
      <ThinkProfile Value="0" Pattern="Off" />
      <LoadProfile Pattern="Constant" InitialUsers="5" />
      <TestMix>
        <TestProfile Name="ApiTest" Percentage="100" />
      </TestMix>
    </Scenario>
  </Scenarios>
  <RunConfigurations>
    <RunConfiguration Name="Local" TimingDetailsStorage="None" SampleRate="10" RunDuration="120" />
  </RunConfigurations>
</LoadTest>' AS varbinary(max)), NULL, 1, 0, NULL)

INSERT INTO LoadTestRun (LoadTestRunId, LoadTestName, Description, StartTime, EndTime, RunDuration, WarmupTime,
    RunSettingUsed, IsLocalRun, ControllerName, Outcome, LoadTest, Comment, LoadTestSchemaRev, CooldownTime, RunId)
VALUES (3, 'NoXml', 'Run without its load test', '2026-03-03T15:00:00', '2026-03-03T15:01:00', 60, 0,
    'Local', 1, 'LOCALBOX', 'Completed', NULL, NULL, 1, 0, NULL)

INSERT INTO LoadTestRun (LoadTestRunId, LoadTestName, Description, StartTime, EndTime, RunDuration, WarmupTime,
    RunSettingUsed, IsLocalRun, ControllerName, Outcome, LoadTest, Comment, LoadTestSchemaRev, CooldownTime, RunId)
VALUES (4, 'WebLoad', 'Still running', '2026-03-04T08:00:00', NULL, 0, 0,
    'Run Settings1', 0, 'CTRL1', 'InProgress', NULL, NULL, 1, 0, NULL)

-- Run 1 has 24 intervals of 10 seconds, run 2 has 12.
DECLARE @i int
SET @i = 1
WHILE @i <= 24
BEGIN
    INSERT INTO LoadTestRunInterval (LoadTestRunId, TestRunIntervalId, IntervalStartTime, IntervalEndTime)
    VALUES (1, @i, DATEADD(second, (@i - 1) * 10, '2026-03-02T10:00:00'), DATEADD(second, @i * 10, '2026-03-02T10:00:00'))
    IF @i <= 12
        INSERT INTO LoadTestRunInterval (LoadTestRunId, TestRunIntervalId, IntervalStartTime, IntervalEndTime)
        VALUES (2, @i, DATEADD(second, (@i - 1) * 10, '2026-03-03T09:00:00'), DATEADD(second, @i * 10, '2026-03-03T09:00:00'))
    SET @i = @i + 1
END

INSERT INTO LoadTestRunAgent (LoadTestRunId, AgentId, AgentName) VALUES (1, 1, 'AGENT1'), (1, 2, 'AGENT2')
INSERT INTO LoadTestScenario (LoadTestRunId, ScenarioId, ScenarioName) VALUES (1, 1, 'Browse'), (1, 2, 'Checkout')
INSERT INTO LoadTestCase (LoadTestRunId, TestCaseId, ScenarioId, TestCaseName) VALUES (1, 1, 1, 'BrowseTest'), (1, 2, 2, 'CheckoutTest')
INSERT INTO WebLoadTestTransaction (LoadTestRunId, TransactionId, TestCaseId, TransactionName) VALUES (1, 1, 2, 'PayOrder')
INSERT INTO WebLoadTestRequestMap (LoadTestRunId, RequestId, TestCaseId, RequestUri) VALUES (1, 1, 1, 'http://web1/home')

-- Tests 1-3 passed (outcome 10), test 4 failed.
INSERT INTO LoadTestTestDetail (LoadTestRunId, TestDetailId, TimeStamp, TestCaseId, ElapsedTime, AgentId, Outcome, InMeasurementInterval)
VALUES (1, 1, '2026-03-02T10:00:20', 1, 2.0, 1, 10, 1), (1, 2, '2026-03-02T10:01:00', 1, 4.0, 2, 10, 1),
    (1, 3, '2026-03-02T10:02:30', 2, 6.0, 1, 10, 1), (1, 4, '2026-03-02T10:03:10', 2, 8.0, 2, 1, 1)
INSERT INTO LoadTestTransactionDetail (LoadTestRunId, TransactionDetailId, TestDetailId, TimeStamp, TransactionId, ElapsedTime, ResponseTime, InMeasurementInterval)
VALUES (1, 1, 3, '2026-03-02T10:02:31', 1, 3.0, 2.5, 1), (1, 2, 4, '2026-03-02T10:03:11', 1, 5.0, 4.5, 1)
INSERT INTO LoadTestPageDetail (LoadTestRunId, PageDetailId, TestDetailId, TimeStamp, PageId, ResponseTime, InMeasurementInterval)
VALUES (1, 1, 1, '2026-03-02T10:00:21', 1, 1.0, 1), (1, 2, 2, '2026-03-02T10:01:01', 1, 2.0, 1), (1, 3, 4, '2026-03-02T10:03:12', 1, 6.0, 1)
INSERT INTO LoadTestTransactionSummaryData (LoadTestRunId, TransactionId, TransactionCount, Average, Minimum, Maximum, AvgTransactionTime)
VALUES (1, 1, 2, 4.0, 3.0, 5.0, 3.5)
INSERT INTO LoadTestPageSummaryData (LoadTestRunId, PageId, PageCount, Average, Minimum, Maximum)
VALUES (1, 1, 3, 3.0, 1.0, 6.0)

-- Counters of run 1: the LoadTest counters on the controller, % Processor Time of every machine, memory of WEB1.
INSERT INTO LoadTestPerformanceCounterCategory (LoadTestRunId, CounterCategoryId, MachineName, CategoryName)
VALUES (1, 1, 'CTRL1', 'LoadTest:Test'), (1, 2, 'CTRL1', 'LoadTest:Transaction'), (1, 3, 'CTRL1', 'LoadTest:Page'),
    (1, 4, 'CTRL1', 'LoadTest:Scenario'), (1, 5, 'CTRL1', 'Processor'), (1, 6, 'AGENT1', 'Processor'),
    (1, 7, 'WEB1', 'Processor'), (1, 8, 'SQL1', 'Processor'), (1, 9, 'WEB1', 'Memory')
INSERT INTO LoadTestPerformanceCounter (LoadTestRunId, CounterCategoryId, CounterId, CounterName)
VALUES (1, 1, 1, 'Total Tests'), (1, 1, 2, 'Passed Tests'), (1, 1, 3, 'Failed Tests'), (1, 1, 4, 'Avg. Test Time'),
    (1, 1, 5, 'Tests/Sec'), (1, 2, 6, 'Total Transactions'), (1, 2, 7, 'Avg. Transaction Time'), (1, 2, 8, 'Transactions/Sec'),
    (1, 3, 9, 'Total Pages'), (1, 3, 10, 'Avg. Page Time'), (1, 3, 11, 'Pages/Sec'), (1, 4, 12, 'User Load'),
    (1, 5, 13, '% Processor Time'), (1, 6, 14, '% Processor Time'), (1, 7, 15, '% Processor Time'),
    (1, 8, 16, '% Processor Time'), (1, 9, 17, 'Available MBytes')
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, InstanceName, CumulativeValue)
VALUES (1, 1, 1, '_Total', 4), (1, 2, 2, '_Total', 3), (1, 3, 3, '_Total', 1), (1, 4, 4, '_Total', 5.25),
    (1, 5, 5, '_Total', 0.02), (1, 6, 6, '_Total', 2), (1, 7, 7, '_Total', 4.25), (1, 8, 8, '_Total', 0.01),
    (1, 9, 9, '_Total', 3), (1, 10, 10, '_Total', 3.5), (1, 11, 11, '_Total', 0.0125), (1, 12, 12, '_Total', 20),
    (1, 13, 13, '_Total', 20), (1, 14, 14, '_Total', 50), (1, 15, 15, '_Total', 40), (1, 16, 16, '_Total', 25),
    (1, 17, 17, 'systemdiagnosticsperfcounterlibsingleinstance', 1200)
-- User load: 10 users for the first 120 seconds, then 20.
INSERT INTO LoadTestPerformanceCounterSample (LoadTestRunId, TestRunIntervalId, InstanceId, ComputedValue, RawValue, BaseValue,
    CounterFrequency, SystemFrequency, SampleTimeStamp, SampleTimeStamp100nSec, CounterType, ThresholdRuleResult, ThresholdRuleMessageId)
SELECT LoadTestRunId, TestRunIntervalId, 12, CASE WHEN TestRunIntervalId <= 12 THEN 10 ELSE 20 END, 0, 0, 0, 0, 0, 0, 0, 0, NULL
FROM LoadTestRunInterval WHERE LoadTestRunId = 1
INSERT INTO LoadTestPerformanceCounterSample (LoadTestRunId, TestRunIntervalId, InstanceId, ComputedValue, RawValue, BaseValue,
    CounterFrequency, SystemFrequency, SampleTimeStamp, SampleTimeStamp100nSec, CounterType, ThresholdRuleResult, ThresholdRuleMessageId)
VALUES (1, 1, 13, 10, 0, 0, 0, 0, 0, 0, 0, 0, NULL), (1, 2, 13, 20, 0, 0, 0, 0, 0, 0, 0, 0, NULL), (1, 3, 13, 30, 0, 0, 0, 0, 0, 0, 0, 0, NULL),
    (1, 1, 14, 40, 0, 0, 0, 0, 0, 0, 0, 0, NULL), (1, 2, 14, 50, 0, 0, 0, 0, 0, 0, 0, 0, NULL), (1, 3, 14, 60, 0, 0, 0, 0, 0, 0, 0, 0, NULL),
    (1, 1, 15, 30, 0, 0, 0, 0, 0, 0, 0, 0, NULL), (1, 2, 15, 40, 0, 0, 0, 0, 0, 0, 0, 0, NULL), (1, 3, 15, 50, 0, 0, 0, 0, 0, 0, 0, 0, NULL),
    (1, 1, 16, 20, 0, 0, 0, 0, 0, 0, 0, 0, NULL), (1, 2, 16, 25, 0, 0, 0, 0, 0, 0, 0, 0, NULL), (1, 3, 16, 30, 0, 0, 0, 0, 0, 0, 0, 0, NULL),
    (1, 1, 17, 1000, 0, 0, 0, 0, 0, 0, 0, 0, NULL), (1, 2, 17, 1200, 0, 0, 0, 0, 0, 0, 0, 0, NULL), (1, 3, 17, 1400, 0, 0, 0, 0, 0, 0, 0, 0, NULL)

-- Counters of run 2: tests, a constant 5 users and the local machine's processor.
INSERT INTO LoadTestPerformanceCounterCategory (LoadTestRunId, CounterCategoryId, MachineName, CategoryName)
VALUES (2, 1, 'LOCALBOX', 'LoadTest:Test'), (2, 2, 'LOCALBOX', 'LoadTest:Scenario'), (2, 3, 'LOCALBOX', 'Processor')
INSERT INTO LoadTestPerformanceCounter (LoadTestRunId, CounterCategoryId, CounterId, CounterName)
VALUES (2, 1, 1, 'Total Tests'), (2, 1, 2, 'Avg. Test Time'), (2, 2, 3, 'User Load'), (2, 3, 4, '% Processor Time')
INSERT INTO LoadTestPerformanceCounterInstance (LoadTestRunId, CounterId, InstanceId, InstanceName, CumulativeValue)
VALUES (2, 1, 1, '_Total', 7), (2, 2, 2, '_Total', 1.5), (2, 3, 3, '_Total', 5), (2, 4, 4, '_Total', 35)
INSERT INTO LoadTestPerformanceCounterSample (LoadTestRunId, TestRunIntervalId, InstanceId, ComputedValue, RawValue, BaseValue,
    CounterFrequency, SystemFrequency, SampleTimeStamp, SampleTimeStamp100nSec, CounterType, ThresholdRuleResult, ThresholdRuleMessageId)
SELECT LoadTestRunId, TestRunIntervalId, 3, 5, 0, 0, 0, 0, 0, 0, 0, 0, NULL
FROM LoadTestRunInterval WHERE LoadTestRunId = 2
INSERT INTO LoadTestPerformanceCounterSample (LoadTestRunId, TestRunIntervalId, InstanceId, ComputedValue, RawValue, BaseValue,
    CounterFrequency, SystemFrequency, SampleTimeStamp, SampleTimeStamp100nSec, CounterType, ThresholdRuleResult, ThresholdRuleMessageId)
VALUES (2, 1, 4, 30, 0, 0, 0, 0, 0, 0, 0, 0, NULL), (2, 2, 4, 40, 0, 0, 0, 0, 0, 0, 0, 0, NULL)
