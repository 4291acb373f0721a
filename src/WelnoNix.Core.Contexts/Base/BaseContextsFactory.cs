/*
 * Supplies BaseContexts to EF Core design-time tools such as migrations, configuring SQL Server
 * with the shared migrations-history options but no connection string.
 */
using System.Diagnostics.CodeAnalysis;
using WelnoNix.Core.Contexts.Common.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace WelnoNix.Core.Contexts.Base;

[ExcludeFromCodeCoverage]
public class BaseContextsFactory : IDesignTimeDbContextFactory<BaseContexts>
{
    public BaseContexts CreateDbContext(string[] args)
    {
        var builder = new DbContextOptionsBuilder<BaseContexts>();
        builder.UseSqlServer(BbContextHelper.ConfigurationEFCore());
        // With no user service, the context's TenantId is an empty string.
        return new BaseContexts(builder.Options, null!);
    }
}
