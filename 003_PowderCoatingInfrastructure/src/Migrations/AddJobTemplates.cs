using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddJobTemplates : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Keep this order: SQL Server refuses to drop a table still referenced by a foreign
            // key, so the item-level tables go before JobTemplateItems and JobTemplates.
            migrationBuilder.DropTable(
                name: "JobTemplateItemCoats");

            migrationBuilder.DropTable(
                name: "JobTemplateItemPrepServices");

            migrationBuilder.DropTable(
                name: "JobTemplateItems");

            migrationBuilder.DropTable(
                name: "JobTemplates");

            // Restores the seeded CreatedAt of tiers 1 to 3. AddTicks(9567) adds 956.7
            // microseconds, since a tick is 100 ns.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 22, 26, 44, 934, DateTimeKind.Utc).AddTicks(9567));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 22, 26, 44, 934, DateTimeKind.Utc).AddTicks(9573));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 22, 26, 44, 934, DateTimeKind.Utc).AddTicks(9575));
        }
    }
}
