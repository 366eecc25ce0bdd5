/*
 * Creates the job template schema in SQL Server: a JobTemplates header table, JobTemplateItems
 * rows under it, and per-item JobTemplateItemCoats and JobTemplateItemPrepServices rows. Each
 * table carries the CompanyId, audit and IsDeleted columns used across the other tables. Up must
 * build parents before children because each CreateTable declares its foreign keys inline, and
 * Down drops them in the reverse order. Deletes cascade down the chain, so removing a template row
 * removes its items and, through them, their coats and prep service links. Up also rewrites
 * CreatedAt on PricingTiers rows 1 to 3, and Down writes back the exact values that
 * AddRefundsAndCreditMemos.Up set.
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
    [Migration("20260319023827_AddJobTemplates")]
    public partial class AddJobTemplates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is an identity column seeded at 1 and stepping by 1, so SQL Server assigns 1, 2,
            // 3 and so on, and inserts must leave it unset. Name is the only required text column,
            // and CustomerId is nullable, so a template need not belong to a customer.
            migrationBuilder.CreateTable(
                name: "JobTemplates",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CustomerId = table.Column<int>(type: "int", nullable: true),
                    SpecialInstructions = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    UsageCount = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // The primary key on Id is the target of the JobTemplateItems foreign key
                    // created next, so this table has to exist first.
                    table.PrimaryKey("PK_JobTemplates", x => x.Id);
                    // No onDelete is given, so the action is NoAction: SQL Server refuses to
                    // delete a Customers row while any template still points at it, including one
                    // whose IsDeleted flag is set. A null CustomerId is not checked.
                    table.ForeignKey(
                        name: "FK_JobTemplates_Customers_CustomerId",
                        column: x => x.CustomerId,
                        principalTable: "Customers",
                        principalColumn: "Id");
                });

            // Quantity, SurfaceAreaSqFt and ManualUnitPrice are decimal(18,2), which holds up to
            // 16 digits before the point and two after. CatalogItemId and ManualUnitPrice may be
            // null, while the flags, EstimatedMinutes and DisplayOrder are required, so every
            // insert must supply them.
            migrationBuilder.CreateTable(
                name: "JobTemplateItems",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    JobTemplateId = table.Column<int>(type: "int", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Quantity = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    SurfaceAreaSqFt = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    CatalogItemId = table.Column<int>(type: "int", nullable: true),
                    IsGenericItem = table.Column<bool>(type: "bit", nullable: false),
                    IsLaborItem = table.Column<bool>(type: "bit", nullable: false),
                    ManualUnitPrice = table.Column<decimal>(type: "decimal(18,2)", nullable: true),
                    RequiresSandblasting = table.Column<bool>(type: "bit", nullable: false),
                    RequiresMasking = table.Column<bool>(type: "bit", nullable: false),
                    IncludePrepCost = table.Column<bool>(type: "bit", nullable: false),
                    EstimatedMinutes = table.Column<int>(type: "int", nullable: false),
                    Complexity = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Notes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DisplayOrder = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // Coat rows and prep service links both reference this key, so both of those
                    // tables are created after this one.
                    table.PrimaryKey("PK_JobTemplateItems", x => x.Id);
                    // This optional link to CatalogItems uses NoAction on delete, so a catalog
                    // item still used by a template item cannot be deleted until the link is
                    // cleared.
                    table.ForeignKey(
                        name: "FK_JobTemplateItems_CatalogItems_CatalogItemId",
                        column: x => x.CatalogItemId,
                        principalTable: "CatalogItems",
                        principalColumn: "Id");
                    // With Cascade, deleting a JobTemplates row deletes all its items, and those
                    // deletes cascade again into JobTemplateItemCoats and
                    // JobTemplateItemPrepServices. A soft delete that only sets IsDeleted is an
                    // update and triggers none of this.
                    table.ForeignKey(
                        name: "FK_JobTemplateItems_JobTemplates_JobTemplateId",
                        column: x => x.JobTemplateId,
                        principalTable: "JobTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Sequence orders the coats of one item, but nothing here makes it unique per
            // JobTemplateItemId. CoverageSqFtPerLb and TransferEfficiency are required
            // decimal(18,2) values, while PowderCostPerLb, InventoryItemId and VendorId may be
            // null.
            migrationBuilder.CreateTable(
                name: "JobTemplateItemCoats",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    JobTemplateItemId = table.Column<int>(type: "int", nullable: false),
                    Sequence = table.Column<int>(type: "int", nullable: false),
                    CoatName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    InventoryItemId = table.Column<int>(type: "int", nullable: true),
                    ColorName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VendorId = table.Column<int>(type: "int", nullable: true),
                    ColorCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Finish = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PowderCostPerLb = table.Column<decimal>(type: "decimal(18,2)", nullable: true),
                    CoverageSqFtPerLb = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    TransferEfficiency = table.Column<decimal>(type: "decimal(18,2)", nullable: false),
                    Notes = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CompanyId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // No other table in this migration references coat rows, so this key has no
                    // dependants.
                    table.PrimaryKey("PK_JobTemplateItemCoats", x => x.Id);
                    // With NoAction on delete, an inventory item used by a template coat cannot be
                    // removed while the link remains. A null InventoryItemId is allowed and is not
                    // checked.
                    table.ForeignKey(
                        name: "FK_JobTemplateItemCoats_InventoryItems_InventoryItemId",
                        column: x => x.InventoryItemId,
                        principalTable: "InventoryItems",
                        principalColumn: "Id");
                    // This cascade from JobTemplateItems is the last step of the chain that starts
                    // at JobTemplates.
                    table.ForeignKey(
                        name: "FK_JobTemplateItemCoats_JobTemplateItems_JobTemplateItemId",
                        column: x => x.JobTemplateItemId,
                        principalTable: "JobTemplateItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // The vendor link is optional and uses NoAction, so a vendor that a coat
                    // references cannot be deleted.
                    table.ForeignKey(
                        name: "FK_JobTemplateItemCoats_Vendors_VendorId",
                        column: x => x.VendorId,
                        principalTable: "Vendors",
                        principalColumn: "Id");
                });

            // Links a template item to a PrepService and stores EstimatedMinutes for each link;
            // both foreign keys are required.
            migrationBuilder.CreateTable(
                name: "JobTemplateItemPrepServices",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    JobTemplateItemId = table.Column<int>(type: "int", nullable: false),
                    PrepServiceId = table.Column<int>(type: "int", nullable: false),
                    EstimatedMinutes = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // The key is a separate identity column rather than the pair of foreign keys,
                    // so nothing stops the same PrepServiceId appearing twice for one item.
                    table.PrimaryKey("PK_JobTemplateItemPrepServices", x => x.Id);
                    // This cascade from JobTemplateItems means link rows go with their item, and
                    // also with the template through the item cascade.
                    table.ForeignKey(
                        name: "FK_JobTemplateItemPrepServices_JobTemplateItems_JobTemplateItemId",
                        column: x => x.JobTemplateItemId,
                        principalTable: "JobTemplateItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // This second cascade means deleting a PrepServices row also deletes every
                    // template link to it, so templates lose that prep step without any error.
                    table.ForeignKey(
                        name: "FK_JobTemplateItemPrepServices_PrepServices_PrepServiceId",
                        column: x => x.PrepServiceId,
                        principalTable: "PrepServices",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Sets only CreatedAt on the PricingTiers row with Id 1 and leaves its other columns
            // untouched. 419 ms plus AddTicks(5291), at 100 ns per tick, gives 419.5291 ms past
            // the second.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 19, 2, 38, 23, 419, DateTimeKind.Utc).AddTicks(5291));

            // Tier 2 gets AddTicks(5296), five ticks (0.5 microseconds) after tier 1.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 19, 2, 38, 23, 419, DateTimeKind.Utc).AddTicks(5296));

            // Tier 3 gets AddTicks(5298), two ticks after tier 2.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 19, 2, 38, 23, 419, DateTimeKind.Utc).AddTicks(5298));

            // SQL Server does not index foreign key columns by itself, so each foreign key gets an
            // index here. The indexes speed joins and the lookups a parent delete makes when it
            // checks or cascades to child rows.
            migrationBuilder.CreateIndex(
                name: "IX_JobTemplateItemCoats_InventoryItemId",
                table: "JobTemplateItemCoats",
                column: "InventoryItemId");

            // This index is used when a template item delete cascades to its coats, and when the
            // coats of one item are loaded.
            migrationBuilder.CreateIndex(
                name: "IX_JobTemplateItemCoats_JobTemplateItemId",
                table: "JobTemplateItemCoats",
                column: "JobTemplateItemId");

            // This index lets a vendor delete find the coats that reference it without scanning
            // the table.
            migrationBuilder.CreateIndex(
                name: "IX_JobTemplateItemCoats_VendorId",
                table: "JobTemplateItemCoats",
                column: "VendorId");

            // This index backs the cascade from JobTemplateItems to the prep service links.
            migrationBuilder.CreateIndex(
                name: "IX_JobTemplateItemPrepServices_JobTemplateItemId",
                table: "JobTemplateItemPrepServices",
                column: "JobTemplateItemId");

            // This index backs the cascade from PrepServices, which would otherwise scan the whole
            // link table.
            migrationBuilder.CreateIndex(
                name: "IX_JobTemplateItemPrepServices_PrepServiceId",
                table: "JobTemplateItemPrepServices",
                column: "PrepServiceId");

            // This index covers the optional catalog link, and rows with a null CatalogItemId are
            // stored in it too.
            migrationBuilder.CreateIndex(
                name: "IX_JobTemplateItems_CatalogItemId",
                table: "JobTemplateItems",
                column: "CatalogItemId");

            // This index backs loading a template's items and the cascade from JobTemplates.
            migrationBuilder.CreateIndex(
                name: "IX_JobTemplateItems_JobTemplateId",
                table: "JobTemplateItems",
                column: "JobTemplateId");

            // This index covers the nullable customer link, which is checked whenever a Customers
            // row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_JobTemplates_CustomerId",
                table: "JobTemplates",
                column: "CustomerId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Keep this order: SQL Server refuses to drop a table still referenced by a foreign
            // key, so the item-level tables go before JobTemplateItems and JobTemplates.
            migrationBuilder.DropTable(
                name: "JobTemplateItemCoats");

            // Dropping a table also drops its own foreign keys and indexes, so no separate
            // DropForeignKey or DropIndex calls are needed.
            migrationBuilder.DropTable(
                name: "JobTemplateItemPrepServices");

            // JobTemplateItems goes before JobTemplates because its cascade foreign key points
            // there.
            migrationBuilder.DropTable(
                name: "JobTemplateItems");

            // Any stored templates are lost here, and applying Up again recreates the tables
            // empty.
            migrationBuilder.DropTable(
                name: "JobTemplates");

            // Restores the seeded CreatedAt of tiers 1 to 3. AddTicks(9567) adds 956.7
            // microseconds, since a tick is 100 ns.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 1,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 22, 26, 44, 934, DateTimeKind.Utc).AddTicks(9567));

            // Tier 2 returns to AddTicks(9573), the value AddRefundsAndCreditMemos.Up wrote for
            // it.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 2,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 22, 26, 44, 934, DateTimeKind.Utc).AddTicks(9573));

            // Tier 3 returns to AddTicks(9575), so all three tiers match their state after
            // AddRefundsAndCreditMemos.
            migrationBuilder.UpdateData(
                table: "PricingTiers",
                keyColumn: "Id",
                keyValue: 3,
                column: "CreatedAt",
                value: new DateTime(2026, 3, 18, 22, 26, 44, 934, DateTimeKind.Utc).AddTicks(9575));
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => SeedDataTargetModel.Build(modelBuilder);
    }
}
