using Microsoft.EntityFrameworkCore.Metadata;
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Migrations;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20260410025353_AddAiFeaturesToPlanConfig")]
public partial class AddAiFeaturesToPlanConfig : Migration
{
}
