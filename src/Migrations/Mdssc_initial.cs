using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Mddso.Common.Migrations
{
    /// <inheritdoc />
    public partial class Mdssc_initial : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back removes every table of this schema version together with all its rows.
            // Nothing here keeps or copies the data.
            migrationBuilder.DropTable(
                name: "jira");

            migrationBuilder.DropTable(
                name: "label_keys");

            migrationBuilder.DropTable(
                name: "mddso_smtp");

            migrationBuilder.DropTable(
                name: "packages");

            migrationBuilder.DropTable(
                name: "project_storages");

            migrationBuilder.DropTable(
                name: "project_workflows");

            migrationBuilder.DropTable(
                name: "scan_statistics");

            migrationBuilder.DropTable(
                name: "scheduled_scans_ext");

            migrationBuilder.DropTable(
                name: "users_ext");

            // projects and workflows go last. Any table dropped earlier that holds a foreign key
            // to them must already be gone, or PostgreSQL refuses the drop.
            migrationBuilder.DropTable(
                name: "projects");

            migrationBuilder.DropTable(
                name: "workflows");
        }
    }
}
