/*
 * Keeps an ordered list of property rules for T and evaluates all of them on each Validate call.
 * Every failing rule's failures are collected into one list, which is reset at the start of the
 * next call. The SetValidatorFor helpers validate child objects with another Validator and prefix
 * each failure's property name with the parent path.
 */
using WelnoNix.Core.Validators.Failures;
using WelnoNix.Core.Validators.Rules;
using System.Linq.Expressions;

namespace WelnoNix.Core.Validators.Validations;

public class Validator<T>
{
    private readonly List<Rule<T>> Rules = [];
    private readonly List<Failure> FailuresField = [];

    public List<Failure> Failures => FailuresField;

    public Rule<T> AddRuleFor<TProperty>(
    Expression<Func<T, TProperty>> expression,
    string? displayName = null,
    bool stopOnFirstFailure = true
)
    {
        Rule<T> rule = new(expression, displayName, stopOnFirstFailure);
        Rules.Add(rule);
        return rule;
    }

    public bool Validate(T instance)
    {
        // Clearing first means Failures never carries results from a previously validated
        // instance.
        FailuresField.Clear();

        if (Rules.Count() != 0)
        {
            foreach (Rule<T> Rule in Rules)
            {
                if (!Rule.IsValid(instance))
                    FailuresField.AddRange(Rule.Failures);
            }
        }


        // The instance is valid only when no rule added a failure; with no rules the result is
        // true.
        return FailuresField is null || FailuresField.Count == 0;
    }

    public List<Failure> SetValidatorFor<ItemsType>(IEnumerable<ItemsType> items, Validator<ItemsType> validator, string property)
    {
        List<Failure> validationFailures = new List<Failure>();

        for (int index = 0; index < items.Count(); index++)
        {
            if (!validator.Validate(items.ElementAt(index)))
            {
                string Name = property;
                // Grouping falls back to PropertyName when DisplayName is null and merges
                // duplicate failures. For property "Lines", a failure on Qty of item 0 becomes
                // "Lines[0].Qty".
                var itemFailures = validator
                        .Failures.GroupBy(c => new { c.PropertyName, DisplayName = c.DisplayName ?? c.PropertyName, c.ErrorMessage })
                        .Select(c => new Failure($"{Name}[{index}].{c.Key.PropertyName}", c.Key.DisplayName, c.Key.ErrorMessage))
                        .Distinct()
                        .ToList();

                validationFailures.AddRange(itemFailures);
            }
        }

        return validationFailures;
    }

    public List<Failure> SetValidatorFor<ItemsType>(ItemsType item, Validator<ItemsType> validator, string property)
    {
        List<Failure> failures = new List<Failure>();

        if (!validator.Validate(item))
        {
            string Name = property;
            // A nested single object gets a dotted prefix with no index, such as "Address.City".
            var itemFailures = validator
                         .Failures.GroupBy(c => new { c.PropertyName, DisplayName = c.DisplayName ?? c.PropertyName, c.ErrorMessage })
                         .Select(c => new Failure($"{Name}.{c.Key.PropertyName}", c.Key.DisplayName, c.Key.ErrorMessage))
                         .Distinct()
                         .ToList();

            failures.AddRange(itemFailures);
        }

        return failures;
    }
}
