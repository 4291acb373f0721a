/*
 * A text input bound to a numeric value that accepts digits, '.', ',' and '-' while typing and
 * shows a culture-formatted number with a fixed count of decimals. Each keystroke goes through
 * HandleInput into CurrentValueAsString, which makes InputBase call TryParseValueFromString. On
 * blur, FormatInput parses the text again and writes CurrentValue directly. Both parsing paths
 * first run the text through NormalizeNumberString, which decides which '.' or ',' is the decimal
 * mark. HasFocus is set by the focus and blur handlers and makes FormatValue show the plain value
 * while editing and the grouped, rounded form afterwards.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Forms;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace WelnoNix.Core.BlazorComponents.Components.Input.Components;

[ExcludeFromCodeCoverage]
public class InputDecimal<TValue> : InputBase<TValue>
{
    /// <summary>
    /// Culture used for display when CultureInfoName is null; parsing instead falls back to
    /// CultureInfo.CurrentCulture, so with no CultureInfoName the display and the parsing cultures
    /// can differ.
    /// </summary>
    private readonly string DefaultCultureInfoName = "es-CO";

    [Parameter]
    public int DecimalPlaces { get; set; } = 2;

    [Parameter]
    public string? CultureInfoName { get; set; }

    [Parameter]
    public bool ShowThousandSeparator { get; set; } = true;

    [Parameter]
    public string ParsingErrorMessage { get; set; } = "The {0} field must be a valid numeric value.";

    /// <summary>
    /// True between the input's focus and blur events; FormatValue reads it to choose between plain
    /// and formatted text.
    /// </summary>
    private bool HasFocus;

    #region buildRenderTree
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "step", "any");
        builder.AddMultipleAttributes(2, AdditionalAttributes!);
        builder.AddAttribute(3, "type", "text");
        builder.AddAttribute(4, "class", CssClass);
        // The value attribute is produced from CurrentValue, not from the typed text.
        builder.AddAttribute(5, "value", FormatValue(CurrentValue));
        // CreateBinder hands the raw input string to HandleInput on every keystroke;
        // CurrentValueAsString is the binder's existing value.
        builder.AddAttribute(6, "oninput", EventCallback.Factory.CreateBinder<string>(this, value => { HandleInput(value); }, CurrentValueAsString));
        builder.AddAttribute(7, "onfocus", EventCallback.Factory.Create(this, () =>  HasFocus = true));
        builder.AddAttribute(8, "onblur", EventCallback.Factory.Create(this, () => HandleBlur()));
        builder.CloseElement();

    }
    #endregion

    private void HandleInput(string value)
    {
        // Drops every character except digits, '.', ',' and '-', e.g. "$ 1.234,5a" becomes
        // "1.234,5"; assigning CurrentValueAsString makes InputBase parse it through
        // TryParseValueFromString and update CurrentValue and the validation state.
        CurrentValueAsString = Regex.Replace(value, @"[^0-9.,-]", "");
    }
    private void HandleBlur()
    {
        // Parses the text once more before HasFocus is cleared, so the render after the blur
        // formats the final value with FormatNumber.
        FormatInput();
        HasFocus = false;
    }
    /// <summary>
    /// Rewrites the user's '.' and ',' marks into the given culture's decimal separator after
    /// keeping only digits, '.', ',' and '-'; null, empty or blank input yields an empty string.
    /// </summary>
    private string NormalizeNumberString(string input, CultureInfo culture)
    {
        if (string.IsNullOrWhiteSpace(input))
            return string.Empty;

        input = input.Trim();

        // Permitir solo dígitos y separadores
        input = Regex.Replace(input, @"[^0-9.,-]", "");

        bool hasDot = input.Contains('.');
        bool hasComma = input.Contains(',');

        string decimalSeparator = culture.NumberFormat.NumberDecimalSeparator;

        // With both marks present, the rightmost one is the decimal point and every other mark is
        // dropped as a thousands separator. Example: "1.234,56" gives lastPos 5, decimalDigits
        // 8-5-1 = 2, integerPart "123456", a split at 4, and "1234" + separator + "56"; "1,234.56"
        // yields the same.
        if (hasDot && hasComma)
        {
            // Determinar último separador como decimal
            int lastDot = input.LastIndexOf('.');
            int lastComma = input.LastIndexOf(',');
            int lastPos = Math.Max(lastDot, lastComma);

            int decimalDigits = input.Length - lastPos - 1;

            string integerPart = input.Replace(".", "").Replace(",", "");

            // If the last mark ends the string ("1.234," gives decimalDigits 0) or nothing is left
            // in front of the decimal digits, the marks are just removed and the rest is returned
            // with no decimal part.
            if (decimalDigits > 0 && integerPart.Length > decimalDigits)
            {
                int splitIndex = integerPart.Length - decimalDigits;
                return integerPart.Substring(0, splitIndex) + decimalSeparator + integerPart.Substring(splitIndex);
            }

            return integerPart;
        }

        // With a single kind of mark, each occurrence becomes the culture's decimal separator, so
        // "12.5" and "12,5" both read as twelve and a half.
        if (hasDot)
            return input.Replace(".", decimalSeparator);
        if (hasComma)
            return input.Replace(",", decimalSeparator);

        return input;
    }
    /// <summary>
    /// Culture comes from CultureInfoName or the current culture. Only the six listed non-nullable
    /// numeric types are handled; any other TValue leaves CurrentValue untouched. A parsed decimal
    /// is converted with Convert.ChangeType, which for int, long and short rounds to the nearest
    /// even integer (2,5 becomes 2) and throws OverflowException when the value is out of range.
    /// Text that cannot be parsed resets CurrentValue to default.
    /// </summary>
    private void FormatInput()
    {
        // Determina cultura
        var culture = !string.IsNullOrWhiteSpace(CultureInfoName)
            ? new CultureInfo(CultureInfoName!)
            : CultureInfo.CurrentCulture;

        // Si el tipo es numérico
        if (typeof(TValue) == typeof(decimal) || typeof(TValue) == typeof(double) ||
            typeof(TValue) == typeof(float) || typeof(TValue) == typeof(int) ||
            typeof(TValue) == typeof(long) || typeof(TValue) == typeof(short))
        {
            // Normaliza la cadena
            var normalized = NormalizeNumberString(CurrentValueAsString, culture);

            // Intent parse con la cultura; asumimos estilo Number para permitir miles y decimales
            if (decimal.TryParse(normalized, NumberStyles.Number, culture, out var number))
            {
                // Guardar el valor como decimal (se convierte internamente al tipo TValue)
                CurrentValue = (TValue)Convert.ChangeType(number, typeof(TValue), culture);
            }
            else
            {
                // Si no es parseable, lo dejamos sin valor
                CurrentValue = default!;
            }
        }
    }
    /// <summary>
    /// Builds the display text for a value using CultureInfoName, or es-CO when that is null.
    /// </summary>
    private string FormatValue(TValue value)
    {
        var culture = new CultureInfo(CultureInfoName ?? DefaultCultureInfoName);
        // A default value of one of the six numeric types is shown as formatted zero, e.g. "0,00"
        // in es-CO with the default parameters, even while focused. A default of any other TValue,
        // including nullable numbers, shows an empty string.
        if (EqualityComparer<TValue>.Default.Equals(value, default))
        {
            // Si el tipo es númerico

            if (typeof(TValue) == typeof(decimal) || typeof(TValue) == typeof(double) || typeof(TValue) == typeof(float) ||
                typeof(TValue) == typeof(int) || typeof(TValue) == typeof(long) || typeof(TValue) == typeof(short))
            {
                decimal number = CurrentValue is not null ? Convert.ToDecimal(CurrentValue) : 0;
                return FormatNumber(number, culture);
            }
            return string.Empty;
        }
        // While the input has focus, the value is shown with ToString() in the current culture,
        // without grouping or fixed decimals, so the user edits plain digits.
        if (HasFocus)
        {
            return value?.ToString() ?? string.Empty;
        }
        // Intentamos mostrar con formato numérico si es un tipo numérico
        if (value is decimal || value is double || value is float || value is int || value is long || value is short)
        {
            // Boxed nullable values also match these type tests, so a decimal? holding 1234.5 is
            // shown as "1.234,50" in es-CO.
            decimal number = Convert.ToDecimal(value);
            return FormatNumber(number, culture);
        }

        return value?.ToString() ?? string.Empty;
    }
    /// <summary>
    /// The format is "N" or "F" followed by DecimalPlaces: 1234.567 with DecimalPlaces 2 becomes
    /// "N2" → "1.234,57" or "F2" → "1234,57" in es-CO.
    /// </summary>
    private string FormatNumber(decimal number, CultureInfo culture)
    {
        // Usa formato "N" para miles + decimales, "F" solo decimales
        string format = ShowThousandSeparator ? "N" : "F";
        format += DecimalPlaces.ToString();

        // El parámetro DecimalPlaces indica la cantidad de decimales, por ejemplo 2
        return number.ToString(format, culture);
    }
    /// <summary>
    /// InputBase calls this whenever CurrentValueAsString is set. Each type-specific branch parses
    /// the normalized text with the culture, and any failure falls through to the shared error at
    /// the end.
    /// </summary>
    protected override bool TryParseValueFromString(string? value, out TValue result, out string? validationErrorMessage)
    {

        var culture = !string.IsNullOrWhiteSpace(CultureInfoName)
            ? new CultureInfo(CultureInfoName)
            : CultureInfo.CurrentCulture;

        // Blank text is accepted as the type's default (null for nullable types, 0 for numbers)
        // with no validation message.
        if (string.IsNullOrWhiteSpace(value))
        {
            result = default!;
            validationErrorMessage = null;
            return true;
        }

        // Usamos la normalización para aceptar comas y puntos
        var normalized = NormalizeNumberString(value, culture);

        // Intentar parsear según el tipo esperado
        if (typeof(TValue) == typeof(decimal))
        {
            if (decimal.TryParse(normalized, NumberStyles.Number, culture, out var decimalValue))
            {
                result = (TValue)(object)decimalValue;
                validationErrorMessage = null;
                return true;
            }
        }
        else if (typeof(TValue) == typeof(double))
        {
            if (double.TryParse(normalized, NumberStyles.Number, culture, out var doubleValue))
            {
                result = (TValue)(object)doubleValue;
                validationErrorMessage = null;
                return true;
            }
        }
        else if (typeof(TValue) == typeof(float))
        {
            if (float.TryParse(normalized, NumberStyles.Number, culture, out var floatValue))
            {
                result = (TValue)(object)floatValue;
                validationErrorMessage = null;
                return true;
            }
        }
        else if (typeof(TValue) == typeof(int))
        {
            // Integer types use NumberStyles.Integer, which allows no decimal point, so "12,5"
            // fails here and is reported through ParsingErrorMessage.
            if (int.TryParse(normalized, NumberStyles.Integer, culture, out var intValue))
            {
                result = (TValue)(object)intValue;
                validationErrorMessage = null;
                return true;
            }
        }
        else if (typeof(TValue) == typeof(long))
        {
            if (long.TryParse(normalized, NumberStyles.Integer, culture, out var longValue))
            {
                result = (TValue)(object)longValue;
                validationErrorMessage = null;
                return true;
            }
        }
        else if (typeof(TValue) == typeof(short))
        {
            if (short.TryParse(normalized, NumberStyles.Integer, culture, out var shortValue))
            {
                result = (TValue)(object)shortValue;
                validationErrorMessage = null;
                return true;
            }
        }
        else
        {
            // para convertir a otros tipos, si existe algún tipo custom
            if (BindConverter.TryConvertTo<TValue>(normalized, culture, out var bindValue))
            {
                result = bindValue!;
                validationErrorMessage = null;
                return true;
            }
        }

        result = default!;
        // The bound field's name replaces {0}, e.g. "The Price field must be a valid numeric
        // value."
        validationErrorMessage = string.Format(ParsingErrorMessage, FieldIdentifier.FieldName);
        return false;
    }
}
