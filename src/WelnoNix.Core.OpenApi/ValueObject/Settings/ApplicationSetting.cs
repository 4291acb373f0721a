/*
 * Plain holder of three optional strings: id, tenant id and stage id.
 */
namespace WelnoNix.Core.OpenApi.ValueObject.Settings
{
    public class ApplicationSetting
    {
        public string? Id { get; set; }
        public string? TenantId { get; set; }
        public string? StageId { get; set; }

    }
}
