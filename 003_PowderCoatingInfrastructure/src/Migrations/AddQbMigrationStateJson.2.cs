using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260402165758_AddQbMigrationStateJson")]
    public partial class AddQbMigrationStateJson : Migration
    {
        /// <summary>
        /// Adds the column as nullable so existing account rows need no value; each starts as NULL.
        /// nvarchar(max) puts no length limit on the stored text.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder) =>
            migrationBuilder.AddColumn<string>(
                name: "QbMigrationStateJson",
                table: "CustomerPortalAccounts",
                type: "nvarchar(max)",
                nullable: true);

        /// <summary>
        /// Dropping the column deletes every value stored in it, so rolling back cannot be undone.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder) =>
            migrationBuilder.DropColumn(
                name: "QbMigrationStateJson",
                table: "CustomerPortalAccounts");
    }
}
