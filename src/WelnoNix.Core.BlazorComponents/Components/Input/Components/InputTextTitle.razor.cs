/*
 * A text input that rewrites typed text into title case (each word capitalized, the rest
 * lower-case) and binds it to TValue through BindConverter with the invariant culture. The casing
 * is applied both to the text assigned on each keystroke and to the value rendered back into the
 * input.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace WelnoNix.Core.BlazorComponents.Components.Input.Components;


[ExcludeFromCodeCoverage]
public class InputTextTitle<TValue> : InputBase<TValue>
{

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
        builder.AddAttribute(5, "value", FormatValue(this.CurrentValueAsString));
        // Assigning the already title-cased text makes InputBase parse it, so typing "hELLO wORLD"
        // binds "Hello World".
        builder.AddAttribute(6, "oninput", EventCallback.Factory.CreateBinder<string>(this, __value => this.CurrentValueAsString = FormatValue(__value), CurrentValueAsString));
        builder.CloseElement();

    }
    #endregion

    #region metodos privados
    
    static string FormatValue(string value, CultureInfo? culture = null) =>
          FormatStringValueCore(value, culture);
    static string FormatStringValueCore(string value, CultureInfo? culture)
    {
        // When no culture is passed, which is how both calls here use it, the casing rules come
        // from the invariant culture.
        culture ??= CultureInfo.InvariantCulture;

        if (!string.IsNullOrWhiteSpace(value))
        {

            // Lower-casing first makes ToTitleCase treat every word alike, since it would
            // otherwise leave fully upper-case words such as "ABC" unchanged.
            return culture.TextInfo.ToTitleCase(value.ToLower());
        }
        else
        {
            return value;
        }
    }
    
    protected override bool TryParseValueFromString(string? value, out TValue result, out string? validationErrorMessage)
    {
        // BindConverter converts the text to TValue; when it cannot, the field name fills
        // ParsingErrorMessage's {0}.
        if (BindConverter.TryConvertTo<TValue>(value, CultureInfo.InvariantCulture, out result))
        {
            validationErrorMessage = null;
            return true;
        }
        else
        {
            // The value is invalid => set the error message
            validationErrorMessage = string.Format(ParsingErrorMessage, FieldIdentifier.FieldName);
            return false;
        }
    }
    #endregion
}
