/*
 * Adds two required boolean settings to SubscriptionPlanConfigs and rewrites the CreatedAt value
 * of the PricingTiers rows with Id 1 to 3; Down drops the columns and writes back the earlier
 * CreatedAt values. EF Core runs Up or Down for this step, and BuildTargetModel hands the target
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
    [Migration("20260410025353_AddAiFeaturesToPlanConfig")]
    public partial class AddAiFeaturesToPlanConfig : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL with a default of false, so existing plan rows get false and
            // the feature stays off until a plan is changed. Adding a NOT NULL column without a
            // default fails on a table that already has rows.
            migrationBuilder.AddColumn<bool>(
                name: "AllowAiInventoryAssist",
                table: "SubscriptionPlanConfigs",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Same rule as the column above: existing plans start with AI photo quotes switched
            // off.
            migrationBuilder.AddColumn<bool>(
                name: "AllowAiPhotoQuotes",
                table: "SubscriptionPlanConfigs",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Sets a fixed UTC CreatedAt on seeded tier 1. AddTicks adds sub-millisecond precision
            // in 100 ns ticks, so 8243 adds about 0.82 ms.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 10, 2, 53, 49, 582, DateTimeKind.Utc).AddTicks(8243));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 10, 2, 53, 49, 582, DateTimeKind.Utc).AddTicks(8250));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 10, 2, 53, 49, 582, DateTimeKind.Utc).AddTicks(8252));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column loses each plan's stored value, and running Up again resets
            // every plan to false.
            migrationBuilder.DropColumn(
                name: "AllowAiInventoryAssist",
                table: "SubscriptionPlanConfigs");

            migrationBuilder.DropColumn(
                name: "AllowAiPhotoQuotes",
                table: "SubscriptionPlanConfigs");

            // Writes back the CreatedAt value each tier had before Up, so Down undoes the three
            // updates one for one.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 10, 2, 19, 30, 410, DateTimeKind.Utc).AddTicks(5127));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 10, 2, 19, 30, 410, DateTimeKind.Utc).AddTicks(5133));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 10, 2, 19, 30, 410, DateTimeKind.Utc).AddTicks(5135));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
