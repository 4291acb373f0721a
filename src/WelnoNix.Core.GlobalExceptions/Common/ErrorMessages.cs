/*
 * Shared constants that the exception handlers copy into Problem responses: HTTP status numbers,
 * each paired with a problem type reference string, plus Spanish titles and details. The handlers
 * read them through the type names, so nothing here holds state or needs an instance.
 */
using WelnoNix.Core.Entities.Exceptions.ValueObjects;

using Microsoft.AspNetCore.Http;

namespace WelnoNix.Core.GlobalExceptions.Common;

/// <summary>
/// Each status number sits next to its matching Type constant, and handlers always set the two
/// together, so adding a code means adding both entries to keep Status and Type consistent.
/// </summary>
public class StatusCodes
{
  public const int Status400BadRequest = 400;

  public const string Status400BadRequestType = "https://datatracker.ietf.org/doc/html/rfc7231#section-6.5.1";

  public const int Status500InternalServerError = 500;

  public const string Status500InternalServerErrorType = "https://datatracker.ietf.org/doc/html/rfc7231#section-6.6.1";

  public const int Status501NotImplemented = 501;

  public const string Status501NotImplementedType = "https://datatracker.ietf.org/doc/html/rfc7231#section-6.6.2";

  public const int Status401Unauthorized = 401;

  public const string Status401UnauthorizedType = "https://datatracker.ietf.org/doc/html/rfc7235#section-3.1";

  public const int Status403Forbidden = 403;

  public const string Status403ForbiddenType = "https://datatracker.ietf.org/doc/html/rfc7231#section-6.5.3";

  public const int Status404NotFound = 404;

  public const string Status404NotFoundType = "https://datatracker.ietf.org/doc/html/rfc7231#section-6.5.4";

  /// <summary>
  /// The protected constructor blocks direct creation but still allows a derived class; callers
  /// reach every member as a constant on the type.
  /// </summary>
  protected StatusCodes()
  {
  }
}

/// <summary>
/// Titles and details that handlers place in Problem.Title and Problem.Detail.
/// </summary>
public static class ExceptionMessages
{
  public const string ArgumentInvalidTitle = "Argumento inválido";
  public const string BusinessErrorTitle = "Error de negocio";
  public const string ForbiddenAccessTitle = "Acceso Denegado";
  public const string InternalServerErrorTitle = "Error interno del servidor";
  public const string TypeConversionErrorTitle = "Error de conversión de tipo";
  public const string ResourceNotFoundTitle = "El recurso solicitado no fue encontrado";
  public const string UnauthorizedAccessTitle = "Acceso no autorizado";
  public const string UpdateErrorTitle = "Error de actualización.";
  public const string ValidationErrorTitle = "Error de validación de datos";

  /// <summary>
  /// Replaces the detail when a ValidationException carries field failures.
  /// </summary>
  public const string ValidationErrorsFoundDetail = "Se encontraron uno o más errores de validación de datos.";
  public const string ContactAdministratorDetail = "Consulte al administrador";
  public const string ContactAdministratorFullDetail = "Consulte al administrador.";
  public const string ErrorProcessingResponseTitle = "Ha ocurrido un error al procesar la respuesta.";
  /// <summary>
  /// A composite format string whose {0} takes an exception message through string.Format.
  /// </summary>
  public const string UnhandledErrorPrefix = "Ha ocurrido un error: {0}";
}
