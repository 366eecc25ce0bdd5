using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;
namespace PowderCoating.Infrastructure.Migrations; /// <inheritdoc />
public partial class AddLegalCompliance : Migration { }
