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
            // This column is nullable, so existing quotes get NULL rather than an empty list;
            // nvarchar(max) puts no length cap on the stored text.
            migrationBuilder.AddColumn<string>(
                name: "PhotosJson",
                table: "Quotes",
                type: "nvarchar(max)",
                nullable: true);

            // The column is non-null, so every existing tier, whatever its plan, gets a limit of 2
            // photos per quote until its row is changed.
            migrationBuilder.AddColumn<int>(
                name: "MaxPhotosPerQuote",
                table: "SubscriptionTiers",
                type: "int",
                nullable: false,
                defaultValue: 2);

            // Every existing tier likewise gets a limit of 1 worker.
            migrationBuilder.AddColumn<int>(
                name: "MaxWorkersLimit",
                table: "SubscriptionTiers",
                type: "int",
                nullable: false,
                defaultValue: 1);

            // All tier feature switches start false, so no existing plan gains one of these
            // features until its row is set.
            migrationBuilder.AddColumn<bool>(
                name: "HasPush",
                table: "SubscriptionTiers",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "HasAiFeatures",
                table: "SubscriptionTiers",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "HasVarianceAnalysis",
                table: "SubscriptionTiers",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "HasCustomWorkflowSteps",
                table: "SubscriptionTiers",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "HasPipelineOverview",
                table: "SubscriptionTiers",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "HasDarkMode",
                table: "SubscriptionTiers",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Every existing shop row gets true here, unlike the tier switches, so overall
            // dimensions start enabled for shops that already exist.
            migrationBuilder.AddColumn<bool>(
                name: "DefaultEnableOverallDimensions",
                table: "ShopSettings",
                type: "bit",
                nullable: false,
                defaultValue: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards the stored photo lists, limits and switches; running
            // Up again restores only the defaults, not earlier values.
            migrationBuilder.DropColumn(
                name: "PhotosJson",
                table: "Quotes");

            migrationBuilder.DropColumn(
                name: "MaxPhotosPerQuote",
                table: "SubscriptionTiers");

            migrationBuilder.DropColumn(
                name: "MaxWorkersLimit",
                table: "SubscriptionTiers");

            migrationBuilder.DropColumn(
                name: "HasPush",
                table: "SubscriptionTiers");

            migrationBuilder.DropColumn(
                name: "HasAiFeatures",
                table: "SubscriptionTiers");

            migrationBuilder.DropColumn(
                name: "HasVarianceAnalysis",
                table: "SubscriptionTiers");

            migrationBuilder.DropColumn(
                name: "HasCustomWorkflowSteps",
                table: "SubscriptionTiers");

            migrationBuilder.DropColumn(
                name: "HasPipelineOverview",
                table: "SubscriptionTiers");

            migrationBuilder.DropColumn(
                name: "HasDarkMode",
                table: "SubscriptionTiers");

            migrationBuilder.DropColumn(
                name: "DefaultEnableOverallDimensions",
                table: "ShopSettings");
        }
    }
}
