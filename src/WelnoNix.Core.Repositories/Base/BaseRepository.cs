/*
 * Gives one entity type generic data access over a shared Entity Framework Core DbContext. Read
 * methods start from the context's set for T, apply an optional predicate and a QueryConfigurator
 * that callers fill through a delegate, and return the query without running it; only the
 * paginated overload, FindAsync, AnyAsync and CountAsync run a query. Add, update and remove
 * methods only change change-tracker state on the context. Nothing is written until
 * SaveChangesAsync is called, so callers must call it after those methods.
 */
using WelnoNix.Core.Entities.Interfaces.Repository;
using WelnoNix.Core.Entities.Interfaces.Repository.Configurators;
using WelnoNix.Core.Entities.Paginations;
using WelnoNix.Core.Repositories.Extensions;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using static WelnoNix.Core.Entities.Paginations.PaginationQueryExtensions;

namespace WelnoNix.Core.Repositories.Base;
/// <summary>
/// Provides a base repository implementation for working with entities in a database context.
/// </summary>
/// <typeparam name="T">
/// The type of entity managed by the repository.
/// </typeparam>
/// <remarks>
/// This class is intended to be used as a foundation for building repository layers that encapsulate data access logic.
/// It simplifies Entity Framework Core operations such as querying, filtering, and ordering entities.
/// </remarks>
public abstract class BaseRepository<T>(DbContext context) :
    IRepository<T>
    where T : class
{
    protected readonly DbContext Context = context ?? throw new ArgumentNullException(nameof(context));
    /// <summary>
    /// Field initializers run in order, so a null context throws from the line above before
    /// Set&lt;T&gt; is called here.
    /// </summary>
    protected readonly DbSet<T> Entity = context.Set<T>();

    #region Obtener entidades

    /// <summary>
    /// Returns the whole set as a query that has not run, so callers can keep composing it.
    /// </summary>
    public virtual Task<IQueryable<T>> GetAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IQueryable<T>>(Entity);

    public virtual Task<IQueryable<T>> GetAsync(
        Action<QueryConfigurator<T>> configure,
        CancellationToken cancellationToken = default)
    {
        var config = new QueryConfigurator<T>();
        // A null delegate leaves the configurator in its default state.
        configure?.Invoke(config);

        var query = Entity
            .ApplyConfiguration(config);

        return Task.FromResult(query);
    }

    public virtual Task<IQueryable<T>> GetAsync(
        Expression<Func<T, bool>> where,
        Action<QueryConfigurator<T>> configure = null,
        CancellationToken cancellationToken = default)
    {
        var config = new QueryConfigurator<T>();
        configure?.Invoke(config);

        // Queryable.Where throws ArgumentNullException for a null predicate, so this overload
        // needs a non-null where.
        var query = Entity
            .Where(where)
            .ApplyConfiguration(config);

        return Task.FromResult(query);
    }
    #endregion

    public virtual async Task<PaginatedList<T>> GetAsync(
        PaginationFromQuery pagination,
        Expression<Func<T, bool>> where = null,
        Action<QueryConfigurator<T>> configure = null,
        CancellationToken cancellationToken = default)
    {
        var query = Entity.AsQueryable();

        if (where is not null)
            query = query.Where(where);

        // ← apply configuration before pagination
        var config = new QueryConfigurator<T>();
        configure?.Invoke(config);

        // Steps run in this order: caller predicate, pagination filter, pagination ordering,
        // configurator. Paging is applied last, inside PaginatedListAsync.
        query = query
            .ApplyFilterIfIsNotNull(pagination)
            .ApplyOrderIfIsNotNull(pagination)
            .ApplyConfiguration(config);

        // The query runs here, and the result holds only the requested page.
        return await query.PaginatedListAsync(pagination, cancellationToken);
    }

    /// <summary>
    /// EF Core's FindAsync returns an already-tracked entity with matching keys without a database
    /// round trip. It returns null when nothing matches.
    /// </summary>
    public virtual async Task<T> FindAsync(params object[] keyValues)
        => await Context.Set<T>().FindAsync(keyValues);

    public virtual Task<T> FindAsync(
    Expression<Func<T, bool>> where,
    Action<QueryConfigurator<T>> configure = null)
    {
        var config = new QueryConfigurator<T>();
        configure?.Invoke(config);

        // The predicate is applied after the configurator, and the result is null when no row
        // matches.
        return Entity
            .ApplyConfiguration(config)
            .FirstOrDefaultAsync(where);
    }

    /// <summary>
    /// A null predicate means the check covers the whole set. CountAsync below follows the same
    /// rule.
    /// </summary>
    public virtual async Task<bool> AnyAsync(Expression<Func<T, bool>> where)
        => where is null ? await Entity.AnyAsync() : await Entity.AnyAsync(where);

    public virtual async Task<int> CountAsync(Expression<Func<T, bool>> where)
        => where is null ? await Entity.CountAsync() : await Entity.CountAsync(where);

    #region Agregar entidades
    public virtual async Task<T> AddAsync(T entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        // Only marks the entity as Added; the insert happens in SaveChangesAsync.
        var record = await Entity.AddAsync(entity);
        return record.Entity;
    }

    public virtual async Task AddRangeAsync(List<T> entities)
    {
        ArgumentNullException.ThrowIfNull(entities);
        // An empty list adds nothing, and a null list throws.
        if (entities.Count > 0)
            await Entity.AddRangeAsync(entities);
    }
    #endregion

    #region Actualizar entidades

    public virtual Task<bool> UpdateAsync(T entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        // The entry is taken before attaching, so it is the same entry that Attach moves to
        // Unchanged.
        var entry = Context.Entry(entity);

        if (entry.State == EntityState.Detached)
            Entity.Attach(entity);

        // Setting Modified after the attach marks every property as changed, so saving writes all
        // columns. The result is always true.
        entry.State = EntityState.Modified;

        return Task.FromResult(true);
    }

    public virtual Task UpdateRangeAsync(List<T> entities)
    {
        ArgumentNullException.ThrowIfNull(entities);

        if (entities.Count > 0)
        {
            // ToList fixes which entities are detached before any attach changes their states.
            var notAttached = entities.Where(e => Context.Entry(e).State == EntityState.Detached).ToList();

            if (notAttached.Count > 0)
                Entity.AttachRange(notAttached);

            Entity.UpdateRange(entities);
        }

        return Task.CompletedTask;
    }

    #endregion

    #region Eliminar entidades

    public virtual Task<bool> RemoveAsync(T entity)
    {
        ArgumentNullException.ThrowIfNull(entity);

        var entry = Context.Entry(entity);

        if (entry.State == EntityState.Detached)
            Entity.Attach(entity);

        // The row is deleted only when SaveChangesAsync runs, and the result is always true.
        entry.State = EntityState.Deleted;

        return Task.FromResult(true);
    }

    public virtual Task RemoveRangeAsync(List<T> entities)
    {
        ArgumentNullException.ThrowIfNull(entities);

        if (entities.Count > 0)
        {
            var notAttached = entities.Where(e => Context.Entry(e).State == EntityState.Detached).ToList();

            if (notAttached.Count > 0)
                Entity.AttachRange(notAttached);

            Entity.RemoveRange(entities);
        }

        return Task.CompletedTask;
    }
    #endregion

    #region Guardar cambios de la base de datos
    /// <summary>
    /// Commits every pending change tracked by this context, including those from other
    /// repositories that share it.
    /// </summary>
    public virtual async ValueTask SaveChangesAsync()
        => await Context.SaveChangesAsync();
    #endregion

}
