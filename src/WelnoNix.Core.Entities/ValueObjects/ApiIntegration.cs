/*
 * Configuration shapes for outbound API integrations. ApiIntegrations starts with an empty list,
 * while Endpoints has no initializer and stays null until it is set.
 */
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.ValueObjects
{
    [ExcludeFromCodeCoverage]
    public class ApiIntegration
    {
        public string Name { get; set; }
        public string BaseAddress { get; set; }
        public string UseAuthentication { get; set; }        
        public List<Endpoints> Endpoints { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class ApiIntegrations
    {
        public List<ApiIntegration> APIIntegration { get; set; } = new List<ApiIntegration>();
    }

    [ExcludeFromCodeCoverage]
    public class Endpoints
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
