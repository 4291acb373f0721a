using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace WelnoNix.Core.OpenApi.Extensions.MinimalApi.Extensions;

/// <summary>
/// Completes each operation with what the API-versioning explorer knows of it: its deprecation, and its
/// parameters' descriptions, default values and required flags.
/// </summary>
public class SwaggerDefaultValues : IOperationFilter
{
    /// <summary>
    /// Applies the API description's values to the operation.
    /// </summary>
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        var apiDescription = context.ApiDescription;

        // |= keeps a deprecation flag already set by Swashbuckle or another filter.
        operation.Deprecated |= apiDescription.IsDeprecated;

        if (operation.Parameters is null)
            return;

        foreach (var parameter in operation.Parameters.OfType<OpenApiParameter>())
        {
            // Matched by name only. The first description with that name is used.
            var description = apiDescription.ParameterDescriptions.FirstOrDefault(p => p.Name == parameter.Name);
            if (description is null)
                continue;

            // An existing description is never overwritten.
            parameter.Description ??= description.ModelMetadata?.Description;

            // DBNull is how reflection reports a parameter with no default, so it is skipped. An
            // existing schema default is kept.
            if (parameter.Schema is OpenApiSchema schema && schema.Default is null
                && description.DefaultValue is not null and not DBNull && description.ModelMetadata is { } metadata)
            {
                // Serialized as the declared model type, so the default appears in the JSON form
                // of that type.
                schema.Default = JsonNode.Parse(JsonSerializer.Serialize(description.DefaultValue, metadata.ModelType));
            }

            // Can only set Required, never clear it.
            parameter.Required |= description.IsRequired;
        }
    }
}
