using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Migrations;

/// <summary>
/// Adds the AccessCode column to JobShops.
/// </summary>
[DbContext(typeof(ApplicationDbContext))]
[Migration("20260318131500_AddJobShopAccessCode")]
public partial class AddJobShopAccessCode : Migration
{
}
