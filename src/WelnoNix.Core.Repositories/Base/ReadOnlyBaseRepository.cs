/*
 * Offers read-only queries over one entity set of an injected EF Core context, for subclasses to
 * reuse or override. The GetAsync overloads return an unexecuted IQueryable built from an optional
 * predicate plus the caller's QueryConfigurator settings. The paginated overload also adds
 * pagination filtering, ordering and paging. FindAsync, AnyAsync and CountAsync query the database
 * at once.
 */
using WelnoNix.Core.Entities.Interfaces.Repository;
using WelnoNix.Core.Entities.Interfaces.Repository.Configurators;
using WelnoNix.Core.Entities.Paginations;
using WelnoNix.Core.Repositories.Extensions;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace WelnoNix.Core.Repositories.Base;

public abstract class ReadOnlyBaseRepository<T>
    : IReadOnlyRepository<T>
    where T : class
{
    protected readonly DbContext Context;
    /// <summary>
    /// Set for T, taken once in the constructor; every query here starts from it.
    /// </summary>
    protected readonly DbSet<T> Entity;

    protected ReadOnlyBaseRepository(DbContext context)
    {
        Context = context;
        Entity = context.Set<T>();
    }

    public virtual async Task<IQueryable<T>> GetAsync(
        CancellationToken cancellationToken = default)
    {
        // Nothing runs here; the whole set is returned as a query for callers to compose and
        // execute.
        return await Task.FromResult<IQueryable<T>>(Entity);
    }

    public virtual async Task<IQueryable<T>> GetAsync(
        Action<QueryConfigurator<T>> configure,
        CancellationToken cancellationToken = default)
    {
        QueryConfigurator<T> config = new();
        // A null configure keeps the default configurator.
        configure?.Invoke(config);

        return await Task.FromResult(Entity.ApplyConfiguration(config));
    }

    public virtual async Task<IQueryable<T>> GetAsync(
        Expression<Func<T, bool>> where,
        Action<QueryConfigurator<T>>? configure = null,
        CancellationToken cancellationToken = default)
    {
        QueryConfigurator<T> config = new();
        configure?.Invoke(config);

        return await Task.FromResult(
            Entity.Where(where).ApplyConfiguration(config));
    }

    public virtual async Task<PaginatedList<T>> GetAsync(
        PaginationFromQuery pagination,
        Expression<Func<T, bool>>? where = null,
        Action<QueryConfigurator<T>>? configure = null,
        CancellationToken cancellationToken = default)
    {
        // Order matters: the caller predicate, then the pagination filter and order, then the
        // configurator, then the paged fetch, which is the step that executes the query.
        IQueryable<T> query = Entity;

        if (where is not null)
            query = query.Where(where);

        QueryConfigurator<T> config = new();
        configure?.Invoke(config);

        query = query
            .ApplyFilterIfIsNotNull(pagination)
            .ApplyOrderIfIsNotNull(pagination);

        query = query.ApplyConfiguration(config);

        return await query.PaginatedListAsync(pagination, cancellationToken);
    }

    public virtual async Task<T?> FindAsync(params object[] keyValues)
    {
        // EF Core's FindAsync returns an already tracked entity with these key values without a
        // database trip, or null if none exists.
        return await Context.Set<T>().FindAsync(keyValues);
    }

    public virtual async Task<T?> FindAsync(
        Expression<Func<T, bool>> where,
        Action<QueryConfigurator<T>>? configure = null)
    {
        QueryConfigurator<T> config = new();
        configure?.Invoke(config);

        return await Entity
            .ApplyConfiguration(config)
            .FirstOrDefaultAsync(where);
    }

    public virtual async Task<bool> AnyAsync(
        Expression<Func<T, bool>> where)
    {
        bool result = await Entity.AnyAsync();

        // A null predicate leaves the answer as whether the set has any row at all.
        if (where is not null)
            result = await Entity.AnyAsync(where);

        return result;
    }

    public virtual async Task<int> CountAsync(Expression<Func<T, bool>> where)
    {
        int result = await Entity.CountAsync();

        // Likewise, a null predicate yields the count of the whole set.
        if (where is not null)
            result = await Entity.CountAsync(where);

        return result;
    }
}
