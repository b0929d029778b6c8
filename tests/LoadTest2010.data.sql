-- Rows for the tests: run 2 is the newest, run 3 has no '_Total' 'User Load' row.
INSERT INTO dbo.LoadTestRun VALUES
 (1, 'Smoke', 'first run', NULL, '2026-01-05 10:00:00', '2026-01-05 10:10:00', 600, 30, 15, 'Run Settings1', 'Completed'),
 (2, 'Soak', 'second run', 'long', '2026-01-06 09:00:00', '2026-01-06 11:00:00', 7200, 60, 30, 'Run Settings2', 'Completed'),
 (3, 'NoLoad', 'third run', NULL, '2026-01-07 09:00:00', NULL, 0, 0, 0, 'Run Settings1', 'Aborted');

INSERT INTO dbo.LoadTestScenarioSummary VALUES
 (1, '_Total', 'User Load', 25), (1, 'Browse', 'User Load', 10), (2, '_Total', 'User Load', 50);

INSERT INTO dbo.LoadTestTestCaseSummary VALUES
 (1, '_Total', '_Total', 'Tests/Sec', 3.5), (1, '_Total', '_Total', 'Total Tests', 100),
 (1, '_Total', '_Total', 'Avg. Test Time', 1.25), (1, 'Browse', 'Login', 'Tests/Sec', 9);

INSERT INTO dbo.LoadTestTransactionSummary VALUES (1, '_Total', 'Transactions/Sec', 7.5);

INSERT INTO dbo.LoadTestPageSummary VALUES (1, '_Total', '_Total', '', 'Pages/Sec', 12);

INSERT INTO dbo.LoadTestRequestSummary VALUES
 (1, '_Total', 'Requests/Sec', 20), (1, '_Total', 'Failed Requests', 1), (1, 'Browse', 'Requests/Sec', 99);

INSERT INTO dbo.LoadTestPageResults VALUES
 (1, 'Browse', 'Login', '/login', 10, 0.1, 0.2, 0.3, 0.35, 0.5),
 (1, 'Browse', 'Search', '/search', 5, 1, 2, 3, 3.5, 4),
 (2, 'Browse', 'Login', '/login', 7, 0.2, 0.3, 0.4, 0.45, 0.6);

INSERT INTO dbo.LoadTestTestResults VALUES
 (1, 'Browse', 'Login', 10, 0.5, 1, 1.5, 1.75, 2),
 (1, 'Browse', 'Search', 5, 1, 2, 3, 3.5, 4);

INSERT INTO dbo.LoadTestSystemUnderTest VALUES (1, 'WEB01'), (1, 'DB01'), (2, 'WEB02');

INSERT INTO dbo.LoadTestComputedCounterSummary VALUES
 (1, 'WEB01', 'Memory', 'Available MBytes', 'systemdiagnosticsperfcounterlibsingleinstance', 2048),
 (1, 'WEB01', 'Processor', '% Processor Time', '_Total', 35.5),
 (1, 'WEB01', 'PhysicalDisk', '% Idle Time', '1 I:', 80),
 (1, 'WEB01', 'PhysicalDisk', 'Disk Bytes/sec', '1 I:', 1000),
 (1, 'WEB01', 'PhysicalDisk', '% Idle Time', '0 C:', 50),
 (1, 'WEB01', 'Network Interface', 'Bytes Total/sec', 'eth0', 500),
 (1, 'AGENT01', 'Processor', '% Processor Time', '_Total', 90);

-- The samples are stored out of time order.
INSERT INTO dbo.LoadTestComputedCounterSample VALUES
 (1, 'WEB01', 'Processor', '% Processor Time', '_Total', '2026-01-05 10:01:30', 20.456),
 (1, 'WEB01', 'Processor', '% Processor Time', '0', '2026-01-05 10:01:00', 99),
 (1, 'WEB01', 'Processor', '% Processor Time', '_Total', '2026-01-05 10:00:00', 10.123);
