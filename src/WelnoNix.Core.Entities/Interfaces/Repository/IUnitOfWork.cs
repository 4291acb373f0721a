/*
 * Single ValueTask save method inherited by IWritableRepository and ISeedDataRepository.
 */
namespace WelnoNix.Core.Entities.Interfaces.Repository;

public interface IUnitOfWork
{
    ValueTask SaveChangesAsync();
}
