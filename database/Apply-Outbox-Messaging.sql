-- Outbox table for BelbeTro integration events (written by SqlOutboxWriter, read by the
-- notifications OutboxDispatcherWorker). Run after schema.sql.

IF SCHEMA_ID(N'messaging') IS NULL
    EXEC(N'CREATE SCHEMA messaging');
GO

IF OBJECT_ID(N'messaging.OutboxMessage', N'U') IS NULL
CREATE TABLE messaging.OutboxMessage (
    OutboxMessageID BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    EventId UNIQUEIDENTIFIER NOT NULL,
    EventType NVARCHAR(200) NOT NULL,
    PayloadJson NVARCHAR(MAX) NOT NULL,
    OccurredOnUtc DATETIME2 NOT NULL,
    Status NVARCHAR(20) NOT NULL DEFAULT (N'Pending'),
    Attempts INT NOT NULL DEFAULT (0),
    ProcessedOnUtc DATETIME2 NULL,
    LastError NVARCHAR(MAX) NULL
);
GO
