using WelnoNix.Core.Mapper.Interfaces;

namespace WelnoNix.Core.Mapper.Services;

/// <summary>
/// Implementation of the startup profiles service that indicates profiles are loaded.
/// The actual profile registration is handled in the DependencyContainer factory function.
/// </summary>
public class StartupProfilesLoaded : IStartupProfiles
{
}
