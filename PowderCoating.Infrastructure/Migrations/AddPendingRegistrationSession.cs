/*
 * Creates the PendingRegistrationSessions table, which has only an identity Id key, and Down drops
 * it again; like the other migrations, it takes its target model from SeedDataTargetModel.Build.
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
    [Migration("20260414135810_AddPendingRegistrationSession")]
    public partial class AddPendingRegistrationSession : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is the only column, numbered by SQL Server from 1 in steps of 1, so a row carries
            // no data besides its key.
            migrationBuilder.CreateTable(
                name: "PendingRegistrationSessions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1")
                },
                constraints: table =>
                {
                    // No other table in this migration references this primary key.
                    table.PrimaryKey("PK_PendingRegistrationSessions", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops the table together with any rows it holds.
            migrationBuilder.DropTable(
                name: "PendingRegistrationSessions");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
