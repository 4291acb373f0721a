/*
 * Static helpers that the BaseDbContextHelper save pipeline calls to stamp creation, modification,
 * deletion and tenant data onto tracked entities, plus setup helpers for connection strings,
 * migrations history and tenant filters. The three auditable setters share one pattern. On Added
 * they record creator, time and tenant. On Modified they record modifier and time, and stamp
 * deletion the first time a soft-delete flag appears. On Deleted they turn the delete into a
 * Modified soft delete. A missing user falls back to a fixed placeholder id, and the tenant
 * resolves from the user service first, then from the tenant id passed in.
 */
using System.Linq.Expressions;
using System.Reflection;
using WelnoNix.Core.Contexts.Base;
using WelnoNix.Core.Entities.Abstractions;
using WelnoNix.Core.Entities.Interfaces.Audit;
using WelnoNix.Core.Entities.Interfaces.CurrentUser;
using WelnoNix.Core.Entities.Localizations.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.SqlServer.Infrastructure.Internal;

namespace WelnoNix.Core.Contexts.Common.Helpers;

public static class BbContextHelper
{
    /// <summary>
    /// Written as CreatedBy, ModifiedBy or DeleteBy whenever the user service is null or its UserId
    /// is null; an empty UserId is kept as is.
    /// </summary>
    private const string UserParameterizerNotLogged = "d3c2dcbf-db9e-47cd-a7db-01bad29b5d42";

    public static void SetAuditableEntity(
        EntityEntry<AuditableEntity> entry,
        ICurrentUserService currentUserService,
        string tenantId)
    {
        switch (entry.State)
        {
            case EntityState.Added:
                entry.Entity.CreatedBy = currentUserService?.UserId ?? UserParameterizerNotLogged;
                entry.Entity.Created = DateTimeHelper.GetLocalNow();
                // The tenant is assigned only on insert, so later updates keep the original
                // TenantId.
                if (entry.Entity is IAuditableTenantEntity auditableTenantEntity)
                {
                    var tenantIdValue = GetTenantId(currentUserService, tenantId);
                    auditableTenantEntity.TenantId = tenantIdValue;
                }
                else if (entry.Entity is AuditableTenantEntity concreteTenantEntity)
                {
                    var tenantIdValue = GetTenantId(currentUserService, tenantId);
                    concreteTenantEntity.TenantId = tenantIdValue;
                }

                break;

            case EntityState.Modified:
                entry.Entity.ModifiedBy = currentUserService?.UserId ?? UserParameterizerNotLogged;
                entry.Entity.Modified = DateTimeHelper.GetLocalNow();

                // Stamps deletion only the first time Deleted is true with no Delete time, so
                // saving a soft-deleted row again keeps the original deletion time and user.
                if (entry.Entity.Deleted && entry.Entity.Delete is null)
                {
                    entry.Entity.DeleteBy = currentUserService?.UserId ?? UserParameterizerNotLogged;
                    entry.Entity.Delete = DateTimeHelper.GetLocalNow();
                }

                break;

            case EntityState.Deleted:
                // Switching to Modified makes EF issue an UPDATE instead of a DELETE, with every
                // property marked modified, so the row stays and is flagged as deleted; Modified
                // and ModifiedBy are not set on this path.
                entry.State = EntityState.Modified;
                entry.Entity.DeleteBy = currentUserService?.UserId ?? UserParameterizerNotLogged;
                entry.Entity.Delete = DateTimeHelper.GetLocalNow();
                entry.Entity.Deleted = true;
                break;
        }
    }

    /// <summary>
    /// Only inserts are stamped; modified and deleted CommonEntity rows pass through untouched, so
    /// their deletes remain physical deletes, and tenantId is not used.
    /// </summary>
    public static void SetCommonBase(
        EntityEntry<CommonEntity> entry,
        ICurrentUserService currentUserService,
        string tenantId)
    {
        if (entry.State == EntityState.Added)
        {
            entry.Entity.CreatedBy = currentUserService?.UserId ?? UserParameterizerNotLogged;
            entry.Entity.Created = DateTimeHelper.GetLocalNow();
        }
    }

    /// <summary>
    /// Same rules as SetAuditableEntity, for entities reached only through the IAuditableEntity
    /// interface.
    /// </summary>
    public static void SetIAuditableEntity(
        EntityEntry<IAuditableEntity> entry,
        ICurrentUserService currentUserService,
        string tenantId)
    {
        switch (entry.State)
        {
            case EntityState.Added:
                entry.Entity.CreatedBy = currentUserService?.UserId ?? UserParameterizerNotLogged;
                entry.Entity.Created = DateTimeHelper.GetLocalNow();
                if (entry.Entity is IAuditableTenantEntity auditableTenantEntity)
                {
                    var tenantIdValue = GetTenantId(currentUserService, tenantId);
                    auditableTenantEntity.TenantId = tenantIdValue;
                }
                else if (entry.Entity is AuditableTenantEntity concreteTenantEntity)
                {
                    var tenantIdValue = GetTenantId(currentUserService, tenantId);
                    concreteTenantEntity.TenantId = tenantIdValue;
                }

                break;

            case EntityState.Modified:
                entry.Entity.ModifiedBy = currentUserService?.UserId ?? UserParameterizerNotLogged;
                entry.Entity.Modified = DateTimeHelper.GetLocalNow();
                if (entry.Entity.Deleted && entry.Entity.Delete is null)
                {
                    entry.Entity.DeleteBy = currentUserService?.UserId ?? UserParameterizerNotLogged;
                    entry.Entity.Delete = DateTimeHelper.GetLocalNow();
                }

                break;

            case EntityState.Deleted:
                entry.State = EntityState.Modified;
                entry.Entity.DeleteBy = currentUserService?.UserId ?? UserParameterizerNotLogged;
                entry.Entity.Delete = DateTimeHelper.GetLocalNow();
                entry.Entity.Deleted = true;
                break;
        }
    }

    /// <summary>
    /// Same rules again, for IAuditableTenantEntity implementers that are not AuditableEntity
    /// subclasses, since those are handled first.
    /// </summary>
    public static void SetIAuditableTenantEntity(
        EntityEntry<IAuditableTenantEntity> entry,
        ICurrentUserService currentUserService,
        string tenantId)
    {
        switch (entry.State)
        {
            case EntityState.Added:
                entry.Entity.CreatedBy = currentUserService?.UserId ?? UserParameterizerNotLogged;
                entry.Entity.Created = DateTimeHelper.GetLocalNow();
                if (entry.Entity is IAuditableTenantEntity auditableTenantEntity)
                {
                    var tenantIdValue = GetTenantId(currentUserService, tenantId);
                    auditableTenantEntity.TenantId = tenantIdValue;
                }
                else if (entry.Entity is AuditableTenantEntity concreteTenantEntity)
                {
                    var tenantIdValue = GetTenantId(currentUserService, tenantId);
                    concreteTenantEntity.TenantId = tenantIdValue;
                }

                break;

            case EntityState.Modified:
                entry.Entity.ModifiedBy = currentUserService?.UserId ?? UserParameterizerNotLogged;
                entry.Entity.Modified = DateTimeHelper.GetLocalNow();
                if (entry.Entity.Deleted && entry.Entity.Delete is null)
                {
                    entry.Entity.DeleteBy = currentUserService?.UserId ?? UserParameterizerNotLogged;
                    entry.Entity.Delete = DateTimeHelper.GetLocalNow();
                }

                break;

            case EntityState.Deleted:
                entry.State = EntityState.Modified;
                entry.Entity.DeleteBy = currentUserService?.UserId ?? UserParameterizerNotLogged;
                entry.Entity.Delete = DateTimeHelper.GetLocalNow();
                entry.Entity.Deleted = true;
                break;
        }
    }

    /// <summary>
    /// Prefers the user service's tenant and falls back to the passed tenantId when the service is
    /// null or its TenantId is null, empty or whitespace. Example: a service TenantId of "" with a
    /// tenantId of "t1" gives "t1".
    /// </summary>
    private static string GetTenantId(ICurrentUserService? currentUserService, string tenantId)
    {
        return !string.IsNullOrWhiteSpace(currentUserService?.TenantId)
            ? currentUserService?.TenantId ?? string.Empty
            : tenantId;
    }

    /// <summary>
    /// Builds a SQLite connection string for a database file in the process's current directory.
    /// Example: a current directory of /app gives Data Source=/app/WelnoNixCoreSqliteContext.db.
    /// </summary>
    public static string GetConnectionStringSqlite()
    {
        const string databaseName = "WelnoNixCoreSqliteContext";
        var currentDirectory = Directory.GetCurrentDirectory();

        if (!Directory.Exists(currentDirectory)) Directory.CreateDirectory(currentDirectory);

        var sqlitePath = Path.Combine(currentDirectory, databaseName);

        return $"Data Source={sqlitePath}.db";
    }

    /// <summary>
    /// Options action for UseSqlServer that moves EF's migrations history into the table
    /// CoreHistoryEFCore in the schema Param; the design-time factory passes it in.
    /// </summary>
    public static Action<SqlServerDbContextOptionsBuilder> ConfigurationEFCore()
    {
        return k => { k.MigrationsHistoryTable("CoreHistoryEFCore", "Param"); };
    }

    /// <summary>
    /// Returns true when the type derives from any excluded type, from AuditableEntity or from
    /// CommonEntity. The two fixed checks keep the list non-empty, so Aggregate never sees an empty
    /// sequence. Example: a CommonEntity subclass with no exclusions yields [false, true], which
    /// ORs to true.
    /// </summary>
    public static bool MustSkipTenantValidation(this Type Type, List<Type>? TypesExclude = null)
    {
        var Exclude = new List<bool>();
        // IsAssignableFrom also exempts subclasses and implementers of each excluded type, not
        // only the type itself.
        TypesExclude?.ForEach(t => Exclude.Add(t.IsAssignableFrom(Type)));
        Exclude.Add(typeof(AuditableEntity).IsAssignableFrom(Type));
        Exclude.Add(typeof(CommonEntity).IsAssignableFrom(Type));
        return Exclude.Aggregate((b1, b2) => b1 || b2);
    }

    /// <summary>
    /// Generic counterpart of CreateTenantFilter for BaseContexts entities; it builds the same
    /// comparison against the context's TenantId property for a type known at compile time.
    /// </summary>
    public static LambdaExpression SetGlobalTenantFilter<TEntidad>(BaseContexts context)
        where TEntidad : AuditableTenantEntity
    {
        var parameter = Expression.Parameter(typeof(TEntidad), "x");

        // Propiedad: TenantId
        var property = Expression.Property(parameter, nameof(AuditableTenantEntity.TenantId));

        // Capturar el tenant dinámico
        var tenantValue = Expression.Property(Expression.Constant(context), nameof(context.TenantId));

        // Ecuación: x.TenantId == tenantId
        var equalExpr = Expression.Equal(property, tenantValue);

        // Creación del lambda:   x => x.TenantId == tenantId
        var lambda = Expression.Lambda(equalExpr, parameter);
        return lambda;
    }
}
