/*
 * Read-only query contract over any reference type T. Callers get either a PaginatedList for one
 * page or an IQueryable they can keep composing, each shaped by an optional filter and a
 * QueryConfigurator callback.
 */
using WelnoNix.Core.Entities.Interfaces.Repository.Configurators;
using WelnoNix.Core.Entities.Paginations;
using System.Linq.Expressions;

namespace WelnoNix.Core.Entities.Interfaces.Repository;

/// <summary>
/// Repositorio de solo lectura abstraído de Entity Framework.
/// Ubicado en Core.Entities (capa de dominio).
/// </summary>
public interface IReadOnlyRepository<T> where T : class
{
    /// <summary>
    /// Of these overloads, only this one takes a PaginationFromQuery and returns a page rather than
    /// an IQueryable; the filter and configurator are both optional.
    /// </summary>
    Task<PaginatedList<T>> GetAsync(PaginationFromQuery pagination,
                                    Expression<Func<T, bool>>? where = null,
                                    Action<QueryConfigurator<T>>? configure = null,
                                    CancellationToken cancellationToken = default);

    Task<IQueryable<T>> GetAsync(CancellationToken cancellationToken = default);
    Task<IQueryable<T>> GetAsync(Action<QueryConfigurator<T>> configure, CancellationToken cancellationToken = default);
    Task<IQueryable<T>> GetAsync(Expression<Func<T, bool>> where,
                                 Action<QueryConfigurator<T>>? configure = null,
                                 CancellationToken cancellationToken = default);
    /// <summary>
    /// keyValues is a params array, so a composite key is passed as several arguments.
    /// </summary>
    Task<T?> FindAsync(params object[] keyValues);
    Task<T?> FindAsync(Expression<Func<T, bool>> where, Action<QueryConfigurator<T>>? configure = null);
    Task<bool> AnyAsync(Expression<Func<T, bool>>? where = null);
    Task<int> CountAsync(Expression<Func<T, bool>>? where = null);
}
