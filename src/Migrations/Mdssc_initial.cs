/*
 * Builds the initial PostgreSQL schema through EF Core migrations: Up creates seventeen tables and
 * then their secondary indexes, and Down drops the same seventeen tables. Every table carries a
 * nullable TenantId text column, and several unique indexes combine TenantId with a name or key so
 * rows are scoped per tenant. Up creates parent tables before the join tables that reference them,
 * and Down drops join tables before their parents, so foreign keys always point at tables that
 * exist. Three tables reference scans, scheduled_scans and users by foreign key, so those tables
 * must already exist when Up runs.
 */
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Mddso.Common.Migrations
{
    /// <inheritdoc />
    public partial class Mdssc_initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Step and Status are stored as plain integers, so the meaning of each value comes
            // from the entity mapping and not from the database; the nullable repository,
            // reference and exception columns let a row be written before those values are known.
            migrationBuilder.CreateTable(
                name: "cross_domain_logs",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Step = table.Column<int>(type: "integer", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    TransmissionId = table.Column<string>(type: "text", nullable: false),
                    StorageId = table.Column<string>(type: "text", nullable: false),
                    StorageName = table.Column<string>(type: "text", nullable: false),
                    LowsideRepositoryName = table.Column<string>(type: "text", nullable: true),
                    HighsideRepositoryName = table.Column<string>(type: "text", nullable: true),
                    Reference = table.Column<string>(type: "text", nullable: true),
                    ExceptionMessage = table.Column<string>(type: "text", nullable: true),
                    TenantId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // The key is a text Id with no value generation, so the application must
                    // supply a distinct Id on every insert or the insert fails on this primary
                    // key.
                    table.PrimaryKey("PK_cross_domain_logs", x => x.Id);
                });

            // Stores incoming change notifications per storage name; Acknowledged is non-nullable,
            // so every insert must give it an explicit true or false.
            migrationBuilder.CreateTable(
                name: "cross_domain_notifications",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    StorageName = table.Column<string>(type: "text", nullable: false),
                    ProtocolType = table.Column<int>(type: "integer", nullable: false),
                    ChangeType = table.Column<int>(type: "integer", nullable: false),
                    ReceivedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    Acknowledged = table.Column<bool>(type: "boolean", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // Like the other text-keyed tables, the Id here is caller-supplied; inserting
                    // a duplicate Id raises a primary key violation rather than overwriting the
                    // row.
                    table.PrimaryKey("PK_cross_domain_notifications", x => x.Id);
                });

            // Pairs a storage with a lowside storage name and protocol type; the Valid flag is
            // required on every row, and StorageId is made unique by an index created further down
            // in Up.
            migrationBuilder.CreateTable(
                name: "highside_configurations",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    LowsideProtocolType = table.Column<int>(type: "integer", nullable: false),
                    StorageId = table.Column<string>(type: "text", nullable: false),
                    StorageName = table.Column<string>(type: "text", nullable: false),
                    LowsideStorageName = table.Column<string>(type: "text", nullable: false),
                    Valid = table.Column<bool>(type: "boolean", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // StorageId is not the key here, so uniqueness per storage comes only from
                    // IX_highside_configurations_StorageId later in Up.
                    table.PrimaryKey("PK_highside_configurations", x => x.Id);
                });

            // Every connection column except TenantId is non-nullable, so a row cannot be saved
            // with a blank-as-null ApiKey, BaseAddress, ProductAddress or Username.
            migrationBuilder.CreateTable(
                name: "jira",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    ApiKey = table.Column<string>(type: "text", nullable: false),
                    BaseAddress = table.Column<string>(type: "text", nullable: false),
                    ProductAddress = table.Column<string>(type: "text", nullable: false),
                    Username = table.Column<string>(type: "text", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // The Name lookups go through two indexes created later: a plain one on Name
                    // and a unique one on Name plus TenantId.
                    table.PrimaryKey("PK_jira", x => x.Id);
                });

            // Options is a jsonb column holding a list of strings, so the whole list is stored and
            // replaced as one JSON value per row; it is nullable, so a key with no options can
            // store null.
            migrationBuilder.CreateTable(
                name: "label_keys",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    ValueType = table.Column<string>(type: "text", nullable: false),
                    Options = table.Column<List<string>>(type: "jsonb", nullable: true),
                    TenantId = table.Column<string>(type: "text", nullable: true),
                    Created = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    Updated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // Uniqueness of Name within a tenant is enforced by
                    // IX_label_keys_TenantId_Name further down, not by this key.
                    table.PrimaryKey("PK_label_keys", x => x.Id);
                });

            // Holds the same storage, protocol and validity fields as highside_configurations
            // minus the lowside storage name; its StorageId is unique through an index created
            // later.
            migrationBuilder.CreateTable(
                name: "lowside_configurations",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    ProtocolType = table.Column<int>(type: "integer", nullable: false),
                    StorageId = table.Column<string>(type: "text", nullable: false),
                    StorageName = table.Column<string>(type: "text", nullable: false),
                    Valid = table.Column<bool>(type: "boolean", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // StorageId uniqueness for this table comes from
                    // IX_lowside_configurations_StorageId later in Up.
                    table.PrimaryKey("PK_lowside_configurations", x => x.Id);
                });

            // Maps a content hash to an earlier scan result id so a scan can be looked up by
            // content; the bigint Id uses an identity column generated by default, so inserts that
            // omit Id get the next sequence value while an explicit Id is still accepted.
            migrationBuilder.CreateTable(
                name: "mddso_scan_reuse_cache",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    ContentHash = table.Column<string>(type: "text", nullable: false),
                    CoreScanResultId = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // Unlike the text-keyed tables, this key is database-generated; the unique
                    // index on TenantId plus ContentHash created later allows one cached result
                    // per hash per tenant.
                    table.PrimaryKey("PK_mddso_scan_reuse_cache", x => x.Id);
                });

            // SecureSocketOption is kept as an integer whose meaning is defined by the entity
            // mapping; UserName and Password are nullable so a server without credentials can be
            // stored, while Host, Port and sender fields are always required.
            migrationBuilder.CreateTable(
                name: "mddso_smtp",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Host = table.Column<string>(type: "text", nullable: false),
                    Port = table.Column<int>(type: "integer", nullable: false),
                    SenderAddress = table.Column<string>(type: "text", nullable: false),
                    SenderName = table.Column<string>(type: "text", nullable: false),
                    Domain = table.Column<string>(type: "text", nullable: true),
                    BaseUrl = table.Column<string>(type: "text", nullable: true),
                    UserName = table.Column<string>(type: "text", nullable: true),
                    Password = table.Column<string>(type: "text", nullable: true),
                    SecureSocketOption = table.Column<int>(type: "integer", nullable: false),
                    IgnoreCertWarnings = table.Column<bool>(type: "boolean", nullable: false),
                    IsEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // The Id is caller-supplied text like most tables here, so the number of SMTP
                    // rows per tenant is not limited by this schema.
                    table.PrimaryKey("PK_mddso_smtp", x => x.Id);
                });

            // Name, Version, Ecosystem and Uid are required, while most descriptive fields are
            // nullable; the list-shaped fields such as Licenses, Hashes, Vulnerabilities,
            // Dependencies, Labels and Latest are each serialized as one jsonb value per row, so
            // changing one element rewrites the whole column value.
            migrationBuilder.CreateTable(
                name: "packages",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Version = table.Column<string>(type: "text", nullable: false),
                    Ecosystem = table.Column<string>(type: "text", nullable: false),
                    Archive = table.Column<bool>(type: "boolean", nullable: true),
                    Executable = table.Column<bool>(type: "boolean", nullable: true),
                    Uid = table.Column<string>(type: "text", nullable: false),
                    OsName = table.Column<string>(type: "text", nullable: true),
                    OsVersion = table.Column<string>(type: "text", nullable: true),
                    PackageType = table.Column<string>(type: "text", nullable: true),
                    UpToDate = table.Column<bool>(type: "boolean", nullable: true),
                    Group = table.Column<string>(type: "text", nullable: true),
                    Url = table.Column<string>(type: "text", nullable: true),
                    UpdateFrequency = table.Column<string>(type: "text", nullable: true),
                    Structured = table.Column<bool>(type: "boolean", nullable: true),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Licenses = table.Column<Licenses>(type: "jsonb", nullable: true),
                    Repositories = table.Column<List<RepositoryReference>>(type: "jsonb", nullable: true),
                    Hashes = table.Column<List<Hash>>(type: "jsonb", nullable: true),
                    Vulnerabilities = table.Column<List<Cve>>(type: "jsonb", nullable: true),
                    Dependencies = table.Column<List<Dependency>>(type: "jsonb", nullable: true),
                    SupplierName = table.Column<string>(type: "text", nullable: true),
                    ReleaseDate = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    Labels = table.Column<List<PackageLabel>>(type: "jsonb", nullable: true),
                    Latest = table.Column<LatestPackageInfo>(type: "jsonb", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // xmin is mapped as a row version, so EF Core sends its last-read value with
                    // updates and an update that finds a different value fails with a concurrency
                    // error instead of silently overwriting another writer.
                    table.PrimaryKey("PK_packages", x => x.Id);
                });

            // Projects are the parent side of project_storages and project_workflows, so this
            // table has to be created before those two join tables.
            migrationBuilder.CreateTable(
                name: "projects",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // Names are unique per tenant through IX_projects_TenantId_Name; because that
                    // index has no NullsDistinct annotation, rows with null TenantId may repeat a
                    // Name.
                    table.PrimaryKey("PK_projects", x => x.Id);
                });

            // Holds per-scan counters and severity totals alongside StartTime, StopTime and a
            // Duration stored as a PostgreSQL interval; RiskScore has a database default of 0, so
            // an insert that omits it stores 0 instead of failing on the non-null rule.
            migrationBuilder.CreateTable(
                name: "scan_statistics",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    TotalFiles = table.Column<int>(type: "integer", nullable: false),
                    InfectedFiles = table.Column<int>(type: "integer", nullable: false),
                    FilesWithSecrets = table.Column<int>(type: "integer", nullable: false),
                    TotalVulnerabilities = table.Column<int>(type: "integer", nullable: false),
                    Critical = table.Column<int>(type: "integer", nullable: false),
                    High = table.Column<int>(type: "integer", nullable: false),
                    Medium = table.Column<int>(type: "integer", nullable: false),
                    Low = table.Column<int>(type: "integer", nullable: false),
                    Unknown = table.Column<int>(type: "integer", nullable: false),
                    StartTime = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    StopTime = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    Duration = table.Column<TimeSpan>(type: "interval", nullable: false),
                    AppliedRemediations = table.Column<string[]>(type: "text[]", nullable: false),
                    TotalPackages = table.Column<int>(type: "integer", nullable: true),
                    PackagesWithVulnerabilities = table.Column<int>(type: "integer", nullable: true),
                    AllowedLicenses = table.Column<List<LicenseInfo>>(type: "jsonb", nullable: false),
                    BlockedLicenses = table.Column<List<LicenseInfo>>(type: "jsonb", nullable: false),
                    RiskScore = table.Column<int>(type: "integer", nullable: false, defaultValue: 0),
                    RiskBreakdown = table.Column<RiskBreakdown>(type: "jsonb", nullable: true),
                    TenantId = table.Column<string>(type: "text", nullable: true),
                    xmin = table.Column<uint>(type: "xid", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // Id is both the primary key and the foreign key below, so each scans row can
                    // have at most one statistics row sharing its Id.
                    table.PrimaryKey("PK_scan_statistics", x => x.Id);
                    // Cascade delete means removing a row from scans also removes its statistics
                    // row; the scans table must exist before this statement or table creation
                    // fails.
                    table.ForeignKey(
                        name: "FK_scan_statistics_scans_Id",
                        column: x => x.Id,
                        principalTable: "scans",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Extends scheduled_scans with tenant and timestamp fields, keyed by the same id, so
            // there is at most one extension row per scheduled scan.
            migrationBuilder.CreateTable(
                name: "scheduled_scans_ext",
                columns: table => new
                {
                    ScanScheduleId = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // ScanScheduleId serves as key and foreign key at once, which keeps this a
                    // one-to-one extension of scheduled_scans.
                    table.PrimaryKey("PK_scheduled_scans_ext", x => x.ScanScheduleId);
                    // With cascade delete, removing a scheduled_scans row also removes its
                    // extension row here.
                    table.ForeignKey(
                        name: "FK_scheduled_scans_ext_scheduled_scans_ScanScheduleId",
                        column: x => x.ScanScheduleId,
                        principalTable: "scheduled_scans",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Every connection field other than TenantId is required, so ApiKey, WebhookUrl and
            // ProductAddress must all be supplied when a row is saved.
            migrationBuilder.CreateTable(
                name: "teams",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    ApiKey = table.Column<string>(type: "text", nullable: false),
                    WebhookUrl = table.Column<string>(type: "text", nullable: false),
                    ProductAddress = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // No secondary index is created for this table, so lookups by anything other
                    // than Id scan the table.
                    table.PrimaryKey("PK_teams", x => x.Id);
                });

            // Adds a ShowTutorial flag and timestamps to users, keyed by the user id, so each user
            // has at most one extension row.
            migrationBuilder.CreateTable(
                name: "users_ext",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "text", nullable: false),
                    ShowTutorial = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // UserId is both key and foreign key, so a users_ext row can only exist for an
                    // existing users row.
                    table.PrimaryKey("PK_users_ext", x => x.UserId);
                    // Cascade delete removes the extension row when its users row is deleted; the
                    // users table must already exist when Up runs.
                    table.ForeignKey(
                        name: "FK_users_ext_users_UserId",
                        column: x => x.UserId,
                        principalTable: "users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // BlockedFileDefinition, FileRemediations and Remediations are required jsonb values,
            // so a workflow cannot be stored without them, while FileDiscoveryFilterConfiguration
            // may be null; Deleted is a required flag kept as a column and indexed later.
            migrationBuilder.CreateTable(
                name: "workflows",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: false),
                    UserId = table.Column<string>(type: "text", nullable: false),
                    ScanConfigurationId = table.Column<string>(type: "text", nullable: false),
                    BlockedFileDefinition = table.Column<BlockedFileDefinition>(type: "jsonb", nullable: false),
                    FileDiscoveryFilterConfiguration = table.Column<FileDiscoveryFilterConfiguration>(type: "jsonb", nullable: true),
                    FileRemediations = table.Column<FileRemediations>(type: "jsonb", nullable: false),
                    Remediations = table.Column<IEnumerable<Remediation>>(type: "jsonb", nullable: false),
                    Deleted = table.Column<bool>(type: "boolean", nullable: false),
                    CrossDomainTransfer = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // Workflows must exist before project_workflows, whose second foreign key
                    // points at this table.
                    table.PrimaryKey("PK_workflows", x => x.Id);
                });

            // Links projects to storages; created after projects because its foreign key needs
            // that table in place.
            migrationBuilder.CreateTable(
                name: "project_storages",
                columns: table => new
                {
                    ProjectId = table.Column<string>(type: "text", nullable: false),
                    StorageId = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // The composite key makes each project and storage pair appear once; since it
                    // leads with ProjectId, lookups by StorageId alone rely on
                    // IX_project_storages_StorageId instead.
                    table.PrimaryKey("PK_project_storages", x => new { x.ProjectId, x.StorageId });
                    // Only ProjectId has a foreign key, so deleting a project cascades to its
                    // storage links, while StorageId values are not checked against any table.
                    table.ForeignKey(
                        name: "FK_project_storages_projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Links projects to workflows; it is created last because both projects and workflows
            // must exist for its two foreign keys.
            migrationBuilder.CreateTable(
                name: "project_workflows",
                columns: table => new
                {
                    ProjectId = table.Column<string>(type: "text", nullable: false),
                    WorkflowId = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    LastUpdated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // Each project and workflow pair can be linked once; the key leads with
                    // ProjectId, so finding the projects of one workflow uses
                    // IX_project_workflows_WorkflowId.
                    table.PrimaryKey("PK_project_workflows", x => new { x.ProjectId, x.WorkflowId });
                    // Deleting a project cascades to remove its workflow links here.
                    table.ForeignKey(
                        name: "FK_project_workflows_projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a workflow row also removes its links to projects, so a workflow
                    // can be removed without first clearing this table.
                    table.ForeignKey(
                        name: "FK_project_workflows_workflows_WorkflowId",
                        column: x => x.WorkflowId,
                        principalTable: "workflows",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Unique on StorageId alone, without TenantId, so at most one highside configuration
            // can exist for a given storage id across all tenants.
            migrationBuilder.CreateIndex(
                name: "IX_highside_configurations_StorageId",
                table: "highside_configurations",
                column: "StorageId",
                unique: true);

            // Non-unique index that serves lookups by Name without a tenant filter.
            migrationBuilder.CreateIndex(
                name: "IX_jira_Name",
                table: "jira",
                column: "Name");

            // NullsDistinct set to false makes PostgreSQL treat null TenantId values as equal
            // here: two rows named "a" with TenantId null conflict, where with distinct nulls both
            // would be accepted.
            migrationBuilder.CreateIndex(
                name: "IX_jira_Name_TenantId",
                table: "jira",
                columns: new[] { "Name", "TenantId" },
                unique: true)
                .Annotation("Npgsql:NullsDistinct", false);

            // Non-unique index for lookups of label keys by Name alone.
            migrationBuilder.CreateIndex(
                name: "IX_label_keys_Name",
                table: "label_keys",
                column: "Name");

            // Unique per tenant and name, but without a NullsDistinct annotation nulls stay
            // distinct, so two rows with Name "a" and TenantId null are both accepted, unlike the
            // jira index above.
            migrationBuilder.CreateIndex(
                name: "IX_label_keys_TenantId_Name",
                table: "label_keys",
                columns: new[] { "TenantId", "Name" },
                unique: true);

            // Same rule as the highside index: one lowside configuration per storage id,
            // regardless of tenant.
            migrationBuilder.CreateIndex(
                name: "IX_lowside_configurations_StorageId",
                table: "lowside_configurations",
                column: "StorageId",
                unique: true);

            // With nulls treated as equal, a given ContentHash can be cached once per tenant and
            // also only once for all rows whose TenantId is null, so a second insert of the same
            // hash conflicts.
            migrationBuilder.CreateIndex(
                name: "IX_mddso_scan_reuse_cache_TenantId_ContentHash",
                table: "mddso_scan_reuse_cache",
                columns: new[] { "TenantId", "ContentHash" },
                unique: true)
                .Annotation("Npgsql:NullsDistinct", false);

            // Non-unique, so the same Name and Version pair may appear in several rows; the index
            // serves lookups on Name or on Name plus Version.
            migrationBuilder.CreateIndex(
                name: "IX_packages_Name_Version",
                table: "packages",
                columns: new[] { "Name", "Version" });

            // Uid is required but this index is not unique, so duplicates are allowed by the
            // schema and lookups by Uid can return several rows.
            migrationBuilder.CreateIndex(
                name: "IX_packages_Uid",
                table: "packages",
                column: "Uid");

            // Covers lookups by StorageId alone, which the composite primary key on ProjectId and
            // StorageId cannot serve because it leads with ProjectId.
            migrationBuilder.CreateIndex(
                name: "IX_project_storages_StorageId",
                table: "project_storages",
                column: "StorageId");

            // Covers lookups by WorkflowId alone, which the composite primary key cannot serve
            // since it leads with ProjectId.
            migrationBuilder.CreateIndex(
                name: "IX_project_workflows_WorkflowId",
                table: "project_workflows",
                column: "WorkflowId");

            // Unique per tenant and name; without NullsDistinct false, rows with null TenantId can
            // still share a Name.
            migrationBuilder.CreateIndex(
                name: "IX_projects_TenantId_Name",
                table: "projects",
                columns: new[] { "TenantId", "Name" },
                unique: true);

            // Leads with TenantId so queries filtering by tenant and user can use it; UserId is
            // already the primary key, so a pair can never repeat anyway.
            migrationBuilder.CreateIndex(
                name: "IX_users_ext_TenantId_UserId",
                table: "users_ext",
                columns: new[] { "TenantId", "UserId" },
                unique: true);

            // Indexes the Deleted flag so queries that filter on it can use an index.
            migrationBuilder.CreateIndex(
                name: "IX_workflows_Deleted",
                table: "workflows",
                column: "Deleted");

            // ScanConfigurationId has no foreign key, so this index only speeds lookups of
            // workflows by scan configuration.
            migrationBuilder.CreateIndex(
                name: "IX_workflows_ScanConfigurationId",
                table: "workflows",
                column: "ScanConfigurationId");

            // Non-unique, so two workflows in the same tenant may share a Name.
            migrationBuilder.CreateIndex(
                name: "IX_workflows_TenantId_Name",
                table: "workflows",
                columns: new[] { "TenantId", "Name" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables with no incoming foreign keys are dropped first; dropping a table in
            // PostgreSQL also removes its indexes, so Down needs no separate DropIndex calls.
            migrationBuilder.DropTable(
                name: "teams");

            migrationBuilder.DropTable(
                name: "lowside_configurations");

            migrationBuilder.DropTable(
                name: "highside_configurations");

            migrationBuilder.DropTable(
                name: "cross_domain_notifications");

            migrationBuilder.DropTable(
                name: "cross_domain_logs");

            // Dropping this table also removes its identity sequence along with the cached hash
            // rows.
            migrationBuilder.DropTable(
                name: "mddso_scan_reuse_cache");

            migrationBuilder.DropTable(
                name: "jira");

            migrationBuilder.DropTable(
                name: "label_keys");

            migrationBuilder.DropTable(
                name: "mddso_smtp");

            // Dropping packages discards all jsonb package data and the row version column
            // together.
            migrationBuilder.DropTable(
                name: "packages");

            // Join tables go before projects and workflows, because a principal table cannot be
            // dropped while a foreign key still references it.
            migrationBuilder.DropTable(
                name: "project_storages");

            // Must be dropped before both projects and workflows, since it holds foreign keys to
            // each.
            migrationBuilder.DropTable(
                name: "project_workflows");

            // Dropping this table leaves scans untouched, since the foreign key runs from this
            // table to scans and not the other way.
            migrationBuilder.DropTable(
                name: "scan_statistics");

            // Only the extension table is dropped; scheduled_scans itself is left in place.
            migrationBuilder.DropTable(
                name: "scheduled_scans_ext");

            // Only the extension rows are removed; the users table it references stays.
            migrationBuilder.DropTable(
                name: "users_ext");

            // Safe to drop only after project_storages and project_workflows are gone, which the
            // order above guarantees.
            migrationBuilder.DropTable(
                name: "projects");

            // Dropped last, after project_workflows has released its foreign key to this table.
            migrationBuilder.DropTable(
                name: "workflows");
        }
    }
}
