/*
 * Entry point the middleware calls to turn any caught exception into a Problem.
 */
using WelnoNix.Core.Entities.Exceptions.ValueObjects;

namespace WelnoNix.Core.GlobalExceptions.Interfaces.Exceptions;

public interface IWebExceptionHandler
{
  ValueTask<Problem> Handle(Exception ex, bool includeDetails, System.Diagnostics.StackTrace originalTrace);
}
