/*
 * Contract for a single exception type's handler, found by the assembly scan and called through
 * reflection.
 */
using WelnoNix.Core.Entities.Exceptions.ValueObjects;

namespace WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

public interface IExceptionHandler<ExceptionType>
    where ExceptionType : Exception
{
  ValueTask<Problem> Handle(ExceptionType exception);
}
