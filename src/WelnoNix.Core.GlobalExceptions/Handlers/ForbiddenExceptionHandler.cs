/*
 * Turns a ForbiddenException into a 403 Problem with the fixed access-denied title and the
 * exception message as Detail; the middleware then writes it as the response.
 */
using WelnoNix.Core.Entities.Exceptions;
using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using WelnoNix.Core.GlobalExceptions.Common;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

namespace WelnoNix.Core.GlobalExceptions.Handlers;

public class ForbiddenExceptionHandler : IExceptionHandler<ForbiddenException>
{
  public ValueTask<Problem> Handle(ForbiddenException exception)
  {
    return ValueTask.FromResult(new Problem()
    {
      Status = StatusCodes.Status403Forbidden,
      Type = StatusCodes.Status403ForbiddenType,
      Title = ExceptionMessages.ForbiddenAccessTitle,
      Detail = exception.Message
    });
  }
}
