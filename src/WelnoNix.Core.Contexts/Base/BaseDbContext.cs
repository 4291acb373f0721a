/*
 * Gives every derived EF Core context two shared behaviors. At model-build time it checks that
 * each entity type is tenant-scoped, auditable, common or explicitly excluded. At save time it
 * stamps audit and tenant data onto changed entities. BaseDbContext holds the current-user service
 * and exposes TenantId from it, while OnModelCreating and both SaveChanges overrides hand the
 * context itself to the static BaseDbContextHelper. On save, the helper snapshots changed entries,
 * dispatches each one by type to a BbContextHelper setter, then runs the real EF save through a
 * delegate. Tenant-derived entities get a named query filter comparing their TenantId with the
 * context's, plus an index.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using WelnoNix.Core.Contexts.Common.Helpers;
using WelnoNix.Core.Entities.Abstractions;
using WelnoNix.Core.Entities.Exceptions;
using WelnoNix.Core.Entities.Interfaces.Audit;
using WelnoNix.Core.Entities.Interfaces.CurrentUser;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.SqlServer.Infrastructure.Internal;
using Action = System.Action;

namespace WelnoNix.Core.Contexts.Base;

/// <summary>
/// A derived context that overrides OnModelCreating without calling this base version skips both
/// the entity validation and the tenant filters.
/// </summary>
public abstract class BaseDbContext : DbContext
{
    protected BaseDbContext(DbContextOptions options, ICurrentUserService currentUserService) : base(options)
    {
        CurrentUserService = currentUserService;
    }

    /// <summary>
    /// Can be replaced after construction; the design-time factory passes null, which TenantId and
    /// the audit setters tolerate through null-conditional access.
    /// </summary>
    public ICurrentUserService CurrentUserService { get; set; }

    /// <summary>
    /// Empty string when no user service is set; the tenant query filter reads this property, and
    /// saves pass it on as the fallback tenant.
    /// </summary>
    public string TenantId => CurrentUserService?.TenantId ?? string.Empty;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Runs before base.OnModelCreating and sees only the entity types already in the model,
        // such as those discovered from DbSet properties; types a derived override adds after
        // calling base are not checked.
        EntityTypeValidation(modelBuilder);
        base.OnModelCreating(modelBuilder);
    }

    /// <summary>
    /// Derived contexts can override this to pass TypesExclude, a list of base types whose
    /// subclasses are accepted without a tenant or audit base; a null list exempts nothing extra.
    /// </summary>
    protected virtual void EntityTypeValidation(ModelBuilder modelBuilder, List<Type>? TypesExclude = null)
    {
        BaseDbContextHelper.ApplyEntityTypeValidation(modelBuilder, this, TypesExclude);
    }

    /// <summary>
    /// The base save is wrapped in a lambda so the helper can stamp entities and detect changes
    /// before it runs; the cancellation token travels inside that lambda.
    /// </summary>
    public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return await BaseDbContextHelper.SaveChangesAsync(this, () => base.SaveChangesAsync(cancellationToken),
            CurrentUserService, TenantId);
    }

    /// <summary>
    /// Synchronous twin of SaveChangesAsync, with the same stamping, change detection and exception
    /// wrapping.
    /// </summary>
    public override int SaveChanges()
    {
        return BaseDbContextHelper.SaveChanges(this, () => base.SaveChanges(), CurrentUserService, TenantId);
    }
}

/// <summary>
/// Stateless logic shared by BaseDbContext; it receives the context as a plain DbContext and
/// reaches TenantId through reflection or expression trees.
/// </summary>
internal static class BaseDbContextHelper
{
    /// <summary>
    /// A save with more than this many tracked entries, so 51 or more, switches off automatic
    /// change detection for the duration of the call.
    /// </summary>
    private const int LargeOperationThreshold = 50;

    /// <summary>
    /// Every entity type must either derive from AuditableTenantEntity, which gets the tenant
    /// filter and index, or pass MustSkipTenantValidation; any other type makes model building
    /// throw.
    /// </summary>
    public static void ApplyEntityTypeValidation(ModelBuilder modelBuilder, DbContext context,
        List<Type>? TypesExclude = null)
    {
        foreach (var entityType in modelBuilder.Model.GetEntityTypes())
        {
            var clrType = entityType.ClrType;
            // Validación AuditableTenantEntity
            if (typeof(AuditableTenantEntity).IsAssignableFrom(clrType))
            {
                ApplyTenantFilterAndIndex(entityType, clrType, context);
                // Tenant types bypass the exemption check below, so they are never rejected.
                continue;
            }

            // Validación Tipo Common
            if (clrType.MustSkipTenantValidation(TypesExclude)) continue;
            // A plain Exception naming the CLR type; it aborts model creation, so the first use of
            // the context fails until the type gets a recognized base or is excluded.
            throw new Exception("La entidad " + entityType.ClrType.Name + " no ha sido marcada como tenant o basica");
        }
    }

    /// <summary>
    /// Example: with 60 tracked entries and auto-detect on, detection is switched off, entities are
    /// stamped, DetectChanges runs once, the save runs, and the finally block switches auto-detect
    /// back on even if the save throws.
    /// </summary>
    public static async Task<int> SaveChangesAsync(DbContext context, Func<Task<int>> baseSaveChanges,
        ICurrentUserService currentUserService, string tenantId)
    {
        try
        {
            // Counts every tracked entry, Unchanged ones included, not just the changed ones.
            var entryCount = context.ChangeTracker.Entries().Count();
            var autoDetectWasEnabled = context.ChangeTracker.AutoDetectChangesEnabled;

            try
            {
                // Optimización 1: Deshabilitar AutoDetectChangesEnabled durante operaciones masivas
                // Esto reduce drásticamente la sobrecarga cuando se guardan datos en masa
                if (entryCount > LargeOperationThreshold)
                    context.ChangeTracker.AutoDetectChangesEnabled = false;

                // Optimización 2: Procesar auditoría en una sola pasada optimizada
                ApplyChangeTracking(context, currentUserService, tenantId);

                // Optimización 3: Detectar cambios UNA SOLA VEZ antes de guardar
                // Si ya desactivamos la detección automática, forzar una sola detección
                if (!context.ChangeTracker.AutoDetectChangesEnabled) context.ChangeTracker.DetectChanges();

                // Reached after one explicit DetectChanges whenever auto-detect is off at this
                // point, including when the caller had already turned it off, because the check
                // reads the current flag rather than the saved one.
                return await baseSaveChanges();
            }
            finally
            {
                // Restaurar configuración original
                context.ChangeTracker.AutoDetectChangesEnabled = autoDetectWasEnabled;
            }
        }
        catch (DbUpdateException ex)
        {
            // The UpdateException thrown here escapes the catch below, because a catch clause does
            // not handle exceptions raised inside a sibling clause.
            var (message, exceptionMessage, validationErrors) = GetExceptionDetails(ex);
            throw new UpdateException(message, exceptionMessage, validationErrors);
        }
        catch (Exception e)
        {
            // Everything else, including stamping errors and cancellation of the async save, is
            // rewrapped as GeneralException with the original exception as its inner exception.
            throw new GeneralException(e.Message, e);
        }
    }

    public static int SaveChanges(DbContext context, Func<int> baseSaveChanges, ICurrentUserService currentUserService,
        string tenantId)
    {
        try
        {
            var entryCount = context.ChangeTracker.Entries().Count();
            var autoDetectWasEnabled = context.ChangeTracker.AutoDetectChangesEnabled;

            try
            {
                // Optimización similar para operaciones sincrónicas
                if (entryCount > LargeOperationThreshold) context.ChangeTracker.AutoDetectChangesEnabled = false;

                ApplyChangeTracking(context, currentUserService, tenantId);

                if (!context.ChangeTracker.AutoDetectChangesEnabled) context.ChangeTracker.DetectChanges();

                return baseSaveChanges();
            }
            finally
            {
                // Restored in finally so that a failed save does not leave auto-detect switched
                // off on the context.
                context.ChangeTracker.AutoDetectChangesEnabled = autoDetectWasEnabled;
            }
        }
        catch (DbUpdateException ex)
        {
            var (message, exceptionMessage, validationErrors) = GetExceptionDetails(ex);
            throw new UpdateException(message, exceptionMessage, validationErrors);
        }
        catch (Exception e)
        {
            throw new GeneralException(e.Message, e);
        }
    }

    /// <summary>
    /// Called during model building, only for AuditableTenantEntity subclasses.
    /// </summary>
    private static void ApplyTenantFilterAndIndex(IMutableEntityType entityType, Type clrType, DbContext context)
    {
        // Obtener TenantId del contexto
        var tenantProperty = context.GetType().GetProperty("TenantId");
        // The filter is added only when the runtime context type exposes a public TenantId
        // property, which BaseDbContext provides; it is registered under the name "Tenant".
        if (tenantProperty != null)
        {
            var filter = CreateTenantFilter(clrType, context);
            entityType.SetQueryFilter("Tenant", filter);
        }

        // Índice en TenantId
        var tenantIdProp = entityType.FindProperty("TenantId");
        // Indexes the TenantId column when the entity maps such a property, since every filtered
        // query compares against it.
        if (tenantIdProp != null)
            entityType.AddIndex(tenantIdProp);
    }

    /// <summary>
    /// Builds x =&gt; x.TenantId == context.TenantId for a CLR type known only at runtime, which a
    /// generic lambda cannot express.
    /// </summary>
    private static LambdaExpression CreateTenantFilter(Type entityType, DbContext context)
    {
        var parameter = Expression.Parameter(entityType, "x");
        var property = Expression.Property(parameter, nameof(IAuditableTenantEntity.TenantId));
        // The right side reads the property from the context object instead of capturing a string,
        // so the filter compares against the context's TenantId rather than a value fixed when the
        // model was built.
        var tenantValue = Expression.Property(Expression.Constant(context), "TenantId");
        var equality = Expression.Equal(property, tenantValue);

        return Expression.Lambda(equality, parameter);
    }

    /// <summary>
    /// Only Added, Modified and Deleted entries are stamped; the list is materialized first, so
    /// setters that change an entry's state from Deleted to Modified do not disturb the iteration.
    /// </summary>
    private static void ApplyChangeTracking(DbContext context, ICurrentUserService currentUserService, string tenantId)
    {
        // Optimización: Usar un único bucle para procesar todas las entidades modificadas
        var changedEntries = context.ChangeTracker.Entries()
            .Where(e => e.State is EntityState.Added or EntityState.Modified or EntityState.Deleted)
            .ToList(); // Convertir a lista para evitar múltiples enumeraciones

        // Procesar entidades por tipo en el mismo bucle
        foreach (var item in changedEntries)
        {
            // The first matching handler wins, so each entity is stamped once. Example: an
            // AuditableEntity subclass that also implements IAuditableTenantEntity goes through
            // SetAuditableEntity, which assigns the tenant itself.
            var entity = item.Entity;

            // Usar un orden específico para mejor rendimiento: primero Concrete, luego interfaces
            if (TryProcessConcreteAuditableEntity(entity, context, currentUserService, tenantId)) continue;

            if (TryProcessAuditableTenantEntity(entity, context, currentUserService, tenantId)) continue;

            if (TryProcessInterfaceAuditableEntity(entity, context, currentUserService, tenantId)) continue;

            // Entities that match none of the four checks are saved without any stamping.
            TryProcessCommonEntity(entity, context, currentUserService, tenantId);
        }
    }

    private static bool TryProcessConcreteAuditableEntity(object entity, DbContext context,
        ICurrentUserService currentUserService, string tenantId)
    {
        if (entity is not AuditableEntity auditable) return false;

        // Gets the tracking entry for the already-tracked instance, typed to the matched base, so
        // the setter can both read and change its state.
        var entry = context.Entry(auditable);

        BbContextHelper.SetAuditableEntity(entry, currentUserService, tenantId);
        return true;
    }

    private static bool TryProcessAuditableTenantEntity(object entity, DbContext context,
        ICurrentUserService currentUserService, string tenantId)
    {
        if (entity is not IAuditableTenantEntity tenantAuditable) return false;

        var entry = context.Entry(tenantAuditable);

        BbContextHelper.SetIAuditableTenantEntity(entry, currentUserService, tenantId);
        return true;
    }

    private static bool TryProcessInterfaceAuditableEntity(object entity, DbContext context,
        ICurrentUserService currentUserService, string tenantId)
    {
        if (entity is not IAuditableEntity iAuditable) return false;

        var entry = context.Entry(iAuditable);

        BbContextHelper.SetIAuditableEntity(entry, currentUserService, tenantId);
        return true;
    }

    private static bool TryProcessCommonEntity(object entity, DbContext context, ICurrentUserService currentUserService,
        string tenantId)
    {
        if (entity is not CommonEntity commonEntity) return false;

        var entry = context.Entry(commonEntity);

        BbContextHelper.SetCommonBase(entry, currentUserService, tenantId);

        return true;
    }

    /// <summary>
    /// Returns a fixed title, the inner exception's message when there is one (otherwise the
    /// exception's own message), and one "TypeName: entry" string per failed entry.
    /// </summary>
    private static (string, string, IReadOnlyList<string>) GetExceptionDetails(DbUpdateException ex)
    {
        return ("Error UpdateException",
            ex.InnerException?.Message ?? ex.Message,
            ex.Entries.Select(e => $"{e.Entity.GetType().Name}: {e}").ToArray());
    }
}
