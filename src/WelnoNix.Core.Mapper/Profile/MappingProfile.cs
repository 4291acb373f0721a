/*
 * Base class for grouping mapping registrations; subclasses add them in Configure.
 */
using WelnoNix.Core.Mapper.Interfaces;

namespace WelnoNix.Core.Mapper.Profile;

public abstract class MappingProfile
{
    public abstract void Configure(IProfileRegistry registry);
}
