using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;
using PowderCoating.Core.Interfaces;
using PowderCoating.Infrastructure.Reporting;
using Microsoft.EntityFrameworkCore;

namespace PowderCoating.Infrastructure.Services;

public partial class SeedDataService : ISeedDataService
{
}
