/*
 * Public contract of a typed validator, met by ValidatorFor<T>: register property rules, run
 * Validate for a bool result, read Failures, and validate nested collections through
 * SetValidatorFor.
 */
using WelnoNix.Core.Entities.Exceptions.Interfaces;
using System.Linq.Expressions;

namespace WelnoNix.Core.Validators.Interfaces;

public interface IValidator<T>
{
    IRule<T> AddRuleFor<TProperty>(Expression<Func<T, TProperty>> expression, string? DisplayName = null, bool StopOnFirstFailure = true);
    bool Validate(T instance);
    List<IFailure> Failures { get; }
    List<IFailure> SetValidatorFor<ItemsType>(IEnumerable<ItemsType> items, IValidator<ItemsType> validator, string property);
    IValidationService<T> ServiceValidator { get; }
}
