/*
 * Identity database context that sends model validation and both save paths through
 * BaseDbContextHelper, passing itself, the current-user service and a tenant id. The tenant id is
 * read from that service and falls back to an empty string when the service or its value is null.
 */
using WelnoNix.Core.Entities.Interfaces.CurrentUser;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace WelnoNix.Core.Contexts.Base;

public class BaseIdentityContexts<TUser, TRole> : IdentityDbContext<TUser, TRole, string>
    where TUser : IdentityUser where TRole : IdentityRole
{
    public BaseIdentityContexts(DbContextOptions options, ICurrentUserService currentUserService) : base(options)
    {
        CurrentUserService = currentUserService;
    }

    public ICurrentUserService CurrentUserService { get; set; }

    /// <summary>
    /// Obtiene el TenantId del usuario actual
    /// </summary>
    public string TenantId => CurrentUserService?.TenantId ?? string.Empty;


    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Validation runs before Identity's own model configuration is applied.
        EntityTypeValidation(modelBuilder);
        base.OnModelCreating(modelBuilder);
    }

    /// <summary>
    /// OnModelCreating passes no exclusion list, so overrides must supply types to skip.
    /// </summary>
    protected virtual void EntityTypeValidation(
       ModelBuilder modelBuilder, List<Type>? TypesExclude = null
   )
    {
        BaseDbContextHelper.ApplyEntityTypeValidation(modelBuilder, this, TypesExclude);
    }

    public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        // The base save is passed as a delegate, so the helper decides when the actual save runs.
        return await BaseDbContextHelper.SaveChangesAsync(this, () => base.SaveChangesAsync(cancellationToken), CurrentUserService, TenantId);
    }

    public override int SaveChanges()
    {
        return BaseDbContextHelper.SaveChanges(this, () => base.SaveChanges(), CurrentUserService, TenantId);
    }

}
