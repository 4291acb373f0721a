using System.Linq.Expressions;
using System.Text.RegularExpressions;
using WelnoNix.Core.Entities.Exceptions.Interfaces;
using WelnoNix.Core.Validators.Failures;
using WelnoNix.Core.Validators.Interfaces;
using WelnoNix.Core.Validators.Validations;

namespace WelnoNix.Core.Validators.Rules
{
    /// <summary>
    /// Represents a validation rule for a specific property or object within a generic type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The type of the object being validated by the rule.</typeparam>
    public class Rule<T>(
        LambdaExpression? propertyExpressionField,
        string displayName,
        bool stopOnFirstFailure
    ) : IRule<T>
    {
        /// <summary>
        /// Gets or sets the list of validation expressions.
        /// </summary>
        /// <value>
        /// A collection of validation expressions.
        /// </value>
        private List<ValidationExpression> ValidationExpressions { get; set; } = [];

        /// <summary>
        /// Represents a failures field that stores the failures encountered during validation.
        /// </summary>
        /// <remarks>
        /// The <typeparamref name="T"/> parameter defines the type of the object being validated.
        /// The <see cref="FailuresField" /> field is a list of <see cref="Failure"/> objects that represent the failures encountered during validation.
        /// It is marked as private and read-only to ensure encapsulation.
        /// </remarks>
        private readonly List<Failure> FailuresField = [];

        /// <summary>
        /// A collection of <see cref="Failure"/> objects representing validation errors.
        /// </summary>
        /// <value>
        /// A list of failures indicating which properties or conditions failed validation.
        /// </value>
        public List<Failure> Failures => FailuresField;

        /// <summary>
        /// Adds a requirement to the validation rule.
        /// </summary>
        /// <param name="requirement">A lambda expression representing the validation requirement.</param>
        /// <param name="errorMessage">
        /// An optional error message to be associated with the validation requirement.
        /// </param>
        /// <returns>
        /// An <see cref="IRule{T}">rule</see> object that represents
        /// the updated validation rule with the added requirement.
        /// </returns>
        public IRule<T> WithRequirement(
            Expression<Func<T, bool>> requirement,
            string? errorMessage
        )
        {
            // Requirements run in the order added, each with its own message. A null message
            // leaves the failure without text.
            ValidationExpressions.Add(new (requirement, errorMessage));
            return this;
        }

        /// <summary>
        /// Adds a validator for collections of objects.
        /// </summary>
        /// <param name="itemsValidatorExpression">
        /// A lambda expression providing the items validator for the collection.
        /// </param>
        /// <returns>
        /// An <see cref="IRule{T}">rule</see> object updated with the items validator.
        /// </returns>
        public IRule<T> WithCollectionItemsValidator(
            Expression<Func<T, IEnumerable<IFailure>>> itemsValidatorExpression
        )
        {
            // Stored with an empty message, so if the validator throws, the exception message is
            // reported instead.
            ValidationExpressions.Add(new(itemsValidatorExpression, string.Empty));
            return this;
        }

        /// <summary>
        /// Determines whether the provided <typeparamref name="T">instance</typeparamref>
        /// is valid according to the validation rules.
        /// </summary>
        /// <param name="instance">
        /// The instance to be validated, of type <typeparamref name="T"/>.
        /// </param>
        /// <returns>
        /// true if the provided <typeparamref name="T">instance</typeparamref>
        /// is valid according to the validation rules; otherwise, false.
        /// </returns>
        /// <remarks>
        /// Validation rules can be added to this class using the methods that it exposes.
        /// </remarks>
        public bool IsValid(T? instance)
        {
            // Each run starts empty. Failures returns this same list, so a reference kept from an
            // earlier run is emptied too.
            Failures.Clear();

            // List<T>.Enumerator is a struct; it is passed by ref so the helpers read the same
            // Current. Adding requirements while IsValid runs makes MoveNext throw.
            var Enumerator = ValidationExpressions.GetEnumerator();
            var Continue = true;

            // Once Continue is false, the remaining requirements are skipped. Failures already
            // recorded stay.
            while (Enumerator.MoveNext() && Continue)
            {
                try
                {
                    // Every builder in this class adds this boolean form.
                    // WithCollectionItemsValidator is the only source of the other form.
                    if (
                        Enumerator.Current.Expression is Expression<Func<T, bool>> ValidationExpression
                    )
                    {
                        // A null instance fails each boolean requirement with that requirement's
                        // own message and is never passed in. Without stopOnFirstFailure, that
                        // gives one failure per requirement.
                        InstanceIsNull(instance, ref Enumerator, ref Continue);
                        if (instance is not null)
                            InstanceComplete(instance, ref Enumerator, ref Continue, ValidationExpression);
                    }
                    else
                    {
                        var ItemsValidations = (
                            Enumerator.Current.Expression as Expression<Func<T, IEnumerable<IFailure>>>
                        );

                        // The items validator receives the instance even when it is null and must
                        // cope with that; otherwise its throw is recorded as a failure. The
                        // expression is compiled on every run.
                        var FailuresFound = ItemsValidations!.Compile().Invoke(instance!);

                        Continue = HasFailures(Continue, FailuresFound);
                    }
                }
                catch (Exception Ex)
                {
                    // Exceptions never leave IsValid; each one becomes a failure. The message is
                    // also written to the console.
                    Console.WriteLine(Ex.Message);
                    // The requirement's own message wins over the exception text. An empty message
                    // falls back to Ex.Message.
                    Failures.Add(new Failure(RulePropertyName, MessageName, string.IsNullOrEmpty(Enumerator.Current.ErrorMessage) ? Ex.Message : Enumerator.Current.ErrorMessage));
                    // A throwing requirement counts as a failure for stopOnFirstFailure.
                    Continue = !stopOnFirstFailure;
                }
            }

            return Failures.Count == 0;
        }

        /// <summary>
        /// Checks if there are any failures in the provided collection of failures.
        /// </summary>
        /// <param name="Continue">Determines whether to continue checking for failures.</param>
        /// <param name="FailuresFound">
        /// The collection of failures to check for.
        /// </param>
        /// <returns>A boolean indicating whether there are any failures in the collection.</returns>
        private bool HasFailures(bool Continue, IEnumerable<IFailure> FailuresFound)
        {
            // FailuresFound is enumerated twice (Any, then Select), so a lazy sequence is
            // evaluated twice.
            if (FailuresFound.Any())
            {
                // Each failure is copied, with DisplayName falling back to PropertyName.
                Failures.AddRange(
                    FailuresFound.Select(f => new Failure(
                        f.PropertyName,
                        f.DisplayName ?? f.PropertyName,
                        f.ErrorMessage
                    ))
                );
                Continue = !stopOnFirstFailure;
            }

            // Returns Continue unchanged when nothing failed.
            return Continue;
        }

        /// <summary>
        /// Evaluates the validation expression against the instance
        /// and adds a failure message if it is not satisfied.
        /// </summary>
        /// <param name="instance">The instance to validate.</param>
        /// <param name="Enumerator">Enumerator for iterating through enumerable collections of validation expressions.</param>
        /// <param name="Continue">Determines whether to continue checking for failures.</param>
        /// <param name="ValidationExpression">The expression with the validation rules to execute.</param>
        private void InstanceComplete(
            T? instance,
            ref List<ValidationExpression>.Enumerator Enumerator,
            ref bool Continue,
            Expression<Func<T, bool>> ValidationExpression)
        {
            // Called only with a non-null instance. The expression is compiled on every run.
            if (!ValidationExpression.Compile().Invoke(instance!))
            {
                Failures.Add(new Failure(RulePropertyName, MessageName, Enumerator.Current.ErrorMessage));
                Continue = !stopOnFirstFailure;
            }
        }

        /// <summary>
        /// Checks if the instance is null based on the provided property expression
        /// and adds a failure message if it is.
        /// </summary>
        /// <param name="instance">The instance to validate.</param>
        /// <param name="Enumerator">Enumerator for iterating through enumerable collections of validation expressions.</param>
        /// <param name="Continue">Determines whether to continue checking for failures.</param>
        private void InstanceIsNull(
            T? instance,
            ref List<ValidationExpression>.Enumerator Enumerator,
            ref bool Continue)
        {
            // Adds the current requirement's message, not a dedicated null message.
            if (instance is null)
            {
                Failures.Add(new Failure(RulePropertyName, MessageName, Enumerator.Current.ErrorMessage));
                Continue = !stopOnFirstFailure;
            }
        }

        /// <summary>
        /// Gets the name of the property associated with this rule.
        /// If no property is explicitly defined, returns the name of the type.
        /// </summary>
        /// <returns>The name of the property or the type name if applicable.</returns>
        private string RulePropertyName
        {
            get
            {
                // x => x.Name gives "Name", and x => x.Address.City gives "City". A non-member
                // body such as x => x.Items.Count() gives the result type name "Int32". With no
                // expression, the name of T is used.
                var PropertyName = propertyExpressionField?.Body is MemberExpression ME
                    ? ME.Member.Name
                    : propertyExpressionField?.Body.Type.Name ?? typeof(T).Name;

                return PropertyName;
            }
        }

        /// <summary>
        /// Gets the display name, or the property name when the rule has none: the name that failures and default messages use.
        /// </summary>
        private string MessageName => displayName ?? RulePropertyName;

        /// <summary>
        /// Applies a validation rule based on the property type of the associated lambda expression:
        /// - For strings: validates that the string is neither null nor whitespace.
        /// - For lists or arrays: ensures the enumeration contains at least one item.
        /// - For nullable value types: validates that the value has a value and is not the default of its underlying type.
        /// - For numeric types: validates that the value is not the default (e.g., 0).
        /// - For reference types: checks for non-null.
        /// </summary>
        /// <param name="errorMessage">An optional custom error message to be used when the validation fails. If not provided, a default message is used.</param>
        /// <returns>
        /// An <see cref="IRule{T}">rule </see>object, representing the validation rule.
        /// </returns>
        public IRule<T> WithEmpy(string? errorMessage = null)
        {
            // Without a property expression, WithEmpy adds nothing.
            if (propertyExpressionField is not null)
            {
                var Parameter = Expression.Parameter(typeof(T), "instance");

                // Invokes the stored lambda on a new parameter, so its own parameter never needs
                // rebinding.
                var PropertyExpression = (Expression)Expression.Invoke(propertyExpressionField, Parameter);

                // String must be tested before IEnumerable, because string is enumerable.
                // Otherwise "   " would pass as a non-empty sequence of characters.
                if (PropertyExpression.Type == typeof(string))
                {
                    var Validator = Expression.Lambda<Func<T, bool>>(
                        Expression.Not(Expression.Call(typeof(string).GetMethod("IsNullOrWhiteSpace", [typeof(string)])!, PropertyExpression)),
                        Parameter
                    );

                    var Message = errorMessage ?? $"{MessageName} is required.";

                    ValidationExpressions.Add(new(Validator, Message));
                    return this;
                }

                // Adds two entries, a null check then a non-empty check. A null collection fails
                // both unless stopOnFirstFailure is set. When errorMessage is given, both share
                // it.
                if (typeof(System.Collections.IEnumerable).IsAssignableFrom(PropertyExpression.Type))
                {
                    var NotNull = Expression.NotEqual(PropertyExpression, Expression.Constant(null, PropertyExpression.Type));

                    var NotNullValidator = Expression.Lambda<Func<T, bool>>(NotNull, Parameter);

                    var NotNullMessage = errorMessage ?? $"{MessageName} is required.";

                    ValidationExpressions.Add(new(NotNullValidator, NotNullMessage));

                    // Cast<object> lets Any run on a non-generic IEnumerable, and Any stops at the
                    // first item.
                    var CastCall = Expression.Call(typeof(Enumerable), "Cast", [typeof(object)], PropertyExpression);

                    var AnyCall = Expression.Call(typeof(Enumerable), "Any", [typeof(object)], CastCall);

                    // AndAlso keeps Any from running on null.
                    var ValidCondition = Expression.AndAlso(NotNull, AnyCall);

                    var Validator = Expression.Lambda<Func<T, bool>>(ValidCondition, Parameter);
                    var Message = errorMessage ?? $"{MessageName} must contain at least one item.";

                    ValidationExpressions.Add(new(Validator, Message));
                    return this;
                }

                // Adds two entries, for nullable value types. For int?: null fails both, 0 fails
                // only the second, and 5 passes.
                if (PropertyExpression.Type.IsGenericType &&
                    PropertyExpression.Type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    var UnderlyingType = Nullable.GetUnderlyingType(PropertyExpression.Type);

                    var HasValue = Expression.Property(PropertyExpression, "HasValue");
                    var ValueProp = Expression.Property(PropertyExpression, "Value");

                    var Default = Expression.Default(UnderlyingType!);

                    var NotNullValidator = Expression.Lambda<Func<T, bool>>(HasValue, Parameter);
                    var NotNullMessage = errorMessage ?? $"{MessageName} is required.";
                    ValidationExpressions.Add(new(NotNullValidator, NotNullMessage));

                    var ValueEqualsDefault = Expression.NotEqual(ValueProp, Default);

                    // HasValue guards Value, which would throw on null.
                    var NonDefaultCondition = Expression.AndAlso(HasValue, ValueEqualsDefault);
                    var NonDefaultValidator = Expression.Lambda<Func<T, bool>>(NonDefaultCondition, Parameter);
                    var NonDefaultMessage = errorMessage ?? $"{MessageName} cannot be the default value.";
                    ValidationExpressions.Add(new (NonDefaultValidator, NonDefaultMessage));

                    return this;
                }

                // Non-nullable numerics only, since nullables returned above; 0 fails. Other value
                // types, such as bool, DateTime, Guid, enums and structs, match no branch and add
                // no requirement.
                if (IsNumericType(PropertyExpression.Type))
                {
                    var Default = Expression.Default(PropertyExpression.Type);
                    var NotDefault = Expression.NotEqual(PropertyExpression, Default);

                    var Validator = Expression.Lambda<Func<T, bool>>(NotDefault, Parameter);
                    var Message = errorMessage ?? $"{MessageName} is required.";
                    ValidationExpressions.Add(new (Validator, Message));
                    return this;
                }

                // Any other reference type is only required to be non-null.
                if (!PropertyExpression.Type.IsValueType)
                {
                    var NotNull = Expression.NotEqual(PropertyExpression, Expression.Constant(null, PropertyExpression.Type));

                    var Validator = Expression.Lambda<Func<T, bool>>(NotNull, Parameter);

                    var Message = errorMessage ?? $"{MessageName} is required.";

                    ValidationExpressions.Add(new(Validator, Message));
                    return this;
                }
            }

            return this;
        }

        /// <summary>
        /// Determines whether the specified type is a numeric type.
        /// </summary>
        /// <param name="type">
        /// The type to check.
        /// </param>
        /// <returns>
        /// True if the specified type is a numeric type; otherwise, false.
        /// </returns>
        private static bool IsNumericType(Type type) => (
            type.IsGenericType &&
            type.GetGenericTypeDefinition() == typeof(Nullable<>)
        )
            ? IsNumericType(Nullable.GetUnderlyingType(type)!)
            : type == typeof(byte) ||
              type == typeof(sbyte) ||
              type == typeof(short) ||
              type == typeof(ushort) ||
              type == typeof(int) ||
              type == typeof(uint) ||
              type == typeof(long) ||
              type == typeof(ulong) ||
              type == typeof(float) ||
              type == typeof(double) ||
              type == typeof(decimal);


        /// <summary>
        /// Attempts to retrieve the property access lambda expression for string properties.
        /// </summary>
        /// <param name="lambda">The retrieved lambda expression.</param>
        /// <returns>True if the lambda expression is for a string property; otherwise, false.</returns>
        private bool TryGetStringPropertyAccess(out LambdaExpression lambda)
        {
            // Requires a property expression on the rule. Non-string properties make the string
            // builders add nothing, without error.
            lambda = propertyExpressionField!;
            return lambda.Body.Type == typeof(string);
        }

        /// <summary>
        /// Ensures that a string property has an exact length.
        /// </summary>
        /// <param name="exactLength">The required length of the string.</param>
        /// <param name="errorMessage">Optional error message for validation failure. If null, a default error message is used.</param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> WithLength(int exactLength, string? errorMessage = null)
        {
            if (TryGetStringPropertyAccess(out var PropertyExpression))
            {
                var Parameter = Expression.Parameter(typeof(T), "instance");

                var Property = Expression.Invoke(PropertyExpression, Parameter);

                var Length = Expression.Property(Property, "Length");

                // With exactLength 5, "abcde" passes and "abcd" fails. Length counts UTF-16 chars.
                var EqualLength = Expression.Equal(Length, Expression.Constant(exactLength));

                // The null check comes first, so a null string fails instead of throwing on
                // Length.
                var Validator = Expression.Lambda<Func<T, bool>>(
                    Expression.AndAlso(Expression.NotEqual(Property, Expression.Constant(null, typeof(string))), EqualLength),
                    Parameter
                );

                var Message = errorMessage ?? $"{MessageName} must be {exactLength} characters long.";

                ValidationExpressions.Add(new(Validator, Message));
            }
            return this;
        }

        /// <summary>
        /// Ensures that a string property has a minimum length.
        /// </summary>
        /// <param name="minLength">The minimum required length of the string.</param>
        /// <param name="errorMessage">Optional error message for validation failure. If null, a default error message is used.</param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> WithMinLength(int minLength, string? errorMessage = null)
        {
            if (TryGetStringPropertyAccess(out var PropertyExpression))
            {
                var Parameter = Expression.Parameter(typeof(T), "instance");

                var Property = Expression.Invoke(PropertyExpression, Parameter);

                var Length = Expression.Property(Property, "Length");

                // The bound is inclusive: with minLength 3, "abc" passes.
                var MinLength = Expression.GreaterThanOrEqual(Length, Expression.Constant(minLength));

                var Validator = Expression.Lambda<Func<T, bool>>(
                    Expression.AndAlso(Expression.NotEqual(Property, Expression.Constant(null, typeof(string))), MinLength),
                    Parameter
                );

                var Message = errorMessage ?? $"{MessageName} must have at least {minLength} characters.";

                ValidationExpressions.Add(new (Validator, Message));
            }
            return this;
        }

        /// <summary>
        /// Ensures that a string property has a maximum length.
        /// </summary>
        /// <param name="maxLength">The maximum allowed length of the string.</param>
        /// <param name="errorMessage">Optional error message for validation failure. If null, a default error message is used.</param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> WithMaxLength(int maxLength, string? errorMessage = null)
        {
            if (TryGetStringPropertyAccess(out var PropertyExpression))
            {
                var Parameter = Expression.Parameter(typeof(T), "instance");

                var Property = Expression.Invoke(PropertyExpression, Parameter);

                var Length = Expression.Property(Property, "Length");

                // A null string fails, while "" passes any maxLength of 0 or more.
                var MaxLength = Expression.LessThanOrEqual(Length, Expression.Constant(maxLength));

                var Validator = Expression.Lambda<Func<T, bool>>(
                    Expression.AndAlso(Expression.NotEqual(Property, Expression.Constant(null, typeof(string))), MaxLength),
                    Parameter
                );

                var Message = errorMessage ?? $"{MessageName} must have at most {maxLength} characters.";

                ValidationExpressions.Add(new(Validator, Message));
            }
            return this;
        }

        /// <summary>
        /// Ensures that the specified string property's length falls within a defined range.
        /// </summary>
        /// <param name="minLength">The minimum length of the string.</param>
        /// <param name="maxLength">The maximum length of the string.</param>
        /// <param name="errorMessage">Optional error message for validation failure. If null, a default error message is used.</param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> WithLengthBetween(int minLength, int maxLength, string? errorMessage = null)
        {
            if (TryGetStringPropertyAccess(out var PropertyExpression))
            {
                var Parameter = Expression.Parameter(typeof(T), "instance");

                var Property = Expression.Invoke(PropertyExpression, Parameter);

                var Length = Expression.Property(Property, "Length");

                // Both ends are inclusive: between 2 and 4 accepts "ab" and "abcd". If minLength >
                // maxLength, nothing passes.
                var MinLength = Expression.GreaterThanOrEqual(Length, Expression.Constant(minLength));

                var MaxLength = Expression.LessThanOrEqual(Length, Expression.Constant(maxLength));

                var BothConditions = Expression.AndAlso(MinLength, MaxLength);

                var Validator = Expression.Lambda<Func<T, bool>>(
                    Expression.AndAlso(Expression.NotEqual(Property, Expression.Constant(null, typeof(string))), BothConditions),
                    Parameter
                );

                var Message = errorMessage ?? $"{MessageName} must have length between {minLength} and {maxLength} characters.";

                ValidationExpressions.Add(new(Validator, Message));
            }
            return this;
        }

        /// <summary>
        /// Ensures that a string property contains a valid email address.
        /// </summary>
        /// <param name="errorMessage">Optional error message for validation failure. If null, a default error message is used.</param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> WithEmail(string? errorMessage = null)
        {
            if (TryGetStringPropertyAccess(out var PropertyExpression))
            {
                var Parameter = Expression.Parameter(typeof(T), "instance");

                var Property = Expression.Invoke(PropertyExpression, Parameter);

                var NotNull = Expression.NotEqual(Property, Expression.Constant(null, typeof(string)));

                var RegexMatch = Expression.Call(typeof(Regex).GetMethod("IsMatch", [typeof(string), typeof(string)])!, Property, Expression.Constant(@"^[^@\s]+@[^@\s]+\.[^@\s]+$"));

                var Validator = Expression.Lambda<Func<T, bool>>(
                    Expression.AndAlso(NotNull, RegexMatch),
                    Parameter
                );

                var Message = errorMessage ?? $"{MessageName} is not a valid email.";

                ValidationExpressions.Add(new(Validator, Message));
            }
            return this;
        }

        /// <summary>
        /// Applies a regular expression validation to a string property.
        /// </summary>
        /// <param name="pattern">The regular expression pattern to match.</param>
        /// <param name="errorMessage">Optional error message for validation failure. If null, a default error message is used.</param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> WithRegex(string pattern, string? errorMessage = null)
        {
            if (TryGetStringPropertyAccess(out var PropertyExpression))
            {
                var Parameter = Expression.Parameter(typeof(T), "instance");

                var Property = Expression.Invoke(PropertyExpression, Parameter);

                var NotNull = Expression.NotEqual(Property, Expression.Constant(null, typeof(string)));

                // The match can fall anywhere in the string unless the pattern itself has ^ and $.
                // An invalid pattern throws when the rule runs, and is then recorded as a failure.
                var RegexMatch = Expression.Call(typeof(Regex).GetMethod("IsMatch", [typeof(string), typeof(string)])!, Property, Expression.Constant(pattern));

                var Validator = Expression.Lambda<Func<T, bool>>(
                    Expression.AndAlso(NotNull, RegexMatch),
                    Parameter
                );

                var Message = errorMessage ?? $"{MessageName} does not match the required pattern.";

                ValidationExpressions.Add(new(Validator, Message));
            }
            return this;
        }

        /// <summary>
        /// Attempts to retrieve the lambda expression for a comparable property.
        /// </summary>
        /// <param name="lambda">The retrieved lambda expression.</param>
        /// <returns>
        /// True if the lambda expression is for a comparable property;
        /// otherwise, false.
        /// </returns>
        private bool TryGetComparablePropertyAccess(out LambdaExpression lambda)
        {
            lambda = propertyExpressionField!;
            var Type = lambda.Body.Type;

            return typeof(IComparable).IsAssignableFrom(Type);
        }

        /// <summary>
        /// Assembles a default error message for validations involving numeric comparisons.
        /// </summary>
        /// <param name="displayName">The name of the property used in the message.</param>
        /// <param name="op">The description of the comparison operator used in the message.</param>
        /// <param name="value">The numeric value being compared in the message.</param>
        /// <returns>A formatted error message indicating the validation failure.</returns>
        private static string BuildDefaultMessage(string? displayName, string op, object value)
        {
            // With a blank name: "Must be greater than 5." Otherwise: "Age must be greater than
            // 5."
            return string.IsNullOrWhiteSpace(displayName)
                ? $"Must be {op} {value}."
                : $"{displayName} must be {op} {value}.";
        }

        /// <summary>
        /// Maps common comparison expression factories to their human-readable operator names.
        /// </summary>
        /// <param name="compareFactory">
        /// A function that creates a binary comparison expression from two expressions.
        /// </param>
        /// <returns>
        /// A string describing the comparison operator (e.g., "greater than").
        /// Returns an empty string if the comparison operator is unknown.
        /// </returns>
        private static string GetOpName(Func<Expression, Expression, BinaryExpression> compareFactory)
        {
            // Compared by delegate equality against the Expression factory methods. Any other
            // factory gives an empty operator name.
            if (compareFactory == Expression.GreaterThan) return "greater than";
            if (compareFactory == Expression.GreaterThanOrEqual) return "greater than or equal to";
            if (compareFactory == Expression.LessThan) return "less than";
            if (compareFactory == Expression.LessThanOrEqual) return "less than or equal to";
            if (compareFactory == Expression.Equal) return "equal to";
            return string.Empty;
        }

        /// <summary>
        /// Adds a comparison validation to the current rule ensuring that a numeric property satisfies
        /// a specified comparison.
        /// </summary>
        /// <param name="compareFactory">
        /// A function that creates a binary comparison expression from two expressions.
        /// </param>
        /// <param name="value">
        /// The value to compare against the property.
        /// </param>
        /// <param name="errorMessage">An optional error message to assign upon
        /// validation failure.</param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        /// <typeparam name="TValue">
        /// The numeric type or other comparable type used in the comparison.
        /// </typeparam>
        private IRule<T> AddComparableRequirement<TValue>(
            Func<Expression, Expression, BinaryExpression> compareFactory,
            TValue value,
            string? errorMessage
        ) where TValue : IComparable
        {
            // Unlike the string builders, a non-numeric property throws here when the rule is
            // built.
            if (!TryGetNumericPropertyAccess(out var PropertyExpression))
            {
                throw new InvalidOperationException($"Comparison rules apply only to numeric properties. '{RulePropertyName}' is not numeric.");
            }

            var Parameter = Expression.Parameter(typeof(T), "instance");

            var Property = Expression.Invoke(PropertyExpression!, Parameter);

            var Constant = Expression.Constant(value);

            Expression LeftHandSide = Property;
            Expression RightHandSide = Constant;
            // An int property with a long 5 converts the constant to int. Convert is unchecked, so
            // 4294967296 becomes 0.
            if (Constant.Type != Property.Type)
            {
                try
                {
                    var PropertyType = Nullable.GetUnderlyingType(Property.Type) ?? Property.Type;
                    // TypeCode puts all integer types at or below UInt64, with Single, Double and
                    // Decimal above. An integer property against a floating or decimal constant is
                    // widened, so int 3 > 2.5 holds instead of 2.5 being truncated to 2.
                    if (Type.GetTypeCode(PropertyType) <= TypeCode.UInt64 && Type.GetTypeCode(Constant.Type) is >= TypeCode.Single and <= TypeCode.Decimal)
                    {
                        // Nullability is kept: int? against 2.5 compares as double?.
                        var CommonType = PropertyType == Property.Type ? Constant.Type : typeof(Nullable<>).MakeGenericType(Constant.Type);
                        LeftHandSide = Expression.Convert(Property, CommonType);
                        RightHandSide = Expression.Convert(Constant, CommonType);
                    }
                    else
                        RightHandSide = Expression.Convert(Constant, Property.Type);
                }
                catch
                {
                    // If no conversion exists, the constant is kept unchanged, and compareFactory
                    // then raises the type mismatch while the rule is built.
                    RightHandSide = Constant;
                }
            }

            Expression NotNullCheck;

            if (!Property.Type.IsValueType)
            {
                NotNullCheck = Expression.NotEqual(Property, Expression.Constant(null, Property.Type));
            }
            else
            {
                // Nullable numerics are value types too. A null value makes the lifted comparison
                // false, so it fails.
                NotNullCheck = Expression.Constant(true);
            }

            var ComparisonExpression = compareFactory(LeftHandSide, RightHandSide);

            var FinalCondition = Expression.AndAlso(NotNullCheck, ComparisonExpression);

            var Lambda = Expression.Lambda<Func<T, bool>>
                (
                    FinalCondition,
                    Parameter
                );

            var OpName = GetOpName(compareFactory);

            // value is formatted with the current culture, so 2.5 may read "2,5".
            var Message = errorMessage ?? BuildDefaultMessage(MessageName, OpName, value!);

            ValidationExpressions.Add(new (Lambda, Message));

            return this;
        }

        /// <summary>
        /// Validates that the property value is greater than a specified value.
        /// </summary>
        /// <typeparam name="TValue">
        /// The type of the comparison value. It must implement <see cref="IComparable"/>.
        /// </typeparam>
        /// <param name="value">
        /// The value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> GreaterThan<TValue>(TValue value, string? errorMessage = null) where TValue : IComparable
            => AddComparableRequirement(Expression.GreaterThan, value, errorMessage);

        /// <summary>
        /// Validates that the property value is greater than or equal to a specified value.
        /// </summary>
        /// <typeparam name="TValue">
        /// The type of the comparison value. It must implement <see cref="IComparable"/>.
        /// </typeparam>
        /// <param name="value">
        /// The value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> GreaterOrEqual<TValue>(TValue value, string? errorMessage = null) where TValue : IComparable
            => AddComparableRequirement(Expression.GreaterThanOrEqual, value, errorMessage);

        /// <summary>
        /// Validates that the property value is less than a specified value.
        /// </summary>
        /// <typeparam name="TValue">
        /// The type of the comparison value. It must implement <see cref="IComparable"/>.
        /// </typeparam>
        /// <param name="value">
        /// The value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> LessThan<TValue>(TValue value, string? errorMessage = null) where TValue : IComparable
            => AddComparableRequirement(Expression.LessThan, value, errorMessage);

        /// <summary>
        /// Validates that the property value is less than or equal to a specified value.
        /// </summary>
        /// <typeparam name="TValue">
        /// The type of the comparison value. It must implement <see cref="IComparable"/>.
        /// </typeparam>
        /// <param name="value">
        /// The value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> LessOrEqual<TValue>(TValue value, string? errorMessage = null) where TValue : IComparable
            => AddComparableRequirement(Expression.LessThanOrEqual, value, errorMessage);

        /// <summary>
        /// Validates that the property value is equal to a specified value.
        /// </summary>
        /// <typeparam name="TValue">
        /// The type of the comparison value. It must implement <see cref="IComparable"/>.
        /// </typeparam>
        /// <param name="value">
        /// The value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> EqualTo<TValue>(TValue value, string? errorMessage = null) where TValue : IComparable
            => AddComparableRequirement(Expression.Equal, value, errorMessage);

        /// <summary>
        /// Validates that the property is not empty.
        /// </summary>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> WithEmpty(string? errorMessage = null)
            => WithEmpy(errorMessage);

        /// <summary>
        /// Validates that the property value is greater than the specified long integer value.
        /// </summary>
        /// <param name="value">The long integer value to compare against.</param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> GreaterThan(long value, string? errorMessage = null)
            => AddComparableRequirement(Expression.GreaterThan, value, errorMessage);

        /// <summary>
        /// Validates that the property value is greater than or equal to the specified long integer value.
        /// </summary>
        /// <param name="value">
        /// The long integer value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> GreaterOrEqual(long value, string? errorMessage = null)
            => AddComparableRequirement(Expression.GreaterThanOrEqual, value, errorMessage);

        /// <summary>
        /// Validates that the property value is less than the specified long integer value.
        /// </summary>
        /// <param name="value">
        /// The long integer value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> LessThan(long value, string? errorMessage = null)
            => AddComparableRequirement(Expression.LessThan, value, errorMessage);

        /// <summary>
        /// Validates that the property value is less than or equal to the specified long integer value.
        /// </summary>
        /// <param name="value">
        /// The long integer value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> LessOrEqual(long value, string? errorMessage = null)
            => AddComparableRequirement(Expression.LessThanOrEqual, value, errorMessage);

        /// <summary>
        /// Validates that the property value is equal to the specified long integer value.
        /// </summary>
        /// <param name="value">
        /// The long integer value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> EqualTo(long value, string? errorMessage = null)
            => AddComparableRequirement(Expression.Equal, value, errorMessage);

        /// <summary>
        /// Validates that the property value is greater than the specified double value.
        /// </summary>
        /// <param name="value">
        /// The double value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> GreaterThan(double value, string? errorMessage = null)
            => AddComparableRequirement(Expression.GreaterThan, value, errorMessage);

        /// <summary>
        /// Validates that the property value is greater than or equal to the specified double value.
        /// </summary>
        /// <param name="value">
        /// The double value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> GreaterOrEqual(double value, string? errorMessage = null)
            => AddComparableRequirement(Expression.GreaterThanOrEqual, value, errorMessage);

        /// <summary>
        /// Validates that the property value is less than the specified double value.
        /// </summary>
        /// <param name="value">
        /// The double value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> LessThan(double value, string? errorMessage = null)
            => AddComparableRequirement(Expression.LessThan, value, errorMessage);

        /// <summary>
        /// Validates that the property value is less than or equal to the specified double value.
        /// </summary>
        /// <param name="value">
        /// The double value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> LessOrEqual(double value, string? errorMessage = null)
            => AddComparableRequirement(Expression.LessThanOrEqual, value, errorMessage);

        /// <summary>
        /// Validates that the property value is equal to the specified double value.
        /// </summary>
        /// <param name="value">
        /// The double value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> EqualTo(double value, string? errorMessage = null)
            => AddComparableRequirement(Expression.Equal, value, errorMessage);

        /// <summary>
        /// Validates that the property value is greater than the specified decimal value.
        /// </summary>
        /// <param name="value">
        /// The decimal value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> GreaterThan(decimal value, string? errorMessage = null)
            => AddComparableRequirement(Expression.GreaterThan, value, errorMessage);

        /// <summary>
        /// Validates that the property value is greater than or equal to the specified decimal value.
        /// </summary>
        /// <param name="value">
        /// The decimal value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> GreaterOrEqual(decimal value, string? errorMessage = null)
            => AddComparableRequirement(Expression.GreaterThanOrEqual, value, errorMessage);

        /// <summary>
        /// Validates that the property value is less than the specified decimal value.
        /// </summary>
        /// <param name="value">
        /// The decimal value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> LessThan(decimal value, string? errorMessage = null)
            => AddComparableRequirement(Expression.LessThan, value, errorMessage);

        /// <summary>
        /// Validates that the property value is less than or equal to the specified decimal value.
        /// </summary>
        /// <param name="value">
        /// The decimal value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> LessOrEqual(decimal value, string? errorMessage = null)
            => AddComparableRequirement(Expression.LessThanOrEqual, value, errorMessage);

        /// <summary>
        /// Validates that the property value is equal to the specified decimal value.
        /// </summary>
        /// <param name="value">
        /// The decimal value to compare against.
        /// </param>
        /// <param name="errorMessage">
        /// An optional error message displayed if validation fails.
        /// </param>
        /// <returns>An <see cref="IRule{T}">rule</see> object.</returns>
        public IRule<T> EqualTo(decimal value, string? errorMessage = null)
            => AddComparableRequirement(Expression.Equal, value, errorMessage);

        /// <summary>
        /// Attempts to retrieve and validate the lambda expression for a numeric property.
        /// </summary>
        /// <param name="lambda">The retrieved lambda expression if valid.</param>
        /// <returns>
        /// True if the lambda expression is recognized as representing a numeric property;
        /// otherwise, false.
        /// </returns>
        private bool TryGetNumericPropertyAccess(out LambdaExpression lambda)
        {
            // Requires a property expression on the rule. int? counts as numeric after unwrapping;
            // char, bool and enums do not.
            lambda = propertyExpressionField!;
            var Type = lambda.Body.Type;

            if (Type.IsGenericType && Type.GetGenericTypeDefinition() == typeof(Nullable<>))
                Type = Nullable.GetUnderlyingType(Type)!;

            return
                Type == typeof(byte) ||
                Type == typeof(sbyte) ||
                Type == typeof(short) ||
                Type == typeof(ushort) ||
                Type == typeof(int) ||
                Type == typeof(uint) ||
                Type == typeof(long) ||
                Type == typeof(ulong) ||
                Type == typeof(float) ||
                Type == typeof(double) ||
                Type == typeof(decimal);
        }
    }
}
