/*
 * Default settings for DropDownSelect: search, placeholder, tick, action and button-style choices,
 * the record cap and the texts it shows. Changing a property here changes the default for every
 * select that reads these defaults.
 */
using WelnoNix.Core.BlazorComponents.Components.Selects.Configurations.Enums;

namespace WelnoNix.Core.BlazorComponents.Components.Selects.Components;

/// <summary>
/// Valores por defecto de <see cref="DropDownSelect{TItem, TType}"/>; la aplicación lo registra en sus servicios.
/// </summary>
public class DropDownSelectDefaults
{
    public bool DelayValueChangedCallUntilClose { get; set; }
    public bool ShowSearch { get; set; } = true;
    public int ShowSearchThreshold { get; set; } = 10;
    public SelectedTextFormats SelectedTextFormat { get; set; } = SelectedTextFormats.Values;
    public int SelectedTextFormatCount { get; set; } = 3;
    public bool ShowPlaceholder { get; set; } = true;
    public bool ShowTick { get; set; }
    public SearchStyles SearchStyle { get; set; } = SearchStyles.Contains;
    public bool ShowActions { get; set; }
    public ButtonStyles ButtonStyle { get; set; } = ButtonStyles.Light;
    public int MaximumRecordsShow { get; set; } = 200;
    public string SinglePlaceholderText { get; set; } = "Seleccione una opción";
    public string MultiPlaceholderText { get; set; } = "Seleccione opciones";
    /// <summary>
    /// This text keeps the {0} and {1} placeholders, so a replacement text should keep both to be
    /// formatted the same way.
    /// </summary>
    public string MultiSelectedText { get; set; } = "{0} de {1} seleccionados";
    public string MultiSeparator { get; set; } = ", ";
    public string SearchPlaceholderText { get; set; } = "Buscar";
    public string SearchNotFoundText { get; set; } = "No se encontraron resultados";
    public string MaxSelectionsText { get; set; } = "Máximo {0} elementos";
}
