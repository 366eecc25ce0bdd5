/*
 * Replaces the table-wide unique index on InventoryItems.SKU with one on (CompanyId, SKU). Two
 * companies can then each use SKU "A1", while one company still cannot hold "A1" twice.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260402184721_FixInventorySkuUniqueIndex")]
    public partial class FixInventorySkuUniqueIndex : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old index is dropped first, because while it exists it rejects the same SKU
            // across companies, whatever the new index allows.
            migrationBuilder.DropIndex(
                name: "IX_InventoryItems_SKU",
                table: "InventoryItems");

            // Uniqueness is now checked on the pair, so (1, "A1") and (2, "A1") can both exist,
            // while a second (1, "A1") fails.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryItems_CompanyId_SKU",
                table: "InventoryItems",
                columns: new[] { "CompanyId", "SKU" },
                unique: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down restores the table-wide rule.
            migrationBuilder.DropIndex(
                name: "IX_InventoryItems_CompanyId_SKU",
                table: "InventoryItems");

            // Recreating this index fails if, by then, two companies share a SKU, since existing
            // rows must already be unique for the index to build.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryItems_SKU",
                table: "InventoryItems",
                column: "SKU",
                unique: true);
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
