/*
 * Introduces gift certificates. It adds a GiftCertificates table with a unique code, amounts,
 * recipient and purchaser, and a GiftCertificateRedemptions table recording each amount taken off
 * an invoice. It also adds a redeemed total column to Invoices. Up creates certificates before
 * redemptions because redemptions reference them, rewrites the seeded PricingTiers CreatedAt
 * values, and then indexes the foreign keys and the code. Down drops both tables and the invoice
 * column and restores the earlier tier times.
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
    [Migration("20260320002451_AddGiftCertificates")]
    public partial class AddGiftCertificates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable with default 0, so every existing invoice starts with nothing redeemed
            // instead of NULL.
            migrationBuilder.AddColumn<decimal>(
                name: "GiftCertificateRedeemed",
                table: "Invoices",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);

            // OriginalAmount and RedeemedAmount are separate stored columns. No constraint or
            // computed column ties RedeemedAmount to the sum of the redemption rows, and
            // PurchasePrice is a third, nullable amount. CertificateCode is nvarchar(450) so that
            // it can carry the unique index created below. ExpiryDate is nullable, and
            // IssuedReason and Status are stored as ints.
            migrationBuilder.CreateTable(
                name: "GiftCertificates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CertificateCode = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    OriginalAmount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    RedeemedAmount = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    RecipientCustomerId = table.Column<int>(type: "int", nullable: true),
                    RecipientName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RecipientEmail = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IssuedReason = table.Column<int>(type: "int", nullable: false),
                    PurchasePrice = table.Column<decimal>(type: "decimal(18,2)", nullable: true),
                    PurchasingCustomerId = table.Column<int>(type: "int", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    ExpiryDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Notes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IssuedById = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    IssueDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CompanyId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GiftCertificates", x => x.Id);
                    // IssuedById uses the default NoAction, so a user who issued certificates
                    // cannot be deleted while those rows point at that user.
                    table.ForeignKey(
                        name: "FK_GiftCertificates_AspNetUsers_IssuedById",
                        column: x => x.IssuedById,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id");
                    // The purchaser link is nullable and NoAction, so a purchasing customer cannot
                    // be deleted while a certificate references them.
                    table.ForeignKey(
                        name: "FK_GiftCertificates_Customers_PurchasingCustomerId",
                        column: x => x.PurchasingCustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id");
                    // The recipient is a separate nullable link to Customers, so purchaser and
                    // recipient may be different customers, the same one, or absent.
                    table.ForeignKey(
                        name: "FK_GiftCertificates_Customers_RecipientCustomerId",
                        column: x => x.RecipientCustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id");
                });

            // Each row records one amount taken from one certificate against one invoice. Nothing
            // here limits a certificate to a single row, so use across several invoices gives
            // several rows.
            migrationBuilder.CreateTable(
                name: "GiftCertificateRedemptions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    GiftCertificateId = table.Column<int>(type: "int", nullable: false),
                    InvoiceId = table.Column<int>(type: "int", nullable: false),
                    AmountRedeemed = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    RedeemedDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    RedeemedById = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    CompanyId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GiftCertificateRedemptions", x => x.Id);
                    // RedeemedById follows the same NoAction rule as the other user links.
                    table.ForeignKey(
                        name: "FK_GiftCertificateRedemptions_AspNetUsers_RedeemedById",
                        column: x => x.RedeemedById,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id");
                    // Cascade: deleting a certificate deletes its redemption rows.
                    table.ForeignKey(
                        name: "FK_GiftCertificateRedemptions_GiftCertificates_GiftCertificateId",
                        column: x => x.GiftCertificateId,
                        principalTable: "GiftCertificates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Invoices as well, so deleting an invoice removes its
                    // redemptions. The database leaves the certificate's RedeemedAmount unchanged
                    // when that happens.
                    table.ForeignKey(
                        name: "FK_GiftCertificateRedemptions_Invoices_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "Invoices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Rewrites CreatedAt on seeded tiers 1 to 3 to new fixed values; Down puts the
            // previous ones back.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 20, 0, 24, 47, 361, DateTimeKind.Utc).AddTicks(1509));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 20, 0, 24, 47, 361, DateTimeKind.Utc).AddTicks(1518));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 20, 0, 24, 47, 361, DateTimeKind.Utc).AddTicks(1521));

            // Indexes each foreign key column, since SQL Server does not create these on its own
            // and deletes of referenced rows must check them.
            migrationBuilder.CreateIndex(
                name: "IX_GiftCertificateRedemptions_GiftCertificateId",
                table: "GiftCertificateRedemptions",
                column: "GiftCertificateId");

            migrationBuilder.CreateIndex(
                name: "IX_GiftCertificateRedemptions_InvoiceId",
                table: "GiftCertificateRedemptions",
                column: "InvoiceId");

            migrationBuilder.CreateIndex(
                name: "IX_GiftCertificateRedemptions_RedeemedById",
                table: "GiftCertificateRedemptions",
                column: "RedeemedById");

            // Unique index, so inserting a second certificate with the same code fails. The index
            // has no filter on IsDeleted, so soft-deleted rows keep their code taken.
            migrationBuilder.CreateIndex(
                name: "IX_GiftCertificates_CertificateCode",
                table: "GiftCertificates",
                column: "CertificateCode",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_GiftCertificates_IssuedById",
                table: "GiftCertificates",
                column: "IssuedById");

            migrationBuilder.CreateIndex(
                name: "IX_GiftCertificates_PurchasingCustomerId",
                table: "GiftCertificates",
                column: "PurchasingCustomerId");

            migrationBuilder.CreateIndex(
                name: "IX_GiftCertificates_RecipientCustomerId",
                table: "GiftCertificates",
                column: "RecipientCustomerId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Redemptions are dropped before GiftCertificates so that any foreign key from
            // redemptions to certificates cannot block the second drop.
            migrationBuilder.DropTable(
                name: "GiftCertificateRedemptions");

            migrationBuilder.DropTable(
                name: "GiftCertificates");

            // Dropping the column discards every stored redeemed amount, so reverting loses that
            // data.
            migrationBuilder.DropColumn(
                name: "GiftCertificateRedeemed",
                table: "Invoices");

            // Sets the seeded CreatedAt back to its earlier value. The three rows differ only by
            // AddTicks, where one tick is 100 ns.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 19, 2, 38, 23, 419, DateTimeKind.Utc).AddTicks(5291));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 19, 2, 38, 23, 419, DateTimeKind.Utc).AddTicks(5296));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 19, 2, 38, 23, 419, DateTimeKind.Utc).AddTicks(5298));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
