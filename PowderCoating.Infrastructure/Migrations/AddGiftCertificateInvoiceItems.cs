/*
 * Lets an invoice line sell a gift certificate. InvoiceItems gains a flag, a recipient name and
 * email, an expiry date and a link to the certificate the line produced. GiftCertificates gains a
 * column pointing back at an invoice item. Down removes the foreign key, then the index, then the
 * columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260329141137_AddGiftCertificateInvoiceItems")]
    public partial class AddGiftCertificateInvoiceItems : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable with default false, so existing invoice items become ordinary lines
            // instead of breaking the NOT NULL rule when the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "IsGiftCertificate",
                table: "InvoiceItems",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // The recipient and expiry columns are nullable, so existing rows read NULL.
            migrationBuilder.AddColumn<string>(
                name: "GcRecipientName",
                table: "InvoiceItems",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "GcRecipientEmail",
                table: "InvoiceItems",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "GcExpiryDate",
                table: "InvoiceItems",
                type: "datetime2",
                nullable: true);

            // Nullable, so only lines that produced a certificate need a value here.
            migrationBuilder.AddColumn<int>(
                name: "GeneratedGiftCertificateId",
                table: "InvoiceItems",
                type: "int",
                nullable: true);

            // Nullable as well, so existing certificates read NULL here.
            migrationBuilder.AddColumn<int>(
                name: "SourceInvoiceItemId",
                table: "GiftCertificates",
                type: "int",
                nullable: true);

            // Indexes the new link column, which serves lookups by certificate and the check run
            // when a certificate is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_InvoiceItems_GeneratedGiftCertificateId",
                table: "InvoiceItems",
                column: "GeneratedGiftCertificateId");

            // No onDelete is given, so NoAction applies: a gift certificate referenced by an
            // invoice item cannot be deleted while that reference stands.
            migrationBuilder.AddForeignKey(
                name: "FK_InvoiceItems_GiftCertificates_GeneratedGiftCertificateId",
                table: "InvoiceItems",
                column: "GeneratedGiftCertificateId",
                principalTable: "GiftCertificates",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key and index go first because SQL Server will not drop a column that a
            // constraint or index still uses.
            migrationBuilder.DropForeignKey(
                name: "FK_InvoiceItems_GiftCertificates_GeneratedGiftCertificateId",
                table: "InvoiceItems");

            migrationBuilder.DropIndex(
                name: "IX_InvoiceItems_GeneratedGiftCertificateId",
                table: "InvoiceItems");

            migrationBuilder.DropColumn(
                name: "IsGiftCertificate",
                table: "InvoiceItems");

            migrationBuilder.DropColumn(
                name: "GcRecipientName",
                table: "InvoiceItems");

            migrationBuilder.DropColumn(
                name: "GcRecipientEmail",
                table: "InvoiceItems");

            migrationBuilder.DropColumn(
                name: "GcExpiryDate",
                table: "InvoiceItems");

            migrationBuilder.DropColumn(
                name: "GeneratedGiftCertificateId",
                table: "InvoiceItems");

            migrationBuilder.DropColumn(
                name: "SourceInvoiceItemId",
                table: "GiftCertificates");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
