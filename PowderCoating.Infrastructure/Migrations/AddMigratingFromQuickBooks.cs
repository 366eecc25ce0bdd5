/*
 * An Entity Framework Core migration that adds a non-null boolean MigratingFromQuickBooks column
 * to CompanyPreferences and rewrites the CreatedAt value of PricingTiers rows 1, 2 and 3. Down
 * reverses both: it drops the column and writes back the earlier CreatedAt values. The target
 * model comes from SeedDataTargetModel.Build instead of an inline model snapshot.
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
    [Migration("20260402032156_AddMigratingFromQuickBooks")]
    public partial class AddMigratingFromQuickBooks : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of false fills this column for every existing CompanyPreferences row,
            // which a non-null bit column needs when rows are already present.
            migrationBuilder.AddColumn<bool>(
                name: "MigratingFromQuickBooks",
                table: "CompanyPreferences",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // AddTicks counts in 100-nanosecond units, so 5398 ticks adds about 0.54 milliseconds
            // to the base time. Rows 2 and 3 are 7 and 8 ticks later than row 1.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 2, 3, 21, 53, 0, DateTimeKind.Utc).AddTicks(5398));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 2, 3, 21, 53, 0, DateTimeKind.Utc).AddTicks(5405));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 2, 3, 21, 53, 0, DateTimeKind.Utc).AddTicks(5406));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any stored MigratingFromQuickBooks values. Running Up
            // again brings the column back only as false.
            migrationBuilder.DropColumn(
                name: "MigratingFromQuickBooks",
                table: "CompanyPreferences");

            // Writes back, for the same three rows, the CreatedAt values that Up replaced:
            // millisecond 864 plus 9199, 9205 and 9206 ticks.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 2, 1, 54, 18, 864, DateTimeKind.Utc).AddTicks(9199));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 2, 1, 54, 18, 864, DateTimeKind.Utc).AddTicks(9205));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 2, 1, 54, 18, 864, DateTimeKind.Utc).AddTicks(9206));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
