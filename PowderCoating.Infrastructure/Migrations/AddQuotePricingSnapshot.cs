/*
 * Adds two required money columns to Quotes, ItemsSubtotal and OvenBatchCost, and Down drops them
 * again.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260318124848_AddQuotePricingSnapshot")]
    public partial class AddQuotePricingSnapshot : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL, so existing quote rows need a value, and defaultValue 0m
            // gives each of them 0.00 rather than an amount derived from its items.
            migrationBuilder.AddColumn<decimal>(
                name: "ItemsSubtotal",
                table: "Quotes",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);

            // OvenBatchCost follows the same pattern, decimal(18,2) with 0.00 for existing rows.
            migrationBuilder.AddColumn<decimal>(
                name: "OvenBatchCost",
                table: "Quotes",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards the stored values, and applying Up again brings back
            // zeros, not the old amounts.
            migrationBuilder.DropColumn(
                name: "ItemsSubtotal",
                table: "Quotes");

            migrationBuilder.DropColumn(
                name: "OvenBatchCost",
                table: "Quotes");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
