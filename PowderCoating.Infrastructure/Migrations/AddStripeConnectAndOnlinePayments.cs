/*
 * Adds the columns behind online payment. Companies gains an account id and a connect status, and
 * Invoices gains a status, a payment-link token and expiry, a payment intent id, and the online
 * amount and surcharge collected. Each column is added on its own with no index or key, and Down
 * drops the same eight. The required columns carry defaults, so existing rows are valid as soon as
 * Up finishes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations {
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260320231509_AddStripeConnectAndOnlinePayments")]
    public partial class AddStripeConnectAndOnlinePayments : Migration {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so companies that have no account id keep NULL.
            migrationBuilder.AddColumn<string>(
                name: "StripeAccountId",
                table: "Companies",
                type: "nvarchar(max)",
                nullable: true);

            // Required int with default 0, so every existing company starts with status value 0.
            migrationBuilder.AddColumn<int>(
                name: "StripeConnectStatus",
                table: "Companies",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Existing invoices all get status value 0, since the column is required and has no
            // other backfill.
            migrationBuilder.AddColumn<int>(
                name: "OnlinePaymentStatus",
                table: "Invoices",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The token and its expiry are both nullable, so invoices that have no payment link
            // hold NULL in both columns.
            migrationBuilder.AddColumn<string>(
                name: "PaymentLinkToken",
                table: "Invoices",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "PaymentLinkExpiresAt",
                table: "Invoices",
                type: "datetime2",
                nullable: true);

            // Nullable text, so an invoice can exist with no payment intent recorded.
            migrationBuilder.AddColumn<string>(
                name: "StripePaymentIntentId",
                table: "Invoices",
                type: "nvarchar(max)",
                nullable: true);

            // decimal(18,2) with default 0m, so existing invoices start with nothing collected
            // online.
            migrationBuilder.AddColumn<decimal>(
                name: "OnlineAmountPaid",
                table: "Invoices",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);

            // Stored apart from OnlineAmountPaid, so the surcharge can be read on its own.
            // Existing rows start at 0.
            migrationBuilder.AddColumn<decimal>(
                name: "OnlineSurchargeCollected",
                table: "Invoices",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any account ids, tokens and collected amounts stored
            // in them; rolling back does not restore that data.
            migrationBuilder.DropColumn(
                name: "StripeAccountId",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "StripeConnectStatus",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "OnlinePaymentStatus",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "PaymentLinkToken",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "PaymentLinkExpiresAt",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "StripePaymentIntentId",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "OnlineAmountPaid",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "OnlineSurchargeCollected",
                table: "Invoices");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
