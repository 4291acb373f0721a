/*
 * Abstract base for typed validators that keeps no logic of its own. Every member forwards to the
 * IValidationService<T> given to the constructor, so added rules, validation results and failures
 * all live in that one service.
 */
using WelnoNix.Core.Entities.Exceptions.Interfaces;
using WelnoNix.Core.Validators.Interfaces;
using System.Linq.Expressions;

namespace WelnoNix.Core.Validators.Abstractions;

public abstract class ValidatorFor<T> : IValidator<T>
{
    private readonly IValidationService<T> _service;

    protected ValidatorFor(IValidationService<T> service)
    {
        _service = service;
    }

    public IValidationService<T> ServiceValidator => _service;

    /// <summary>
    /// This reads through to the service on every access, and nothing is cached here.
    /// </summary>
    public List<IFailure> Failures => _service.Failures;

    public IRule<T> AddRuleFor<TProperty>(Expression<Func<T, TProperty>> expression, string? DisplayName = null, bool StopOnFirstFailure = true)
    {
        return _service.AddRuleFor<TProperty>(expression, DisplayName, StopOnFirstFailure);
    }

    public bool Validate(T instance)
    {
        return _service.Validate(instance);
    }

    public List<IFailure> SetValidatorFor<ItemsType>(IEnumerable<ItemsType> items, IValidator<ItemsType> validator, string property)
    {
        return _service.SetValidatorFor<ItemsType>(items, validator, property);
    }
}
