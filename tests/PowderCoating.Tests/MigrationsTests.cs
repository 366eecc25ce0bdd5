using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Core.Entities;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Tests;

/// <summary>The SQL Server upgrade script that EF builds from the migrations, with no server.</summary>
public class MigrationsTests
{
    [Fact]
    public void UpgradeScript_FromBaseline_RunsEveryMigrationInIdOrder()
    {
        var options = new DbContextOptionsBuilder<ApplicationDbContext>()
            .UseSqlServer("Server=localhost;Database=PowderCoating;Trusted_Connection=True;TrustServerCertificate=True")
            .Options;
        using var context = new ApplicationDbContext(options);
        var migrations = context.Database.GetMigrations().ToList();

        var script = context.GetService<IMigrator>().GenerateScript(fromMigration: migrations[0], toMigration: migrations[^1]);

        // The script starts after Baseline, so every later id must be recorded in it, each after
        // the one before.
        Assert.Equal("20260316155002_Baseline", migrations[0]);
        var previous = -1;
        foreach (var id in migrations.Skip(1))
        {
            var position = script.IndexOf($"N'{id}'", StringComparison.Ordinal);
            Assert.True(position > previous, $"{id} is missing from the script or out of order.");
            previous = position;
        }
        Assert.Contains("CREATE TABLE [ReworkRecords]", script);
        Assert.Contains("CREATE TABLE [Deposits]", script);
        Assert.Contains("[ReceiptNumber] nvarchar(max) NOT NULL", script);
        Assert.Contains("CREATE TABLE [ReleaseNotes]", script);
        Assert.Contains("INSERT INTO [DashboardTips]", script);

        // The model seeds the pricing tiers with the CreatedAt the last migration wrote, the same
        // on every build, so a new migration has no update to make to them.
        var tierDates = context.GetService<IDesignTimeModel>().Model.FindEntityType(typeof(PricingTier))!.GetSeedData().Select(row => (DateTime)row["CreatedAt"]!);
        Assert.All(tierDates, date => Assert.Contains($"'{date:yyyy-MM-ddTHH:mm:ss.fffffff}", script));
    }
}
