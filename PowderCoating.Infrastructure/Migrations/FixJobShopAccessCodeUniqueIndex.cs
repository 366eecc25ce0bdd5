/*
 * Scopes uniqueness of Jobs.ShopAccessCode to each company by swapping the single-column unique
 * index for one on (CompanyId, ShopAccessCode). Down swaps them back, and the order of drop and
 * create matters in both directions.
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
    [Migration("20260402185216_FixJobShopAccessCodeUniqueIndex")]
    public partial class FixJobShopAccessCodeUniqueIndex : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropped first, because this index alone would keep rejecting a code that another
            // company already uses.
            migrationBuilder.DropIndex(
                name: "IX_Jobs_ShopAccessCode",
                table: "Jobs");

            // A code is now unique only within its company, so (1, "X") and (2, "X") can coexist,
            // while a repeat of (1, "X") fails.
            migrationBuilder.CreateIndex(
                name: "IX_Jobs_CompanyId_ShopAccessCode",
                table: "Jobs",
                columns: new[] { "CompanyId", "ShopAccessCode" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_Jobs_CompanyId_ShopAccessCode",
                table: "Jobs");

            // This build fails if, by the time Down runs, the same code exists in two companies,
            // since the index can only be created over rows that are already unique.
            migrationBuilder.CreateIndex(
                name: "IX_Jobs_ShopAccessCode",
                table: "Jobs",
                column: "ShopAccessCode",
                unique: true);
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
