/*
 * Maps an ArgumentException to a 400 Problem with the fixed invalid-argument title, passing the
 * exception's own message through as Detail.
 */
using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using WelnoNix.Core.GlobalExceptions.Common;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

namespace WelnoNix.Core.GlobalExceptions.Handlers;

public class ArgumentExceptionHandler : IExceptionHandler<ArgumentException>
{
  public ValueTask<Problem> Handle(ArgumentException exception)
  {
    return ValueTask.FromResult(new Problem()
    {
      Status = StatusCodes.Status400BadRequest,
      Type = StatusCodes.Status400BadRequestType,
      Title = ExceptionMessages.ArgumentInvalidTitle,
      Detail = exception.Message
    });
  }
}
