/*
 * Adds four deposit-payment columns to the Quotes table and resets the CreatedAt value of three
 * PricingTiers rows. Down mirrors Up: it drops the same four columns and writes back the earlier
 * CreatedAt values, so applying Up then Down leaves the schema as it was. The target model comes
 * from SeedDataTargetModel.Build.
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
    [Migration("20260401125630_AddQuoteDepositPaymentFields")]
    public partial class AddQuoteDepositPaymentFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, existing quote rows are filled with the default
            // 0m. SQL Server would otherwise reject adding a NOT NULL column to a table that
            // already has rows. decimal(18,2) keeps two decimal places, so 150.5 is stored as
            // 150.50.
            migrationBuilder.AddColumn<decimal>(
                name: "DepositAmountPaid",
                table: "Quotes",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);

            // This column is nullable, so existing quotes simply hold null here and need no
            // default value.
            migrationBuilder.AddColumn<string>(
                name: "DepositPaymentIntentId",
                table: "Quotes",
                type: "nvarchar(max)",
                nullable: true);

            // Existing rows get null, which here means no expiry has been recorded.
            migrationBuilder.AddColumn<DateTime>(
                name: "DepositPaymentLinkExpiresAt",
                table: "Quotes",
                type: "datetime2",
                nullable: true);

            // Like the payment intent column, this column is nullable and starts as null on every
            // existing quote.
            migrationBuilder.AddColumn<string>(
                name: "DepositPaymentLinkToken",
                table: "Quotes",
                type: "nvarchar(max)",
                nullable: true);

            // These three updates change data rather than the schema. They write a fixed UTC
            // CreatedAt to the rows with Id 1, 2 and 3. The three values differ only in the ticks
            // added.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 56, 27, 180, DateTimeKind.Utc).AddTicks(8248));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 56, 27, 180, DateTimeKind.Utc).AddTicks(8254));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 12, 56, 27, 180, DateTimeKind.Utc).AddTicks(8255));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any deposit data already stored. If Up runs again
            // afterwards, every quote gets 0 and nulls.
            migrationBuilder.DropColumn(
                name: "DepositAmountPaid",
                table: "Quotes");

            migrationBuilder.DropColumn(
                name: "DepositPaymentIntentId",
                table: "Quotes");

            migrationBuilder.DropColumn(
                name: "DepositPaymentLinkExpiresAt",
                table: "Quotes");

            migrationBuilder.DropColumn(
                name: "DepositPaymentLinkToken",
                table: "Quotes");

            // Writes back the earlier CreatedAt values for the same three rows, so Down reverses
            // the data change Up made.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 30, 23, 40, 30, 148, DateTimeKind.Utc).AddTicks(3162));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 30, 23, 40, 30, 148, DateTimeKind.Utc).AddTicks(3168));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 30, 23, 40, 30, 148, DateTimeKind.Utc).AddTicks(3170));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
