/*
 * Adds a database migration that creates the ReleaseNotes table on Up and drops it again on Down,
 * with every column marked non-nullable. Its target model comes from the SeedDataTargetModel
 * builder, which the dashboard tips seed migration uses as well.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <summary>
    /// Creates the ReleaseNotes table. Each row is one note: its version, title, tag, published
    /// flag, release date and Markdown body.
    /// </summary>
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260331000000_AddReleaseNotes")]
    public class AddReleaseNotes : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Text columns are nvarchar(max), so no value has a length cap, but none of them can
            // serve as an index key column. Id is an identity column seeded at 1 and stepping by
            // 1, so the database assigns it on each insert.
            migrationBuilder.CreateTable(
                name: "ReleaseNotes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Version = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Tag = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    IsPublished = table.Column<bool>(type: "bit", nullable: false),
                    ReleasedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Body = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReleaseNotes", x => x.Id);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards every stored note, so data written since Up is not kept.
            migrationBuilder.DropTable(name: "ReleaseNotes");
        }

        /// <summary>
        /// EF takes this as the model state after the migration; it comes from a shared builder
        /// rather than from a snapshot written into this class.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
