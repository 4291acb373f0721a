/*
 * Describes one access area, its display data and the sub-accesses under it. Its Id is derived
 * from other fields rather than stored.
 */
using WelnoNix.Core.Security.Extensions;
using WelnoNix.Core.Security.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;


namespace WelnoNix.Core.Security.Bases
{
    [ExcludeFromCodeCoverage]
    public class AccessInformation
    {
        /// <summary>
        /// Recomputed on every read, so changing ParentAccess, Version or Name changes the Id.
        /// Version.ToString() formats with the current culture.
        /// </summary>
        public string Id => Calculate.Md5Hash(ParentAccess, Version.ToString(), Name).ToString();
        public string MicroserviceId { get; set; }
        public string ParentAccess { get; set; }
        public string AreaName { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public double Version { get; set; }
        public int? Order { get; set; }
        public string Summary { get; set; }
        public string DisplayIconClass { get; set; }
        public List<SubAccessInformation> SubAccesses { get; set; } = new();
    }
}
