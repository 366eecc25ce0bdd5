/*
 * An Entity Framework Core migration: Up adds two nullable bit columns to Companies and rewrites
 * CreatedAt on PricingTiers rows 1 to 3, and Down drops those columns and writes back the earlier
 * CreatedAt values. BuildTargetModel hands the target model to SeedDataTargetModel.Build.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260412174157_AddCompanyFeatureOverrides")]
    /// <inheritdoc />
    public partial class AddCompanyFeatureOverrides : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable with no default, every existing Companies row gets
            // NULL, so the column holds three states rather than just true or false.
            migrationBuilder.AddColumn<bool>(
                name: "AccountingOverride",
                table: "Companies",
                type: "bit",
                nullable: true);

            // This column follows the same rule as AccountingOverride: existing rows get NULL and
            // no default is applied.
            migrationBuilder.AddColumn<bool>(
                name: "OnlinePaymentsOverride",
                table: "Companies",
                type: "bit",
                nullable: true);

            // Each of the three rows gets its own value that differs only in ticks. For example,
            // AddTicks(2151) adds 2151 × 100 ns, which is 215.1 microseconds past the
            // whole-millisecond time.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 12, 17, 41, 53, 14, DateTimeKind.Utc).AddTicks(2151));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 12, 17, 41, 53, 14, DateTimeKind.Utc).AddTicks(2159));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 12, 17, 41, 53, 14, DateTimeKind.Utc).AddTicks(2161));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column throws away any values stored in it, and running Up again brings
            // it back with NULL in every row.
            migrationBuilder.DropColumn(
                name: "AccountingOverride",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "OnlinePaymentsOverride",
                table: "Companies");

            // Down writes the three earlier CreatedAt values back so that rolling back leaves
            // PricingTiers as it was before Up ran.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 12, 0, 52, 25, 307, DateTimeKind.Utc).AddTicks(1531));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 12, 0, 52, 25, 307, DateTimeKind.Utc).AddTicks(1537));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 12, 0, 52, 25, 307, DateTimeKind.Utc).AddTicks(1538));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
