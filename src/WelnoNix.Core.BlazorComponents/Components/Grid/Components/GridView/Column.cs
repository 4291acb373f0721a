/*
 * Renders one grid column cell in one of three modes, chosen by the cascaded Item. With no item it
 * draws a header cell with a label, sort arrows and an optional text filter. With an item and no
 * child content it reads a property by a dotted path and formats it. Otherwise it wraps the child
 * content in a cell. At initialization the column registers its name and label with the parent
 * through cascaded callbacks; header clicks report sort changes and filter typing sends a
 * FilterFromQuery through the column filter callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums;
using WelnoNix.Core.BlazorComponents.Components.Icons.Components;
using WelnoNix.Core.Entities.Paginations;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace WelnoNix.Core.BlazorComponents.Components.Grid.Components.GridView;

/// <summary>
/// Generic over the row type, so filter availability is checked against TItem's declared property
/// types while cell values are read from each row's runtime type.
/// </summary>
public class Column<TItem> : ComponentBase
{
    [Parameter] public string Name { get; set; }
    [Parameter] public string Label { get; set; }

    /// <summary>
    /// Null marks the header instance; BuildRenderTree uses this to choose between th and td
    /// output.
    /// </summary>
    [CascadingParameter] public TItem Item { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public DisplayLabel DisplayLabel { get; set; }
    /// <summary>
    /// SortAsync overwrites this locally after a click; a parent re-render that supplies
    /// SortDirection replaces it again.
    /// </summary>
    [Parameter] public SortDirection SortDirection { get; set; } = SortDirection.NotSet;

    [CascadingParameter]
    public Func<string, SortDirection, Task> SortChangedAsync { get; set; } = (_, _) => Task.CompletedTask;

    [CascadingParameter]
    public Action<string>? RegisterVisibleProperty { get; set; }

    [CascadingParameter]
    public Action<string, string>? RegisterColumnLabel { get; set; }

    [Parameter] public Alignment Alignment { get; set; } = Alignment.Center;
    [Parameter] public string Format { get; set; } = string.Empty;
    [Parameter] public string Mask { get; set; } = string.Empty;
    [Parameter] public string Style { get; set; } = string.Empty;

    /// <summary>
    /// Bound by cascade name, which is what separates it from GlobalFilterChangedAsync, since both
    /// share the same delegate type.
    /// </summary>
    [CascadingParameter(Name = "OnColumnFilterChanged")] public Func<FilterFromQuery, Task> FilterChangedAsync { get; set; }
        = _ => Task.CompletedTask;
    [CascadingParameter(Name = "OnGlobalFilterChanged")] public Func<FilterFromQuery, Task> GlobalFilterChangedAsync { get; set; }
        = _ => Task.CompletedTask;

    [Parameter] public bool EnableFilter { get; set; }
    [Parameter] public string? FilterOperator { get; set; } = "contains"; // default
    /// <summary>
    /// When set, it replaces Name as the filter's Property, so filtering can target a different
    /// path than the displayed value.
    /// </summary>
    [Parameter] public string? FilterComplex { get; set; }
    /// <summary>
    /// Holds the untrimmed text last accepted by OnFilterChanged and is written back as the input's
    /// value on each render.
    /// </summary>
    private string? CurrentFilterValue { get; set; }

    /// <summary>
    /// Runs once per instance, so a column registers only when it first appears. A column without
    /// Name registers nothing, and the label is sent only when both Name and Label are non-blank.
    /// </summary>
    protected override void OnInitialized()
    {
        if (!string.IsNullOrWhiteSpace(Name))
        {
            RegisterVisibleProperty?.Invoke(Name);
        }
        if (!string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(Label))
        {
            RegisterColumnLabel?.Invoke(Name, Label);
        }
    }
    /// <summary>
    /// Devuelve una cadena CSS para alinear texto según el enum <see cref="Alignment"/>.
    /// </summary>
    /// <param name="alignment">
    /// Valor del enum que determina la alineación:
    /// - <see cref="Alignment.Center"/>: "text-center"  
    /// - <see cref="Alignment.Left"/>: "text-left"  
    /// - <see cref="Alignment.Right"/>: "text-end"  
    /// </param>
    /// <returns>
    /// Cadena CSS correspondiente a la alineación.  
    /// Si el valor no coincide, devuelve "text-center" por defecto.
    /// </returns>
    private static string GetAlignment(Alignment alignment) =>
        alignment switch
        {
            Alignment.NotSet => "text-center",
            Alignment.Left => "text-left",
            Alignment.Center => "text-center",
            Alignment.Right => "text-end",
            _ => "text-center",
        };
    /// <summary>
    /// Cycles the direction: NotSet and Asc both become Desc, and Desc becomes Asc. The first click
    /// therefore sorts descending and later clicks alternate; the new value goes to
    /// SortChangedAsync with the column name.
    /// </summary>
    private async Task SortAsync(string name)
    {
        // The header click passes Name, so a column without Name sends no sort change.
        if (name is null) return;

        SortDirection = SortDirection == SortDirection.NotSet ? SortDirection.Desc : SortDirection == SortDirection.Asc ? SortDirection.Desc : SortDirection.Asc;

        await SortChangedAsync.Invoke(name, SortDirection); // notificar cambio

    }
    /// <summary>
    /// Maps a direction to a class string naming the next direction: NotSet gives "notset", Asc
    /// gives "desc active", Desc gives "asc active".
    /// </summary>
    private static string ClassSort(SortDirection SortDirection)
    {
        var classes = (SortDirection == SortDirection.NotSet) ? SortDirection.NotSet.ToString().ToLowerInvariant() :
            (SortDirection == SortDirection.Asc) ? SortDirection.Desc.ToString().ToLowerInvariant() + " active" :
            SortDirection.Asc.ToString().ToLowerInvariant() + " active";
        return classes;

    }
    /// <summary>
    /// Maps a class string back. Anything containing "notset" yields "asc". Anything containing
    /// "active" yields "desc" for exactly "asc active" and "asc" otherwise. Any other string yields
    /// "desc active" for exactly "asc" and "asc active" otherwise.
    /// </summary>
    private static string ClassSort(string SortDirection)
    {
        if (SortDirection.Contains("notset"))
        {
            return SortDirection == "asc" ? "desc" : "asc";
        }
        else if (SortDirection.Contains("active"))
        {
            return SortDirection == "asc active" ? "desc" : "asc";
        }
        else
        {
            return SortDirection == "asc" ? "desc active" : "asc active";
        }

    }
    /// <summary>
    /// Convierte una cadena a formato PascalCase.
    /// </summary>
    /// <param name="input">Cadena de entrada a convertir.</param>
    /// <returns>Cadena en PascalCase.</returns>
    private static string ToPascalCase(string input)
    {
        // Blank or null input comes back unchanged, so a null Label stays null.
        if (string.IsNullOrWhiteSpace(input))
            return input;

        // Splits on spaces, hyphens and underscores, uppercases each word's first letter and
        // lowercases the rest, then joins with no separators; "first-name_ID" becomes
        // "FirstNameId".
        return string.Join("", input
            .Split(new[] { ' ', '-', '_' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(word => char.ToUpperInvariant(word[0]) + word.Substring(1).ToLowerInvariant()));
    }
    /// <summary>
    /// Convierte una cadena a formato camelCase.
    /// </summary>
    /// <param name="input">Cadena de entrada a convertir.</param>
    /// <returns>Cadena en camelCase.</returns>
    private static string ToCamelCase(string input)
    {
        var pascal = ToPascalCase(input);
        // Lowercases only the first character of the PascalCase result, so "first name" becomes
        // "firstName".
        return string.IsNullOrEmpty(pascal) ? pascal : char.ToLowerInvariant(pascal[0]) + pascal.Substring(1);
    }
    /// <summary>
    /// Null renders as empty text. A non-blank Mask takes precedence over Format, Format applies
    /// under the current culture, and with neither the plain ToString text is returned.
    /// </summary>
    private string FormatValue(object? value)
    {
        if (value == null)
            return string.Empty;

        var raw = value.ToString() ?? string.Empty;

        try
        {
            if (!string.IsNullOrWhiteSpace(Mask))
                return ApplyMask(raw, Mask);

            if (!string.IsNullOrWhiteSpace(Format))
            {
                // Case: valor es string pero sólo con dígitos → tratar como número
                if (value is string str && long.TryParse(str, out var numFromString))
                {
                    return numFromString.ToString(Format, CultureInfo.CurrentCulture);
                }

                if (value is IFormattable formattable)
                {
                    return formattable.ToString(Format, CultureInfo.CurrentCulture);
                }
            }

            return raw;
        }
        catch
        {
            return raw;
        }
    }

    /// <summary>
    /// Keeps only the input's digits and fills each 'x', 'X' or '#' in the mask with the next
    /// digit, copying other mask characters as they are. "(555) 12-34" with "###-####" gives
    /// "555-1234". When digits run out the slots become '0', so "12" with "##-##" gives "12-00";
    /// surplus digits are dropped.
    /// </summary>
    private static string ApplyMask(string input, string mask)
    {
        var digits = new string(input.Where(char.IsDigit).ToArray());
        var result = new System.Text.StringBuilder();
        int idx = 0;

        foreach (var maskChar in mask)
        {
            if (maskChar == 'x' || maskChar == 'X' || maskChar == '#')
            {
                result.Append(idx < digits.Length ? digits[idx++] : '0');
            }
            else
            {
                result.Append(maskChar);
            }
        }

        return result.ToString();
    }

    private async Task OnFilterChanged(string value)
    {
        // A trimmed value of exactly one character is ignored and CurrentFilterValue keeps its old
        // text. An empty value still passes, so clearing the box sends a filter with an empty
        // Value.
        if (value.Trim().Length == 1)
            return;

        CurrentFilterValue = value;

        // Property falls back from FilterComplex to Name, and Operator falls back to "contains";
        // only Value is trimmed.
        var filter = new FilterFromQuery
        {
            Property = FilterComplex ?? Name,
            Operator = FilterOperator ?? "contains",
            Value = value.Trim()
        };

        if (FilterChangedAsync != null)
            await FilterChangedAsync(filter);
    }

    /// <summary>
    /// Decides whether the header shows a filter box: only a path resolving to exactly string
    /// qualifies, so numeric or other property types never get one.
    /// </summary>
    private static bool IsPropertyStringType(Type itemType, string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return false;

        var prop = GetPropertyByPath(itemType, path);
        return prop != null && prop.PropertyType == typeof(string);
    }

    /// <summary>
    /// Walks a dotted path such as "Customer.Address.City" over declared property types starting at
    /// itemType. It returns the last segment's property, or null as soon as a segment is missing;
    /// GetProperty makes names case-sensitive and public only.
    /// </summary>
    private static System.Reflection.PropertyInfo? GetPropertyByPath(Type itemType, string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return null;

        var segments = path.Split('.');
        var currentType = itemType;
        System.Reflection.PropertyInfo? prop = null;

        foreach (var segment in segments)
        {
            prop = currentType.GetProperty(segment);
            if (prop == null)
                return null;

            currentType = prop.PropertyType;
        }

        return prop;
    }
    /// <summary>
    /// Follows the same path on the live object using each value's actual type, so properties of
    /// derived types resolve. A null before the last segment or a missing property gives Found
    /// false. A null final value is still Found true, and FormatValue renders it empty.
    /// </summary>
    private static (bool Found, object? Value) GetValueByPath(object? item, string path)
    {
        if (item == null || string.IsNullOrWhiteSpace(path))
            return (false, null);

        var segments = path.Split('.');
        var currentObj = item;

        foreach (var segment in segments)
        {
            if (currentObj == null)
                return (false, null);

            var prop = currentObj.GetType().GetProperty(segment);
            if (prop == null)
                return (false, null);

            currentObj = prop.GetValue(currentObj);
        }

        return (true, currentObj);
    }

    /// <summary>
    /// Sequence numbers are fixed literals per position, which Blazor's diffing relies on to match
    /// frames between renders; new frames need their own unused numbers. The header always centers
    /// its text and ignores Alignment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Item == null)
        {
            __builder.OpenElement(0, "th");
            __builder.AddAttribute(1, "class", $"text-center");
            __builder.AddAttribute(2, "style", $"cursor:pointer; {Style}");
            // Clicking anywhere in the header cell sorts by Name.
            __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                await SortAsync(Name);
            }));
            __builder.AddAttribute(4, "b-9svm30lael");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "d-flex flex-column align-items-center");
            __builder.AddAttribute(7, "b-9svm30lael");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "d-flex align-items-center gap-1");
            __builder.AddAttribute(10, "b-9svm30lael");
            // Label casing follows DisplayLabel. ToUpper and ToLower use the current culture,
            // while the PascalCase and camelCase helpers use invariant casing.
            switch (DisplayLabel)
            {
                case WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums.DisplayLabel.Uppercase:
                    __builder.AddContent(11, Label?.ToUpper());
                    break;
                case WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums.DisplayLabel.Lowercase:
                    __builder.AddContent(12, Label?.ToLower());
                    break;
                case WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums.DisplayLabel.PascalCase:
                    __builder.AddContent(13, ToPascalCase(Label));
                    break;
                case WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums.DisplayLabel.CamelCase:
                    __builder.AddContent(14, ToCamelCase(Label));
                    break;
                default:
                    __builder.AddContent(15, Label);
                    break;
            }
            // Sort arrows appear only for a non-blank Label. NotSet shows both arrows in the
            // neutral color; Asc highlights the up arrow and Desc the down arrow, each with a
            // heavier stroke.
            if (!string.IsNullOrWhiteSpace(Label))
            {
                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", "icons-sort-container");
                __builder.AddAttribute(18, "b-9svm30lael");
                if (SortDirection == WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums.SortDirection.NotSet)
                {
                    __builder.OpenComponent<FeatherArrowUp>(19);
                    __builder.AddComponentParameter(20, "Size", 12);
                    __builder.AddComponentParameter(21, "Color", "#cecece");
                    __builder.AddComponentParameter(22, "StrokeWidth", 2f);
                    __builder.AddComponentParameter(23, "CssClass", "sort-arrow sort-arrow-up");
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(24, "\r\n                            ");
                    __builder.OpenComponent<FeatherArrowDown>(25);
                    __builder.AddComponentParameter(26, "Size", 12);
                    __builder.AddComponentParameter(27, "Color", "#cecece");
                    __builder.AddComponentParameter(28, "StrokeWidth", 2f);
                    __builder.AddComponentParameter(29, "CssClass", "sort-arrow sort-arrow-down");
                    __builder.CloseComponent();
                }
                else if (SortDirection == WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums.SortDirection.Asc)
                {
                    __builder.OpenComponent<FeatherArrowUp>(30);
                    __builder.AddComponentParameter(31, "Size", 12);
                    __builder.AddComponentParameter(32, "Color", "#4277d0");
                    __builder.AddComponentParameter(33, "StrokeWidth", 2.5f);
                    __builder.AddComponentParameter(34, "CssClass", "sort-arrow-active");
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(35, "\r\n                            ");
                    __builder.OpenComponent<FeatherArrowDown>(36);
                    __builder.AddComponentParameter(37, "Size", 12);
                    __builder.AddComponentParameter(38, "Color", "#cecece");
                    __builder.AddComponentParameter(39, "StrokeWidth", 2f);
                    __builder.AddComponentParameter(40, "CssClass", "sort-arrow sort-arrow-down");
                    __builder.CloseComponent();
                }
                else if (SortDirection == WelnoNix.Core.BlazorComponents.Components.Grid.Configurations.Enums.SortDirection.Desc)
                {
                    __builder.OpenComponent<FeatherArrowUp>(41);
                    __builder.AddComponentParameter(42, "Size", 12);
                    __builder.AddComponentParameter(43, "Color", "#cecece");
                    __builder.AddComponentParameter(44, "StrokeWidth", 2f);
                    __builder.AddComponentParameter(45, "CssClass", "sort-arrow sort-arrow-up");
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(46, "\r\n                            ");
                    __builder.OpenComponent<FeatherArrowDown>(47);
                    __builder.AddComponentParameter(48, "Size", 12);
                    __builder.AddComponentParameter(49, "Color", "#4277d0");
                    __builder.AddComponentParameter(50, "StrokeWidth", 2.5f);
                    __builder.AddComponentParameter(51, "CssClass", "sort-arrow-active");
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // The filter input needs EnableFilter, a Name, and a string-typed property on TItem.
            if (EnableFilter
                && !string.IsNullOrWhiteSpace(Name)
                && IsPropertyStringType(typeof(TItem), Name))
            {
                __builder.OpenElement(52, "input");
                __builder.AddAttribute(53, "class", "form-control form-control-sm mt-1");
                __builder.AddAttribute(54, "value", CurrentFilterValue);
                __builder.AddAttribute(55, "placeholder", "Filtrar " + Label);
                // Stops the click from bubbling to the th, so clicking into the input doesn't
                // trigger a sort.
                __builder.AddEventStopPropagationAttribute(56, "onclick", true);
                // oninput fires on each keystroke, so every edit reaches OnFilterChanged.
                __builder.AddAttribute(57, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => OnFilterChanged(e.Value?.ToString())));
                __builder.AddAttribute(58, "b-9svm30lael");
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (ChildContent == null)
        {
            // The path is resolved on every render of this row. An unresolvable path renders a
            // fixed text cell in place of a value.
            var (found, val) = GetValueByPath(Item, Name);
            if (found)
            {
                __builder.OpenElement(59, "td");
                __builder.AddAttribute(60, "class", GetAlignment(Alignment));
                __builder.AddAttribute(61, "style", Style);
                __builder.AddAttribute(62, "b-9svm30lael");
                __builder.AddContent(63, FormatValue(val));
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(64, "<td b-9svm30lael>Propiedad no encontrada</td>");
            }
        }
        else
        {
            // Custom content fills the whole cell body; Name is not read on this path.
            __builder.OpenElement(65, "td");
            __builder.AddAttribute(66, "class", GetAlignment(Alignment));
            __builder.AddAttribute(67, "style", Style);
            __builder.AddAttribute(68, "b-9svm30lael");
            __builder.AddContent(69, ChildContent);
            __builder.CloseElement();
        }
    }
}
