/*
 * Adds marketing opt-out and unsubscribe-token columns to Companies, and a TermsAcceptances table
 * recording which terms version a user accepted for a company, when, and from which IP address and
 * user agent. Up adds the token column as nullable, backfills it, then makes it required. Down
 * drops the table and both columns. Both directions also rewrite the CreatedAt of three
 * PricingTiers rows.
 */
using System;

namespace PowderCoating.Infrastructure.Migrations;

[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(PowderCoating.Infrastructure.Data.ApplicationDbContext))]
[Microsoft.EntityFrameworkCore.Migrations.Migration("20260410021934_AddLegalCompliance")]
public partial class AddLegalCompliance : Microsoft.EntityFrameworkCore.Migrations.Migration
{
    protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
    {
        // Existing companies get false, so none is treated as opted out after the upgrade.
        migrationBuilder.AddColumn<bool>("MarketingEmailOptOut", "Companies", "bit", nullable: false, defaultValue: false);
        migrationBuilder.AddColumn<string>("MarketingUnsubscribeToken", "Companies", "nvarchar(max)", nullable: true);
        // Gives every company that lacks a token a GUID with its hyphens removed and lowercased,
        // so each row has a distinct value before the column becomes non-nullable.
        migrationBuilder.Sql("""
            UPDATE Companies
            SET MarketingUnsubscribeToken = LOWER(REPLACE(NEWID(), '-', ''))
            WHERE MarketingUnsubscribeToken IS NULL
        """, suppressTransaction: false);
        // This must follow the backfill, because altering to NOT NULL while any row still holds
        // NULL would fail.
        migrationBuilder.AlterColumn<string>("MarketingUnsubscribeToken", "Companies", "nvarchar(max)", nullable: false, defaultValue: "");
        migrationBuilder.CreateTable("TermsAcceptances", table => new
        {
            Id = table.Column<int>("int", nullable: false).Annotation("SqlServer:Identity", "1, 1"),
            UserId = table.Column<string>("nvarchar(max)", nullable: false),
            CompanyId = table.Column<int>("int", nullable: false),
            TermsVersion = table.Column<string>("nvarchar(max)", nullable: false),
            AcceptedAt = table.Column<DateTime>("datetime2", nullable: false),
            IpAddress = table.Column<string>("nvarchar(max)", nullable: true),
            UserAgent = table.Column<string>("nvarchar(max)", nullable: true)
        }, constraints: table =>
        {
            table.PrimaryKey("PK_TermsAcceptances", x => x.Id);
        });
        // The seeded tier timestamps are reset to fixed UTC values, and Down writes back the
        // earlier ones.
        migrationBuilder.UpdateData("PricingTiers", "Id", 1, "CreatedAt", new DateTime(2026, 4, 10, 2, 19, 30, 410, DateTimeKind.Utc).AddTicks(5127));
        migrationBuilder.UpdateData("PricingTiers", "Id", 2, "CreatedAt", new DateTime(2026, 4, 10, 2, 19, 30, 410, DateTimeKind.Utc).AddTicks(5133));
        migrationBuilder.UpdateData("PricingTiers", "Id", 3, "CreatedAt", new DateTime(2026, 4, 10, 2, 19, 30, 410, DateTimeKind.Utc).AddTicks(5135));
    }

    protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
    {
        // Removing the columns discards all stored opt-out choices and tokens, and running Up
        // again generates new tokens.
        migrationBuilder.DropTable("TermsAcceptances");
        migrationBuilder.DropColumn("MarketingEmailOptOut", "Companies");
        migrationBuilder.DropColumn("MarketingUnsubscribeToken", "Companies");
        migrationBuilder.UpdateData("PricingTiers", "Id", 1, "CreatedAt", new DateTime(2026, 4, 9, 1, 38, 18, 363, DateTimeKind.Utc).AddTicks(787));
        migrationBuilder.UpdateData("PricingTiers", "Id", 2, "CreatedAt", new DateTime(2026, 4, 9, 1, 38, 18, 363, DateTimeKind.Utc).AddTicks(794));
        migrationBuilder.UpdateData("PricingTiers", "Id", 3, "CreatedAt", new DateTime(2026, 4, 9, 1, 38, 18, 363, DateTimeKind.Utc).AddTicks(795));
    }

    /// <summary>
    /// The model for this step is built by shared code rather than declared inline.
    /// </summary>
    protected override void BuildTargetModel(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
}
