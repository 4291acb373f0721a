/*
 * Builds a catalogue of secured endpoints from the app's routing data sources and can push it to
 * the security service over SignalR. GetAccessInformation groups endpoints whose SecurityAttribute
 * has a ParentEndpoint by that parent. It turns each group into one AccessInformation, named after
 * the handler's class, whose SubAccesses describe the group's routed endpoints that declare an
 * HTTP method. EndpointClassName resolves that class name, and NotifyAccess forwards the result
 * through SignalRFuntions.
 */
using WelnoNix.Core.Security.Attributes;
using WelnoNix.Core.Security.Bases;
using WelnoNix.Core.Security.Interfaces;
using WelnoNix.Core.Security.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Routing.Patterns;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace WelnoNix.Core.Security.Services;

#region <Class> AccessByEndpointManagement

[ExcludeFromCodeCoverage]
public class AccessByEndpointManagement(IEndpointRouteBuilder EndpointRouteBuilder, ApiSubscription ApiSubscription) : IAccessManagement
{
    #region <Methods>

    /// <summary>
    /// Método para obtener informacion de acceso a la aplicacion.
    /// </summary>
    /// <param name="AccessName"></param>
    /// <param name="SubAccessName"></param>
    /// <returns></returns>
    public IEnumerable<AccessInformation> GetAccessInformation(string AccessName = null, string SubAccessName = null)
    {
        // This is the product name from the entry assembly's AssemblyProductAttribute, or null if
        // that attribute is absent. It is stamped on every entry as ParentAccess.
        string parentAccess = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyProductAttribute>()?.Product;
        List<AccessInformation> accessInformation = [];
        // Each data source yields its own endpoint list. A null DataSources gives an empty
        // sequence, so the method returns an empty list.
        IEnumerable<IReadOnlyList<Endpoint>> dataSources = EndpointRouteBuilder.DataSources  ?.AsEnumerable() ?.Select(c => c.Endpoints) ?? Array.Empty<IReadOnlyList<Endpoint>>();

        foreach (IReadOnlyList<Endpoint> endpoints in dataSources)
        {
            // Filtering and grouping run per data source, so endpoints that share a ParentEndpoint
            // across two sources produce two separate entries.
            IReadOnlyList<Endpoint> modifyEndpoint = endpoints;
            //Si el Sub Acceso no es Null, se utiliza para filtrar los endpoints
            if (SubAccessName is not null)
                modifyEndpoint = [.. endpoints.Where(endpoint => endpoint.Metadata.GetMetadata<SecurityAttribute>()?.Name == SubAccessName)];


            // Agrupar por 'ParentEndpoint' si tiene valor, para obtener los ListasAcceos
            var groupedBySecurityAttribute = modifyEndpoint.Where(endpoint => endpoint.Metadata.GetMetadata<SecurityAttribute>()?.ParentEndpoint is not null)
                                                            .GroupBy(endpoint => endpoint.Metadata.GetMetadata<SecurityAttribute>()?.ParentEndpoint)
                                                            .Select(group => new { Security = group.Key, Metadata = group })
                                                            .ToList();

            // Filtrar los grupos por el nombre del acceso
            if (AccessName is not null)
                groupedBySecurityAttribute = groupedBySecurityAttribute.Where(c => EndpointClassName(c.Metadata.FirstOrDefault()) == AccessName).ToList();

            // Iterar a través de cada grupo
            foreach (var groupWithSecurityAttribute in groupedBySecurityAttribute)
            {
                // Obtener el nombre del controlador solo si el grupo tiene elementos
                string controllerName = EndpointClassName(groupWithSecurityAttribute.Metadata.FirstOrDefault());
                // The name is null when the group's first endpoint carries no MethodInfo metadata,
                // and such groups are dropped.
                if (controllerName is not null)
                {
                    // Crear un objeto AccessInformation para el ParentEndpoint
                    AccessInformation access = new()
                    {
                        ParentAccess = parentAccess,
                        Version = groupWithSecurityAttribute.Security?.Version ?? 0.0,
                        Name = controllerName,
                        AreaName = groupWithSecurityAttribute.Security?.AreaName,
                        Summary = groupWithSecurityAttribute.Security?.Summary,
                        MicroserviceId = groupWithSecurityAttribute.Security?.MicroserviceId,
                        DisplayIconClass = groupWithSecurityAttribute.Security?.DisplayIconClass,
                        DisplayName = groupWithSecurityAttribute.Security?.Name,
                        Order = 0
                    };


                    #region <SubAccess>
                    List<SubAccessInformation> SubAccessList = [];

                    foreach (var securityAttributeWithAssociatedEndpoint in groupWithSecurityAttribute.Metadata)
                    {
                        // Obtener el primer método HTTP del endpoint
                        var httpMethods = securityAttributeWithAssociatedEndpoint.Metadata?.GetMetadata<HttpMethodMetadata>()?.HttpMethods.FirstOrDefault();
                        // Endpoints without HttpMethodMetadata are skipped. Only the first listed
                        // method is kept, so a route declared for GET then HEAD records only GET.
                        if (httpMethods is not null)
                        {

                            // Only a RouteEndpoint exposes a RoutePattern, so other endpoint kinds
                            // are ignored.
                            if (securityAttributeWithAssociatedEndpoint is RouteEndpoint routeEndpoint)
                            {
                                // The version comes from each endpoint's own attribute rather than
                                // the group's, and defaults to 0.
                                double Version = securityAttributeWithAssociatedEndpoint.Metadata?.GetMetadata<SecurityAttribute>()?.Version ?? 0d;
                                // For example, the raw route api/v{version:apiVersion}/users with
                                // Version 2 becomes api/v2/users, and EndpointsName then reads
                                // GET/api/v2/users.
                                var routePath = routeEndpoint.RoutePattern.RawText.Replace("{version:apiVersion}", Version.ToString());

                                // AccessId ties each sub-access to the parent entry built above.
                                // NavigationRoute falls back to the class name with spaces turned
                                // into hyphens.
                                SubAccessList.Add(new()
                                {
                                    AccessId = access.Id,
                                    Name = securityAttributeWithAssociatedEndpoint.Metadata?.GetMetadata<SecurityAttribute>()?.Name,
                                    Version = Version,
                                    Summary = securityAttributeWithAssociatedEndpoint.Metadata?.GetMetadata<SecurityAttribute>()?.Summary,
                                    DisplayName = securityAttributeWithAssociatedEndpoint.Metadata?.GetMetadata<SecurityAttribute>()?.Name,
                                    ShowDisplayAction = securityAttributeWithAssociatedEndpoint.Metadata?.GetMetadata<SecurityAttribute>()?.ShowDisplayAction ?? false,
                                    Method = httpMethods,
                                    EndpointsName = httpMethods + "/" + routePath,
                                    Order = 0,
                                    NavigationRoute = securityAttributeWithAssociatedEndpoint.Metadata?.GetMetadata<SecurityAttribute>()?.NavigationRoute ?? controllerName.Replace(" ", "-")
                                });
                            }
                        }
                    };
                    // When no endpoint qualified, SubAccesses is left unassigned rather than set
                    // to an empty list.
                    if (SubAccessList.Count != 0)
                        access.SubAccesses = SubAccessList;
                    #endregion

                    // The parent entry is added even when it has no sub-accesses.
                    accessInformation.Add(access);
                }
            }
        }

        return accessInformation;
    }

    /// <summary>
    /// Nombre de la clase del endpoint: la que declara el manejador (grupo de métodos),
    /// o la que contiene la clase que el compilador genera para una lambda.
    /// </summary>
    private static string EndpointClassName(Endpoint endpoint)
    {
        Type type = endpoint?.Metadata.GetMetadata<MethodInfo>()?.ReflectedType;
        // A lambda handler's ReflectedType is a compiler-generated closure type, so its
        // DeclaringType supplies the enclosing class. A method group keeps its own type. A null
        // endpoint or missing MethodInfo yields null.
        return (type?.IsDefined(typeof(CompilerGeneratedAttribute), false) == true ? type.DeclaringType : type)?.Name;
    }

    /// <summary>
    /// Método para Notificar Accesos al Security
    /// </summary>
    /// <param name="AccessInformation"></param>
    /// <returns></returns>
    public async ValueTask NotifyAccess(IEnumerable<AccessInformation> AccessInformation)
    {
        // Each call opens a fresh hub connection using the injected subscription's URL.
        await Funtions.SignalRFuntions.NotifyAccess(ApiSubscription, AccessInformation);
    }

    #endregion
}
#endregion
