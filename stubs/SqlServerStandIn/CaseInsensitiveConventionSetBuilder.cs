// Stands in for SQL Server, which cannot run here: builds the SQLite model so that text compares
// as under SQL Server's default, case-insensitive collation.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;

namespace SqlServerStandIn;

/// <summary>
/// The SQLite conventions plus one that, when the model is finalized, gives every text column
/// without a collation of its own the NOCASE collation.
/// </summary>
internal sealed class CaseInsensitiveConventionSetBuilder : SqliteConventionSetBuilder
{
    public CaseInsensitiveConventionSetBuilder(
        ProviderConventionSetBuilderDependencies dependencies,
        RelationalConventionSetBuilderDependencies relationalDependencies)
        : base(dependencies, relationalDependencies)
    {
    }

    public override ConventionSet CreateConventionSet()
    {
        var conventionSet = base.CreateConventionSet();
        conventionSet.Add(new NoCaseCollationConvention());
        return conventionSet;
    }

    private sealed class NoCaseCollationConvention : IModelFinalizingConvention
    {
        public void ProcessModelFinalizing(
            IConventionModelBuilder modelBuilder, IConventionContext<IConventionModelBuilder> context)
        {
            foreach (var entityType in modelBuilder.Metadata.GetEntityTypes())
            {
                foreach (var property in entityType.GetDeclaredProperties())
                {
                    var storeType = property.GetValueConverter()?.ProviderClrType ?? property.ClrType;
                    if (storeType == typeof(string) && property.GetCollation() == null)
                        property.Builder.UseCollation("NOCASE");
                }
            }
        }
    }
}
