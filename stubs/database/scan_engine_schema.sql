-- Stand-in for the maker's database.common package: the tables the scan engine owns (left out of this
-- project's migrations), for a fresh database. Run before the project's migration, whose tables refer to them.

CREATE TABLE IF NOT EXISTS archive_scan_results (
    "Id" text NOT NULL,
    "ScanResultId" text NOT NULL,
    "ParentId" text,
    "CoreScanResult" text NOT NULL,
    "ResultI" integer NOT NULL,
    "ScanAllResultI" integer NOT NULL,
    "Vulnerabilities" integer,
    "HasVulnerability" boolean,
    "DlpVerdict" bigint,
    "TotalDetections" integer,
    "TenantId" text,
    CONSTRAINT "PK_archive_scan_results" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS certificates (
    "Id" text NOT NULL,
    CONSTRAINT "PK_certificates" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS daily_scan_stats (
    "Id" text NOT NULL,
    "ScanId" text,
    CONSTRAINT "PK_daily_scan_stats" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS events (
    "Id" text NOT NULL,
    "EventName" text NOT NULL,
    "TenantId" text,
    CONSTRAINT "PK_events" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS files (
    "Id" text NOT NULL,
    "ScanCompletedTime" timestamp with time zone NOT NULL,
    "ScanId" text NOT NULL,
    "StorageId" text NOT NULL,
    "Name" text NOT NULL,
    "Path" text NOT NULL,
    "PathForDisplay" text,
    "Hash" text NOT NULL,
    "Size" bigint NOT NULL,
    "MimeType" text,
    "IsArchive" boolean,
    "Status" integer NOT NULL,
    "ProcessInfo" text,
    "ProcessingState" integer NOT NULL,
    "ScanResultId" text,
    "StreamingStartedTime" timestamp with time zone,
    "StreamingCompletedTime" timestamp with time zone,
    "StreamingTimeSpanMs" double precision,
    "ProcessingTimeSpanMs" double precision,
    "ProcessingFailedTime" timestamp with time zone,
    "ProcessingRetryCount" integer,
    "ProcessingProgress" smallint NOT NULL,
    "ProgressUpload" smallint NOT NULL,
    "ProgressScan" smallint NOT NULL,
    "DiscoveryStarted" timestamp with time zone,
    "DiscoveryStartedDaySec" bigint NOT NULL,
    "Created" timestamp with time zone NOT NULL,
    "LastModified" timestamp with time zone NOT NULL,
    "LastUpdated" timestamp with time zone,
    "ObjectIdentityId" text,
    "ObjectIdentityHash" text,
    "ScanWorkflowSnapshotId" text,
    "MetaDefenderCoreUrl" text,
    "ObjectStorageMetadata" text NOT NULL,
    "StorageLocation" text NOT NULL,
    "ExceptionDetails" text,
    "SkippedScan" boolean NOT NULL,
    "TenantId" text,
    "OriginalFilePath" text,
    "FileType" text,
    "TmpFileName" text,
    "ReceiveState" integer NOT NULL,
    "ObjectTriggeredActions" jsonb NOT NULL,
    CONSTRAINT "PK_files" PRIMARY KEY ("Id", "ScanCompletedTime")
) PARTITION BY RANGE ("ScanCompletedTime");

-- The catch-all partition; the engine adds monthly ones named files_YYYY_MM.
CREATE TABLE IF NOT EXISTS files_0001_01 PARTITION OF files DEFAULT;

CREATE TABLE IF NOT EXISTS object_identity (
    "Id" text NOT NULL,
    "ObjectIdentityHash" text NOT NULL,
    "ProcessingType" integer NOT NULL,
    "TenantId" text,
    CONSTRAINT "PK_object_identity" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS object_identity_actions (
    "Id" text NOT NULL,
    "ObjectIdentityId" text NOT NULL,
    "LinkedObjectIdentityId" text,
    CONSTRAINT "PK_object_identity_actions" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS object_remediation_actions (
    "Id" text NOT NULL,
    "FileId" text NOT NULL,
    "FileScanCompletedTime" timestamp with time zone NOT NULL,
    "ObjectActionState" integer NOT NULL,
    "ObjectActionType" integer NOT NULL,
    "Exceptions" text[],
    "LastUpdated" timestamp with time zone,
    "TenantId" text,
    CONSTRAINT "PK_object_remediation_actions" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS ocm_information (
    "Id" text NOT NULL,
    "TenantId" text,
    CONSTRAINT "PK_ocm_information" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS onboardings (
    "Id" text NOT NULL,
    "TenantId" text,
    CONSTRAINT "PK_onboardings" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS re_encryption_sagas (
    "Id" text NOT NULL,
    CONSTRAINT "PK_re_encryption_sagas" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS retention_configs (
    "Id" text NOT NULL,
    "TenantId" text,
    CONSTRAINT "PK_retention_configs" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS scan_instances (
    "Id" text NOT NULL,
    "ScanPoolId" text NOT NULL,
    "Url" text NOT NULL,
    "ApiKey" text,
    "Timeout" interval NOT NULL,
    "ScanInstanceType" integer NOT NULL,
    "CreatedAt" timestamp with time zone NOT NULL,
    "LastUpdated" timestamp with time zone NOT NULL,
    "TenantId" text,
    CONSTRAINT "PK_scan_instances" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS scan_pools (
    "Id" text NOT NULL,
    "Name" text NOT NULL,
    "ScanPoolType" integer NOT NULL,
    "IsDefault" boolean NOT NULL,
    "CreatedAt" timestamp with time zone NOT NULL,
    "LastUpdated" timestamp with time zone NOT NULL,
    "TenantId" text,
    CONSTRAINT "PK_scan_pools" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS scan_results (
    "Id" text NOT NULL,
    "CoreEnginesHash" text,
    "ObjectIdentityId" text,
    "ObjectIdentityHash" text,
    "LastUpdated" timestamp with time zone,
    "ScanInstanceUrl" text,
    "CoreEnginesInformation" jsonb,
    "CoreScanResult" text NOT NULL,
    "ResultI" integer NOT NULL,
    "ScanAllResultI" integer NOT NULL,
    "Vulnerabilities" integer,
    "HasVulnerability" boolean,
    "DlpVerdict" bigint,
    "TotalDetections" integer,
    "TenantId" text,
    CONSTRAINT "PK_scan_results" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS settings (
    "Id" text NOT NULL,
    "Key" text NOT NULL,
    "Value" text,
    "TenantId" text,
    CONSTRAINT "PK_settings" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS sso_configs (
    "Id" text NOT NULL,
    "SsoProvider" integer NOT NULL,
    "SsoType" integer NOT NULL,
    "TenantId" text,
    CONSTRAINT "PK_sso_configs" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS tenants_config (
    "Id" text NOT NULL,
    "CustomerName" text NOT NULL,
    CONSTRAINT "PK_tenants_config" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS tokens (
    "Id" text NOT NULL,
    "UserId" text NOT NULL,
    "TokenType" integer NOT NULL,
    "TokenString" text NOT NULL,
    "Expires" timestamp with time zone NOT NULL,
    "CreatedAt" timestamp with time zone NOT NULL,
    "LastUpdated" timestamp with time zone NOT NULL,
    "TenantId" text,
    CONSTRAINT "PK_tokens" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS users (
    "Id" text NOT NULL,
    "FullName" text NOT NULL,
    "UserName" text NOT NULL,
    "Email" text NOT NULL,
    "Role" integer NOT NULL,
    "PasswordHashAlgorithm" integer NOT NULL,
    "PasswordHash" bytea,
    "PasswordSalt" bytea,
    "IncrementalLoginDelay" interval NOT NULL DEFAULT INTERVAL '00:00:00',
    "FailedLoginDate" timestamp with time zone NOT NULL DEFAULT TIMESTAMPTZ '-infinity',
    "SsoUserId" text,
    "CreatedAt" timestamp with time zone NOT NULL,
    "LastUpdated" timestamp with time zone NOT NULL,
    "TenantId" text,
    CONSTRAINT "PK_users" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS workflow_statistics (
    "Id" text NOT NULL,
    "ScanWorkflowSnapshotId" text NOT NULL,
    "TaggingStatistics" jsonb NOT NULL,
    "KeepAllowedStatistics" jsonb NOT NULL,
    "KeepBlockedStatistics" jsonb NOT NULL,
    "KeepSanitizedStatistics" jsonb NOT NULL,
    "MovedAllowedStatistics" jsonb NOT NULL,
    "MovedSanitizedStatistics" jsonb NOT NULL,
    "MovedBlockedStatistics" jsonb NOT NULL,
    "CopyAllowedStatistics" jsonb NOT NULL,
    "CopyBlockedStatistics" jsonb NOT NULL,
    "DeleteAllowedStatistics" jsonb NOT NULL,
    "DeleteBlockedStatistics" jsonb NOT NULL,
    "LastCalculatedStatisticsTime" timestamp with time zone,
    "CreatedAt" timestamp with time zone NOT NULL,
    "LastUpdated" timestamp with time zone NOT NULL,
    "TenantId" text,
    CONSTRAINT "PK_workflow_statistics" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS file_versions (
    "Id" text NOT NULL,
    "ScanCompletedTime" timestamp with time zone NOT NULL,
    "ObjectIdentityId" text,
    "ObjectIdentityHash" text,
    "ScanResultId" text,
    "FileId" text,
    "FileScanCompletedTime" timestamp with time zone,
    CONSTRAINT "PK_file_versions" PRIMARY KEY ("Id", "ScanCompletedTime"),
    CONSTRAINT "FK_file_versions_files_FileId_FileScanCompletedTime" FOREIGN KEY ("FileId", "FileScanCompletedTime") REFERENCES files ("Id", "ScanCompletedTime")
);

CREATE TABLE IF NOT EXISTS scheduled_scans (
    "Id" text NOT NULL,
    "WorkflowId" text NOT NULL,
    "StorageId" text NOT NULL,
    "UserId" text NOT NULL,
    "Name" text NOT NULL,
    "Priority" integer NOT NULL,
    "CreatedAt" timestamp with time zone NOT NULL,
    "LastUpdated" timestamp with time zone NOT NULL,
    "LastScanTime" timestamp with time zone,
    "NextScanTime" timestamp with time zone NOT NULL,
    "RecurrenceType" integer NOT NULL,
    "StartDate" timestamp with time zone,
    "TimeToStart" timestamp with time zone,
    "EveryNumberOfHours" integer,
    "EveryNumberOfDays" integer,
    "EveryNumberOfWeeks" integer,
    "EveryNumberOfMonths" integer,
    "DaysOfWeek" jsonb,
    "DayOfMonth" integer,
    "AdditionalProperties" jsonb,
    CONSTRAINT "PK_scheduled_scans" PRIMARY KEY ("Id")
);

CREATE TABLE IF NOT EXISTS scans (
    "Id" text NOT NULL,
    "Name" text NOT NULL,
    "DiscoveryState" integer NOT NULL,
    "ScanningState" integer NOT NULL,
    "ScanType" integer NOT NULL,
    "StartTime" timestamp with time zone NOT NULL,
    "StopTime" timestamp with time zone NOT NULL,
    "ExecutionId" text,
    "Errors" text[],
    "Priority" integer NOT NULL,
    "RealTimeIsEnabled" boolean NOT NULL,
    "RealTimeStartDate" timestamp with time zone NOT NULL,
    "RealTimeHandlingType" integer NOT NULL,
    "StorageId" text NOT NULL,
    "ScanScheduleId" text,
    "UserId" text NOT NULL,
    "TenantId" text,
    "ScanPartition" text,
    "AdditionalProperties" jsonb,
    CONSTRAINT "PK_scans" PRIMARY KEY ("Id"),
    CONSTRAINT "FK_scans_scheduled_scans_ScanScheduleId" FOREIGN KEY ("ScanScheduleId") REFERENCES scheduled_scans ("Id")
);

CREATE TABLE IF NOT EXISTS scan_workflow_snapshots (
    "Id" text NOT NULL,
    "StartTimestamp" bigint NOT NULL,
    "StopTimestamp" bigint NOT NULL,
    "ScanId" text NOT NULL,
    "WorkflowId" text,
    "StorageId" text,
    "ScanPoolId" text,
    "FailoverScanPoolId" text,
    "WorkflowStatisticsId" text,
    "WorkflowSnapshot" jsonb NOT NULL,
    "WorkflowStatisticsSnapshot" jsonb NOT NULL,
    "StorageSnapshot" jsonb,
    "ScanPoolSnapshot" jsonb NOT NULL,
    "FailOverScanPoolSnapshot" jsonb,
    "ScanInstancesSnapshot" jsonb NOT NULL,
    "FailOverScanInstancesSnapshot" jsonb NOT NULL,
    "CreatedAt" timestamp with time zone NOT NULL,
    "LastUpdated" timestamp with time zone NOT NULL,
    "TenantId" text,
    CONSTRAINT "PK_scan_workflow_snapshots" PRIMARY KEY ("Id"),
    CONSTRAINT "FK_scan_workflow_snapshots_scan_pools_FailoverScanPoolId" FOREIGN KEY ("FailoverScanPoolId") REFERENCES scan_pools ("Id"),
    CONSTRAINT "FK_scan_workflow_snapshots_scan_pools_ScanPoolId" FOREIGN KEY ("ScanPoolId") REFERENCES scan_pools ("Id"),
    CONSTRAINT "FK_scan_workflow_snapshots_scans_ScanId" FOREIGN KEY ("ScanId") REFERENCES scans ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_scan_workflow_snapshots_workflow_statistics_WorkflowStatist~" FOREIGN KEY ("WorkflowStatisticsId") REFERENCES workflow_statistics ("Id") ON DELETE CASCADE
);

CREATE INDEX IF NOT EXISTS "IX_file_versions_FileId_FileScanCompletedTime" ON file_versions ("FileId", "FileScanCompletedTime");

CREATE INDEX IF NOT EXISTS "IX_scan_workflow_snapshots_FailoverScanPoolId" ON scan_workflow_snapshots ("FailoverScanPoolId");

CREATE INDEX IF NOT EXISTS "IX_scan_workflow_snapshots_ScanId" ON scan_workflow_snapshots ("ScanId");

CREATE INDEX IF NOT EXISTS "IX_scan_workflow_snapshots_ScanPoolId" ON scan_workflow_snapshots ("ScanPoolId");

CREATE INDEX IF NOT EXISTS "IX_scan_workflow_snapshots_WorkflowId" ON scan_workflow_snapshots ("WorkflowId");

CREATE UNIQUE INDEX IF NOT EXISTS "IX_scan_workflow_snapshots_WorkflowStatisticsId" ON scan_workflow_snapshots ("WorkflowStatisticsId");

CREATE INDEX IF NOT EXISTS "IX_scans_ScanScheduleId" ON scans ("ScanScheduleId");

CREATE INDEX IF NOT EXISTS "IX_scheduled_scans_WorkflowId" ON scheduled_scans ("WorkflowId");

CREATE INDEX IF NOT EXISTS "IX_tokens_Expires" ON tokens ("Expires");

CREATE UNIQUE INDEX IF NOT EXISTS "IX_tokens_TokenString" ON tokens ("TokenString");

CREATE INDEX IF NOT EXISTS "IX_tokens_TokenString_TenantId" ON tokens ("TokenString", "TenantId");

CREATE INDEX IF NOT EXISTS "IX_tokens_UserId" ON tokens ("UserId");

CREATE INDEX IF NOT EXISTS "IX_tokens_UserId_Expires" ON tokens ("UserId", "Expires");

CREATE UNIQUE INDEX IF NOT EXISTS "IX_users_Email" ON users ("Email");

CREATE UNIQUE INDEX IF NOT EXISTS "IX_users_UserName" ON users ("UserName");

CREATE INDEX IF NOT EXISTS "IX_workflow_statistics_ScanWorkflowSnapshotId" ON workflow_statistics ("ScanWorkflowSnapshotId");
