/*
 * An Entity Framework Core migration that adds one PlatformSettings row, keyed "TrialsEnabled" in
 * the "Subscriptions" group, and sets fixed CreatedAt values on PricingTiers rows 1 to 3. Down
 * deletes that row and writes a different set of fixed CreatedAt values onto the same three tiers.
 * The target model comes from SeedDataTargetModel.Build rather than an inline snapshot.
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
    [Migration("20260410032027_AddTrialsEnabledSetting")]
    public partial class AddTrialsEnabledSetting : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The explicit Id 7 is what Down deletes by, so the two must match; the insert fails
            // if a row with Id 7 already exists. The value is the string "true", so code reading
            // the setting has to parse it.
            migrationBuilder.InsertData(
                table: "PlatformSettings",
                columns: new[] { "Id", "Key", "Value", "Label", "Description", "GroupName" },
                values: new object[,]
                {
                    { 7, "TrialsEnabled", "true", "Free Trials Enabled", "When true (default), new signups start with a free trial period. When false, a credit card is required at signup — registrants are sent through Stripe Checkout before their account is created.", "Subscriptions" }
                });

            // All three Up timestamps are UTC and equal to the millisecond. Only the added ticks
            // differ (7184, 7190, 7191), so sorting by CreatedAt puts the tiers in Id order 1, 2,
            // 3.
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
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Deletion matches on Id alone, so whatever row holds Id 7 is removed, whatever its
            // key.
            migrationBuilder.DeleteData(
                table: "PlatformSettings",
                keyColumn: "Id",
                keyValue: 7);

            // Down's timestamps also rise with Id (ticks 8243, 8250, 8252), so Id order is kept
            // when sorting by CreatedAt after a rollback.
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
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
