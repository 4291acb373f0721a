using System.Text;
using Asp.Versioning;
using Asp.Versioning.ApiExplorer;
using WelnoNix.Core.OpenApi.ValueObject.Options;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace WelnoNix.Core.OpenApi.Extensions.MinimalApi.Extensions;

/// <summary>
/// Configures <see cref="SwaggerGenOptions"/> for Swagger documentation with multiple API versions.
/// </summary>
public class ConfigureSwaggerOptions : IConfigureOptions<SwaggerGenOptions>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigureSwaggerOptions"/> class.
    /// </summary>
    /// <param name="provider">The <see cref="IApiVersionDescriptionProvider"/> used to retrieve API version descriptions.</param>
    /// <param name="swaggerDocOptions">The <see cref="SwaggerDocOptions"/> containing documentation metadata.</param>
    public ConfigureSwaggerOptions(IApiVersionDescriptionProvider provider, SwaggerDocOptions swaggerDocOptions)
    {
        // SwaggerDocOptions is static, so each construction overwrites it for every instance, and
        // the static helpers below read it.
        Provider = provider;
        SwaggerDocOptions = swaggerDocOptions;
    }
    /// <summary>
    /// Gets or sets the <see cref="SwaggerDocOptions"/> containing documentation metadata for the Swagger generation.
    /// </summary>
    public static SwaggerDocOptions? SwaggerDocOptions { get; set; }
    /// <summary>
    /// Gets the <see cref="IApiVersionDescriptionProvider"/> used to retrieve API version descriptions.
    /// </summary>
    readonly IApiVersionDescriptionProvider Provider;
    /// <summary>
    /// Configures Swagger generation options using the provided <see cref="IApiVersionDescriptionProvider"/>.
    /// </summary>
    /// <param name="options">The <see cref="SwaggerGenOptions"/> to configure.</param>
    public void Configure(SwaggerGenOptions options)
    {
        // One Swagger document per API version group. A null group name becomes the empty document
        // name.
        foreach(ApiVersionDescription description in Provider.ApiVersionDescriptions)
            options.SwaggerDoc(description.GroupName ?? "", CreateInfoForApiVersion(description));
    }
    /// <summary>
    /// Creates an <see cref="OpenApiInfo"/> object for a specific API version description, including
    /// contact information, version, title, and detailed documentation.
    /// </summary>
    /// <param name="description">The <see cref="ApiVersionDescription"/> containing the API version information.</param>
    /// <returns>An <see cref="OpenApiInfo"/> object populated with version, title, contact, and detailed documentation information.</returns>
    private static OpenApiInfo CreateInfoForApiVersion(ApiVersionDescription description)
    {
        // Fallback used when options were never assigned, so GetContact's null-forgiving access is
        // not reached.
        if(SwaggerDocOptions == null)
        {
            return new OpenApiInfo
            {
                Version = description.ApiVersion.ToString(),
                Title = "API Documentation",
                Description = "No description provided."
            };
        }

        // The builder starts from the configured description. The Description set on result is
        // replaced at the end by the builder's text.
        StringBuilder text = new(SwaggerDocOptions.Description);
        OpenApiInfo? result = new()
        {
            Version = description.ApiVersion.ToString(),
            Title = SwaggerDocOptions.Title,
            Description = SwaggerDocOptions.Description,
            Contact = GetContact()
        };

        // Appended in this order: deprecation, sunset date, links. For example, "Orders API This
        // API version has been deprecated. The API will be sunset on 1/31/2030." followed by the
        // link lines.
        AddDeprecated(description, text);

        if(description.SunsetPolicy is { } policy)
        {
            AddDate(text, policy);
            AddHasLinks(text, policy);
        }

        result.Description = text.ToString();
        return result;
    }
    /// <summary>
    /// Retrieves contact information for the API.
    /// </summary>
    /// <returns>An <see cref="OpenApiContact"/> object containing contact details such as name, email, and URL.</returns>
    private static OpenApiContact GetContact() => SwaggerDocOptions!.Contact is null ? new OpenApiContact() : new OpenApiContact
    {
        Name = SwaggerDocOptions!.Contact.Name,
        Email = SwaggerDocOptions.Contact.Email,
        Url = SwaggerDocOptions.Contact.Url
    };
    /// <summary>
    /// Appends information about any additional links provided by the specified sunset policy to a text builder.
    /// </summary>
    /// <param name="text">The <see cref="StringBuilder"/> to which the link information will be appended.</param>
    /// <param name="policy">The <see cref="SunsetPolicy"/> containing the links to be processed and appended.</param>
    private static void AddHasLinks(StringBuilder text, SunsetPolicy policy)
    {
        // One blank line separates the sunset text from the links. Each link then adds its own
        // line break.
        if(policy.HasLinks)
        {
            _ = text.AppendLine();
            policy.Links.ToList().ForEach(link =>
            {
                AddType(text, link);
            });
        }
    }
    /// <summary>
    /// Appends the type of the specified link to the given <see cref="StringBuilder"/>.
    /// </summary>
    /// <param name="text">The <see cref="StringBuilder"/> to append the type information to.</param>
    /// <param name="link">The <see cref="LinkHeaderValue"/> whose type is to be appended.</param>
    private static void AddType(StringBuilder text, LinkHeaderValue link)
    {
        // Only text/html links are written. Links of any other type are dropped silently.
        if(link.Type == "text/html")
        {
            _ = text.AppendLine();
            AddTitle(text, link);
            _ = text.Append(link.LinkTarget.OriginalString);
        }
    }
    /// <summary>
    /// Appends the title of the specified link to the given <see cref="StringBuilder"/>.
    /// </summary>
    /// <param name="text">The <see cref="StringBuilder"/> to append the title information to.</param>
    /// <param name="link">The <see cref="LinkHeaderValue"/> whose title is to be appended.</param>
    private static void AddTitle(StringBuilder text, LinkHeaderValue link)
    {
        // Produces "Title: target" when a title exists, otherwise the bare target.
        if(link.Title.HasValue)
        {
            text.Append(link.Title.Value).Append(": ");
        }
    }
    /// <summary>
    /// Appends formatted date information to the provided <see cref="StringBuilder"/> object.
    /// </summary>
    /// <param name="text">The <see cref="StringBuilder"/> object to which the formatted date string will be appended.</param>
    /// <param name="policy">The <see cref="SunsetPolicy"/> containing the date information to be added.</param>
    private static void AddDate(StringBuilder text, SunsetPolicy policy)
    {
        if(policy.Date is { } date)
        {
            // ToShortDateString follows the current culture, so the date format depends on the
            // server.
            text.Append(" The API will be sunset on ").Append(date.Date.ToShortDateString()).Append('.');
        }
    }
    /// <summary>
    /// Appends a deprecation notice to the specified text builder if the API version is deprecated.
    /// </summary>
    /// <param name="description">The <see cref="ApiVersionDescription"/> containing information about the API version, including deprecation status.</param>
    /// <param name="text">The <see cref="StringBuilder"/> to which the deprecation message will be appended if the API version is deprecated.</param>
    private static void AddDeprecated(ApiVersionDescription description, StringBuilder text)
    {
        if(description.IsDeprecated)
        {
            text.Append(" This API version has been deprecated.");
        }
    }
}
