/*
 * A select input that parses int and int? itself and leaves every other TValue to InputSelect's
 * own parsing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components.Forms;

namespace WelnoNix.Core.BlazorComponents.Components.Input.Components;

[ExcludeFromCodeCoverage]
public class InputSelectNumber<TValue> : InputSelect<TValue>
{
    protected override bool TryParseValueFromString(string value, out TValue result, out string validationErrorMessage)
    {

        if (typeof(TValue) == typeof(int) || typeof(TValue) == typeof(int?))
        {
            // For int?, an empty option value means no selection and binds null; for int, an empty
            // value fails below.
            if (typeof(TValue) == typeof(int?) && string.IsNullOrEmpty(value))
            {
                result = default!;
                validationErrorMessage = null!;
                return true;
            }

            // int.TryParse uses the current culture and integer style, so "42" binds 42, while
            // "4.2" is rejected with the message below.
            if (int.TryParse(value, out var intOutput))
            {
                result = (TValue)(object)intOutput;
                validationErrorMessage = null!;
                return true;
            }

            result = default!;
            validationErrorMessage = $"The selected value {value} is not a valid number.";
            return false;
        }
        return base.TryParseValueFromString(value, out result, out validationErrorMessage);

    }
}
