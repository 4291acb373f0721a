/*
 * Copies XML documentation comments into the OpenAPI document. Both transformers build a
 * documentation id for a type, property or method, normalize it and look it up in
 * DocumentationCache; a miss leaves the target unchanged. The schema transformer fills
 * descriptions and examples for types and properties. The operation transformer fills the summary,
 * description, parameter, request body and response text, then a second pass documents parameters
 * bound from properties of a container type. Example strings go through the Parse extension, so
 * non-JSON text becomes a JSON string.
 */
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.OpenApi;
using System.Reflection;
using System.Text.Json.Nodes;

namespace Microsoft.AspNetCore.OpenApi.Generated;
#pragma warning disable
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.5.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.5.0")]
internal class SchemaDocumentationTransformer : IOpenApiSchemaTransformer
{
    public Task TransformAsync(OpenApiSchema schema, OpenApiSchemaTransformerContext context, System.Threading.CancellationToken cancellationToken)
    {
        // Type-level docs come first: on a hit the summary always replaces the description, even
        // when it is null, and only the first example is used.
        if (DocumentationCache.Cache.TryGetValue(
            DocumentationIdHelper.NormalizeDocId(DocumentationIdHelper.CreateDocumentationId(context.JsonTypeInfo.Type)),
            out var docComment))
        {
            schema.Description = docComment.Summary;
            if (docComment.Examples?.FirstOrDefault() is { } exampleText1)
            {
                schema.Example = exampleText1.Parse();
            }
        }

        var jsonPropertyInfo = context.JsonPropertyInfo;
        // Only properties backed by a PropertyInfo get member docs; a null property context or
        // another kind of attribute provider skips this block.
        var propInfo = jsonPropertyInfo?.AttributeProvider as PropertyInfo;
        if (propInfo is not null && DocumentationCache.Cache.TryGetValue(
            DocumentationIdHelper.NormalizeDocId(DocumentationIdHelper.CreateDocumentationId(propInfo)),
            out var propComment))
        {
            // Joins summary and value with a newline when both are present, otherwise uses
            // whichever is non-empty; summary "Id" and value "Key" give "Id\nKey".
            var fullDescription = propComment.Summary;
            if (!string.IsNullOrEmpty(fullDescription) && !string.IsNullOrEmpty(propComment.Value))
            {
                fullDescription += $"\n{propComment.Value}";
            }
            else if (string.IsNullOrEmpty(fullDescription))
            {
                fullDescription = propComment.Value;
            }

            // Without a non-empty x-schema-id entry, the property text goes onto the schema itself
            // and replaces the type summary set above. Otherwise it is stored as x-ref-description
            // and x-ref-example metadata, and the schema's own description is left alone.
            if (schema.Metadata is null ||
                !schema.Metadata.TryGetValue("x-schema-id", out var id)
                || string.IsNullOrEmpty(id as string))
            {
                schema.Description = fullDescription;
                if (propComment.Examples?.FirstOrDefault() is { } exampleText3)
                {
                    schema.Example = exampleText3.Parse();
                }
            }
            else
            {
                // Empty property text is not stored, so any x-ref-description already there stays.
                if (!string.IsNullOrEmpty(fullDescription))
                {
                    schema.Metadata["x-ref-description"] = fullDescription;
                }

                if (propComment.Examples?.FirstOrDefault() is { } exampleText4)
                {
                    schema.Metadata["x-ref-example"] = exampleText4.Parse();
                }
            }
        }
        return Task.CompletedTask;
    }
}

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.5.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.5.0")]
internal class OperationDocumentationTransformer : IOpenApiOperationTransformer
{
    public Task TransformAsync(OpenApiOperation operation, OpenApiOperationTransformerContext context, System.Threading.CancellationToken cancellationToken)
    {
        MethodInfo? methodInfo;
        // Controller actions expose their method directly. Other endpoints need exactly one
        // MethodInfo in their metadata, because SingleOrDefault throws when there are several.
        if (context.Description.ActionDescriptor is ControllerActionDescriptor controllerAction)
        {
            methodInfo = controllerAction.MethodInfo;
        }
        else
        {
            methodInfo = context.Description.ActionDescriptor.EndpointMetadata
                .OfType<MethodInfo>()
                .SingleOrDefault();
        }

        // Without a method there is no id to look up, so the operation is returned untouched and
        // the property pass below is skipped as well.
        if (methodInfo == null)
        {
            return Task.CompletedTask;
        }

        if (DocumentationCache.Cache.TryGetValue(
            DocumentationIdHelper.NormalizeDocId(DocumentationIdHelper.CreateDocumentationId(methodInfo)),
            out var methodComment))
        {
            // Each field is copied only when it is present, so missing docs keep the values
            // already set.
            if (methodComment.Summary is { } summary) operation.Summary = summary;
            if (methodComment.Description is { } description) operation.Description = description;
            // Remarks are assigned after the description, so when both exist the remarks win.
            if (methodComment.Remarks is { } remarks) operation.Description = remarks;

            if (methodComment.Parameters is { Count: > 0 })
            {
                foreach (var parameterComment in methodComment.Parameters)
                {
                    _ = methodInfo.GetParameters().SingleOrDefault(info => info.Name == parameterComment.Name);

                    // Parameter docs go to the operation parameter with the same name. When there
                    // is none, they become the request body description and the example on every
                    // content type.
                    if (operation.Parameters?.SingleOrDefault(parameter => parameter.Name == parameterComment.Name) is { } parameter)
                    {
                        // Unwrapping reaches the concrete parameter behind a reference, so the
                        // text is written on the reference's target object.
                        var parameterDescription = UnwrapOpenApiParameter(parameter);
                        parameterDescription.Description = parameterComment.Description;
                        if (parameterComment.Example is { } exampleText)
                        {
                            parameterDescription.Example = exampleText.Parse();
                        }

                        // Copied even when false, so it overwrites any earlier deprecated flag.
                        parameterDescription.Deprecated = parameterComment.Deprecated;
                    }
                    else
                    {
                        if (operation.RequestBody is { } requestBody)
                        {
                            requestBody.Description = parameterComment.Description;
                            if (parameterComment.Example is { } exampleText)
                            {
                                foreach (var content in requestBody.Content?.Values ?? [])
                                {
                                    content.Example = exampleText.Parse();
                                }
                            }
                        }
                    }
                }
            }

            if (methodComment.Returns is { } returns)
            {
                // The returns text is used only when the operation has exactly one response, since
                // it cannot be matched to a status code otherwise.
                if (operation.Responses is { Count: 1 })
                {
                    _ = operation.Responses.First().Value.Description = returns;
                }
            }

            if (methodComment.Responses is { Count: > 0 } && operation.Responses is { Count: > 0 })
            {
                foreach (var response in operation.Responses)
                {
                    // Matched by status code key. Documented codes that the operation lacks are
                    // ignored, and responses without docs keep their text.
                    if (methodComment.Responses.SingleOrDefault(xmlResponse => xmlResponse.Code == response.Key) is { } matchingResponse)
                    {
                        response.Value.Description = matchingResponse.Description;
                    }
                }
            }
        }

        // Runs whenever a method was found, even if it had no docs. Parameters bound from a
        // property of a container type are documented from that property's comment.
        foreach (var argumentContext in context.Description.ParameterDescriptions)
        {
            if (argumentContext.ModelMetadata is
                {
                    MetadataKind: Microsoft.AspNetCore.Mvc.ModelBinding.Metadata.ModelMetadataKind.Property,
                    ContainerType: { } recordType,
                    PropertyName: { } propertyName
                })
            {
                var parameterDocId = DocumentationIdHelper.CreateDocumentationId(recordType, propertyName);
                if (DocumentationCache.Cache.TryGetValue(DocumentationIdHelper.NormalizeDocId(parameterDocId), out var parameterComment))
                {
                    // Matched by the model metadata name; with no match, the text goes to the
                    // request body instead.
                    var matchingParameter = operation.Parameters?.SingleOrDefault(p => p.Name == argumentContext.ModelMetadata.Name);

                    var fullDescription = parameterComment.Summary;
                    if (!string.IsNullOrEmpty(fullDescription) && !string.IsNullOrEmpty(parameterComment.Value))
                    {
                        fullDescription += $"\n{parameterComment.Value}";
                    }
                    else if (string.IsNullOrEmpty(fullDescription))
                    {
                        fullDescription = parameterComment.Value;
                    }

                    if (matchingParameter is null)
                    {
                        if (operation.RequestBody is not null)
                        {
                            operation.RequestBody.Description = fullDescription;
                            if (parameterComment.Examples?.FirstOrDefault() is { } exampleText)
                            {
                                // Parsed once, and the same node is assigned to every content
                                // type.
                                var jsonNodeExample = exampleText.Parse();
                                if (operation.RequestBody.Content?.Values is { } _contents)
                                {
                                    foreach (var item in _contents)
                                    {
                                        item.Example = jsonNodeExample;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        var parameterDescription = UnwrapOpenApiParameter(matchingParameter);
                        if (parameterDescription is not null)
                        {
                            parameterDescription.Description = fullDescription;
                            if (parameterComment.Examples?.FirstOrDefault() is { } exampleText)
                            {
                                parameterDescription.Example = exampleText.Parse();
                            }
                        }
                    }
                }
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns the concrete parameter, either directly or through a reference's target. A reference
    /// without a concrete target, or any other implementation, throws InvalidOperationException.
    /// </summary>
    private static OpenApiParameter UnwrapOpenApiParameter(IOpenApiParameter sourceParameter) => sourceParameter switch
    {
        OpenApiParameterReference openApiParameterReference
            when openApiParameterReference.Target is OpenApiParameter concreteParameter => concreteParameter,

        OpenApiParameterReference openApiParameterReference
            => throw new InvalidOperationException("The input schema must be an OpenApiParameter or OpenApiParameterReference."),

        OpenApiParameter openApiParameter => openApiParameter,

        _ => throw new InvalidOperationException("The input schema must be an OpenApiParameter or OpenApiParameterReference.")
    };
}
