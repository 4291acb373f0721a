/*
 * Contract that asynchronously associates a user ID with a company ID.
 */
namespace WelnoNix.Core.Entities.Interfaces.CurrentUser;

public interface ITenantChangeService
{
    Task AssociateTenant(string CompanyId, string UserId);
}
