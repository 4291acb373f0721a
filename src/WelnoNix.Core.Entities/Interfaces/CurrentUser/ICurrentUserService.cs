/*
 * Exposes the calling user's ID, name, roles, tenant, channel and token, plus a setter for the
 * user ID.
 */
namespace WelnoNix.Core.Entities.Interfaces.CurrentUser;

public interface ICurrentUserService
{
    string UserId { get; }
    string UserName { get; }
    string[] Roles { get; }
    string TenantId { get; }
    string UserNotLogged { get; }
    void SetUserId(string newUserId);
    string Channel { get; }
    string Token { get; }
}
