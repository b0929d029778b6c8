-- The tables of LoadTest2010 that the program reads, with the columns its queries name.
CREATE TABLE dbo.LoadTestRun (
    LoadTestRunId INT NOT NULL PRIMARY KEY,
    LoadTestName NVARCHAR(255),
    Description NVARCHAR(4000),
    Comment NVARCHAR(4000),
    StartTime DATETIME,
    EndTime DATETIME,
    RunDuration INT,
    WarmupTime INT,
    CooldownTime INT,
    RunSettingUsed NVARCHAR(255),
    Outcome NVARCHAR(64)
);

CREATE TABLE dbo.LoadTestScenarioSummary (
    LoadTestRunId INT NOT NULL,
    ScenarioName NVARCHAR(255),
    CounterName NVARCHAR(255),
    CumulativeValue FLOAT
);

CREATE TABLE dbo.LoadTestTestCaseSummary (
    LoadTestRunId INT NOT NULL,
    ScenarioName NVARCHAR(255),
    TestCaseName NVARCHAR(255),
    CounterName NVARCHAR(255),
    CumulativeValue FLOAT
);

CREATE TABLE dbo.LoadTestTransactionSummary (
    LoadTestRunId INT NOT NULL,
    ScenarioName NVARCHAR(255),
    CounterName NVARCHAR(255),
    CumulativeValue FLOAT
);

CREATE TABLE dbo.LoadTestPageSummary (
    LoadTestRunId INT NOT NULL,
    ScenarioName NVARCHAR(255),
    TestCaseName NVARCHAR(255),
    RequestUri NVARCHAR(2048),
    CounterName NVARCHAR(255),
    CumulativeValue FLOAT
);

CREATE TABLE dbo.LoadTestRequestSummary (
    LoadTestRunId INT NOT NULL,
    ScenarioName NVARCHAR(255),
    CounterName NVARCHAR(255),
    CumulativeValue FLOAT
);

CREATE TABLE dbo.LoadTestPageResults (
    LoadTestRunId INT NOT NULL,
    ScenarioName NVARCHAR(255),
    TestCaseName NVARCHAR(255),
    RequestUri NVARCHAR(2048),
    PageCount INT,
    Minimum FLOAT,
    Average FLOAT,
    Percentile90 FLOAT,
    Percentile95 FLOAT,
    Maximum FLOAT
);

CREATE TABLE dbo.LoadTestTestResults (
    LoadTestRunId INT NOT NULL,
    ScenarioName NVARCHAR(255),
    TestCaseName NVARCHAR(255),
    TestsRun INT,
    Minimum FLOAT,
    Average FLOAT,
    Percentile90 FLOAT,
    Percentile95 FLOAT,
    Maximum FLOAT
);

CREATE TABLE dbo.LoadTestComputedCounterSummary (
    LoadTestRunId INT NOT NULL,
    MachineName NVARCHAR(255),
    CategoryName NVARCHAR(255),
    CounterName NVARCHAR(255),
    InstanceName NVARCHAR(255),
    CumulativeValue FLOAT
);

CREATE TABLE dbo.LoadTestComputedCounterSample (
    LoadTestRunId INT NOT NULL,
    MachineName NVARCHAR(255),
    CategoryName NVARCHAR(255),
    CounterName NVARCHAR(255),
    InstanceName NVARCHAR(255),
    IntervalEndTime DATETIME,
    ComputedValue FLOAT
);

CREATE TABLE dbo.LoadTestSystemUnderTest (
    LoadTestRunId INT NOT NULL,
    MachineName NVARCHAR(255)
);

CREATE TABLE dbo.LoadTestMessageSummary (
    LoadTestRunId INT NOT NULL,
    MessageId INT NOT NULL,
    MessageType NVARCHAR(255),
    SubType NVARCHAR(255),
    MessageText NVARCHAR(4000)
);
