/*
 * Holds the tenant, stage and microservice identifiers as plain strings, with no defaults or
 * validation.
 */
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.ValueObjects
{
    [ExcludeFromCodeCoverage]
    public class MicroserviceConfig
    {
        public string TenantId { get; set; }
        public string StageId { get; set; }
        public string MicroserviceId { get; set; }
        
    }
}
