/*
 * Contract a rule-based validator builds on. Rules are added per property of T, Validate runs them
 * on an instance, and Failures holds the results that failed.
 */
using WelnoNix.Core.Entities.Exceptions.Interfaces;
using System.Linq.Expressions;

namespace WelnoNix.Core.Validators.Interfaces;

public interface IValidationService<T>
{
    IRule<T> AddRuleFor<TProperty>(Expression<Func<T, TProperty>> expression, string? DisplayName = default, bool StopOnFirstFailure = false);
    bool Validate(T instance);
    List<IFailure> Failures { get; }
    List<IFailure> SetValidatorFor<ItemsType>(IEnumerable<ItemsType> items, IValidator<ItemsType> validator, string property);
}
