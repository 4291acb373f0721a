/*
 * Maps a BusinessException to a 400 Problem, taking Title and Detail from the exception's own
 * fields.
 */
using WelnoNix.Core.Entities.Exceptions;
using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using WelnoNix.Core.GlobalExceptions.Common;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

namespace WelnoNix.Core.GlobalExceptions.Handlers;

public class BusinessExceptionHandler : IExceptionHandler<BusinessException>
{
  public ValueTask<Problem> Handle(BusinessException exception)
  {
    // Title falls back to Detail, then to Message. For example, Title null and Detail "X" give
    // Title "X" and Detail "X".
    return ValueTask.FromResult(new Problem()
    {
      Status = StatusCodes.Status400BadRequest,
      Type = StatusCodes.Status400BadRequestType,
      Title = exception.Title ?? exception.Detail ?? exception.Message,
      Detail = exception.Detail ?? exception.Message
    });
  }
}
