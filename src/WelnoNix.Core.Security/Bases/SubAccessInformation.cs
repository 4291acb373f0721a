/*
 * Describes one operation inside an access area, linked to it by AccessId. Its Id is hashed from
 * AccessId, Method and EndpointsName only, so entries sharing those three values get the same Id
 * whatever their other fields.
 */
using WelnoNix.Core.Security.Extensions;
using WelnoNix.Core.Security.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Security.Bases
{
    [ExcludeFromCodeCoverage]
    public class SubAccessInformation
    {
        public string AccessId { get; set; }
        public string Id => Calculate.Md5Hash(AccessId, Method, EndpointsName).ToString();
        public string Name { get; set; }
        public string Method { get; set; }
        public double Version { get; set; }
        public string DisplayName { get; set; }
        public string EndpointsName { get; set; }
        public bool ShowDisplayAction { get; set; }
        public int Order { get; set; }
        public string Summary { get; set; }
        public string NavigationRoute { get; set; }
    }
}
