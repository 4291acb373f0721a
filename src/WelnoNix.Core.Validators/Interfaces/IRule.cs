/*
 * Fluent contract for the checks attached to one rule. Every method returns IRule<T>, so
 * conditions chain after AddRuleFor. Most checks take an optional errorMessage, and the numeric
 * comparisons come in long, double and decimal overloads.
 */
using WelnoNix.Core.Entities.Exceptions.Interfaces;
using System.Linq.Expressions;

namespace WelnoNix.Core.Validators.Interfaces;

public interface IRule<T>
{
    /// <summary>
    /// Unlike the other checks, this condition is an expression over the whole instance, not just
    /// the rule's property.
    /// </summary>
    IRule<T> WithRequirement(Expression<Func<T, bool>> requirement, string errorMessage);
    /// <summary>
    /// This expression yields failures for a collection's items rather than a bool.
    /// </summary>
    IRule<T> WithCollectionItemsValidator(Expression<Func<T, IEnumerable<IFailure>>> itemsValidator);
    IRule<T> WithEmpty(string? errorMessage = null);
    IRule<T> WithLength(int exactLength, string? errorMessage = null);
    IRule<T> WithMinLength(int minLength, string? errorMessage = null);
    IRule<T> WithMaxLength(int maxLength, string? errorMessage = null);
    IRule<T> WithLengthBetween(int minLength, int maxLength, string? errorMessage = null);
    IRule<T> WithEmail(string? errorMessage = null);
    IRule<T> WithRegex(string pattern, string? errorMessage = null);
    /// <summary>
    /// Overload choice follows C# rules: an int argument such as 5 binds to the long overload, 5.0
    /// binds to double and 5m binds to decimal.
    /// </summary>
    IRule<T> GreaterThan(long value, string? errorMessage = null);
    IRule<T> GreaterOrEqual(long value, string? errorMessage = null);
    IRule<T> LessThan(long value, string? errorMessage = null);
    IRule<T> LessOrEqual(long value, string? errorMessage = null);
    IRule<T> EqualTo(long value, string? errorMessage = null);
    IRule<T> GreaterThan(double value, string? errorMessage = null);
    IRule<T> GreaterOrEqual(double value, string? errorMessage = null);
    IRule<T> LessThan(double value, string? errorMessage = null);
    IRule<T> LessOrEqual(double value, string? errorMessage = null);
    IRule<T> EqualTo(double value, string? errorMessage = null);
    IRule<T> GreaterThan(decimal value, string? errorMessage = null);
    IRule<T> GreaterOrEqual(decimal value, string? errorMessage = null);
    IRule<T> LessThan(decimal value, string? errorMessage = null);
    IRule<T> LessOrEqual(decimal value, string? errorMessage = null);
    IRule<T> EqualTo(decimal value, string? errorMessage = null);
}
