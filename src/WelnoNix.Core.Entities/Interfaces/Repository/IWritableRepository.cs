namespace WelnoNix.Core.Entities.Interfaces.Repository;

/// <summary>
/// Repositorio de escritura abstraído de Entity Framework.
/// Ubicado en Core.Entities (capa de dominio).
/// </summary>
public interface IWritableRepository<T> : IUnitOfWork where T : class
{
    Task<T> AddAsync(T entity);
    Task AddRangeAsync(List<T> entities);
    /// <summary>
    /// Single-entity update and remove return a bool, while the range variants return nothing.
    /// </summary>
    Task<bool> UpdateAsync(T entity);
    Task UpdateRangeAsync(List<T> entities);
    Task<bool> RemoveAsync(T entity);
    Task RemoveRangeAsync(List<T> entities);
}
