/*
 * Data holder pairing a role id and display name with the access areas listed under it.
 */
using System.Diagnostics.CodeAnalysis;


namespace WelnoNix.Core.Security.Bases
{
    [ExcludeFromCodeCoverage]
    public class RoleAccessess
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public List<AccessInformation> SubAccesses { get; set; } = new ();
    }
}
