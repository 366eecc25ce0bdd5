/*
 * EF Core migration that caps the PlatformSettings Key column at 200 characters, seeds five
 * platform settings rows with fixed Ids 2 to 6, and rewrites CreatedAt on PricingTiers rows 1 to
 * 3. Down undoes each step: it deletes those five rows, widens Key back to nvarchar(max) and
 * restores the earlier CreatedAt values. BuildTargetModel delegates the target model to
 * SeedDataTargetModel.Build.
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
    [Migration("20260405161241_AddPlatformSettingsV2")]
    public partial class AddPlatformSettingsV2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // On SQL Server, narrowing from nvarchar(max) fails if any existing Key is longer than
            // 200 characters, so such data must be shortened before this runs.
            migrationBuilder.AlterColumn<string>(
                name: "Key",
                table: "PlatformSettings",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            // The Ids are fixed so Down can remove exactly these rows. Values are stored as text,
            // for example "7" for TrialPeriodDays, so readers must parse them. BaseUrl is seeded
            // with a null Value.
            migrationBuilder.InsertData(
                table: "PlatformSettings",
                columns: new[] { "Id", "Key", "Value", "Label", "Description", "GroupName" },
                values: new object[,]
                {
                    { 2, "BaseUrl", null, "Base URL", "Public URL of this application (e.g. https://app.shopsuite.example). Used in email links. Falls back to the current request URL if blank.", "General" },
                    { 3, "TrialPeriodDays", "7", "Trial Period (days)", "Number of days a new company gets on the free trial before their subscription expires.", "Subscriptions" },
                    { 4, "QuoteApprovalTokenDays", "30", "Quote Approval Token Validity (days)", "How many days a customer quote-approval link remains valid before expiring.", "Quotes" },
                    { 5, "AuditLogRetentionDays", "365", "Audit Log Retention (days)", "Audit log entries older than this many days are automatically purged by the nightly job.", "Data Retention" },
                    { 6, "StripeWebhookRetentionDays", "90", "Stripe Webhook Retention (days)", "Processed Stripe webhook events older than this many days are automatically purged.", "Data Retention" }
                });

            // AddTicks adds sub-millisecond precision on top of the milliseconds field. A tick is
            // 100 ns, so 904 ticks adds 90.4 microseconds.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 5, 16, 12, 38, 590, DateTimeKind.Utc).AddTicks(904));

            // This is the same fixed-value rewrite as tier 1, with a tick offset 9 ticks (0.9 µs)
            // later.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 5, 16, 12, 38, 590, DateTimeKind.Utc).AddTicks(913));

            // This offset is one tick after tier 2.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 5, 16, 12, 38, 590, DateTimeKind.Utc).AddTicks(914));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Only Ids 2 to 6 are deleted, so any other settings rows stay. Seeded rows edited
            // since Up are removed as well.
            migrationBuilder.DeleteData(
                table: "PlatformSettings",
                keyColumn: "Id",
                keyValues: new object[] { 2, 3, 4, 5, 6 });

            // Widening to nvarchar(max) cannot truncate data, so this step does not depend on the
            // stored Key lengths.
            migrationBuilder.AlterColumn<string>(
                name: "Key",
                table: "PlatformSettings",
                type: "nvarchar(max)",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(200)",
                oldMaxLength: 200);

            // This restores tier 1's CreatedAt to the fixed value it held before Up ran.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 5, 15, 56, 49, 818, DateTimeKind.Utc).AddTicks(443));

            // This is tier 2's earlier value, 6 ticks after tier 1's.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 5, 15, 56, 49, 818, DateTimeKind.Utc).AddTicks(449));

            // This is tier 3's earlier value, one tick after tier 2's.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 5, 15, 56, 49, 818, DateTimeKind.Utc).AddTicks(450));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
