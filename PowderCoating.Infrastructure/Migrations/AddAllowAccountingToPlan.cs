/*
 * Adds a non-nullable boolean AllowAccounting column to SubscriptionPlanConfigs and rewrites the
 * CreatedAt value of the PricingTiers rows with Id 1, 2 and 3 to fixed UTC timestamps. Down
 * reverses both steps. Entity Framework Core calls Up when the migration is applied and Down when
 * it is rolled back.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260404151636_AddAllowAccountingToPlan")]
    public partial class AddAllowAccountingToPlan : Migration
    {
        /// <summary>
        /// The column is added before the seed-row updates, and each UpdateData call changes only
        /// the single row whose Id equals keyValue.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is not nullable, defaultValue false fills every existing plan
            // row, so no plan gains accounting by this change alone.
            migrationBuilder.AddColumn<bool>(
                name: "AllowAccounting",
                table: "SubscriptionPlanConfigs",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // AddTicks adds sub-millisecond precision to the timestamp, which is why the three
            // rows differ only in their tick counts.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 4, 15, 16, 32, 254, DateTimeKind.Utc).AddTicks(1952));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 4, 15, 16, 32, 254, DateTimeKind.Utc).AddTicks(1958));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 4, 15, 16, 32, 254, DateTimeKind.Utc).AddTicks(1968));
        }

        /// <summary>
        /// Dropping the column discards any AllowAccounting values set after Up ran, and they
        /// cannot be recovered by reapplying Up.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "AllowAccounting",
                table: "SubscriptionPlanConfigs");

            // These earlier timestamps are written back in place of those set by Up, matching its
            // key order 1, 2, 3.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 3, 0, 6, 46, 778, DateTimeKind.Utc).AddTicks(3905));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 3, 0, 6, 46, 778, DateTimeKind.Utc).AddTicks(3912));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 3, 0, 6, 46, 778, DateTimeKind.Utc).AddTicks(3913));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
