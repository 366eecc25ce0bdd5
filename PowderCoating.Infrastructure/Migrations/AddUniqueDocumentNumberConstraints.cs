/*
 * An Entity Framework Core migration that makes each quote, invoice and job number unique within
 * its company by adding three composite unique indexes. Up creates them, Down drops the same three
 * by name, and BuildTargetModel hands the model description to SeedDataTargetModel.Build.
 */
using Microsoft.EntityFrameworkCore;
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
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Uniqueness covers the pair, so two companies may both use quote number 100, but one
            // company cannot store 100 twice.
            migrationBuilder.CreateIndex(
                name: "IX_Quotes_CompanyId_QuoteNumber",
                table: "Quotes",
                columns: new[] { "CompanyId", "QuoteNumber" },
                unique: true);

            // Creating a unique index fails if the table already holds duplicate pairs, so
            // existing duplicates must be resolved before this migration can apply.
            migrationBuilder.CreateIndex(
                name: "IX_Invoices_CompanyId_InvoiceNumber",
                table: "Invoices",
                columns: new[] { "CompanyId", "InvoiceNumber" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_CompanyId_JobNumber",
                table: "Jobs",
                columns: new[] { "CompanyId", "JobNumber" },
                unique: true);
        }

        /// <summary>
        /// Index names must match those created in Up, or the drop fails.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these indexes lets duplicate numbers within a company be stored again.
            migrationBuilder.DropIndex(
                name: "IX_Quotes_CompanyId_QuoteNumber",
                table: "Quotes");

            migrationBuilder.DropIndex(
                name: "IX_Invoices_CompanyId_InvoiceNumber",
                table: "Invoices");

            migrationBuilder.DropIndex(
                name: "IX_Jobs_CompanyId_JobNumber",
                table: "Jobs");
        }

        /// <summary>
        /// The target model is built by a shared helper instead of a generated inline snapshot.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
