using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddPerformanceIndexes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-unique index, so existing rows sharing an email or holding null still pass the
            // migration.
            migrationBuilder.CreateIndex(
                name: "IX_Quote_CustomerEmail",
                table: "Quotes",
                column: "CustomerEmail");

            migrationBuilder.CreateIndex(
                name: "IX_Quote_CustomerPhone",
                table: "Quotes",
                column: "CustomerPhone");

            // SQL Server scopes index names to their table, so this name may repeat on Orders.
            migrationBuilder.CreateIndex(
                name: "IX_Quote_CustomerEmail",
                table: "Orders",
                column: "CustomerEmail");

            migrationBuilder.CreateIndex(
                name: "IX_Quote_CustomerPhone",
                table: "Orders",
                column: "CustomerPhone");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_Quote_CustomerEmail",
                table: "Quotes");

            migrationBuilder.DropIndex(
                name: "IX_Quote_CustomerPhone",
                table: "Quotes");

            // The table argument is required here because the same index name also exists on
            // Quotes.
            migrationBuilder.DropIndex(
                name: "IX_Quote_CustomerEmail",
                table: "Orders");

            migrationBuilder.DropIndex(
                name: "IX_Quote_CustomerPhone",
                table: "Orders");
        }
    }
}
