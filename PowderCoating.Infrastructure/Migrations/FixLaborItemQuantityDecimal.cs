/*
 * Widens Quantity on QuoteItems and JobItems from int to decimal(18,2), so quantities such as 1.5
 * can be stored. Every existing integer value converts exactly, so 3 becomes 3.00. Both tables are
 * handled the same way in Up and reversed in Down, and nullability stays required throughout.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260317205927_FixLaborItemQuantityDecimal")]
    public partial class FixLaborItemQuantityDecimal : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old type and CLR type are given, so the change is issued as an ALTER COLUMN on
            // the existing column rather than a drop and re-add, and the stored values are kept.
            migrationBuilder.AlterColumn<decimal>(
                name: "Quantity",
                table: "QuoteItems",
                type: "decimal(18,2)",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "int");

            migrationBuilder.AlterColumn<decimal>(
                name: "Quantity",
                table: "JobItems",
                type: "decimal(18,2)",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "int");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Narrowing back to int does not keep fractional parts, so a stored 2.75 no longer
            // reads as 2.75. Values beyond the int range make the ALTER fail.
            migrationBuilder.AlterColumn<int>(
                name: "Quantity",
                table: "QuoteItems",
                type: "int",
                nullable: false,
                oldClrType: typeof(decimal),
                oldType: "decimal(18,2)");

            // JobItems has the same loss of fractions as QuoteItems when Down runs.
            migrationBuilder.AlterColumn<int>(
                name: "Quantity",
                table: "JobItems",
                type: "int",
                nullable: false,
                oldClrType: typeof(decimal),
                oldType: "decimal(18,2)");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
