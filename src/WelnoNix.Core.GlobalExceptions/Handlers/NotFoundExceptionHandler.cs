/*
 * Maps a NotFoundException to a 404 Problem whose title is the fixed resource-not-found text and
 * whose Detail is the exception message; the web handler may later overwrite that Detail.
 */
using WelnoNix.Core.Entities.Exceptions;
using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using WelnoNix.Core.GlobalExceptions.Common;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

namespace WelnoNix.Core.GlobalExceptions.Handlers;

public class NotFoundExceptionHandler : IExceptionHandler<NotFoundException>
{
  public ValueTask<Problem> Handle(NotFoundException exception)
  {
    return ValueTask.FromResult(new Problem()
    {
      Status = StatusCodes.Status404NotFound,
      Type = StatusCodes.Status404NotFoundType,
      Title = ExceptionMessages.ResourceNotFoundTitle,
      Detail = exception.Message
    });
  }
}
