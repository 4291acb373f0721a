/*
 * ASP.NET Core middleware that wraps the rest of the pipeline. Any exception thrown downstream is
 * caught, its stack trace is captured with file information, and the IWebExceptionHandler turns it
 * into a Problem. That Problem is written as application/problem+json with the Problem's status.
 * includeDetails is fixed for each middleware instance at construction.
 */
using System;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

using Microsoft.AspNetCore.Http;

namespace WelnoNix.Core.GlobalExceptions.Handlers;

public class WebExceptionHandlerMiddleware
{
  /// <summary>
  /// Shared serializer settings: indented output, with null properties such as an absent
  /// InvalidParams left out.
  /// </summary>
  static readonly JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions
  {
    WriteIndented = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
  };

  readonly RequestDelegate? _next;
  readonly IWebExceptionHandler _handler;
  bool _includeDetails;

  public WebExceptionHandlerMiddleware(RequestDelegate next, bool includeDetails, IWebExceptionHandler handler)
  {
    this._includeDetails = includeDetails;
    this._next = next ?? throw new ArgumentNullException(nameof(next));
    this._handler = handler ?? throw new ArgumentNullException(nameof(handler));
  }

  public async Task InvokeAsync(HttpContext context)
  {
    try
    {
      await _next!.Invoke(context);
    }
    catch (Exception ex)
    {
      // Captures file and line info, which needs debug symbols, and stores the trace in
      // HttpContext.Items, where HandleExceptionAsync reads it back.
      var stackTrace = new StackTrace(ex, true);
      context.Items["OriginalExceptionStackTrace"] = stackTrace;
      await HandleExceptionAsync(context, ex);
    }
  }

  async Task HandleExceptionAsync(HttpContext context, Exception ex)
  {
    var sourceTrace = context.Items["OriginalExceptionStackTrace"] as StackTrace;

    Problem handler = await _handler.Handle(ex, _includeDetails, sourceTrace!);
    // Once the response has started, its status and headers can no longer change, so the Problem
    // body is appended to whatever was already sent.
    if (!context.Response.HasStarted)
    {
      context.Response.ContentType = "application/problem+json";
      context.Response.StatusCode = handler.Status;
    }

    // For 401 no body is written, only a Bearer WWW-Authenticate header. The check reads the
    // response's current status and not the Problem's.
    if (context.Response.StatusCode != StatusCodes.Status401Unauthorized)
    {
      await JsonSerializer.SerializeAsync(context.Response.Body, handler, _jsonSerializerOptions);
    }
    else
    {
      context.Response.Headers.WWWAuthenticate = "Bearer";
    }
  }
}
