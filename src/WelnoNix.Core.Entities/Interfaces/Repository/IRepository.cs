namespace WelnoNix.Core.Entities.Interfaces.Repository;

/// <summary>
/// Repositorio de lectura y escritura abstraído de Entity Framework.
/// </summary>
public interface IRepository<T> : IReadOnlyRepository<T>, IWritableRepository<T> where T : class
{
}
