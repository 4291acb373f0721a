/*
 * Plain holder of build metadata: service, build id, commit, version and timestamp.
 */
namespace WelnoNix.Core.OpenApi.ValueObject.Settings;

public class ApplicationVersion
{
    public string? Service { get; set; }
    public string? BuildId { get; set; }
    public DateTime Timestamp { get; set; }
    public string? Commit { get; set; }
    public string? Version { get; set; }
}
