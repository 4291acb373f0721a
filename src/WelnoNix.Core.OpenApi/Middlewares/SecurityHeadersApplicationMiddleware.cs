/*
 * Adds forwarded-header handling and a fixed set of response security headers to the pipeline,
 * applied in the order registered to every request that reaches them.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.Hosting;

namespace WelnoNix.Core.OpenApi.Middlewares;

public static class SecurityHeadersApplicationMiddleware
{
    public static WebApplication UseSecurityHeadersConfigure(this WebApplication app)
    {
        var forwardedHeaderOptions = new ForwardedHeadersOptions()
        {
            ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto
        };

        // With both lists empty, X-Forwarded-For and X-Forwarded-Proto are applied whatever
        // address sent the request.
        forwardedHeaderOptions.KnownNetworks.Clear();
        forwardedHeaderOptions.KnownProxies.Clear();
        // Registered first, so later middleware and redirects see the forwarded client address and
        // scheme.
        app.UseForwardedHeaders(forwardedHeaderOptions);

        app.UseXContentTypeOptions();

        app.UseReferrerPolicy(opts =>
           opts.NoReferrer());

        app.UseHsts(options => options.MaxAge(days: 365).IncludeSubdomains().Preload());

        // The X-XSS-Protection header is only sent in the Production environment.
        if (app.Environment.IsProduction())
        {
            app.UseXXssProtection(options => options.EnabledWithBlockMode());
        }

        app.UseXfo(options => options.SameOrigin());

        app.UseCsp(opts => opts
            .BlockAllMixedContent()
            .FontSources(s =>
                s.Self())
            .FormActions(s =>
                s.Self())
            .FrameAncestors(s =>
                s.Self())
            .UpgradeInsecureRequests(443));

        app.Use(async (context, next) =>
        {
            // Appends the header on every response passing through here; each empty list disables
            // that browser feature for all origins.
            context.Response.Headers.Append("Permissions-Policy", "accelerometer=(), camera=(), geolocation=(), gyroscope=(), magnetometer=(), microphone=(), payment=(), usb=()");
            context.Response.Headers.Remove("X-Powered-By");
            context.Response.Headers.Remove("x-powered-by");

            await next();
        });

        return app;
    }
}
