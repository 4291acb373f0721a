/*
 * Replaces two AddOpenApi call sites with versions that register the OpenAPI document named "v1"
 * and attach the schema and operation transformers that copy XML documentation into it. Each
 * InterceptsLocation attribute holds an opaque location key that redirects one marked call to the
 * method below it. The local InterceptsLocationAttribute declaration supplies that attribute type,
 * and more than one can be placed on a method.
 */
namespace Microsoft.AspNetCore.OpenApi.Generated
{
#pragma warning disable
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.5.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.5.0")]
    file static class OpenApiServiceExtensions
    {
        [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, @"Q8uW1DBwVihP4aQk2OVDfTsGAABBdXRoZW50aWNhdGlvblVpRXh0ZW5zaW9ucy5jcw==")]
        public static global::Microsoft.Extensions.DependencyInjection.IServiceCollection AddOpenApi(this global::Microsoft.Extensions.DependencyInjection.IServiceCollection services, global::System.Action<OpenApiOptions> configureOptions)
            => global::Microsoft.Extensions.DependencyInjection.OpenApiServiceCollectionExtensions.AddOpenApi(services, "v1", options =>
            {
                options.AddSchemaTransformer(new SchemaDocumentationTransformer());
                options.AddOperationTransformer(new OperationDocumentationTransformer());
                // The caller's delegate runs after both transformers are registered, so any
                // transformers it adds come after these two in the options.
                configureOptions(options);
            });

        /// <summary>
        /// Variant for calls without a configuration delegate: the same document name and the same
        /// two transformers, and nothing else.
        /// </summary>
        [global::System.Runtime.CompilerServices.InterceptsLocationAttribute(1, @"0duitSltTCrMI3J5VifPXJ8GAABPcHRpb25zU2VydmljZXNNaW5pbWFsQXBpTWlkZGxld2FyZS5jcw==")]
        public static global::Microsoft.Extensions.DependencyInjection.IServiceCollection AddOpenApi(this global::Microsoft.Extensions.DependencyInjection.IServiceCollection services)
            => global::Microsoft.Extensions.DependencyInjection.OpenApiServiceCollectionExtensions.AddOpenApi(services, "v1", options =>
            {
                options.AddSchemaTransformer(new SchemaDocumentationTransformer());
                options.AddOperationTransformer(new OperationDocumentationTransformer());
            });
    }
}
#pragma warning restore
namespace System.Runtime.CompilerServices
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.5.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.5.0")]
    [global::System.AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    file sealed class InterceptsLocationAttribute : Attribute
    {
        /// <summary>
        /// The arguments matter only as attribute data, so the constructor stores nothing.
        /// </summary>
        public InterceptsLocationAttribute(int version, string data)
        {
        }
    }
}
