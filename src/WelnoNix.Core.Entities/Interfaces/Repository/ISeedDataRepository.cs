/*
 * Adds parametric seeding and a bool-returning migration call to IUnitOfWork.
 */
namespace WelnoNix.Core.Entities.Interfaces.Repository;

public interface ISeedDataRepository : IUnitOfWork
{
    Task SeedParametricDataAsync();
    Task<bool> ApplyMigrationAsync();
}
