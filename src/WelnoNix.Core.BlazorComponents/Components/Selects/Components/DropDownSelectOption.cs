/*
 * One option of a drop-down select. Each instance gets a fresh "id-" plus GUID identifier unless
 * Id is set, and KeyWords starts empty rather than null.
 */
using WelnoNix.Core.BlazorComponents.Helpers;

namespace WelnoNix.Core.BlazorComponents.Components.Selects.Components;

public class DropDownSelectOption
{
    public string Id { get; set; } = IdentifierGenerator.GenerateNewId;
    public string? Value { get; set; }
    public string? Text { get; set; }
    public string? Order { get; set; }
    public string? OptGroup { get; set; }
    public IEnumerable<string> KeyWords { get; set; } = [];
    public bool Selected { get; set; }
}
