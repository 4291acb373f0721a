/*
 * Converts a ValidationException into a 400 Problem and groups its failures by property name into
 * InvalidParams. When failures exist, the exception message becomes the title and a fixed sentence
 * becomes the detail; otherwise Title and Detail fall back through the exception's own fields.
 */
using System.Collections.Generic;
using System.Linq;

using WelnoNix.Core.Entities.Exceptions;
using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using WelnoNix.Core.GlobalExceptions.Common;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

namespace WelnoNix.Core.GlobalExceptions.Handlers;

public class ValidationExceptionHandler : IExceptionHandler<ValidationException>
{
  public ValueTask<Problem> Handle(ValidationException exception)
  {
    var extensions = new Dictionary<string, List<string>>();

    if (exception.Failures is not null && exception.Failures.Any())
    {
      exception.Failures.ToList().ForEach(failure =>
      {
        // A repeated property name appends to the existing list. For example, failures (Name,
        // "required") and (Name, "too long") give Name: [required, too long].
        if (extensions.TryGetValue(failure.PropertyName, out var messages))
        {
          messages.Add(failure.ErrorMessage);
          return;
        }

        extensions.Add(failure.PropertyName, [failure.ErrorMessage]);
      });
    }

    // Picks which of the two title and detail forms below is used.
    var hasDataValidationFailures = exception.Failures is not null && exception.Failures.Any();

    // The ternaries group as cond ? a : (Title ?? Message ?? default), so Title is consulted only
    // when there are no failures; an empty map is sent as null.
    return ValueTask.FromResult(new Problem()
    {
      Status = StatusCodes.Status400BadRequest,
      Type = StatusCodes.Status400BadRequestType,
      Title = hasDataValidationFailures ? exception.Message : exception.Title ?? exception.Message ?? ExceptionMessages.ValidationErrorTitle,
      Detail = hasDataValidationFailures ? ExceptionMessages.ValidationErrorsFoundDetail : exception.Detail ?? exception.Message,
      InvalidParams = extensions.Count > 0 ? extensions : null
    });
  }
}
