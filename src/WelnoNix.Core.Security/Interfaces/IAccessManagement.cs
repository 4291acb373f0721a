/*
 * Contract to query access descriptions, optionally narrowed by access or sub-access name, and to
 * publish a set of them.
 */
using WelnoNix.Core.Security.Bases;

namespace WelnoNix.Core.Security.Interfaces
{
    public interface IAccessManagement
    {
        IEnumerable<AccessInformation> GetAccessInformation(string? AccessName = null, string? SubAccessName = null);
        ValueTask NotifyAccess(IEnumerable<AccessInformation> AccessInformation);
    }
}
