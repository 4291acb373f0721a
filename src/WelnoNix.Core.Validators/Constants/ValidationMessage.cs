/*
 * Message templates and phrases for validation failures, kept as compile-time constants. Templates
 * use composite-format placeholders: {0} usually takes the display name, and {1} and {2} take
 * limits or values. The comparison phrases near the end fill a comparison slot in the templates.
 */
namespace WelnoNix.Core.Validators.Constants;

public static class ValidationMessage
{
    public const string ValueNotString = "Value must not be a string.";
    public const string Required = "{0} is required.";
    public const string EqualString = "string";
    public const string MinCharacters = "{0} must have at least {1} characters.";
    public const string MaxCharacters = "{0} must have at most {1} characters.";
    public const string FixedCharacters = "{0} must be {1} characters long.";
    public const string PolicyPassword = "Password must contain at least one uppercase letter, one lowercase letter, one special character and a number.";
    public const string MustBeNumeric = "{0} must contain only numeric characters.";
    public const string EmailInvalid = "{0} is not a valid email.";
    public const string GuidInvalid = "{0} is not a valid GUID.";
    public const string PasswordsDoNotMatch = "Passwords do not match.";
    public const string AcceptTerms = "Terms and conditions must be accepted.";
    public const string CollectionMustHaveAtLeastOne = "{0} must contain at least one item.";
    public const string CannotBeDefault = "{0} cannot be the default value.";
    /// <summary>
    /// Example: formatting with "Age", ComparisonGreaterOrEqual and 18 gives "Age must be greater
    /// than or equal to 18."
    /// </summary>
    public const string DefaultComparison = "{0} must be {1} {2}.";
    /// <summary>
    /// This is the same sentence without a display name, so the phrase moves to {0} and the value
    /// to {1}.
    /// </summary>
    public const string DefaultComparisonNoDisplay = "Must be {0} {1}.";
    /// <summary>
    /// {1} is the lower length bound and {2} is the upper one.
    /// </summary>
    public const string LengthBetween = "{0} must have length between {1} and {2} characters.";
    public const string PatternInvalid = "{0} does not match the required pattern.";
    public const string ComparisonNotNumeric = "Comparison rules apply only to numeric properties. '{0}' is not numeric.";
    public const string ComparisonGreaterThan = "greater than";
    public const string ComparisonGreaterOrEqual = "greater than or equal to";
    public const string ComparisonLessThan = "less than";
    public const string ComparisonLessOrEqual = "less than or equal to";
    public const string ComparisonEqual = "equal to";
}
