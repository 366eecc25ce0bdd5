using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <summary>
    /// Creates the ReleaseNotes table. Each row is one note, tagged with a date key, a display
    /// label and a category, plus the same audit columns used by the other entities.
    /// </summary>
    public class AddReleaseNotes : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // DateKey, DateLabel, Category and Text are nvarchar(max) and NOT NULL. Because of the
            // max length, none of them can be used as an index key column, so filtering or sorting
            // by DateKey relies on scans. DeletedAt, CreatedBy and ModifiedBy are the only
            // nullable columns.
            migrationBuilder.CreateTable(
                name: "ReleaseNotes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    DateKey = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DateLabel = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Category = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Text = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DeletedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ModifiedBy = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    // Id is an identity column starting at 1 with step 1, so SQL Server assigns
                    // the key and inserts must leave Id unset.
                    table.PrimaryKey("PK_ReleaseNotes", x => x.Id);
                });
        }

        /// <summary>
        /// Dropping the table deletes every stored release note, and the data cannot be recovered
        /// by running Up again.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "ReleaseNotes");
        }
    }
}
