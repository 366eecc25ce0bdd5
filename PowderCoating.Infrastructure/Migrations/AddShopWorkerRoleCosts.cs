/*
 * Creates ShopWorkerRoleCosts, which holds one hourly rate per company and role, together with the
 * same audit and IsDeleted columns as the other tenant tables. Down drops the table, and its
 * unique index goes with it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260318132857_AddShopWorkerRoleCosts")]
    public partial class AddShopWorkerRoleCosts : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Role is stored as an int, and HourlyRate is a required decimal(18,2), so a rate such
            // as 42.75 keeps two decimal places.
            migrationBuilder.CreateTable(
                name: "ShopWorkerRoleCosts",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Role = table.Column<int>(type: "int", nullable: false),
                    HourlyRate = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    CompanyId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ShopWorkerRoleCosts", x => x.Id);
                });

            // Unique on (CompanyId, Role), so a second row for the same company and role fails on
            // insert. The index has no filter on IsDeleted, so a row marked deleted still blocks a
            // new one for that pair.
            migrationBuilder.CreateIndex(
                name: "IX_ShopWorkerRoleCosts_CompanyId_Role",
                table: "ShopWorkerRoleCosts",
                columns: new[] { "CompanyId", "Role" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ShopWorkerRoleCosts");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
