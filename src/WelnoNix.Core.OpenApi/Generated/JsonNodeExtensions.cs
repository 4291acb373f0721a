/*
 * Turns example text into a JSON node: valid JSON parses as is, and other text is retried as a
 * quoted JSON string, so abc becomes the string node "abc". Null input, or a second failed parse,
 * yields null.
 */
using System.Text.Json.Nodes;

namespace Microsoft.AspNetCore.OpenApi.Generated;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.5.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.5.0")]
internal static class JsonNodeExtensions
{
    public static JsonNode? Parse(this string json)
    {
        if (json == null)
        {
            return null;
        }

        try { return JsonNode.Parse(json); }
        catch (System.Text.Json.JsonException)
        {
            try { return JsonNode.Parse($"\"{json.Replace("\"", "\\\"")}\""); }
            catch (System.Text.Json.JsonException) { return null; }
        }
    }
}
