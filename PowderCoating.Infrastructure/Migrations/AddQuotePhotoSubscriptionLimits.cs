/*
 * An Entity Framework Core migration that adds a per-plan quote photo limit to
 * SubscriptionPlanConfigs and a nullable per-company override to Companies. Up also rewrites
 * CreatedAt on the PricingTiers rows keyed 1, 2 and 3, and Down reverses both: it drops the two
 * columns and writes back the earlier CreatedAt values. BuildTargetModel hands the post-migration
 * model to SeedDataTargetModel.Build.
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
    [Migration("20260326230438_AddQuotePhotoSubscriptionLimits")]
    public partial class AddQuotePhotoSubscriptionLimits : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Quote Photos column on plan configs, default 0
            migrationBuilder.AddColumn<int>(
                name: "MaxQuotePhotos",
                table: "SubscriptionPlanConfigs",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Per-company override for quote photo limit
            migrationBuilder.AddColumn<int>(
                name: "MaxQuotePhotosOverride",
                table: "Companies",
                type: "int",
                nullable: true);

            // Each row gets a fixed UTC instant plus a tick offset, where one tick is 100
            // nanoseconds. For example, AddTicks(3265) adds 326.5 microseconds, so the three rows
            // differ by only a few ticks.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 26, 23, 4, 35, 135, DateTimeKind.Utc).AddTicks(3265));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 26, 23, 4, 35, 135, DateTimeKind.Utc).AddTicks(3273));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 26, 23, 4, 35, 135, DateTimeKind.Utc).AddTicks(3275));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any plan limits stored after Up are lost here. Reapplying Up gives every row 0 again
            // rather than the earlier values.
            migrationBuilder.DropColumn(
                name: "MaxQuotePhotos",
                table: "SubscriptionPlanConfigs");

            // Company overrides are also discarded on rollback. Up re-adds the column with null
            // for each company.
            migrationBuilder.DropColumn(
                name: "MaxQuotePhotosOverride",
                table: "Companies");

            // Puts back the CreatedAt values that Up replaced, so after Down the three rows carry
            // their pre-migration timestamps.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 20, 23, 15, 5, 688, DateTimeKind.Utc).AddTicks(6302));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 20, 23, 15, 5, 688, DateTimeKind.Utc).AddTicks(6308));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 20, 23, 15, 5, 688, DateTimeKind.Utc).AddTicks(6310));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
