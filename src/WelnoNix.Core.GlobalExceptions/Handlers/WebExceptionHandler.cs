/*
 * Turns a thrown exception into a Problem response and logs it. The constructor scans one assembly
 * for classes implementing IExceptionHandler<T> and records one handler type per exception type.
 * Handle walks up the exception's class chain to the nearest registered type, creates that handler
 * through reflection and awaits it, or builds a generic 500 Problem when nothing matches. When
 * includeDetails is false, the detail sent to clients becomes a fixed text and the log leaves out
 * the source location. The map is only read after construction, which fits the singleton
 * registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using WelnoNix.Core.GlobalExceptions.Common;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

using Microsoft.Extensions.Logging;

namespace WelnoNix.Core.GlobalExceptions.Handlers;

public class WebExceptionHandler : IWebExceptionHandler
{
  private readonly ILogger<WebExceptionHandler> _logger;

  /// <summary>
  /// Maps each exception type to a handler class. It is filled only in the constructor.
  /// </summary>
  private readonly Dictionary<Type, Type> _exceptionHandlers = new();

  public WebExceptionHandler(Assembly assembly, ILogger<WebExceptionHandler> logger)
  {
    ArgumentNullException.ThrowIfNull(logger);
    _logger = logger;

    // Produces one entry per pair of class and closed IExceptionHandler<T>. A class implementing
    // the interface for two exception types yields two entries.
    var implementations = assembly.GetTypes()
      .SelectMany(type => type.GetInterfaces()
        .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IExceptionHandler<>))
        .Select(i => new { HandlerType = type, ExceptionType = i.GetGenericArguments()[0] })
      );

    foreach (var impl in implementations)
    {
      // TryAdd keeps the first handler found for an exception type and ignores later ones, so
      // which duplicate wins depends on the order GetTypes returns.
      _exceptionHandlers.TryAdd(impl.ExceptionType, impl.HandlerType);
    }
  }

  public async ValueTask<Problem> Handle(Exception ex, bool includeDetails, System.Diagnostics.StackTrace originalTrace)
  {
    var exceptionType = ex.GetType();
    // Climbs base classes until one has a handler or System.Object is reached. For example, when
    // only ArgumentException is registered, an ArgumentNullException resolves to that handler; a
    // handler for Exception itself would catch everything.
    while (exceptionType.BaseType != null && !_exceptionHandlers.ContainsKey(exceptionType))
      exceptionType = exceptionType.BaseType;

    if (_exceptionHandlers.TryGetValue(exceptionType, out var handlerType))
    {
      return await HandleWithCustomHandler(ex, handlerType, includeDetails, originalTrace);
    }

    // No type in the chain has a handler, so a generic 500 Problem is built.
    return HandleUnhandledException(ex, includeDetails, originalTrace);
  }

  /// <summary>
  /// Returns the short class name without its namespace, used in log messages.
  /// </summary>
  private static string GetExceptionType(Exception ex) => ex.GetType().Name;

  private async ValueTask<Problem> HandleWithCustomHandler(Exception ex, Type handlerType, bool includeDetails, System.Diagnostics.StackTrace originalTrace)
  {
    // Creates a new handler instance for each exception, which requires a parameterless
    // constructor. The handlers keep no state between calls.
    var handlerInstance = Activator.CreateInstance(handlerType);
    // Finds the method by name on the handler class. The exception is passed in an object array,
    // and reflection binds it to the concrete exception parameter.
    var method = handlerType.GetMethod("Handle");
    var task = (ValueTask<Problem>)method!.Invoke(handlerInstance, [ex])!;

    var problem = await task;

    // Hides the handler's detail from clients by changing the returned Problem in place; this
    // includes the one held by a TransferProblemDetailsException. For example, a NotFoundException
    // message becomes the fixed contact-administrator text.
    if (!includeDetails)
    {
      problem.Detail = "Consulte al administrador";
    }

    // Logging runs after the Detail override but reads ex.Message, so the original message is
    // still logged.
    LogCustomException(ex, problem, includeDetails, originalTrace);
    return problem;
  }

  private Problem HandleUnhandledException(Exception ex, bool includeDetails, System.Diagnostics.StackTrace originalTrace)
  {
    // With details on, the message goes into the title, and Detail prefers the inner exception's
    // message. For example, outer "A" wrapping inner "B" gives a title ending in A and Detail B.
    var title = includeDetails ? $"Ha ocurrido un error: {ex.Message}" : "Ha ocurrido un error al procesar la respuesta.";
    var response = includeDetails ? (ex.InnerException != null ? ex.InnerException.Message : ex.Message) : "Consulte al administrador.";

    var problem = new Problem()
    {
      Status = StatusCodes.Status500InternalServerError,
      Type = StatusCodes.Status500InternalServerErrorType,
      Title = title,
      Detail = response,
    };

    // The detail reaches the log only when includeDetails is true.
    LogUnhandledException(ex, response, includeDetails, originalTrace);
    return problem;
  }

  private void LogCustomException(Exception ex, Problem problem, bool includeDetails, System.Diagnostics.StackTrace originalTrace)
  {
    var exceptionType = GetExceptionType(ex);

    // Chooses one of four log shapes: with or without InvalidParams, and with or without the
    // origin trace. When InvalidParams exist, they replace the message in the log.
    if (problem.InvalidParams == null)
    {
      if (includeDetails)
      {
        // The IsEnabled check means GetExceptionOrigin runs only when Error logging is on.
        if (_logger?.IsEnabled(LogLevel.Error) == true)
        {
          _logger.LogError("Custom Handler Exception ({ExceptionType}), Message: {Message}, Trace: {Trace}",
              exceptionType, ex.Message, GetExceptionOrigin(originalTrace));
        }
      }
      else
      {
        if (_logger?.IsEnabled(LogLevel.Error) == true)
        {
          _logger.LogError("Custom Handler Exception ({ExceptionType}): Message: {Message}",
              exceptionType, ex.Message);
        }
      }
    }
    else
    {
      var invalidParamsStr = FormatInvalidParams(problem.InvalidParams);

      if (includeDetails)
      {
        if (_logger?.IsEnabled(LogLevel.Error) == true)
        {
          _logger.LogError("Custom Handler Exception ({ExceptionType}), InvalidParams: {InvalidParams}, Trace: {Trace}",
              exceptionType, invalidParamsStr, GetExceptionOrigin(originalTrace));
        }
      }
      else
      {
        if (_logger?.IsEnabled(LogLevel.Error) == true)
        {
          _logger.LogError("Custom Handler Exception ({ExceptionType}), InvalidParams: {InvalidParams}",
              exceptionType, invalidParamsStr);
        }
      }
    }
  }

  /// <summary>
  /// Flattens the map into one line, joining values with "; " and entries with " | ". For example,
  /// {Name: [a, b], Age: [c]} gives "Name: a; b | Age: c", in dictionary enumeration order.
  /// </summary>
  private static string FormatInvalidParams(Dictionary<string, List<string>> invalidParams)
  {
    var formattedParams = new List<string>();

    foreach (var param in invalidParams)
    {
      var key = param.Key;
      var values = param.Value;

      var joinedValues = string.Join("; ", values);
      var formattedParam = $"{key}: {joinedValues}";

      formattedParams.Add(formattedParam);
    }

    return string.Join(" | ", formattedParams);
  }

  private void LogUnhandledException(Exception ex, string detail, bool includeDetails, System.Diagnostics.StackTrace originalTrace)
  {
    var exceptionType = GetExceptionType(ex);

    // This has no IsEnabled guard, so GetExceptionOrigin runs whenever details are on, even if
    // Error logging is off.
    if (includeDetails)
    {
      _logger.LogError("Unhandled Exception ({ExceptionType}), Detail: {Detail}, Message: {Message}, Trace: {Trace}",
          exceptionType, detail, ex.Message, GetExceptionOrigin(originalTrace));
    }
    else
    {
      _logger.LogError("Unhandled Exception ({ExceptionType}): {Message}",
          exceptionType, ex.Message);
    }
  }

  /// <summary>
  /// Returns the frame nearest the throw point whose type lies outside framework-like namespaces,
  /// formatted as a short origin string. The frames come from the trace the middleware captures
  /// with file information.
  /// </summary>
  private static string GetExceptionOrigin(System.Diagnostics.StackTrace trace)
  {
    var frames = trace.GetFrames();
    // An exception with no captured frames gives the fixed no-stack text.
    if (frames == null || frames.Length == 0) return "No stack information available";

    foreach (var frame in frames)
    {
      var method = frame.GetMethod();
      var type = method?.DeclaringType;

      // Skips frames whose method or declaring type is missing.
      if (type == null) continue;

      var ns = type.Namespace;
      // Matching is by prefix only. A null namespace counts as application code and is not
      // skipped.
      if (ns != null &&
          (ns.StartsWith("System") ||
          ns.StartsWith("Microsoft") ||
          ns.StartsWith("Swashbuckle") ||
          ns.StartsWith("Newtonsoft")))
      {
        continue;
      }

      var fileName = frame.GetFileName();
      var lineNumber = frame.GetFileLineNumber();
      var methodName = CleanMethodName(method!);

      if (!string.IsNullOrEmpty(fileName) && lineNumber > 0)
      {
        return $"{type.FullName}.{methodName}:{lineNumber}";
      }
      else if (!string.IsNullOrEmpty(fileName))
      {
        var shortFileName = System.IO.Path.GetFileName(fileName);
        return $"{shortFileName}:{lineNumber}";
      }
      else
      {
        // Every branch returns, so the first qualifying frame ends the search and later frames are
        // never examined.
        return $"{type.FullName}.{methodName}";
      }
    }

    // Reached only when every frame is framework code or has no declaring type.
    return "Origin not found";
  }

  /// <summary>
  /// Limpia el nombre de un método async/transpilado para que sea legible
  /// </summary>
  private static string CleanMethodName(System.Reflection.MethodBase method)
  {
    var methodName = method.Name;

    // An async method appears on the stack as MoveNext of a nested state-machine type, and that
    // type's name holds the method name between angle brackets.
    if (methodName == "MoveNext")
    {
      var declaringType = method.DeclaringType;

      if (declaringType != null)
      {
        var typeName = declaringType.Name;
        // Takes the text between the first '<' and the first '>'. For example, "<SaveAsync>d__3"
        // yields "SaveAsync", while "<>c" yields an empty string and keeps "MoveNext".
        var firstAngle = typeName.IndexOf('<');
        var lastAngle = typeName.IndexOf('>');

        if (firstAngle >= 0 && lastAngle > firstAngle)
        {
          var originalMethodName = typeName.Substring(firstAngle + 1, lastAngle - firstAngle - 1);
          if (!string.IsNullOrWhiteSpace(originalMethodName))
          {
            methodName = originalMethodName;
          }
        }
      }
    }

    return methodName;
  }
}
