/*
 * Adds a nullable ExternalReference text column to Invoices with a composite index on CompanyId
 * and ExternalReference, and rewrites CreatedAt on the seeded PricingTiers rows 1 to 3. Down
 * undoes each step in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260402015422_AddInvoiceExternalReference")]
    public partial class AddInvoiceExternalReference : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A bounded length, unlike nvarchar(max), lets this column be part of an index key.
            // Nullable means existing invoices need no value.
            migrationBuilder.AddColumn<string>(
                name: "ExternalReference",
                table: "Invoices",
                type: "nvarchar(450)",
                nullable: true);

            // The three UpdateData calls give rows 1 to 3 fixed CreatedAt values that differ only
            // in their last ticks. Down puts back the earlier values.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 2, 1, 54, 18, 864, DateTimeKind.Utc).AddTicks(9199));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 2, 1, 54, 18, 864, DateTimeKind.Utc).AddTicks(9205));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 2, 1, 54, 18, 864, DateTimeKind.Utc).AddTicks(9206));

            // The index is not unique, so one company may repeat a reference. With CompanyId
            // first, lookups by company alone can also use it.
            migrationBuilder.CreateIndex(
                name: "IX_Invoices_CompanyId_ExternalReference",
                table: "Invoices",
                columns: new[] { "CompanyId", "ExternalReference" });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index goes first because SQL Server will not drop a column that an index still
            // uses.
            migrationBuilder.DropIndex(
                name: "IX_Invoices_CompanyId_ExternalReference",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "ExternalReference",
                table: "Invoices");

            // These restore the CreatedAt values that rows 1 to 3 held before Up ran.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 14, 16, 49, 288, DateTimeKind.Utc).AddTicks(7180));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 14, 16, 49, 288, DateTimeKind.Utc).AddTicks(7185));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 14, 16, 49, 288, DateTimeKind.Utc).AddTicks(7186));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
