/*
 * Adds the Deposits table, which records money received from a customer and can tie it to a job or
 * quote and to the invoice it was applied to. Up creates the table with its keys, rewrites
 * CreatedAt on the three seeded PricingTiers rows, then indexes every foreign key column. Down
 * drops the table and puts the earlier CreatedAt values back. The indexes need the table to exist,
 * so creation comes first in Up.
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
    [Migration("20260329005838_AddDeposits")]
    public partial class AddDeposits : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only CustomerId is required among the links; JobId, QuoteId and AppliedToInvoiceId
            // are nullable, so a deposit can stand on a customer alone. AppliedDate is nullable
            // alongside AppliedToInvoiceId. Amount is kept to two decimal places. RecordedById is
            // nvarchar(450) rather than max because it is a foreign key with an index, and SQL
            // Server cannot use an nvarchar(max) column as an index key.
            migrationBuilder.CreateTable(
                name: "Deposits",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    ReceiptNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    JobId = table.Column<int>(type: "int", nullable: true),
                    QuoteId = table.Column<int>(type: "int", nullable: true),
                    Amount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    ReceivedDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    PaymentMethod = table.Column<int>(type: "int", nullable: false),
                    Reference = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Notes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RecordedById = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    AppliedToInvoiceId = table.Column<int>(type: "int", nullable: true),
                    AppliedDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CompanyId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Deposits", x => x.Id);
                    // No onDelete is given, so the default NoAction applies: a user who recorded
                    // deposits cannot be deleted while those rows still reference them.
                    table.ForeignKey(
                        name: "FK_Deposits_AspNetUsers_RecordedById",
                        column: x => x.RecordedById,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id");
                    // Cascade: deleting a customer row deletes all of that customer's deposits
                    // with it.
                    table.ForeignKey(
                        name: "FK_Deposits_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // SetNull: deleting an invoice keeps the deposit but clears
                    // AppliedToInvoiceId, while AppliedDate is left as it was.
                    table.ForeignKey(
                        name: "FK_Deposits_Invoices_AppliedToInvoiceId",
                        column: x => x.AppliedToInvoiceId,
                        principalTable: "Invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // NoAction again: a job that deposits point at cannot be hard-deleted until
                    // those deposits are removed or repointed.
                    table.ForeignKey(
                        name: "FK_Deposits_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "Id");
                    // Quotes follow the same NoAction rule as jobs.
                    table.ForeignKey(
                        name: "FK_Deposits_Quotes_QuoteId",
                        column: x => x.QuoteId,
                        principalTable: "Quotes",
                        principalColumn: "Id");
                });

            // Rewrites CreatedAt on seeded tiers 1 to 3 with fixed UTC values; Down restores the
            // values they held before.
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

            // SQL Server does not index foreign key columns by itself. Each link therefore gets
            // its own index, which serves joins and the check run when a referenced row is
            // deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Deposits_AppliedToInvoiceId",
                table: "Deposits",
                column: "AppliedToInvoiceId");

            migrationBuilder.CreateIndex(
                name: "IX_Deposits_CustomerId",
                table: "Deposits",
                column: "CustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_Deposits_JobId",
                table: "Deposits",
                column: "JobId");

            migrationBuilder.CreateIndex(
                name: "IX_Deposits_QuoteId",
                table: "Deposits",
                column: "QuoteId");

            migrationBuilder.CreateIndex(
                name: "IX_Deposits_RecordedById",
                table: "Deposits",
                column: "RecordedById");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards every stored deposit row, so running this step loses
            // that data.
            migrationBuilder.DropTable(
                name: "Deposits");

            // One tick is 100 nanoseconds, so AddTicks(8710) adds 871 microseconds past the
            // millisecond.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 29, 0, 32, 56, 736, DateTimeKind.Utc).AddTicks(8710));

            // These values differ only in ticks, keeping the tiers' CreatedAt values in Id order.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 29, 0, 32, 56, 736, DateTimeKind.Utc).AddTicks(8717));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 29, 0, 32, 56, 736, DateTimeKind.Utc).AddTicks(8718));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
