using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260329003300_AddJobDiscountRushFields")]
    public partial class AddJobDiscountRushFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing Jobs rows need a value for a NOT NULL column, so the default of 0 fills
            // them and no job gains a discount. The type keeps two decimal places.
            migrationBuilder.AddColumn<decimal>(
                name: "DiscountAmount",
                table: "Jobs",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back past this migration stops here with this exception, so the columns must
            // be dropped by hand with the statements in the message.
            throw new System.NotSupportedException(
                "Restoring DiscountAmount / RushOrderFee columns is not supported. Use ALTER TABLE Jobs DROP COLUMN DiscountAmount; ALTER TABLE Jobs DROP COLUMN RushOrderFee; instead.");
        }
    }
}
