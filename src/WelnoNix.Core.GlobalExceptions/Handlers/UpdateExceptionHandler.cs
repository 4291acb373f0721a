/*
 * Builds a 400 Problem from an UpdateException, listing its entries under a single "Entities" key
 * in InvalidParams. Title defaults to the fixed update-error text and Detail to the message.
 */
using System.Collections.Generic;
using System.Linq;

using WelnoNix.Core.Entities.Exceptions;
using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using WelnoNix.Core.GlobalExceptions.Common;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

namespace WelnoNix.Core.GlobalExceptions.Handlers;

public class UpdateExceptionHandler : IExceptionHandler<UpdateException>
{
  public ValueTask<Problem> Handle(UpdateException exception)
  {
    Dictionary<string, List<string>>? invalidParams = null;
    // InvalidParams stays null when Entries is null or empty, so the serializer leaves it out and
    // the web handler logs the short form. For example, entries [A, B] give { Entities: [A, B] }.
    if (exception.Entries != null && exception.Entries.Any())
    {
      invalidParams = new Dictionary<string, List<string>>
      {
          { "Entities", exception.Entries.ToList() }
      };
    }

    return ValueTask.FromResult(new Problem()
    {
      Status = StatusCodes.Status400BadRequest,
      Type = StatusCodes.Status400BadRequestType,
      Title = exception.Title ?? ExceptionMessages.UpdateErrorTitle,
      Detail = exception.Detail ?? exception.Message,
      InvalidParams = invalidParams
    });
  }
}
