using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Mddso.Common.Migrations
{
    [DbContext(typeof(Mddso.Common.Data.Contexts.DbContext))]
    [Migration("20251024105540_Mdssc_initial")]
    public partial class Mdssc_initial : Migration
    {
    }
}
