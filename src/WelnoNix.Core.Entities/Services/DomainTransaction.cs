/*
 * Wraps a TransactionScope that flows across awaits. Commit completes the scope before disposing
 * it, while rollback and Dispose only dispose it, leaving the work uncommitted. Because the field
 * is nulled, a second commit or rollback does nothing.
 */
using WelnoNix.Core.Entities.Interfaces.Repository;
using System.Transactions;

namespace WelnoNix.Core.Entities.Services
{
    public class DomainTransaction : IDomainTransaction
    {
        private TransactionScope? _scope;

        public void BeginTransaction()
        {
            _scope = new TransactionScope(TransactionScopeOption.Required, TransactionScopeAsyncFlowOption.Enabled);
        }

        public void CommitTransaction()
        {
            _scope?.Complete();
            Dispose();
        }

        public void RollbackTransaction()
        {
            Dispose();
        }

        public void Dispose()
        {
            _scope?.Dispose();
            _scope = null;
        }
    }
}
