using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddRefundsAndCreditMemos : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Application rows go first, then Refunds, then CreditMemos, so no foreign key from a
            // dependent row to a credit memo can block the CreditMemos drop.
            migrationBuilder.DropTable(
                name: "CreditMemoApplications");

            migrationBuilder.DropTable(
                name: "Refunds");

            migrationBuilder.DropTable(
                name: "CreditMemos");

            // Dropping the credit columns discards any stored credit amounts.
            migrationBuilder.DropColumn(
                name: "CreditApplied",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "CreditBalance",
                table: "Customers");

            // Sets the seeded tier's CreatedAt back; AddTicks(2998) adds 299.8 microseconds (one
            // tick is 100 ns) beyond the 909 ms.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 42, 32, 909, DateTimeKind.Utc).AddTicks(2998));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 42, 32, 909, DateTimeKind.Utc).AddTicks(3003));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 42, 32, 909, DateTimeKind.Utc).AddTicks(3005));
        }
    }
}
