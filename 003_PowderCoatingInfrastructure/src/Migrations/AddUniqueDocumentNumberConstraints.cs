using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <summary>
    /// Add unique database constraints on document
    /// numbers per company to prevent race conditions where two simultaneous
    /// requests generate the same document number.
    /// </summary>
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260401131724_AddUniqueDocumentNumberConstraints")]
    public partial class AddUniqueDocumentNumberConstraints : Migration
    {
        /// <summary>
        /// Building an index fails if existing rows already share a company and number, so such
        /// duplicates must be cleared before this runs.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Uniqueness is per company: companies 1 and 2 may each hold quote 1001, but a second
            // 1001 in company 1 fails to insert.
            migrationBuilder.CreateIndex(
                name: "IX_Quotes_CompanyProfileId_QuoteNumber",
                schema: "powdercoat",
                table: "Quotes",
                columns: new[] { "CompanyProfileId", "QuoteNumber" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Invoices_CompanyProfileId_InvoiceNumber",
                schema: "powdercoat",
                table: "Invoices",
                columns: new[] { "CompanyProfileId", "InvoiceNumber" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_CompanyProfileId_JobNumber",
                schema: "powdercoat",
                table: "Jobs",
                columns: new[] { "CompanyProfileId", "JobNumber" },
                unique: true);
        }

        /// <summary>
        /// Index names and schema must match those created in Up, or the drop fails.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_Quotes_CompanyProfileId_QuoteNumber",
                schema: "powdercoat",
                table: "Quotes");

            migrationBuilder.DropIndex(
                name: "IX_Invoices_CompanyProfileId_InvoiceNumber",
                schema: "powdercoat",
                table: "Invoices");

            migrationBuilder.DropIndex(
                name: "IX_Jobs_CompanyProfileId_JobNumber",
                schema: "powdercoat",
                table: "Jobs");
        }
    }
}
