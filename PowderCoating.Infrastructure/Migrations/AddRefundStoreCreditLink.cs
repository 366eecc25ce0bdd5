/*
 * Links a refund to a credit memo by adding a nullable CreditMemoId to Refunds, with an index and
 * a foreign key to CreditMemos. Its migration id sorts after AddRefundsAndCreditMemos, so both
 * tables already exist when Up runs.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260318230000_AddRefundStoreCreditLink")]
    public partial class AddRefundStoreCreditLink : Migration
    {
        /// <summary>
        /// Up adds the column first, then the index, then the foreign key, because the constraint
        /// needs the column. The column is nullable, so existing refunds get null and no link.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "CreditMemoId",
                table: "Refunds",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Refunds_CreditMemoId",
                table: "Refunds",
                column: "CreditMemoId");

            // No onDelete is given, so the action is NoAction: a credit memo that a refund points
            // at cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_Refunds_CreditMemos_CreditMemoId",
                table: "Refunds",
                column: "CreditMemoId",
                principalTable: "CreditMemos",
                principalColumn: "Id");
        }

        /// <summary>
        /// Down undoes Up in reverse order because SQL Server will not drop a column that a
        /// constraint or index still uses, so the foreign key and the index go first.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Refunds_CreditMemos_CreditMemoId",
                table: "Refunds");

            migrationBuilder.DropIndex(
                name: "IX_Refunds_CreditMemoId",
                table: "Refunds");

            migrationBuilder.DropColumn(
                name: "CreditMemoId",
                table: "Refunds");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
