/*
 * An Entity Framework Core migration that adds a required boolean IsAiItem column to QuoteItems
 * and rewrites the CreatedAt value of three seeded PricingTiers rows. Up applies both changes and
 * Down reverses them in the same order: it drops the column, then puts back the earlier CreatedAt
 * values. The target model is built by handing off to SeedDataTargetModel.Build.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;
using System;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260320005106_AddQuoteItemIsAiItem")]
    public partial class AddQuoteItemIsAiItem : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing QuoteItems rows receive false when the column is added, because it is
            // non-nullable and has defaultValue false. The "bit" type is SQL Server's storage for
            // a bool.
            migrationBuilder.AddColumn<bool>(
                name: "IsAiItem",
                table: "QuoteItems",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Each of the three calls overwrites only CreatedAt on one PricingTiers row, keyed by
            // Id 1, 2 or 3. AddTicks adds sub-millisecond precision, in ticks of 100 ns.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 20, 0, 51, 3, 242, DateTimeKind.Utc).AddTicks(3766));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 20, 0, 51, 3, 242, DateTimeKind.Utc).AddTicks(3772));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 20, 0, 51, 3, 242, DateTimeKind.Utc).AddTicks(3774));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored flag, so running Up again resets all rows
            // to false.
            migrationBuilder.DropColumn(
                name: "IsAiItem",
                table: "QuoteItems");

            // Puts back the CreatedAt values these rows had before Up, for the same Ids.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 20, 0, 24, 47, 361, DateTimeKind.Utc).AddTicks(1509));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 20, 0, 24, 47, 361, DateTimeKind.Utc).AddTicks(1518));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 20, 0, 24, 47, 361, DateTimeKind.Utc).AddTicks(1521));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
