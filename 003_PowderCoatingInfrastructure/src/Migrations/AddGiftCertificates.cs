using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddGiftCertificates : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Redemptions are dropped before GiftCertificates so that any foreign key from
            // redemptions to certificates cannot block the second drop.
            migrationBuilder.DropTable(
                name: "GiftCertificateRedemptions");

            migrationBuilder.DropTable(
                name: "GiftCertificates");

            // Dropping the column discards every stored redeemed amount, so reverting loses that
            // data.
            migrationBuilder.DropColumn(
                name: "GiftCertificateRedeemed",
                table: "Invoices");

            // Sets the seeded CreatedAt back to its earlier value. The three rows differ only by
            // AddTicks, where one tick is 100 ns.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 19, 2, 38, 23, 419, DateTimeKind.Utc).AddTicks(5291));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 19, 2, 38, 23, 419, DateTimeKind.Utc).AddTicks(5296));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 19, 2, 38, 23, 419, DateTimeKind.Utc).AddTicks(5298));
        }
    }
}
