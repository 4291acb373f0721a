/*
 * Returns the Problem carried by a TransferProblemDetailsException as it is, so status, title and
 * parameters set elsewhere pass straight through; the web handler may still overwrite its Detail.
 */
using WelnoNix.Core.Entities.Exceptions;
using WelnoNix.Core.Entities.Exceptions.ValueObjects;
using WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

namespace WelnoNix.Core.GlobalExceptions.Handlers;

public class TransferProblemDetailsExceptionHandler : IExceptionHandler<TransferProblemDetailsException>
{
  public ValueTask<Problem> Handle(TransferProblemDetailsException exception)
  {
    return ValueTask.FromResult(exception.ProblemDetails);
  }
}
