/*
 * Replaces the gift certificate table's unique index on the certificate code alone with a unique
 * index on the pair of company and code, and rewrites the seeded CreatedAt values of pricing tiers
 * 1 to 3. Down undoes both changes in reverse order, and BuildTargetModel passes the target
 * model's construction to SeedDataTargetModel.Build.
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
    [Migration("20260401141653_FixGiftCertificateUniqueIndexPerCompany")]
    public partial class FixGiftCertificateUniqueIndexPerCompany : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // While this single-column unique index exists, a code used by one company is rejected
            // for every other company.
            migrationBuilder.DropIndex(
                name: "IX_GiftCertificates_CertificateCode",
                table: "GiftCertificates");

            // Sets the stored CreatedAt of seeded pricing tier 1; the next two calls do the same
            // for tiers 2 and 3, each with its own value.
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

            // Uniqueness now holds per company: two rows with the same code conflict only when
            // their CompanyId matches. Existing rows already had unique codes under the old index,
            // so no pair can collide when this index is built.
            migrationBuilder.CreateIndex(
                name: "IX_GiftCertificates_CompanyId_CertificateCode",
                table: "GiftCertificates",
                columns: new[] { "CompanyId", "CertificateCode" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Undoes the composite index first, mirroring Up in reverse.
            migrationBuilder.DropIndex(
                name: "IX_GiftCertificates_CompanyId_CertificateCode",
                table: "GiftCertificates");

            // Puts back the earlier CreatedAt values for tiers 1 to 3.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 13, 17, 21, 812, DateTimeKind.Utc).AddTicks(1883));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 13, 17, 21, 812, DateTimeKind.Utc).AddTicks(1891));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 4, 1, 13, 17, 21, 812, DateTimeKind.Utc).AddTicks(1893));

            // Restoring a code-only unique index fails if any two companies have come to share a
            // code since Up ran.
            migrationBuilder.CreateIndex(
                name: "IX_GiftCertificates_CertificateCode",
                table: "GiftCertificates",
                column: "CertificateCode",
                unique: true);
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
