/*
 * Immutable failure record: the constructor sets the property name, display name and error message
 * once, and the get-only properties expose them unchanged.
 */
using WelnoNix.Core.Entities.Exceptions.Interfaces;

namespace WelnoNix.Core.Validators.Failures;

public class Failure : IFailure
{
    public Failure(string propertyName, string displayName, string errorMessage)
    {
        PropertyName = propertyName;
        DisplayName = displayName;
        ErrorMessage = errorMessage;
    }

    public string PropertyName { get; }
    public string DisplayName { get; }
    public string ErrorMessage { get; }
}
