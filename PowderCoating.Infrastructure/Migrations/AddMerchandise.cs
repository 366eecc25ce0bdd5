/*
 * Lets an invoice exist without a job and links catalog items to inventory items and invoice lines
 * to catalog items, with an IsMerchandise flag on catalog items and categories. Up drops the two
 * unique JobId indexes on Invoices, makes JobId nullable, and adds the new columns. It rewrites
 * the CreatedAt values of the three seeded pricing tiers, then recreates the JobId indexes
 * filtered to non-null values and adds the new indexes and foreign keys. Down undoes these steps
 * in reverse dependency order.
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
    [Migration("20260329134753_AddMerchandise")]
    public partial class AddMerchandise : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The indexes on JobId are dropped before the column is altered, because SQL Server
            // refuses to change a column that an index still depends on; they are rebuilt further
            // down.
            migrationBuilder.DropIndex(
                name: "IX_Invoices_CompanyId_JobId",
                table: "Invoices");

            migrationBuilder.DropIndex(
                name: "IX_Invoices_JobId",
                table: "Invoices");

            // Only nullability changes; the type stays int, so existing job links are kept as they
            // are.
            migrationBuilder.AlterColumn<int>(
                name: "JobId",
                table: "Invoices",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            // Nullable, so existing invoice lines need no catalog item and the column can be added
            // to a populated table.
            migrationBuilder.AddColumn<int>(
                name: "CatalogItemId",
                table: "InvoiceItems",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "InventoryItemId",
                table: "CatalogItems",
                type: "int",
                nullable: true);

            // The column is non-nullable, so the default of false fills every existing catalog
            // item row when it is added.
            migrationBuilder.AddColumn<bool>(
                name: "IsMerchandise",
                table: "CatalogItems",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Same rule as for catalog items: existing categories start as not merchandise.
            migrationBuilder.AddColumn<bool>(
                name: "IsMerchandise",
                table: "CatalogCategories",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Seeded tiers 1, 2 and 3 get fixed UTC CreatedAt values so the data matches the
            // target model; Down writes back the earlier values.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 29, 13, 47, 49, 417, DateTimeKind.Utc).AddTicks(6542));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 29, 13, 47, 49, 417, DateTimeKind.Utc).AddTicks(6549));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 29, 13, 47, 49, 417, DateTimeKind.Utc).AddTicks(6551));

            // The filter keeps a job to at most one invoice per company while letting any number
            // of invoices have no job; without it, two NULL JobIds would collide in the unique
            // index.
            migrationBuilder.CreateIndex(
                name: "IX_Invoices_CompanyId_JobId",
                table: "Invoices",
                columns: new[] { "CompanyId", "JobId" },
                unique: true,
                filter: "[JobId] IS NOT NULL");

            // Same filtered rule across all companies: a non-null JobId appears on at most one
            // invoice.
            migrationBuilder.CreateIndex(
                name: "IX_Invoices_JobId",
                table: "Invoices",
                column: "JobId",
                unique: true,
                filter: "[JobId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_InvoiceItems_CatalogItemId",
                table: "InvoiceItems",
                column: "CatalogItemId");

            migrationBuilder.CreateIndex(
                name: "IX_CatalogItems_InventoryItemId",
                table: "CatalogItems",
                column: "InventoryItemId");

            // No onDelete is given, so the referential action is NoAction, and the database
            // rejects deleting an inventory item that a catalog item still references.
            migrationBuilder.AddForeignKey(
                name: "FK_CatalogItems_InventoryItems_InventoryItemId",
                table: "CatalogItems",
                column: "InventoryItemId",
                principalTable: "InventoryItems",
                principalColumn: "Id");

            // Also NoAction, so a catalog item that invoice lines point to cannot be deleted while
            // those lines remain.
            migrationBuilder.AddForeignKey(
                name: "FK_InvoiceItems_CatalogItems_CatalogItemId",
                table: "InvoiceItems",
                column: "CatalogItemId",
                principalTable: "CatalogItems",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys go first, since the indexes and columns dropped below are still in use
            // by them.
            migrationBuilder.DropForeignKey(
                name: "FK_CatalogItems_InventoryItems_InventoryItemId",
                table: "CatalogItems");

            migrationBuilder.DropForeignKey(
                name: "FK_InvoiceItems_CatalogItems_CatalogItemId",
                table: "InvoiceItems");

            migrationBuilder.DropIndex(
                name: "IX_Invoices_CompanyId_JobId",
                table: "Invoices");

            migrationBuilder.DropIndex(
                name: "IX_Invoices_JobId",
                table: "Invoices");

            migrationBuilder.DropIndex(
                name: "IX_InvoiceItems_CatalogItemId",
                table: "InvoiceItems");

            migrationBuilder.DropIndex(
                name: "IX_CatalogItems_InventoryItemId",
                table: "CatalogItems");

            // Dropping these columns discards any links and merchandise flags stored since Up ran.
            migrationBuilder.DropColumn(
                name: "CatalogItemId",
                table: "InvoiceItems");

            migrationBuilder.DropColumn(
                name: "InventoryItemId",
                table: "CatalogItems");

            migrationBuilder.DropColumn(
                name: "IsMerchandise",
                table: "CatalogItems");

            migrationBuilder.DropColumn(
                name: "IsMerchandise",
                table: "CatalogCategories");

            // JobId becomes required again, with 0 given as the column default for the change.
            migrationBuilder.AlterColumn<int>(
                name: "JobId",
                table: "Invoices",
                type: "int",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: "int",
                oldNullable: true);

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 29, 0, 58, 35, 757, DateTimeKind.Utc).AddTicks(6949));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 29, 0, 58, 35, 757, DateTimeKind.Utc).AddTicks(6955));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 29, 0, 58, 35, 757, DateTimeKind.Utc).AddTicks(6957));

            // Recreated without the NULL filter, because JobId can no longer hold NULL after the
            // column change above.
            migrationBuilder.CreateIndex(
                name: "IX_Invoices_CompanyId_JobId",
                table: "Invoices",
                columns: new[] { "CompanyId", "JobId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Invoices_JobId",
                table: "Invoices",
                column: "JobId",
                unique: true);
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
