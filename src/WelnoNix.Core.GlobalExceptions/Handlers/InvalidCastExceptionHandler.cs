/*
 * Reports an InvalidCastException as a 500 Problem with the fixed type-conversion title and the
 * cast error's message as Detail, so it counts as a server error and not a client error.
 */
using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using WelnoNix.Core.GlobalExceptions.Common;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

namespace WelnoNix.Core.GlobalExceptions.Handlers;

public class InvalidCastExceptionHandler : IExceptionHandler<InvalidCastException>
{
  public ValueTask<Problem> Handle(InvalidCastException exception)
  {
    return ValueTask.FromResult(new Problem()
    {
      Status = StatusCodes.Status500InternalServerError,
      Type = StatusCodes.Status500InternalServerErrorType,
      Title = ExceptionMessages.TypeConversionErrorTitle,
      Detail = exception.Message
    });
  }
}
