/*
 * Adds the InAppNotifications table: per-company messages with a title, text, a type string, an
 * optional link and a read state, optionally tied to a quote, invoice or customer. Up creates the
 * table, rewrites the seeded PricingTiers CreatedAt values and indexes the three optional links.
 * Down drops the table and restores the earlier tier times.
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
    [Migration("20260409013822_AddInAppNotifications")]
    public partial class AddInAppNotifications : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Title, Message and NotificationType are required, while Link and the three entity
            // ids are nullable, so a notification can stand without pointing at anything. IsRead
            // is a required flag and ReadAt is nullable; the schema does not force the two to
            // agree. The type is free text in nvarchar(max) rather than an int code, so its values
            // are not limited here.
            migrationBuilder.CreateTable(
                name: "InAppNotifications",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Message = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    NotificationType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Link = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsRead = table.Column<bool>(type: "bit", nullable: false),
                    ReadAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    QuoteId = table.Column<int>(type: "int", nullable: true),
                    InvoiceId = table.Column<int>(type: "int", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: true),
                    CompanyId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InAppNotifications", x => x.Id);
                    // No onDelete is given, so NoAction applies: a customer cannot be hard-deleted
                    // while a notification still references them.
                    table.ForeignKey(
                        name: "FK_InAppNotifications_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id");
                    // Invoices follow the same NoAction rule, so an invoice with notifications
                    // pointing at it cannot be deleted.
                    table.ForeignKey(
                        name: "FK_InAppNotifications_Invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "Invoices",
                        principalColumn: "Id");
                    // Quotes follow the same NoAction rule as customers and invoices.
                    table.ForeignKey(
                        name: "FK_InAppNotifications_Quotes_QuoteId",
                        column: x => x.QuoteId,
                        principalTable: "Quotes",
                        principalColumn: "Id");
                });

            // Rewrites CreatedAt on seeded tiers 1 to 3 to new fixed values; Down restores the
            // ones they held before.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 9, 1, 38, 18, 363, DateTimeKind.Utc).AddTicks(787));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 9, 1, 38, 18, 363, DateTimeKind.Utc).AddTicks(794));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 9, 1, 38, 18, 363, DateTimeKind.Utc).AddTicks(795));

            // Indexes each optional link column. SQL Server does not create these for foreign keys
            // by itself, and without them the delete check on a referenced customer, invoice or
            // quote would scan the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_InAppNotifications_CustomerId",
                table: "InAppNotifications",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_InAppNotifications_InvoiceId",
                table: "InAppNotifications",
                column: "InvoiceId");

            migrationBuilder.CreateIndex(
                name: "IX_InAppNotifications_QuoteId",
                table: "InAppNotifications",
                column: "QuoteId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every stored notification; rolling back cannot recover
            // them.
            migrationBuilder.DropTable(
                name: "InAppNotifications");

            // AddTicks(7842) adds 7842 × 100 ns, so the restored time is 294.7842 ms past the
            // second.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 8, 20, 53, 42, 294, DateTimeKind.Utc).AddTicks(7842));

            // Five ticks after tier 1, keeping CreatedAt order the same as Id order.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 8, 20, 53, 42, 294, DateTimeKind.Utc).AddTicks(7847));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 8, 20, 53, 42, 294, DateTimeKind.Utc).AddTicks(7849));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
