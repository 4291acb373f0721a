/*
 * Queues inserts, updates and deletes for one entity type on an EF Core context and commits them
 * through SaveChangesAsync. Each writer only changes tracking state, so nothing reaches the
 * database until SaveChangesAsync runs. That call saves every pending change the shared context
 * tracks, not only this type's.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using WelnoNix.Core.Entities.Interfaces.Repository;

namespace WelnoNix.Core.Repositories.Base;

public abstract class WritableBaseRepository<T>
    : IWritableRepository<T>, IUnitOfWork
    where T : class
{
    protected readonly DbContext Context;
    protected readonly DbSet<T> Entity;

    protected WritableBaseRepository(DbContext context)
    {
        Context = context;
        Entity = context.Set<T>();
    }

    // ========== Writer ==========//
    public virtual async Task<T> AddAsync(T entity)
    {
        ArgumentNullException.ThrowIfNull(entity, nameof(entity));

        var entry = await Entity.AddAsync(entity);
        return entry.Entity;
    }

    public virtual async Task AddRangeAsync(List<T> entities)
    {
        ArgumentNullException.ThrowIfNull(entities, nameof(entities));

        // An empty list is a no-op; a null one has already thrown above.
        if (entities is not null && entities.Count > 0)
            await Entity.AddRangeAsync(entities);
    }

    public virtual Task<bool> UpdateAsync(T entity)
    {
        ArgumentNullException.ThrowIfNull(entity, nameof(entity));

        EntityEntry<T> entry = Context.Entry(entity);

        // A detached entity is attached first so the context tracks it before its state is set.
        if (entry.State == EntityState.Detached)
            Entity.Attach(entity);

        // Modified marks every property, so saving writes all columns, not only the ones that
        // changed.
        entry.State = EntityState.Modified;

        return Task.FromResult(true);
    }

    public virtual Task UpdateRangeAsync(List<T> entities)
    {
        ArgumentNullException.ThrowIfNull(entities, nameof(entities));

        if (entities is not null && entities.Count > 0)
        {
            // Only entities the context does not track yet are attached; UpdateRange then marks
            // the whole list Modified.
            var detachedEntities = entities
                .Where(e => Context.Entry(e).State == EntityState.Detached)
                .ToList();

            if (detachedEntities.Count > 0)
                Entity.AttachRange(detachedEntities);

            Entity.UpdateRange(entities);
        }

        return Task.CompletedTask;
    }

    public virtual Task<bool> RemoveAsync(T entity)
    {
        ArgumentNullException.ThrowIfNull(entity, nameof(entity));

        EntityEntry<T> entry = Context.Entry(entity);

        if (entry.State == EntityState.Detached)
            Entity.Attach(entity);

        // Deleted makes the next SaveChangesAsync issue a delete for this entity's key.
        entry.State = EntityState.Deleted;

        return Task.FromResult(true);
    }

    public virtual Task RemoveRangeAsync(List<T> entities)
    {
        ArgumentNullException.ThrowIfNull(entities, nameof(entities));

        if (entities is not null && entities.Count > 0)
        {
            var detachedEntities = entities
                .Where(e => Context.Entry(e).State == EntityState.Detached)
                .ToList();

            if (detachedEntities.Count > 0)
                Entity.AttachRange(detachedEntities);

            // Marks every entity in the list Deleted, after the untracked ones were attached
            // above.
            Entity.RemoveRange(entities);
        }

        return Task.CompletedTask;
    }

    public virtual async ValueTask SaveChangesAsync()
    {
        // Commits all pending changes tracked by the context in one call.
        await Context.SaveChangesAsync();
    }
}
