/*
 * Holds an expression tree together with an error message; both are set once in the constructor
 * and read-only afterward.
 */
using System.Linq.Expressions;

namespace WelnoNix.Core.Validators.Validations;

public class ValidationExpression
{
    public ValidationExpression(Expression expression, string errorMessage)
    {
        Expression = expression;
        ErrorMessage = errorMessage;
    }

    public Expression Expression { get; }
    public string ErrorMessage { get; }
}
