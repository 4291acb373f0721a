/*
 * Carries the version string passed to the constructor for IApplicationInformation, and its public
 * setter lets it be changed later.
 */
using WelnoNix.Core.Entities.Interfaces.Version;
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.Versions
{
    [ExcludeFromCodeCoverage]
    public class ApplicationInformation : IApplicationInformation
    {
        public string Version { get; set; }

        public ApplicationInformation(string version)
        {
            Version = version;
        }
    }
}
