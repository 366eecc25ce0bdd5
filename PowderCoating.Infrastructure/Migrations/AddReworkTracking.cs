/*
 * Adds rework tracking. Jobs gains a required IsReworkJob flag and an optional OriginalJobId that
 * points back to another Jobs row. A new ReworkRecords table ties a required job, an optional job
 * item and an optional rework job to the cost, billing and resolution details of a defect. Up adds
 * the columns, creates the table with its foreign keys, rewrites the CreatedAt of three
 * PricingTiers rows, builds the indexes, and only then adds the Jobs self-reference, once its
 * index exists. Down undoes the steps in reverse dependency order, and BuildTargetModel hands the
 * model snapshot to SeedDataTargetModel.Build.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260318134236_AddReworkTracking")]
    public partial class AddReworkTracking : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing Jobs rows get false, so every job already in the table counts as non-rework
            // without needing a backfill.
            migrationBuilder.AddColumn<bool>(
                name: "IsReworkJob",
                table: "Jobs",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Nullable because an ordinary job has no original, so existing rows get NULL. The
            // foreign key that makes this a self-reference is added at the end of Up.
            migrationBuilder.AddColumn<int>(
                name: "OriginalJobId",
                table: "Jobs",
                type: "int",
                nullable: true);

            // Identity "1, 1" starts Id at 1 and steps by 1. Resolution, ResolvedDate and
            // ResolutionNotes are nullable, so an open record can exist before it is resolved.
            // Both cost columns are required decimal(18,2), so a value such as 125.50 is kept to
            // two places and a missing cost must be stored as 0.
            migrationBuilder.CreateTable(
                name: "ReworkRecords",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    JobId = table.Column<int>(type: "int", nullable: false),
                    JobItemId = table.Column<int>(type: "int", nullable: true),
                    ReworkJobId = table.Column<int>(type: "int", nullable: true),
                    ReworkType = table.Column<int>(type: "int", nullable: false),
                    Reason = table.Column<int>(type: "int", nullable: false),
                    DiscoveredBy = table.Column<int>(type: "int", nullable: false),
                    ReportedByName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EstimatedReworkCost = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    ActualReworkCost = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    IsBillableToCustomer = table.Column<bool>(type: "bit", nullable: false),
                    BillingNotes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    Resolution = table.Column<int>(type: "int", nullable: true),
                    ResolvedDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ResolutionNotes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DefectDescription = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DiscoveredDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CompanyId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReworkRecords", x => x.Id);
                    // No onDelete is given, which in EF Core migrations means NoAction: deleting a
                    // JobItem fails while any record still points to it.
                    table.ForeignKey(
                        name: "FK_ReworkRecords_JobItems_JobItemId",
                        column: x => x.JobItemId,
                        principalTable: "JobItems",
                        principalColumn: "Id");
                    // Restrict means a Job cannot be deleted while any rework record is filed
                    // against it.
                    table.ForeignKey(
                        name: "FK_ReworkRecords_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A second path from ReworkRecords to Jobs. It also uses NoAction, so neither
                    // path to Jobs cascades and a rework job stays undeletable while a record
                    // names it.
                    table.ForeignKey(
                        name: "FK_ReworkRecords_Jobs_ReworkJobId",
                        column: x => x.ReworkJobId,
                        principalTable: "Jobs",
                        principalColumn: "Id");
                });

            // Only PricingTiers rows 1, 2 and 3 have their CreatedAt set to fixed UTC values here;
            // no other rows or columns of that table change. Down writes back the earlier values.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 42, 32, 909, DateTimeKind.Utc).AddTicks(2998));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 42, 32, 909, DateTimeKind.Utc).AddTicks(3003));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 42, 32, 909, DateTimeKind.Utc).AddTicks(3005));

            // Created before the foreign key at the end of Up, so lookups from an original job to
            // its rework jobs have an index to use.
            migrationBuilder.CreateIndex(
                name: "IX_Jobs_OriginalJobId",
                table: "Jobs",
                column: "OriginalJobId");

            // One index per foreign-key column (JobId, JobItemId, ReworkJobId), so lookups from
            // each parent side into ReworkRecords do not scan the table.
            migrationBuilder.CreateIndex(
                name: "IX_ReworkRecords_JobId",
                table: "ReworkRecords",
                column: "JobId");

            migrationBuilder.CreateIndex(
                name: "IX_ReworkRecords_JobItemId",
                table: "ReworkRecords",
                column: "JobItemId");

            migrationBuilder.CreateIndex(
                name: "IX_ReworkRecords_ReworkJobId",
                table: "ReworkRecords",
                column: "ReworkJobId");

            // Added last, after IsReworkJob, OriginalJobId and their index exist. With the default
            // NoAction, a job cannot be deleted while another job names it as its original.
            migrationBuilder.AddForeignKey(
                name: "FK_Jobs_Jobs_OriginalJobId",
                table: "Jobs",
                column: "OriginalJobId",
                principalTable: "Jobs",
                principalColumn: "Id");
        }

        /// <summary>
        /// The foreign key must be dropped before the index and column it relies on, or SQL Server
        /// refuses the column drop.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Jobs_Jobs_OriginalJobId",
                table: "Jobs");

            // Dropping the table also drops its own indexes and foreign keys, so they need no
            // separate steps.
            migrationBuilder.DropTable(
                name: "ReworkRecords");

            // The index must go before OriginalJobId, because SQL Server will not drop a column
            // that an index still covers.
            migrationBuilder.DropIndex(
                name: "IX_Jobs_OriginalJobId",
                table: "Jobs");

            migrationBuilder.DropColumn(
                name: "IsReworkJob",
                table: "Jobs");

            migrationBuilder.DropColumn(
                name: "OriginalJobId",
                table: "Jobs");

            // Puts back the CreatedAt values these three PricingTiers rows had before Up ran.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 28, 54, 685, DateTimeKind.Utc).AddTicks(4802));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 28, 54, 685, DateTimeKind.Utc).AddTicks(4849));

            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 13, 28, 54, 685, DateTimeKind.Utc).AddTicks(4851));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
