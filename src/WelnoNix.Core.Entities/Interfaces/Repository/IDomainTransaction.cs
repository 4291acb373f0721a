/*
 * Disposable contract whose synchronous methods begin, commit or roll back transactions.
 */
namespace WelnoNix.Core.Entities.Interfaces.Repository;

public interface IDomainTransaction : IDisposable
{
    void BeginTransaction();
    void CommitTransaction();
    void RollbackTransaction();
}
