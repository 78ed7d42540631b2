CREATE TABLE IF NOT EXISTS TaskJob
(
    JobName        varchar(100) PRIMARY KEY,
    CronExpression varchar(100) NOT NULL
);

CREATE TABLE IF NOT EXISTS Logs
(
    Time      timestamptz NOT NULL,
    Level     varchar(16) NOT NULL,
    Message   text,
    Exception text
);
