/*
 * Wraps an existing Problem value and reports its Title as Message; the parameterless form leaves
 * Problem at its default, so Message is null.
 */
using WelnoNix.Core.Entities.Exceptions.ValueObjects;

namespace WelnoNix.Core.Entities.Exceptions;


public class TransferProblemDetailsException : Exception
{
    public Problem ProblemDetails { get; private set; }

    public TransferProblemDetailsException() { }

    public TransferProblemDetailsException(Problem ProblemDetails)
    {
        this.ProblemDetails = ProblemDetails;
    }

    public override string Message => ProblemDetails.Title;

}
