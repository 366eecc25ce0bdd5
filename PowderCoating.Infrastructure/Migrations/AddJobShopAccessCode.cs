/*
 * Adds a required Guid column, ShopAccessCode, to the Jobs table, filled from NEWID() and enforced
 * unique by an index, and rewrites the CreatedAt value of three PricingTiers seed rows. Down
 * undoes these steps in the opposite order: it drops the index, then the column, then restores the
 * earlier CreatedAt values. BuildTargetModel hands the model snapshot to
 * SeedDataTargetModel.Build.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260318131500_AddJobShopAccessCode")]
    /// <inheritdoc />
    public partial class AddJobShopAccessCode : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so rows already in Jobs need a value; SQL Server
            // evaluates the NEWID() default separately for each existing row, giving each its own
            // Guid, which the unique index built afterward relies on.
            migrationBuilder.AddColumn<Guid>(
                name: "ShopAccessCode",
                table: "Jobs",
                type: "uniqueidentifier",
                nullable: false,
                defaultValueSql: "NEWID()");

            // This and the next two updates set CreatedAt on PricingTiers rows 1 to 3 so the
            // stored seed data matches the model's seed values; the three values differ only in
            // their ticks.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 14, 57, 220, DateTimeKind.Utc).AddTicks(3832));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 14, 57, 220, DateTimeKind.Utc).AddTicks(3838));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 14, 57, 220, DateTimeKind.Utc).AddTicks(3839));

            // Created after the column exists and filled; any insert or update that repeats an
            // existing code is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_Jobs_ShopAccessCode",
                table: "Jobs",
                column: "ShopAccessCode",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index is dropped first because SQL Server won't drop a column that an index
            // still uses.
            migrationBuilder.DropIndex(
                name: "IX_Jobs_ShopAccessCode",
                table: "Jobs");

            migrationBuilder.DropColumn(
                name: "ShopAccessCode",
                table: "Jobs");

            // These updates put back the CreatedAt values rows 1 to 3 held before Up ran.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 12, 48, 44, 746, DateTimeKind.Utc).AddTicks(2691));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 12, 48, 44, 746, DateTimeKind.Utc).AddTicks(2697));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 12, 48, 44, 746, DateTimeKind.Utc).AddTicks(2699));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
