using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260318222648_AddRefundsAndCreditMemos")]
    public partial class AddRefundsAndCreditMemos : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows need a value for this non-null column, so each starts at 0 refunded.
            migrationBuilder.AddColumn<decimal>(
                name: "AmountRefunded",
                table: "AccountingTransactions",
                type: "money",
                nullable: false,
                defaultValue: 0m);

            // Nullable, so existing transactions get NULL; this adds no foreign key or index.
            migrationBuilder.AddColumn<int>(
                name: "CreatedFromCreditMemoId",
                table: "AccountingTransactions",
                type: "int",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards recorded refund amounts and credit-memo links.
            migrationBuilder.DropColumn(
                name: "AmountRefunded",
                table: "AccountingTransactions");

            migrationBuilder.DropColumn(
                name: "CreatedFromCreditMemoId",
                table: "AccountingTransactions");
        }
    }
}
