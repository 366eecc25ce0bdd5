/*
 * An Entity Framework Core migration that rewrites the CreatedAt value of three PricingTiers seed
 * rows and adds seven indexes across four tables. Up performs the seed-row updates first and then
 * creates the indexes. Down drops the same seven indexes by name and writes back a different set
 * of fixed CreatedAt values for the same rows. The target model is built by
 * SeedDataTargetModel.Build rather than inline.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Migrations
{
    /// <summary>
    /// Adds missing performance indexes to high-traffic tables.
    /// </summary>
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260405003350_AddPerformanceIndexes")]
    public partial class AddPerformanceIndexes : Migration
    {
        /// <summary>
        /// Each UpdateData sets one column on the single row whose Id matches, so running it again
        /// writes the same value. AddTicks adds 100-nanosecond units, so AddTicks(2744) adds 274.4
        /// microseconds to the millisecond value.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // PricingTiers seed data update — idempotent (UPDATE WHERE Id = ...)
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 5, 0, 33, 47, 286, DateTimeKind.Utc).AddTicks(2744));

            // Id 2 differs from Id 1 only in ticks: 2750 minus 2744 is 6 ticks, or 0.6
            // microseconds.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 5, 0, 33, 47, 286, DateTimeKind.Utc).AddTicks(2750));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 5, 0, 33, 47, 286, DateTimeKind.Utc).AddTicks(2752));

            // Column order matters here: TransactionType leads, so a query can seek on type alone
            // or on type plus a date range, but not on TransactionDate alone.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryTransactions_TransactionType_TransactionDate",
                table: "InventoryTransactions",
                columns: new[] { "TransactionType", "TransactionDate" });

            // CompanyId leads, so this serves per-company lookups with or without an IsActive
            // filter.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryItems_CompanyId_IsActive",
                table: "InventoryItems",
                columns: new[] { "CompanyId", "IsActive" });

            // A query filtering only on IsActive cannot seek on the composite index above, because
            // IsActive is its second column, so it gets its own index.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryItems_IsActive",
                table: "InventoryItems",
                column: "IsActive");

            // As with InventoryItems, Status alone is covered by the separate Status index created
            // below.
            migrationBuilder.CreateIndex(
                name: "IX_Bills_CompanyId_Status",
                table: "Bills",
                columns: new[] { "CompanyId", "Status" });

            migrationBuilder.CreateIndex(
                name: "IX_Bills_DueDate",
                table: "Bills",
                column: "DueDate");

            migrationBuilder.CreateIndex(
                name: "IX_Bills_Status",
                table: "Bills",
                column: "Status");

            migrationBuilder.CreateIndex(
                name: "IX_Appointments_ScheduledStartTime",
                table: "Appointments",
                column: "ScheduledStartTime");
        }

        /// <summary>
        /// Each name and table must match what Up created, or DropIndex fails on the missing index.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(name: "IX_InventoryTransactions_TransactionType_TransactionDate", table: "InventoryTransactions");
            migrationBuilder.DropIndex(name: "IX_InventoryItems_CompanyId_IsActive", table: "InventoryItems");
            migrationBuilder.DropIndex(name: "IX_InventoryItems_IsActive", table: "InventoryItems");
            migrationBuilder.DropIndex(name: "IX_Bills_CompanyId_Status", table: "Bills");
            migrationBuilder.DropIndex(name: "IX_Bills_DueDate", table: "Bills");
            migrationBuilder.DropIndex(name: "IX_Bills_Status", table: "Bills");
            migrationBuilder.DropIndex(name: "IX_Appointments_ScheduledStartTime", table: "Appointments");

            // Writes fixed, earlier CreatedAt values back to Ids 1 to 3, undoing the seed-row
            // changes made in Up.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 4, 19, 41, 22, 854, DateTimeKind.Utc).AddTicks(290));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 4, 19, 41, 22, 854, DateTimeKind.Utc).AddTicks(296));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 4, 19, 41, 22, 854, DateTimeKind.Utc).AddTicks(297));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
