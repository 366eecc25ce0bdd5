/*
 * Adds refunds and store credit: credit columns on Invoices and Customers, a CreditMemos table, a
 * CreditMemoApplications table that records how much of a memo went to which invoice, and a
 * Refunds table tied to invoices and optional payments. Every foreign key uses Restrict or
 * NoAction, so referenced customers, invoices, memos, payments and users cannot be deleted while
 * rows point at them, and nothing here cascades. Up also sets CreatedAt on PricingTiers rows 1 to
 * 3 to the values AddJobTemplates.Down later restores. AddRefundStoreCreditLink runs after this
 * migration and adds a link from Refunds to CreditMemos.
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
    [Migration("20260318222648_AddRefundsAndCreditMemos")]
    public partial class AddRefundsAndCreditMemos : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This adds a required column to an existing table, so defaultValue 0m gives every
            // current invoice 0.00 of credit applied.
            migrationBuilder.AddColumn<decimal>(
                name: "CreditApplied",
                table: "Invoices",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);

            // Customers likewise start with a 0.00 credit balance, and the schema does not tie
            // this figure to memo amounts or applications.
            migrationBuilder.AddColumn<decimal>(
                name: "CreditBalance",
                table: "Customers",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);

            // MemoNumber is nvarchar(450) because it is a key in a unique index and SQL Server
            // cannot index nvarchar(max); 450 two-byte characters make 900 bytes. Amount and
            // AmountApplied are separate required decimals, and no check constraint keeps
            // AmountApplied at or below Amount. Status is stored as an int.
            migrationBuilder.CreateTable(
                name: "CreditMemos",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    MemoNumber = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    CustomerId = table.Column<int>(type: "int", nullable: false),
                    OriginalInvoiceId = table.Column<int>(type: "int", nullable: true),
                    ReworkRecordId = table.Column<int>(type: "int", nullable: true),
                    IssueDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Reason = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Amount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    AmountApplied = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    ExpiryDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Notes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    IssuedById = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    CompanyId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // CreditMemoApplications references this key, so CreditMemos is created before
                    // it.
                    table.PrimaryKey("PK_CreditMemos", x => x.Id);
                    // This optional link names the issuing user, and its nvarchar(450) type
                    // matches the ASP.NET Core Identity user key. With NoAction, a user who issued
                    // memos cannot be deleted.
                    table.ForeignKey(
                        name: "FK_CreditMemos_AspNetUsers_IssuedById",
                        column: x => x.IssuedById,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id");
                    // With Restrict, a customer with any credit memo cannot be deleted, even if
                    // that memo's IsDeleted flag is set.
                    table.ForeignKey(
                        name: "FK_CreditMemos_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The source invoice is optional, and with NoAction an invoice named here
                    // cannot be deleted.
                    table.ForeignKey(
                        name: "FK_CreditMemos_Invoices_OriginalInvoiceId",
                        column: x => x.OriginalInvoiceId,
                        principalTable: "Invoices",
                        principalColumn: "Id");
                    // The rework record link is optional and has the same NoAction behavior.
                    table.ForeignKey(
                        name: "FK_CreditMemos_ReworkRecords_ReworkRecordId",
                        column: x => x.ReworkRecordId,
                        principalTable: "ReworkRecords",
                        principalColumn: "Id");
                });

            // There is one row per application of a memo to an invoice, each with its own
            // AmountApplied. For example, a 100.00 memo can be split into two rows, 60.00 to one
            // invoice and 40.00 to another; the database does not recompute the memo's own
            // AmountApplied from these rows.
            migrationBuilder.CreateTable(
                name: "CreditMemoApplications",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CreditMemoId = table.Column<int>(type: "int", nullable: false),
                    InvoiceId = table.Column<int>(type: "int", nullable: false),
                    AmountApplied = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    AppliedDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    AppliedById = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    CompanyId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // The key is a separate identity column, so nothing stops two rows for the
                    // same memo and invoice.
                    table.PrimaryKey("PK_CreditMemoApplications", x => x.Id);
                    // The user who applied the credit is optional, with NoAction on delete.
                    table.ForeignKey(
                        name: "FK_CreditMemoApplications_AspNetUsers_AppliedById",
                        column: x => x.AppliedById,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id");
                    // Restrict stops a memo from being deleted while applications point at it.
                    table.ForeignKey(
                        name: "FK_CreditMemoApplications_CreditMemos_CreditMemoId",
                        column: x => x.CreditMemoId,
                        principalTable: "CreditMemos",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict applies to invoices too, so an invoice with applied credit cannot
                    // be removed.
                    table.ForeignKey(
                        name: "FK_CreditMemoApplications_Invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "Invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each refund row needs an invoice and may name a payment. RefundDate is required,
            // IssuedDate and IssuedById are nullable, and RefundMethod and Status are stored as
            // ints.
            migrationBuilder.CreateTable(
                name: "Refunds",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    InvoiceId = table.Column<int>(type: "int", nullable: false),
                    PaymentId = table.Column<int>(type: "int", nullable: true),
                    Amount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    RefundMethod = table.Column<int>(type: "int", nullable: false),
                    Reference = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Reason = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Notes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    RefundDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IssuedDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    IssuedById = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    CompanyId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // AddRefundStoreCreditLink later adds a CreditMemoId foreign key to this
                    // table.
                    table.PrimaryKey("PK_Refunds", x => x.Id);
                    // The issuing user is optional, with NoAction on delete.
                    table.ForeignKey(
                        name: "FK_Refunds_AspNetUsers_IssuedById",
                        column: x => x.IssuedById,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id");
                    // With Restrict, an invoice that has refunds cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Refunds_Invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "Invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The payment link is optional and uses NoAction, so a payment that a refund
                    // names cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Refunds_Payments_PaymentId",
                        column: x => x.PaymentId,
                        principalTable: "Payments",
                        principalColumn: "Id");
                });

            // Sets only CreatedAt on tier 1. AddJobTemplates.Down writes back this exact value, so
            // rolling that migration back returns the tier to this state.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 22, 26, 44, 934, DateTimeKind.Utc).AddTicks(9567));

            // Tier 2 gets AddTicks(9573), six ticks (0.6 microseconds) after tier 1.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 22, 26, 44, 934, DateTimeKind.Utc).AddTicks(9573));

            // Tier 3 gets AddTicks(9575), two ticks after tier 2.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 22, 26, 44, 934, DateTimeKind.Utc).AddTicks(9575));

            // Each foreign key column gets its own index because SQL Server does not create one
            // automatically. The indexes back the Restrict and NoAction checks that run when a
            // parent row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_CreditMemoApplications_AppliedById",
                table: "CreditMemoApplications",
                column: "AppliedById");

            // This index finds all applications of one memo.
            migrationBuilder.CreateIndex(
                name: "IX_CreditMemoApplications_CreditMemoId",
                table: "CreditMemoApplications",
                column: "CreditMemoId");

            // This index finds all credit applied to one invoice.
            migrationBuilder.CreateIndex(
                name: "IX_CreditMemoApplications_InvoiceId",
                table: "CreditMemoApplications",
                column: "InvoiceId");

            // The index is unique over the pair, so two companies may both use the same
            // MemoNumber. A second memo with an existing number in the same company fails on
            // insert, even if the older memo is soft-deleted, because IsDeleted is not part of the
            // index.
            migrationBuilder.CreateIndex(
                name: "IX_CreditMemos_CompanyId_MemoNumber",
                table: "CreditMemos",
                columns: new[] { "CompanyId", "MemoNumber" },
                unique: true);

            // This index backs the Restrict check on Customers deletes and lookups of one
            // customer's memos.
            migrationBuilder.CreateIndex(
                name: "IX_CreditMemos_CustomerId",
                table: "CreditMemos",
                column: "CustomerId");

            // This index covers the issuing user link.
            migrationBuilder.CreateIndex(
                name: "IX_CreditMemos_IssuedById",
                table: "CreditMemos",
                column: "IssuedById");

            // This index covers the source invoice link, and null values are stored in it too.
            migrationBuilder.CreateIndex(
                name: "IX_CreditMemos_OriginalInvoiceId",
                table: "CreditMemos",
                column: "OriginalInvoiceId");

            // This index covers the rework record link.
            migrationBuilder.CreateIndex(
                name: "IX_CreditMemos_ReworkRecordId",
                table: "CreditMemos",
                column: "ReworkRecordId");

            // This index finds the refunds of an invoice and backs its Restrict check.
            migrationBuilder.CreateIndex(
                name: "IX_Refunds_InvoiceId",
                table: "Refunds",
                column: "InvoiceId");

            // This index covers the user who issued a refund.
            migrationBuilder.CreateIndex(
                name: "IX_Refunds_IssuedById",
                table: "Refunds",
                column: "IssuedById");

            // This index covers the optional payment link.
            migrationBuilder.CreateIndex(
                name: "IX_Refunds_PaymentId",
                table: "Refunds",
                column: "PaymentId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Application rows go first, then Refunds, then CreditMemos, so no foreign key from a
            // dependent row to a credit memo can block the CreditMemos drop.
            migrationBuilder.DropTable(
                name: "CreditMemoApplications");

            // When AddRefundStoreCreditLink is applied, EF runs its Down before this one, so the
            // CreditMemoId key on Refunds is already gone by this point.
            migrationBuilder.DropTable(
                name: "Refunds");

            // Dropping CreditMemos also removes its unique MemoNumber index and the foreign keys
            // it held.
            migrationBuilder.DropTable(
                name: "CreditMemos");

            // Dropping the credit columns discards any stored credit amounts.
            migrationBuilder.DropColumn(
                name: "CreditApplied",
                table: "Invoices");

            // The Customers rows stay, and only their balance column is removed.
            migrationBuilder.DropColumn(
                name: "CreditBalance",
                table: "Customers");

            // Sets the seeded tier's CreatedAt back; AddTicks(2998) adds 299.8 microseconds (one
            // tick is 100 ns) beyond the 909 ms.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 42, 32, 909, DateTimeKind.Utc).AddTicks(2998));

            // Tier 2 goes back to AddTicks(3003), which is 300.3 microseconds past the 909 ms.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 42, 32, 909, DateTimeKind.Utc).AddTicks(3003));

            // Tier 3 goes back to AddTicks(3005), two ticks after tier 2.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 42, 32, 909, DateTimeKind.Utc).AddTicks(3005));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
