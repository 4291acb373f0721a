/*
 * A text input bound to a numeric value. Typed text is assigned to CurrentValueAsString without
 * filtering, and InputBase parses it through TryParseValueFromString after NormalizeNumberString
 * has kept only digits, signs and marks and mapped '.' and ',' to the culture's decimal separator.
 * The input shows CurrentValueAsString as InputBase returns it, and falls back to a general-format
 * number from CurrentValue when that text is blank. Culture comes from CultureInfoName or the
 * current culture.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Text.RegularExpressions;

namespace WelnoNix.Core.BlazorComponents.Components.Input.Components;

public class InputOnlyNumber<TValue> : InputBase<TValue>
{

    private string DefaultCultureInfoName = "es-CO";

    [Parameter]
    public string? CultureInfoName { get; set; }

    [Parameter]
    public string ParsingErrorMessage { get; set; } = "The {0} field must be a number.";


    #region buildRenderTree
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "step", "any");
        builder.AddMultipleAttributes(2, AdditionalAttributes!);
        builder.AddAttribute(3, "type", "text");
        builder.AddAttribute(4, "class", CssClass);
        // The one-argument call binds to the instance FormatValue(string) below, because C#
        // prefers an overload that needs no default argument over the static one with an optional
        // culture.
        builder.AddAttribute(5, "value", FormatValue(this.CurrentValueAsString));
        // Each keystroke assigns the raw text and so triggers parsing and validation in InputBase;
        // letters are stripped during normalization, so "12a" is accepted as 12.
        builder.AddAttribute(6, "oninput", EventCallback.Factory.CreateBinder<string>(this, value => this.CurrentValueAsString = value, CurrentValueAsString));
        builder.CloseElement();

    }
    #endregion

    #region metodos privados

    /// <summary>
    /// Title-cases the text after lower-casing it, using the given culture or the current one;
    /// blank text is returned as is.
    /// </summary>
    static string FormatValue(string value, CultureInfo? culture = null)
    {
        return FormatStringValueCore(value, culture);
    }
    static string FormatStringValueCore(string value, CultureInfo? culture)
    {
        culture ??= CultureInfo.CurrentCulture;

        if (!string.IsNullOrWhiteSpace(value))
        {
            return culture.TextInfo.ToTitleCase(value.ToLower());
        }
        else
        {
            return value;
        }
    }

    /// <summary>
    /// Same rules as the decimal input: with both '.' and ',' present, the rightmost is the decimal
    /// mark and the others are removed ("1.234,5" → "1234" + separator + "5"); with one kind of
    /// mark, each occurrence becomes the culture's decimal separator.
    /// </summary>
    private static string NormalizeNumberString(string input, CultureInfo culture)
    {
        if (string.IsNullOrWhiteSpace(input))
            return string.Empty;

        input = input.Trim();

        // Permitir solo dígitos y separadores
        input = Regex.Replace(input, @"[^0-9.,-]", "");

        bool hasDot = input.Contains('.');
        bool hasComma = input.Contains(',');

        string decimalSeparator = culture.NumberFormat.NumberDecimalSeparator;

        if (hasDot && hasComma)
        {
            // Determinar último separador como decimal
            int lastDot = input.LastIndexOf('.');
            int lastComma = input.LastIndexOf(',');
            int lastPos = Math.Max(lastDot, lastComma);

            int decimalDigits = input.Length - lastPos - 1;

            string integerPart = input.Replace(".", "").Replace(",", "");

            // When the last mark ends the string or nothing is left in front of the decimal
            // digits, only the remaining digits and sign are returned, with no decimal part.
            if (decimalDigits > 0 && integerPart.Length > decimalDigits)
            {
                int splitIndex = integerPart.Length - decimalDigits;
                return integerPart.Substring(0, splitIndex) + decimalSeparator + integerPart.Substring(splitIndex);
            }

            return integerPart;
        }

        if (hasDot)
            return input.Replace(".", decimalSeparator);
        if (hasComma)
            return input.Replace(",", decimalSeparator);

        return input;
    }
    private string FormatValue(string value)
    {
        var culture = !string.IsNullOrWhiteSpace(CultureInfoName)
            ? new CultureInfo(CultureInfoName!)
            : CultureInfo.CurrentCulture;

        // Non-blank text is shown exactly as CurrentValueAsString returned it.
        if (!string.IsNullOrWhiteSpace(value))
        {
            return value;
        }

        // For blank text and one of the six numeric types, CurrentValue is shown with the "G"
        // format, e.g. 0 as "0". Other types, including nullable numbers, get an empty string.
        if (typeof(TValue) == typeof(decimal) || typeof(TValue) == typeof(double) || typeof(TValue) == typeof(float) ||
            typeof(TValue) == typeof(int) || typeof(TValue) == typeof(long) || typeof(TValue) == typeof(short))
        {
            decimal number = CurrentValue is not null ? Convert.ToDecimal(CurrentValue) : 0;
            return number.ToString("G", culture);
        }

        return string.Empty;
    }
    /// <summary>
    /// InputBase calls this whenever CurrentValueAsString is set. Blank text is accepted as
    /// default; anything else is normalized and parsed by type, with BindConverter handling any
    /// other TValue.
    /// </summary>
    protected override bool TryParseValueFromString(string? value, out TValue result, out string? validationErrorMessage)
    {
        var culture = !string.IsNullOrWhiteSpace(CultureInfoName)
            ? new CultureInfo(CultureInfoName!)
            : CultureInfo.CurrentCulture;

        if (string.IsNullOrWhiteSpace(value))
        {
            result = default!;
            // On success the message is an empty string rather than null, here and in every
            // successful branch below.
            validationErrorMessage = string.Empty;
            return true;
        }

        var normalized = NormalizeNumberString(value, culture);

        // Any exception from the parsers or from BindConverter is swallowed and handled like a
        // failed parse.
        try
        {
            if (typeof(TValue) == typeof(decimal))
            {
                if (decimal.TryParse(normalized, NumberStyles.Number, culture, out var decimalValue))
                {
                    result = (TValue)(object)decimalValue;
                    validationErrorMessage = string.Empty;
                    return true;
                }
            }
            else if (typeof(TValue) == typeof(double))
            {
                if (double.TryParse(normalized, NumberStyles.Number, culture, out var doubleValue))
                {
                    result = (TValue)(object)doubleValue;
                    validationErrorMessage = string.Empty;
                    return true;
                }
            }
            else if (typeof(TValue) == typeof(float))
            {
                if (float.TryParse(normalized, NumberStyles.Number, culture, out var floatValue))
                {
                    result = (TValue)(object)floatValue;
                    validationErrorMessage = string.Empty;
                    return true;
                }
            }
            else if (typeof(TValue) == typeof(int))
            {
                // int, long and short use NumberStyles.Integer, so normalized text containing a
                // decimal separator, such as "12,5", fails and gets the parsing error.
                if (int.TryParse(normalized, NumberStyles.Integer, culture, out var intValue))
                {
                    result = (TValue)(object)intValue;
                    validationErrorMessage = string.Empty;
                    return true;
                }
            }
            else if (typeof(TValue) == typeof(long))
            {
                if (long.TryParse(normalized, NumberStyles.Integer, culture, out var longValue))
                {
                    result = (TValue)(object)longValue;
                    validationErrorMessage = string.Empty;
                    return true;
                }
            }
            else if (typeof(TValue) == typeof(short))
            {
                if (short.TryParse(normalized, NumberStyles.Integer, culture, out var shortValue))
                {
                    result = (TValue)(object)shortValue;
                    validationErrorMessage = string.Empty;
                    return true;
                }
            }
            else
            {
                // para convertir a otros tipos, si existe algún tipo custom
                if (BindConverter.TryConvertTo<TValue>(normalized, culture, out var bindValue))
                {
                    result = bindValue!;
                    validationErrorMessage = string.Empty;
                    return true;
                }
            }
        }
        catch
        {
            // Silenciar errores de conversión
        }

        // Si todo falla
        result = default!;
        // The field name from FieldIdentifier fills {0}, e.g. "The Quantity field must be a
        // number."
        validationErrorMessage = string.Format(ParsingErrorMessage, FieldIdentifier.FieldName);
        return false;
    }

    #endregion
}
