/*
 * Concrete context class that inherits all tenant filtering and save-time auditing from
 * BaseDbContext without changes.
 */
using WelnoNix.Core.Entities.Interfaces.CurrentUser;
using Microsoft.EntityFrameworkCore;

namespace WelnoNix.Core.Contexts.Base;

public class BaseContexts : BaseDbContext
{
    public BaseContexts(DbContextOptions options, ICurrentUserService currentUserService) : base(options,
        currentUserService)
    {
    }
}
