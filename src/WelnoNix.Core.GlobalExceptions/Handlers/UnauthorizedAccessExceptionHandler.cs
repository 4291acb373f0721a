/*
 * Maps an UnauthorizedAccessException to a 401 Problem. For a 401 status the middleware writes no
 * body and sets a Bearer WWW-Authenticate header instead.
 */
using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using WelnoNix.Core.GlobalExceptions.Common;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

namespace WelnoNix.Core.GlobalExceptions.Handlers;

public class UnauthorizedAccessExceptionHandler : IExceptionHandler<UnauthorizedAccessException>
{
  public ValueTask<Problem> Handle(UnauthorizedAccessException exception)
  {
    return ValueTask.FromResult(new Problem()
    {
      Status = StatusCodes.Status401Unauthorized,
      Type = StatusCodes.Status401UnauthorizedType,
      Title = ExceptionMessages.UnauthorizedAccessTitle,
      Detail = exception.Message
    });
  }
}
