namespace PowderCoating.Infrastructure.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20260412174157_AddCompanyFeatureOverrides")]
public partial class AddCompanyFeatureOverrides : Migration
{
}
