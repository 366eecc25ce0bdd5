/*
 * Adds four nullable intake columns to the Jobs table, ties the user column to AspNetUsers through
 * an index and a foreign key, and overwrites CreatedAt on three PricingTiers rows. Down drops the
 * key, the index and the columns in that order, then writes a different fixed set of CreatedAt
 * values. BuildTargetModel passes the model snapshot to SeedDataTargetModel.Build.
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
    [Migration("20260408205345_AddJobIntakeFields")]
    public partial class AddJobIntakeFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The nvarchar(450) type gives this column the same width as the AspNetUsers Id column
            // it references below. Keeping it nullable lets existing Jobs rows stay valid with no
            // intake user.
            migrationBuilder.AddColumn<string>(
                name: "IntakeCheckedByUserId",
                table: "Jobs",
                type: "nvarchar(450)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "IntakeConditionNotes",
                table: "Jobs",
                type: "nvarchar(max)",
                nullable: true);

            // This column and IntakePartCount are nullable, so existing rows need no default
            // value.
            migrationBuilder.AddColumn<DateTime>(
                name: "IntakeDate",
                table: "Jobs",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "IntakePartCount",
                table: "Jobs",
                type: "int",
                nullable: true);

            // Each call sets CreatedAt on the PricingTiers row with that Id to a literal UTC
            // value. Repeated runs therefore always write the same values.
            migrationBuilder.UpdateData("PricingTiers", "Id", 1, "CreatedAt", new DateTime(2026, 4, 8, 20, 53, 42, 294, DateTimeKind.Utc).AddTicks(7842));
            migrationBuilder.UpdateData("PricingTiers", "Id", 2, "CreatedAt", new DateTime(2026, 4, 8, 20, 53, 42, 294, DateTimeKind.Utc).AddTicks(7847));
            migrationBuilder.UpdateData("PricingTiers", "Id", 3, "CreatedAt", new DateTime(2026, 4, 8, 20, 53, 42, 294, DateTimeKind.Utc).AddTicks(7849));

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_IntakeCheckedByUserId",
                table: "Jobs",
                column: "IntakeCheckedByUserId");

            // No onDelete is given, so the default referential action applies. Deleting a user
            // that a job still references can then fail.
            migrationBuilder.AddForeignKey(
                name: "FK_Jobs_AspNetUsers_IntakeCheckedByUserId",
                table: "Jobs",
                column: "IntakeCheckedByUserId",
                principalTable: "AspNetUsers",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key goes first, then the index, then the column. SQL Server will not
            // drop a column that a constraint or index still uses.
            migrationBuilder.DropForeignKey(
                name: "FK_Jobs_AspNetUsers_IntakeCheckedByUserId",
                table: "Jobs");

            migrationBuilder.DropIndex(
                name: "IX_Jobs_IntakeCheckedByUserId",
                table: "Jobs");

            migrationBuilder.DropColumn(
                name: "IntakeCheckedByUserId",
                table: "Jobs");

            migrationBuilder.DropColumn(
                name: "IntakeConditionNotes",
                table: "Jobs");

            migrationBuilder.DropColumn(
                name: "IntakeDate",
                table: "Jobs");

            migrationBuilder.DropColumn(
                name: "IntakePartCount",
                table: "Jobs");

            migrationBuilder.UpdateData("PricingTiers", "Id", 1, "CreatedAt", new DateTime(2026, 4, 6, 19, 14, 56, 715, DateTimeKind.Utc).AddTicks(7942));
            migrationBuilder.UpdateData("PricingTiers", "Id", 2, "CreatedAt", new DateTime(2026, 4, 6, 19, 14, 56, 715, DateTimeKind.Utc).AddTicks(7953));
            migrationBuilder.UpdateData("PricingTiers", "Id", 3, "CreatedAt", new DateTime(2026, 4, 6, 19, 14, 56, 715, DateTimeKind.Utc).AddTicks(7955));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
