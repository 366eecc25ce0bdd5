/*
 * Adds discount and rush-job columns to Jobs and a photo flag to JobPhotos, and rewrites the
 * CreatedAt values of three seeded PricingTiers rows. Down drops the same five columns and writes
 * back the earlier timestamps. BuildTargetModel hands the model snapshot to the shared
 * SeedDataTargetModel builder rather than declaring it inline.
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
    [Migration("20260329003300_AddJobDiscountRushFields")]
    public partial class AddJobDiscountRushFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing jobs get NULL here and no default value is needed.
            migrationBuilder.AddColumn<string>(
                name: "DiscountReason",
                table: "Jobs",
                type: "nvarchar(max)",
                nullable: true);

            // Non-nullable, so every existing job row is filled with 0 when the column is added.
            migrationBuilder.AddColumn<int>(
                name: "DiscountType",
                table: "Jobs",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // decimal(18,2) keeps two decimal places; existing rows start at 0m.
            migrationBuilder.AddColumn<decimal>(
                name: "DiscountValue",
                table: "Jobs",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);

            // Existing jobs all become non-rush, because the default is false.
            migrationBuilder.AddColumn<bool>(
                name: "IsRushJob",
                table: "Jobs",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // This column belongs to JobPhotos, not Jobs, and Down removes it as well.
            migrationBuilder.AddColumn<bool>(
                name: "IsAiAnalysisPhoto",
                table: "JobPhotos",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Update PricingTiers CreatedAt timestamps (sync with model state)
            migrationBuilder.UpdateData("PricingTiers", "Id", 1, "CreatedAt", new DateTime(2026, 3, 29, 0, 32, 56, 736, DateTimeKind.Utc).AddTicks(8710));
            migrationBuilder.UpdateData("PricingTiers", "Id", 2, "CreatedAt", new DateTime(2026, 3, 29, 0, 32, 56, 736, DateTimeKind.Utc).AddTicks(8717));
            migrationBuilder.UpdateData("PricingTiers", "Id", 3, "CreatedAt", new DateTime(2026, 3, 29, 0, 32, 56, 736, DateTimeKind.Utc).AddTicks(8718));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a column discards whatever was stored in it since Up ran; running Up again
            // restores only the defaults.
            migrationBuilder.DropColumn(
                name: "DiscountReason",
                table: "Jobs");

            migrationBuilder.DropColumn(
                name: "DiscountType",
                table: "Jobs");

            migrationBuilder.DropColumn(
                name: "DiscountValue",
                table: "Jobs");

            migrationBuilder.DropColumn(
                name: "IsRushJob",
                table: "Jobs");

            migrationBuilder.DropColumn(
                name: "IsAiAnalysisPhoto",
                table: "JobPhotos");

            // Puts back the CreatedAt values the three seeded rows held before Up changed them.
            migrationBuilder.UpdateData("PricingTiers", "Id", 1, "CreatedAt", new DateTime(2026, 3, 28, 13, 36, 24, 154, DateTimeKind.Utc).AddTicks(8411));
            migrationBuilder.UpdateData("PricingTiers", "Id", 2, "CreatedAt", new DateTime(2026, 3, 28, 13, 36, 24, 154, DateTimeKind.Utc).AddTicks(8419));
            migrationBuilder.UpdateData("PricingTiers", "Id", 3, "CreatedAt", new DateTime(2026, 3, 28, 13, 36, 24, 154, DateTimeKind.Utc).AddTicks(8421));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
