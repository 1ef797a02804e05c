-- Stands in for the host database in the tests: the Visual Studio load test results tables and
-- views (LoadTest2010) that the program and its SQL objects read, in their plainest form.
-- Batches are separated by GO lines.

CREATE TABLE LoadTestRun (
    LoadTestRunId int NOT NULL PRIMARY KEY,
    LoadTestName nvarchar(255) NOT NULL,
    Description nvarchar(max) NULL,
    StartTime datetime NULL,
    EndTime datetime NULL,
    RunDuration int NOT NULL,
    WarmupTime int NOT NULL,
    RunSettingUsed nvarchar(255) NULL,
    IsLocalRun bit NOT NULL,
    ControllerName nvarchar(255) NULL,
    Outcome nvarchar(255) NULL,
    LoadTest image NULL,
    Comment nvarchar(max) NULL,
    LoadTestSchemaRev int NULL,
    CooldownTime int NULL,
    RunId uniqueidentifier NULL
)
CREATE TABLE LoadTestRunAgent (
    LoadTestRunId int NOT NULL,
    AgentId int NOT NULL,
    AgentName nvarchar(255) NOT NULL,
    PRIMARY KEY (LoadTestRunId, AgentId)
)
CREATE TABLE LoadTestRunInterval (
    LoadTestRunId int NOT NULL,
    TestRunIntervalId int NOT NULL,
    IntervalStartTime datetime NOT NULL,
    IntervalEndTime datetime NOT NULL,
    PRIMARY KEY (LoadTestRunId, TestRunIntervalId)
)
CREATE TABLE LoadTestScenario (
    LoadTestRunId int NOT NULL,
    ScenarioId int NOT NULL,
    ScenarioName nvarchar(64) NOT NULL,
    PRIMARY KEY (LoadTestRunId, ScenarioId)
)
CREATE TABLE LoadTestCase (
    LoadTestRunId int NOT NULL,
    TestCaseId int NOT NULL,
    ScenarioId int NOT NULL,
    TestCaseName nvarchar(64) NOT NULL,
    TestType uniqueidentifier NULL,
    PRIMARY KEY (LoadTestRunId, TestCaseId)
)
CREATE TABLE WebLoadTestTransaction (
    LoadTestRunId int NOT NULL,
    TransactionId int NOT NULL,
    TestCaseId int NOT NULL,
    TransactionName nvarchar(64) NOT NULL,
    PRIMARY KEY (LoadTestRunId, TransactionId)
)
CREATE TABLE WebLoadTestRequestMap (
    LoadTestRunId int NOT NULL,
    RequestId int NOT NULL,
    TestCaseId int NOT NULL,
    RequestUri nvarchar(2048) NOT NULL,
    PRIMARY KEY (LoadTestRunId, RequestId)
)
CREATE TABLE LoadTestTransactionSummaryData (
    LoadTestRunId int NOT NULL,
    TransactionId int NOT NULL,
    TransactionCount int NOT NULL,
    Average float NULL,
    Minimum float NULL,
    Maximum float NULL,
    Percentile90 float NULL,
    Percentile95 float NULL,
    Percentile99 float NULL,
    Median float NULL,
    StandardDeviation float NULL,
    AvgTransactionTime float NULL,
    PRIMARY KEY (LoadTestRunId, TransactionId)
)
CREATE TABLE LoadTestPageSummaryData (
    LoadTestRunId int NOT NULL,
    PageId int NOT NULL,
    PageCount int NOT NULL,
    Average float NULL,
    Minimum float NULL,
    Maximum float NULL,
    Percentile90 float NULL,
    Percentile95 float NULL,
    Percentile99 float NULL,
    Median float NULL,
    StandardDeviation float NULL,
    PRIMARY KEY (LoadTestRunId, PageId)
)
CREATE TABLE LoadTestTestDetail (
    LoadTestRunId int NOT NULL,
    TestDetailId int NOT NULL,
    TimeStamp datetime NOT NULL,
    TestCaseId int NOT NULL,
    ElapsedTime float NOT NULL,
    AgentId int NOT NULL,
    BrowserId int NULL,
    NetworkId int NULL,
    Outcome tinyint NOT NULL,
    TestLogId int NULL,
    UserId int NULL,
    EndTime datetime NULL,
    InMeasurementInterval bit NULL,
    PRIMARY KEY (LoadTestRunId, TestDetailId)
)
CREATE TABLE LoadTestTransactionDetail (
    LoadTestRunId int NOT NULL,
    TransactionDetailId int NOT NULL,
    TestDetailId int NOT NULL,
    TimeStamp datetime NOT NULL,
    TransactionId int NOT NULL,
    ElapsedTime float NOT NULL,
    EndTime datetime NULL,
    InMeasurementInterval bit NULL,
    ResponseTime float NULL,
    PRIMARY KEY (LoadTestRunId, TransactionDetailId)
)
CREATE TABLE LoadTestPageDetail (
    LoadTestRunId int NOT NULL,
    PageDetailId int NOT NULL,
    TestDetailId int NOT NULL,
    TimeStamp datetime NOT NULL,
    PageId int NOT NULL,
    ResponseTime float NOT NULL,
    ResponseTimeGoal float NULL,
    GoalExceeded bit NULL,
    EndTime datetime NULL,
    Outcome tinyint NULL,
    InMeasurementInterval bit NULL,
    PRIMARY KEY (LoadTestRunId, PageDetailId)
)
CREATE TABLE LoadTestMessageType (
    MessageType tinyint NOT NULL PRIMARY KEY,
    MessageTypeName nvarchar(64) NOT NULL
)
CREATE TABLE LoadTestMessage (
    LoadTestRunId int NOT NULL,
    AgentId int NOT NULL,
    MessageId int NOT NULL,
    TestCaseId int NULL,
    MessageTimeStamp datetime NOT NULL,
    MessageType tinyint NOT NULL,
    SubType nvarchar(64) NULL,
    MessageText nvarchar(max) NULL,
    StackTrace nvarchar(max) NULL,
    RequestUri nvarchar(2048) NULL,
    TestLogId int NULL,
    RequestId int NULL,
    TestDetailId int NULL,
    PRIMARY KEY (LoadTestRunId, AgentId, MessageId)
)
CREATE TABLE LoadTestPerformanceCounterCategory (
    LoadTestRunId int NOT NULL,
    CounterCategoryId int NOT NULL,
    MachineName nvarchar(255) NOT NULL,
    CategoryName nvarchar(255) NOT NULL,
    StartTimeStamp100nSec bigint NULL,
    PRIMARY KEY (LoadTestRunId, CounterCategoryId)
)
CREATE TABLE LoadTestPerformanceCounter (
    LoadTestRunId int NOT NULL,
    CounterCategoryId int NOT NULL,
    CounterId int NOT NULL,
    CounterName nvarchar(255) NOT NULL,
    HigherIsBetter bit NULL,
    PRIMARY KEY (LoadTestRunId, CounterId)
)
CREATE TABLE LoadTestPerformanceCounterInstance (
    LoadTestRunId int NOT NULL,
    CounterId int NOT NULL,
    InstanceId int NOT NULL,
    LoadTestItemId int NULL,
    InstanceName nvarchar(255) NOT NULL,
    CumulativeValue float NULL,
    OverallThresholdRuleResult tinyint NULL,
    PRIMARY KEY (LoadTestRunId, InstanceId)
)
CREATE TABLE LoadTestPerformanceCounterSample (
    LoadTestRunId int NOT NULL,
    TestRunIntervalId int NOT NULL,
    InstanceId int NOT NULL,
    ComputedValue real NULL,
    RawValue bigint NOT NULL,
    BaseValue bigint NOT NULL,
    CounterFrequency bigint NOT NULL,
    SystemFrequency bigint NOT NULL,
    SampleTimeStamp bigint NOT NULL,
    SampleTimeStamp100nSec bigint NOT NULL,
    CounterType int NOT NULL,
    ThresholdRuleResult tinyint NOT NULL,
    ThresholdRuleMessageId int NULL,
    PRIMARY KEY (LoadTestRunId, TestRunIntervalId, InstanceId)
)
GO
CREATE VIEW LoadTestComputedCounterSample AS
SELECT s.LoadTestRunId, s.TestRunIntervalId, i.IntervalStartTime, i.IntervalEndTime,
    cat.MachineName, cat.CategoryName, c.CounterName, inst.InstanceName,
    s.ComputedValue, s.ThresholdRuleResult
FROM LoadTestPerformanceCounterSample AS s
INNER JOIN LoadTestRunInterval AS i
    ON i.LoadTestRunId = s.LoadTestRunId AND i.TestRunIntervalId = s.TestRunIntervalId
INNER JOIN LoadTestPerformanceCounterInstance AS inst
    ON inst.LoadTestRunId = s.LoadTestRunId AND inst.InstanceId = s.InstanceId
INNER JOIN LoadTestPerformanceCounter AS c
    ON c.LoadTestRunId = inst.LoadTestRunId AND c.CounterId = inst.CounterId
INNER JOIN LoadTestPerformanceCounterCategory AS cat
    ON cat.LoadTestRunId = c.LoadTestRunId AND cat.CounterCategoryId = c.CounterCategoryId
GO
CREATE VIEW LoadTestComputedCounterSummary AS
SELECT inst.LoadTestRunId, cat.MachineName, cat.CategoryName, c.CounterName, inst.InstanceName,
    inst.CumulativeValue, inst.OverallThresholdRuleResult
FROM LoadTestPerformanceCounterInstance AS inst
INNER JOIN LoadTestPerformanceCounter AS c
    ON c.LoadTestRunId = inst.LoadTestRunId AND c.CounterId = inst.CounterId
INNER JOIN LoadTestPerformanceCounterCategory AS cat
    ON cat.LoadTestRunId = c.LoadTestRunId AND cat.CounterCategoryId = c.CounterCategoryId
GO
CREATE VIEW LoadTestMessageView AS
SELECT m.LoadTestRunId, a.AgentName, sc.ScenarioName, tc.TestCaseName, m.RequestUri, m.RequestId,
    m.MessageId, m.MessageTimeStamp, mt.MessageTypeName AS MessageType, m.SubType, m.MessageText,
    m.StackTrace, m.TestDetailId, m.TestLogId
FROM LoadTestMessage AS m
LEFT JOIN LoadTestRunAgent AS a ON a.LoadTestRunId = m.LoadTestRunId AND a.AgentId = m.AgentId
LEFT JOIN LoadTestCase AS tc ON tc.LoadTestRunId = m.LoadTestRunId AND tc.TestCaseId = m.TestCaseId
LEFT JOIN LoadTestScenario AS sc ON sc.LoadTestRunId = tc.LoadTestRunId AND sc.ScenarioId = tc.ScenarioId
LEFT JOIN LoadTestMessageType AS mt ON mt.MessageType = m.MessageType
GO
