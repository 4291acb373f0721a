/*
 * Publishes one authentication scheme in two independent pipelines: Swashbuckle's SwaggerGen and
 * the ASP.NET Core OpenAPI document generator. Each pipeline calls BuildSecurityScheme inside its
 * own callback and gets a separate instance. An unsupported value therefore throws
 * NotSupportedException only when that callback runs, not when AddAuthenticationUi is called. In
 * both pipelines the scheme's Scheme string is the key, for example Bearer gives "bearer". The
 * requirement with an empty scope list applies the scheme to every operation.
 */
using WelnoNix.Core.OpenApi.Authentications.Enums;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelnoNix.Core.OpenApi.Middlewares;

public static class AuthenticationUiExtensions
{
    public static IServiceCollection AddAuthenticationUi(this IServiceCollection services, AuthenticationSchemeType schemeType)
    {
        // Configure Swagger
        services.AddSwaggerGen(options =>
        {
            var scheme = BuildSecurityScheme(schemeType);
            var schemeId = scheme.Scheme;

            options.AddSecurityDefinition(schemeId, scheme);
            // The requirement is built from the document, so the scheme reference is bound to the
            // document being generated.
            options.AddSecurityRequirement(document => new OpenApiSecurityRequirement
            {
                {
                    new OpenApiSecuritySchemeReference(schemeId, document)
                    {
                        Description = scheme.Description
                    },
                    new List<string>()
                }
            });
        });

        // Configure OpenAPI
        services.AddOpenApi(options =>
        {
            options.AddDocumentTransformer((document, context, cancellationToken) =>
            {
                var scheme = BuildSecurityScheme(schemeType);
                var schemeId = scheme.Scheme;

                // A generated document may have no security scheme map yet. Creating it first lets
                // the indexer assignment below replace any entry with the same key instead of
                // dereferencing null.
                if (document.Components.SecuritySchemes == null)
                {
                    document.Components.SecuritySchemes = new Dictionary<string, IOpenApiSecurityScheme>();
                }
                document.Components.SecuritySchemes[schemeId] = scheme;

                var requirement = new OpenApiSecurityRequirement
                {
                    {
                        new OpenApiSecuritySchemeReference(schemeId, document)
                        {
                            Description = scheme.Description
                        },
                        new List<string>()
                    }
                };

                // Adds one requirement each time the transformer runs on a document; ??= creates
                // the list when the document has none.
                document.Security ??= new List<OpenApiSecurityRequirement>();
                document.Security.Add(requirement);

                return Task.CompletedTask;
            });
        });

        return services;
    }

    private static OpenApiSecurityScheme BuildSecurityScheme(AuthenticationSchemeType type)
    {
        // Any enum value outside the three cases throws, so adding a member to
        // AuthenticationSchemeType needs a matching case here.
        return type switch
        {
            AuthenticationSchemeType.Bearer => new OpenApiSecurityScheme
            {
                Description = "JWT Bearer Token",
                Name = "Authorization",
                In = ParameterLocation.Header,
                Type = SecuritySchemeType.Http,
                Scheme = "bearer",
                BearerFormat = "JWT"
            },

            AuthenticationSchemeType.ApiKey => new OpenApiSecurityScheme
            {
                Description = "API Key Authentication",
                Name = "X-API-KEY",
                In = ParameterLocation.Header,
                Type = SecuritySchemeType.ApiKey,
                Scheme = "ApiKey"
            },

            AuthenticationSchemeType.Basic => new OpenApiSecurityScheme
            {
                Description = "Basic Authentication",
                Name = "Authorization",
                In = ParameterLocation.Header,
                Type = SecuritySchemeType.Http,
                Scheme = "basic"
            },

            _ => throw new NotSupportedException("Authentication scheme not supported")
        };
    }
}
