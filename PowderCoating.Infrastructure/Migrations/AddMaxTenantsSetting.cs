/*
 * Seeds one platform setting row under key Id 8 for capping how many tenant companies may
 * self-register, and rewrites the CreatedAt timestamp of pricing tiers 1 to 3. Up inserts the
 * setting and writes new timestamps. Down deletes that row by its key and puts back the earlier
 * timestamps, mirroring Up row for row. BuildTargetModel passes model construction to
 * SeedDataTargetModel.Build.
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
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260412005228_AddMaxTenantsSetting")]
    public partial class AddMaxTenantsSetting : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The columns and values arrays are paired by position, so they must keep the same
            // order and length. Id 8 is the key that Down uses to remove this row again.
            migrationBuilder.InsertData(
                table: "PlatformSettings",
                columns: new[] { "Id", "Key", "Value", "Label", "Description", "GroupName" },
                values: new object[] { 8, "MaxTenants", "", "Max Tenants", "Maximum number of tenant companies allowed to self-register. Leave blank or 0 for unlimited. Once the limit is reached, the signup page and login signup link are hidden.", "Access Control" });

            // Each timestamp is a UTC instant plus extra ticks. One tick is 100 nanoseconds, so
            // AddTicks(1531) adds about 153 microseconds beyond the millisecond.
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
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Deleting by key alone removes the row whatever its current Value, so any limit saved
            // after Up ran is lost on rollback.
            migrationBuilder.DeleteData(
                table: "PlatformSettings",
                keyColumn: "Id",
                keyValue: 8);

            // Restores the earlier CreatedAt for each tier, undoing the matching update in Up.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 10, 3, 20, 23, 158, DateTimeKind.Utc).AddTicks(7184));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 10, 3, 20, 23, 158, DateTimeKind.Utc).AddTicks(7190));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 10, 3, 20, 23, 158, DateTimeKind.Utc).AddTicks(7191));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
