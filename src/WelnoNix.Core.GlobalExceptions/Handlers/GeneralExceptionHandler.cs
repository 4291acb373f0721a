/*
 * Maps a GeneralException to a 500 Problem whose Title and Detail come from the exception.
 */
using WelnoNix.Core.Entities.Exceptions;
using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using WelnoNix.Core.GlobalExceptions.Common;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

namespace WelnoNix.Core.GlobalExceptions.Handlers;

public class GeneralExceptionHandler : IExceptionHandler<GeneralException>
{
  public ValueTask<Problem> Handle(GeneralException exception)
  {
    // Title falls back to Message and then to the fixed internal-server-error title, so the fixed
    // text appears only when both Title and Message are null.
    return ValueTask.FromResult(new Problem()
    {
      Status = StatusCodes.Status500InternalServerError,
      Type = StatusCodes.Status500InternalServerErrorType,
      Title = exception.Title ?? exception.Message ?? ExceptionMessages.InternalServerErrorTitle,
      Detail = exception.Detail ?? exception.Message
    });
  }
}
