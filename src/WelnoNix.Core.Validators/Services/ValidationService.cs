/*
 * Wraps a Validator<T> behind the IValidationService<T> and IValidator<T> contracts. Rules are
 * added through the AddRuleFor overloads, Validate runs them, and Failures reads the outcome of
 * the latest run as IFailure objects. The SetValidatorFor methods validate a nested item or
 * collection with another IValidator and rewrite each failure's property path under a parent
 * property name.
 */
using WelnoNix.Core.Entities.Exceptions.Interfaces;
using WelnoNix.Core.Validators.Failures;
using WelnoNix.Core.Validators.Interfaces;
using WelnoNix.Core.Validators.Validations;
using System.Linq.Expressions;

namespace WelnoNix.Core.Validators.Services;

public class ValidationService<T> :
     Interfaces.IValidationService<T>, Interfaces.IValidator<T>
{
    public Interfaces.IValidationService<T> ServiceValidator => this;
    public ValidationService()
    {
        Validator = new Validations.Validator<T>();
    }
    private Validations.Validator<T> Validator { get; }

    /// <summary>
    /// Builds a new list on every read, so it reflects only the most recent Validate call on the
    /// wrapped validator.
    /// </summary>
    public List<IFailure> Failures => GetFailures();

    public bool Validate(T instance)
    {
        return Validator.Validate(instance);
    }

    private List<IFailure> GetFailures()
    {
        return Validator.Failures
            .Select(f => new Failure(f.PropertyName, f.DisplayName, f.ErrorMessage))
            .ToList<IFailure>();
    }

    #region - Implementation Methods -

    /// <summary>
    /// When all three arguments are given, StopOnFirstFailure defaults to false here, whereas the
    /// two shorter overloads below pass true.
    /// </summary>
    public IRule<T> AddRuleFor<TProperty>(
        Expression<Func<T, TProperty>> expression,
        string? DisplayName = default,
        bool StopOnFirstFailure = false
    )
    {
        return Validator.AddRuleFor(expression, DisplayName, StopOnFirstFailure);
    }
    public IRule<T> AddRuleFor<TProperty>(
        Expression<Func<T, TProperty>> expression,
        string DisplayName
    )
    {
        return Validator.AddRuleFor(expression, DisplayName,true);
    }

    public IRule<T> AddRuleFor<TProperty>
        (Expression<Func<T, TProperty>> expression)
    {
        return Validator.AddRuleFor(expression, null, true);
    }

    public List<IFailure> SetValidatorFor<ItemsType>(IEnumerable<ItemsType> items, Interfaces.IValidator<ItemsType> validator, string property)
    {
        List<IFailure> validationFailures = [];

        // A null collection yields an empty failure list rather than throwing.
        if (items is null)
            return validationFailures;

        int index = 0;
        foreach (ItemsType item in items)
        {
            if (!validator.Validate(item))
            {
                string Name = property;
                // Failures that share property, display name and message collapse into one, and
                // each is renamed with the parent property and the item's position. For example,
                // property "Items" with a second item failing on Name gives "Items[1].Name".
                // ToList runs immediately, so the captured index is the current one.
                var itemFailures = validator
                        .Failures.Select(f => new Failure(f.PropertyName, f.DisplayName, f.ErrorMessage) as IFailure)
                        .GroupBy(c => new { c.PropertyName, c.DisplayName, c.ErrorMessage })
                        .Select(c => new Failure($"{Name}[{index}].{c.Key.PropertyName}", c.Key.DisplayName, c.Key.ErrorMessage))
                        .Distinct()
                        .ToList();

                validationFailures.AddRange(itemFailures);
            }


            index++;
        }
        return validationFailures;
    }

    public List<IFailure> SetValidatorFor<ItemsType>(ItemsType item, Interfaces.IValidator<ItemsType> validator, string property)
    {
        List<IFailure> failures = [];

        if (!validator.Validate(item))
        {
            string Name = property;
            var itemFailures = validator
                        .Failures.Select(f => new Failure(f.PropertyName, f.DisplayName, f.ErrorMessage) as IFailure)
                        .GroupBy(c => new { c.PropertyName, c.DisplayName, c.ErrorMessage })
                        .Select(c => new Failure($"{Name}.{c.Key.PropertyName}", c.Key.DisplayName, c.Key.ErrorMessage))
                        .Distinct()
                        .ToList();

            failures.AddRange(itemFailures);
        }

        return failures;
    }

    #endregion
}
