/*
 * Adds three nullable setup-wizard completion columns to CompanyPreferences and overwrites
 * CreatedAt on seeded PricingTiers rows 1 to 3. Down drops those columns and restores the earlier
 * CreatedAt values. Entity Framework Core calls Up when applying the migration and Down when
 * reverting it. BuildTargetModel hands the model snapshot to SeedDataTargetModel.Build.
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
    [Migration("20260415010203_AddSetupWizardCompletionTracking")]
    public partial class AddSetupWizardCompletionTracking : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing CompanyPreferences rows get null here instead of needing a
            // default value.
            migrationBuilder.AddColumn<DateTime>(
                name: "SetupWizardCompletedAt",
                table: "CompanyPreferences",
                type: "datetime2",
                nullable: true);

            // nvarchar(max) sets no length limit, and rows written before this column existed read
            // back as null.
            migrationBuilder.AddColumn<string>(
                name: "SetupWizardCompletedByName",
                table: "CompanyPreferences",
                type: "nvarchar(max)",
                nullable: true);

            // No foreign key is declared here, so any string id, or null, can be stored.
            migrationBuilder.AddColumn<string>(
                name: "SetupWizardCompletedByUserId",
                table: "CompanyPreferences",
                type: "nvarchar(max)",
                nullable: true);

            // Each seeded tier is matched on its Id key, and only its CreatedAt column is
            // rewritten; other columns keep their values.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 15, 1, 2, 0, 308, DateTimeKind.Utc).AddTicks(3161));

            // Each row's value has a different tick offset, so the three CreatedAt values differ
            // slightly.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 15, 1, 2, 0, 308, DateTimeKind.Utc).AddTicks(3167));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 15, 1, 2, 0, 308, DateTimeKind.Utc).AddTicks(3169));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any completion data stored in them.
            migrationBuilder.DropColumn(
                name: "SetupWizardCompletedAt",
                table: "CompanyPreferences");

            migrationBuilder.DropColumn(
                name: "SetupWizardCompletedByName",
                table: "CompanyPreferences");

            migrationBuilder.DropColumn(
                name: "SetupWizardCompletedByUserId",
                table: "CompanyPreferences");

            // Writes back the CreatedAt values that Up replaced, using the same Id keys 1 to 3.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 14, 13, 58, 7, 91, DateTimeKind.Utc).AddTicks(6607));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 14, 13, 58, 7, 91, DateTimeKind.Utc).AddTicks(6613));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 14, 13, 58, 7, 91, DateTimeKind.Utc).AddTicks(6614));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
