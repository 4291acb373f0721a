using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using System.Text;
using System.Text.Json;

namespace WelnoNix.Core.OpenApi.ValueObject.Settings;

/// <summary>
/// The flags are static, so one Use... call affects every builder in the process. Nothing here sets
/// them back to false.
/// </summary>
public static class WebApplicationSecretsHelper
{
    static bool SetSettingsByEnvironment { get; set; } = false;
    static bool SetSecretsByEnvironment { get; set; } = false;

    /// <summary>
    /// Environment-prefixed lookups apply only when both this and UseSecretsByEnviroment have been
    /// called. Either one alone leaves keys unprefixed.
    /// </summary>
    public static void UseSettingsByEnviroment(this WebApplicationBuilder builder)
    {
        SetSettingsByEnvironment = true;
    }
    public static void UseSecretsByEnviroment(this WebApplicationBuilder builder)
    {
        SetSecretsByEnvironment = true;
    }


    /// <summary>
    /// Outside Production with both flags set, this reads
    /// "{EnvironmentName}:ConnectionStrings:{name}", e.g. "Development:ConnectionStrings:Main". A
    /// null result falls back to "ConnectionStrings:{name}", and null is returned if neither key
    /// exists.
    /// </summary>
    public static string GetConnectionStringName(this WebApplicationBuilder builder, string connectionStringName)
    {
        var connString = SetSettingsByEnvironment && SetSecretsByEnvironment
                ? builder.Environment.IsProduction()
                    ? builder.Configuration?.GetSection("ConnectionStrings")[connectionStringName]
                    : builder.Configuration?.GetSection($"{builder.Environment.EnvironmentName}:ConnectionStrings")[connectionStringName]


                :  // De lo contrario accede a la configuración pura (Secrets ya sobreescribió si existían)
                   builder.Configuration?.GetSection("ConnectionStrings")[connectionStringName];

        // Fallback final en caso de que la cadena no esté en el entorno específico
        connString ??= builder.Configuration?.GetSection("ConnectionStrings")[connectionStringName];
        return connString;
    }



    /// <summary>
    /// Obtiene el nombre de un archivo JSON
    /// </summary>
    public static string GetFileNameJson(this WebApplicationBuilder builder, string fileName, string Extension = ".json")
    {
        // Leading dots are trimmed, so ".json" and "json" both give "settings.json". A null
        // Extension gives "settings." because interpolating null adds nothing.
        var extension = Extension?.TrimStart('.');
        // Outside Production with both flags set, the name takes the secrets form with a colon,
        // e.g. "settings:Development.json".
        return SetSettingsByEnvironment && SetSecretsByEnvironment
            ? builder.Environment.IsProduction()
                ? $"{fileName}.{extension}"
                : $"{fileName}:{builder.Environment.EnvironmentName}.{extension}"
            : $"{fileName}.{extension}";
    }


    /// <summary>
    /// Obtiene el conexto o informacion de la aplicacion desde appsettings.json, appsettings.{enviroment}.json o de secrets
    /// </summary>
    public static void BindSection(this WebApplicationBuilder builder, string key, object instance)
    {
        // Outside Production with both flags set, the key is prefixed, e.g. "Development:Jwt". If
        // that section doesn't exist, the plain key is bound instead.
        var section = SetSettingsByEnvironment && SetSecretsByEnvironment
                ? builder.Environment.IsProduction()
                    ? $"{key}"
                    : $"{builder.Environment.EnvironmentName}:{key}"
                : key;

        section ??= key;

        if (!builder.Configuration.GetSection(section).Exists())
            section = key;

        // Bind sets only the properties whose keys are present, so a missing section leaves
        // instance unchanged.
        builder.Configuration.GetSection(section).Bind(instance);
    }


    /// <summary>
    /// Ayuda a cargar un JSON general, creando uno si no existe.
    /// En Secrets su formato es [nombre-archivo][:nombreEntorno].json
    /// En Configuración estándar [nombre-archivo].[nombreEntorno].json
    /// </summary>
    public static void AddJsonFile(this WebApplicationBuilder builder, string jsonName)
    {
        // 1. Resolvemos la ruta a la que deseamos apuntar, acoplándonos al sistema original
        var filePath = SetSettingsByEnvironment
            ? builder.Environment.IsProduction()
                ? $"{jsonName}.json"
                : $"{jsonName}.{builder.Environment.EnvironmentName}.json"
            : $"{jsonName}.json";

        // 2. Si el archivo retador no existe, lo generamos con configuración base
        if (!System.IO.File.Exists(filePath))
        {
            // The path here depends only on SetSettingsByEnvironment and uses a dot, e.g.
            // "appsettings.Development.json". A missing file is created with just {"AllowedHosts":
            // "*"}, so the required AddJsonFile below has a file to load.
            var options = new JsonWriterOptions { Indented = true };

            using var stream = new MemoryStream();
            // The writer must be disposed, which flushes it, before stream.ToArray() reads the
            // bytes.
            using (var writer = new Utf8JsonWriter(stream, options))
            {
                writer.WriteStartObject();
                writer.WriteString("AllowedHosts", "*");
                writer.WriteEndObject();
            }

            var json = Encoding.UTF8.GetString(stream.ToArray());
            System.IO.File.WriteAllText(filePath, json);
        }

        // 3. Lo inyectamos al orquestador de configuraciones ASP.NET
        builder.Configuration.AddJsonFile(filePath);
    }
}
