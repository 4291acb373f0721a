namespace WelnoNix.Core.Mapper.Interfaces;

/// <summary>
/// Marker service: resolving it loads the mapping profiles of the scanned assemblies.
/// </summary>
public interface IStartupProfiles
{
}
