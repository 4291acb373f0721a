// Stand-in for the company's security API: the access catalogue that services notify, kept in memory.
using System.Collections.Concurrent;
using System.Text.Json;

namespace WelnoNix.Core.Stubs.SecurityApi;

public record SubAccess(string Id, string Name);

public record Access(string Id, string Name, List<SubAccess>? SubAccesses);

public class AccessCatalogue(IConfiguration configuration)
{
    readonly ConcurrentDictionary<string, SubAccess> subAccesses = new();

    public void Keep(string json)
    {
        var accesses = JsonSerializer.Deserialize<List<Access>>(json, JsonSerializerOptions.Web) ?? [];
        foreach (var subAccess in accesses.SelectMany(a => a.SubAccesses ?? []))
            subAccesses[subAccess.Id] = subAccess;
    }

    public bool IsGranted(IEnumerable<string> roles, string subAccessId)
    {
        if (!subAccesses.TryGetValue(subAccessId, out var subAccess))
            return false;

        return roles.Any(role => configuration.GetSection($"Grants:{role}").Get<string[]>()?.Contains(subAccess.Name) == true);
    }
}
