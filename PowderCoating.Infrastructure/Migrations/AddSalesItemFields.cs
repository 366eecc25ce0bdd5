/*
 * Adds a sales-item flag and an optional SKU to both the quote and job line-item tables, and
 * reverses that on rollback. Up adds the four columns and then overwrites CreatedAt on three
 * seeded PricingTiers rows. Down drops the same four columns and writes back the CreatedAt values
 * those rows held before. As a result, running Up and then Down leaves the pricing tiers as they
 * were. BuildTargetModel hands the target model to SeedDataTargetModel.Build instead of describing
 * it inline.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260330234034_AddSalesItemFields")]
    public partial class AddSalesItemFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable bit with a default of false, so every existing QuoteItems row gets
            // false and the column can be added to a table that already holds data.
            migrationBuilder.AddColumn<bool>(
                name: "IsSalesItem",
                table: "QuoteItems",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Nullable nvarchar(max), so existing QuoteItems rows are left with null and no SKU is
            // required.
            migrationBuilder.AddColumn<string>(
                name: "Sku",
                table: "QuoteItems",
                type: "nvarchar(max)",
                nullable: true);

            // JobItems gets the same two columns with the same types, nullability and default as
            // QuoteItems.
            migrationBuilder.AddColumn<bool>(
                name: "IsSalesItem",
                table: "JobItems",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "Sku",
                table: "JobItems",
                type: "nvarchar(max)",
                nullable: true);

            // Only the CreatedAt column of PricingTiers rows 1, 2 and 3 is touched. The three UTC
            // values differ only in the added ticks (3162, 3168, 3170), so rows 2 and 3 sit 6 and
            // 8 ticks after row 1.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 30, 23, 40, 30, 148, DateTimeKind.Utc).AddTicks(3162));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 30, 23, 40, 30, 148, DateTimeKind.Utc).AddTicks(3168));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 30, 23, 40, 30, 148, DateTimeKind.Utc).AddTicks(3170));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any IsSalesItem and Sku values stored since Up ran.
            // They are not kept anywhere before removal.
            migrationBuilder.DropColumn(
                name: "IsSalesItem",
                table: "QuoteItems");

            migrationBuilder.DropColumn(
                name: "Sku",
                table: "QuoteItems");

            migrationBuilder.DropColumn(
                name: "IsSalesItem",
                table: "JobItems");

            migrationBuilder.DropColumn(
                name: "Sku",
                table: "JobItems");

            // Puts back the earlier CreatedAt values for the same three rows. These also differ
            // only in ticks (5437, 5443, 5445), keeping the same 6 and 8 tick spacing.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 29, 14, 11, 34, 230, DateTimeKind.Utc).AddTicks(5437));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 29, 14, 11, 34, 230, DateTimeKind.Utc).AddTicks(5443));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 29, 14, 11, 34, 230, DateTimeKind.Utc).AddTicks(5445));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
