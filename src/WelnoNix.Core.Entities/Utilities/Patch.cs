/*
 * Builds a list of JSON Patch operations that turn one object into another. Both objects are
 * serialized and reparsed as JObject, then FillPatchForObject compares their property names. Keys
 * present only in the original become "remove", keys present only in the modified object become
 * "add", and shared keys whose values differ become "replace" or a recursive pass. Nested objects
 * are compared key by key under an extended path. Arrays and scalars are replaced whole.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace WelnoNix.Core.Entities.Utilities
{
    public static class Patch
    {
        public static List<PatchOperation> Create(object originalObject, object modifiedObject)
        {
            JsonSerializerSettings options = new()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            // Ignoring reference loops drops cyclic back-references from the output instead of
            // failing serialization.
            var originalJson = JsonConvert.SerializeObject(originalObject, options);
            var modifiedJson = JsonConvert.SerializeObject(modifiedObject, options);

            // Both arguments must serialize to JSON objects, because the recursive comparison
            // works only on JObject property sets.
            var jsonOriginalObject = JsonConvert.DeserializeObject<JObject>(originalJson, options);
            var jsonModifiedObject = JsonConvert.DeserializeObject<JObject>(modifiedJson, options);

            List<PatchOperation> result = [];

            FillPatchForObject(jsonOriginalObject, jsonModifiedObject, result, "/");

            return result;
        }

        private static void FillPatchForObject(JObject orig, JObject mod, List<PatchOperation> operations, string path)
        {
            string[] originalKeys;
            string[] modifyKeys;

            // These audit names are skipped at every nesting level. A change to a nested Id or
            // Modified therefore produces no operation.
            List<string> auditNames = ["Id", "Created", "CreatedBy", "Modified", "ModifiedBy", "Delete", "DeleteBy", "Deleted"];

            originalKeys = [.. orig.Properties().Where(x => !auditNames.Contains(x.Name)).Select(x => x.Name)];
            modifyKeys = [.. mod.Properties().Where(x => !auditNames.Contains(x.Name)).Select(x => x.Name)];

            JsonSerializerSettings options = new()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            // All removes for one level are appended before its adds, and adds come before
            // replaces or nested operations.
            originalKeys.Except(modifyKeys).ToList()
                .ForEach(k =>
                {
                    var property = orig.Property(k);
                    if (property != null)
                    {
                        operations.Add(new PatchOperation() { Op = "remove", Path = path + property.Name });
                    }
                });

            modifyKeys.Except(originalKeys).ToList()
                .ForEach(k =>
                {
                    var property = mod.Property(k);
                    if (property != null)
                    {
                        operations.Add(new PatchOperation() { Op = "add", Path = path + property.Name, Value = property.Value });
                    }
                });

            originalKeys.Intersect(modifyKeys).ToList()
                .ForEach(k =>
                {
                    var origProperty = orig.Property(k);
                    var modProperty = mod.Property(k);

                    if (origProperty == null || modProperty == null)
                    {
                        return;
                    }

                    // A change of token type replaces the whole value. For example, "Name": null
                    // changing to "Name": "x" gives a replace of /Name.
                    if (origProperty.Value.Type != modProperty.Value.Type)
                    {
                        operations.Add(new PatchOperation() { Op = "replace", Path = path + modProperty.Name, Value = modProperty.Value });
                        return;
                    }
                    else if (!(string.Equals(origProperty.Value.ToString(Formatting.None), modProperty.Value.ToString(Formatting.None))))
                    {
                        // Differing objects recurse with the path extended. For example, a changed
                        // Address.City yields replace "/Address/City" rather than replacing all of
                        // Address.
                        if (origProperty.Value.Type == JTokenType.Object)
                        {
                            // The round trip turns the object token into a JObject, which the
                            // recursive call needs as its parameter type.
                            string originalJson = JsonConvert.SerializeObject(origProperty.Value, options);
                            string modifiedJson = JsonConvert.SerializeObject(modProperty.Value, options);
                            var jsonOriginalObject = JsonConvert.DeserializeObject<JObject>(originalJson, options);
                            var jsonModifiedObject = JsonConvert.DeserializeObject<JObject>(modifiedJson, options);
                            FillPatchForObject(jsonOriginalObject, jsonModifiedObject, operations, path + modProperty.Name + "/");
                        }
                        else
                        {
                            operations.Add(new PatchOperation() { Op = "replace", Path = path + modProperty.Name, Value = modProperty.Value });
                        }
                        return;
                    }
                });
        }

    }

    /// <summary>
    /// One JSON Patch entry, serialized with the lowercase member names op, path, value and from.
    /// Create never sets From.
    /// </summary>
    public class PatchOperation
    {
        [JsonProperty("op")]
        public string Op { get; set; } = string.Empty;
        [JsonProperty("path")]
        public string Path { get; set; } = string.Empty;
        [JsonProperty("value")]
        public dynamic? Value { get; set; }
        [JsonProperty("from")]
        public string? From { get; set; }
    }
}
