/*
 * Attribute carrying security and display metadata for an endpoint or operation. It holds
 * identity, area, summary and version, plus an optional parent attribute.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Security.Attributes
{
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.All)]
    public class SecurityAttribute : Attribute
    {
        public string MicroserviceId { get; init; }
        public string Name { get; init; }
        public string AreaName { get; init; }
        public string DisplayIconClass { get; set; }
        public string Summary { get; init; }
        public double Version { get; init; }
        public bool? ShowDisplayAction { get; set; }
        public string NavigationRoute { get; set; }
        /// <summary>
        /// Links an operation to its group's attribute; WithSecurityOperation copies area, version,
        /// icon and microservice from it.
        /// </summary>
        public SecurityAttribute ParentEndpoint { get; init; }
        public string? GropuName { get; set; }
    }
}
