using Mddso.Common.Data.Contexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Mddso.Common.Migrations
{
    /// <inheritdoc />
    public partial class Mdssc_initial : Migration
    {
    }
}
