/*
 * Renders a Bootstrap-styled drop-down select, built in code through BuildRenderTree, that binds a
 * value of type TType to a list built from Data. On every parameter update, Data is turned into
 * the internal Options list through the field selector delegates, and each option's Selected flag
 * is set from the current Value (or ValueExpression). Clicks, arrow keys, Enter and the
 * select-all/deselect-all buttons change those Selected flags. SetValue then turns the selected
 * options back into TType, and ValueChanged fires, either at once or, for multi-select with delay
 * on, when the list closes. A search box filters options by prefix or substring, and a one-shot
 * timer hides the max-selection notice.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Timers;
using WelnoNix.Core.BlazorComponents.Components.Selects.Configurations.Enums;

namespace WelnoNix.Core.BlazorComponents.Components.Selects.Components;

/// <summary>
/// TItem is the row type of Data; TType must be string, int, exactly IEnumerable&lt;string&gt;,
/// exactly IEnumerable&lt;int&gt;, or an enum, since SetValue and GetValue throw
/// NotSupportedException for anything else (a List&lt;string&gt; TType is rejected, because the
/// checks compare types with ==).
/// </summary>
public class DropDownSelect<TItem, TType> : ComponentBase, IDisposable
{
    /// <summary>
    /// Cleared and refilled by LoadOptions on every parameter set; the Selected flag on each entry
    /// is the working selection state from which Value is derived.
    /// </summary>
    private readonly IList<DropDownSelectOption> Options = new List<DropDownSelectOption>();
    /// <summary>
    /// isActive is the open/closed state of the list; wasActive holds its value at the previous
    /// render so OnAfterRenderAsync can detect the closed-to-open transition.
    /// </summary>
    private bool isActive;
    private bool wasActive;
    private FieldIdentifier fieldIdentifier;
    /// <summary>
    /// Nullable backing fields for the parameters below: null means the getter falls back to the
    /// injected Defaults.
    /// </summary>
    private bool? showSearch;
    private int? showSearchThreshold;
    private bool? showPlaceholder;
    private bool? showTick;
    private SelectedTextFormats? selectedTextFormat;
    private int? selectedTextFormatCount;
    private bool? delayValueChangedCallUntilClose;
    /// <summary>
    /// Created lazily by StartCountdown and disposed in Dispose.
    /// </summary>
    private System.Timers.Timer? countdown;
    /// <summary>
    /// Bound to the search InputText; filtering itself reads SearchTerm, which PerformSearch
    /// updates on each input event.
    /// </summary>
    private string SearchValue = "";
    private bool showMaxSelectedMessage = false;
    private DropDownSelectOption SelectItem = new DropDownSelectOption();
    private SearchStyles? searchStyle;
    private bool? showActions;
    private ButtonStyles? buttonStyle;

    /// <summary>
    /// Present only inside an EditForm; used for field CSS classes and for NotifyFieldChanged after
    /// each value change.
    /// </summary>
    [CascadingParameter] private EditContext? CascadedEditContext { get; set; }
    /// <summary>
    /// Must be registered for injection, since the fallback getters and the rendering read it
    /// without a null check.
    /// </summary>
    [Inject] protected DropDownSelectDefaults Defaults { get; set; } = default!;

    [Parameter] public IEnumerable<TItem> Data { get; set; } = [ ];
    /// <summary>
    /// Each selector returns strings. ValueField results are matched against the string form of
    /// Value, and OrderField falls back to ValueField when null.
    /// </summary>
    [Parameter] public Func<TItem, string?>? TextField { get; set; }
    [Parameter] public Func<TItem, string?>? ValueField { get; set; }
    [Parameter] public Func<TItem, string?>? OrderField { get; set; }
    [Parameter] public Func<TItem, string?>? OptGroupField { get; set; }
    [Parameter] public Func<TItem, IEnumerable<string>?>? KeyWordsField { get; set; }
    [Parameter] public TType? Value { get; set; }
    [Parameter] public EventCallback<TType> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TType?>>? ValueExpression { get; set; }
    [Parameter] public bool IsMultiple { get; set; } = false;
    [Parameter] public string? NotFoundText { get; set; }
    [Parameter] public string? SearchPlaceholderText { get; set; }

    /// <summary>
    /// Like the other nullable parameters here, an explicitly passed value wins; otherwise the
    /// getter returns the matching Defaults value, so the getters are read with ! and expect
    /// Defaults to supply a value.
    /// </summary>
    [Parameter]
    public bool? DelayValueChangedCallUntilClose
    {
        get => delayValueChangedCallUntilClose ?? Defaults.DelayValueChangedCallUntilClose;
        set => delayValueChangedCallUntilClose = value;
    }

    [Parameter] public string? Width { get; set; }

    [Parameter]
    public bool? ShowSearch
    {
        get => showSearch ?? Defaults.ShowSearch;
        set => showSearch = value;
    }

    [Parameter]
    public int? ShowSearchThreshold
    {
        get => showSearchThreshold ?? Defaults.ShowSearchThreshold;
        set => showSearchThreshold = value;
    }

    [Parameter]
    public SelectedTextFormats? SelectedTextFormat
    {
        get => selectedTextFormat ?? Defaults.SelectedTextFormat;
        set => selectedTextFormat = value;
    }

    [Parameter]
    public int? SelectedTextFormatCount
    {
        get => selectedTextFormatCount ?? Defaults.SelectedTextFormatCount;
        set => selectedTextFormatCount = value;
    }

    [Parameter]
    public bool? ShowPlaceholder
    {
        get => showPlaceholder ?? Defaults.ShowPlaceholder;
        set => showPlaceholder = value;
    }

    [Parameter]
    public bool? ShowTick
    {
        get => showTick ?? Defaults.ShowTick;
        set => showTick = value;
    }

    [Parameter] public string? PlaceholderText { get; set; }

    [Parameter] public string? Id { get; set; }

    [Parameter] public string? CssClass { get; set; }

    [Parameter] public string? Label { get; set; }

    /// <summary>
    /// Only checked in multi-select mode inside HandleOptionClick; null means no limit.
    /// </summary>
    [Parameter] public int? MaxSelections { get; set; }

    /// <summary>
    /// When set, a ValidationMessage for this expression is rendered below the control.
    /// </summary>
    [Parameter] public Expression<Func<TType>>? ValidationFor { get; set; }

    [Parameter]
    public SearchStyles? SearchStyle
    {
        get => searchStyle ?? Defaults.SearchStyle;
        set => searchStyle = value;
    }

    [Parameter]
    public bool? ShowActions
    {
        get => showActions ?? Defaults.ShowActions;
        set => showActions = value;
    }

    [Parameter] public string TextSelectAll { get; set; } = "Select All";
    [Parameter] public string TextRemoveAll { get; set; } = "Deselect All";

    [Parameter]
    public ButtonStyles? ButtonStyle
    {
        get => buttonStyle ?? Defaults.ButtonStyle;
        set => buttonStyle = value;
    }

    /// <summary>
    /// Random per instance; the toggle button's aria-owns and the listbox id both use it, linking
    /// the two.
    /// </summary>
    private string innerId = default!;
    /// <summary>
    /// Filled by the reference capture while the search box renders; it stays null until
    /// DisplaySearch has been true for a render.
    /// </summary>
    private InputText? SearchInput;

    public string? SearchTerm { get; set; }
    /// <summary>
    /// Returns Options itself when search is off or the term is empty; otherwise a new filtered
    /// list is built on every access.
    /// </summary>
    protected IList<DropDownSelectOption> FilteredOptions
    {
        get
        {
            return (!DisplaySearch || string.IsNullOrEmpty(SearchTerm)) ? Options : EvaluatedFilter();
        }
    }

    private List<DropDownSelectOption> EvaluatedFilter()
    {
        return IsContains() ? Contains() : StartsWith();
    }

    private bool IsContains()
    {
        return SearchStyle == SearchStyles.Contains;
    }

    /// <summary>
    /// Case-insensitive through ToLower on both sides; an option matches if its Text or any keyword
    /// starts with the term. For example, the term "app" matches "Apple" but not "Green Apple". It
    /// expects each option's Text to be non-null.
    /// </summary>
    private List<DropDownSelectOption> StartsWith()
    {
        return Options
            .Where(x => ((string)x.Text!).ToLower().StartsWith(((string)SearchTerm!).ToLower()) || x.KeyWords.Any(k => k.ToLower().StartsWith(((string)SearchTerm!).ToLower())))
            .ToList();
    }

    /// <summary>
    /// Same as StartsWith but matches anywhere, so the term "app" matches both "Apple" and "Green
    /// Apple", as well as an option whose keyword is "application".
    /// </summary>
    private List<DropDownSelectOption> Contains()
    {
        return Options
            .Where(x => ((string)x.Text!).ToLower().Contains(((string)SearchTerm!).ToLower()) || x.KeyWords.Any(k => k.ToLower().Contains(((string)SearchTerm!).ToLower())))
            .ToList();
    }

    /// <summary>
    /// A lazy query, re-run on each enumeration, so it always reflects the current Selected flags,
    /// including changes made while iterating.
    /// </summary>
    protected IEnumerable<DropDownSelectOption?> SelectedOptions => Options.Where(x => x.Selected);

    protected bool DisplaySearch
    {
        // Both conditions must hold. For example, with ShowSearchThreshold 10 and 8 options, no
        // search box appears even when ShowSearch is true.
        get => ShowSearch!.Value && Options.Count >= ShowSearchThreshold!.Value;
    }

    /// <summary>
    /// Empty when there is no EditContext; without a ValueExpression the default FieldIdentifier is
    /// used.
    /// </summary>
    protected string? FieldCssClasses => CascadedEditContext?.FieldCssClass(fieldIdentifier) ?? "";

    protected bool ShowOptGroups => OptGroupField != null;

    /// <summary>
    /// Multi-select with nothing selected or the Static format always shows the placeholder.
    /// Single-select shows the placeholder only when ShowPlaceholder is on and nothing is selected.
    /// </summary>
    protected string? ButtonText
    {
        get
        {
            // Multiple, no item selected || multiple, static text => return placeholder text if any, else default placeholder text
            if (IsMultiple && (!SelectedOptions.Any() || SelectedTextFormat!.Value == SelectedTextFormats.Static))
            {
                return string.IsNullOrEmpty(PlaceholderText) ? Defaults.MultiPlaceholderText : PlaceholderText;
            }

            return IsMultiple switch
            {
                true => ReturnFormat(),
                // Single, Placeholder should be shown and no item selected => return placeholder text if any, else default placeholder text 
                false when ShowPlaceholder!.Value && !SelectedOptions.Any() => string.IsNullOrEmpty(PlaceholderText) ? Defaults.SinglePlaceholderText : PlaceholderText,
                // Single, placeholder shouldn't be shown or item is selected => return text
                false => ReturnText()
            };
        }
    }

    /// <summary>
    /// With nothing selected, the first option's text is shown even though that option is not
    /// selected; the result is null when there are no options.
    /// </summary>
    private string? ReturnText()
    {
        var text = !SelectedOptions.Any()
            // Nothing selected, return first text
            ? Options.FirstOrDefault()?.Text
            : SelectedOptions.First()!.Text;
        return text;
    }

    /// <summary>
    /// Count always gives a summary; CountGreaterThan gives one only above the threshold. For
    /// example, with a threshold of 3, 4 selected out of 10 formats MultiSelectedText with 4 and
    /// 10, while 2 selected gives their texts joined by MultiSeparator.
    /// </summary>
    private string? ReturnFormat()
    {
        if (SelectedTextFormat!.Value == SelectedTextFormats.Count
            || (SelectedTextFormat.Value == SelectedTextFormats.CountGreaterThan
                && SelectedOptions.Count() > SelectedTextFormatCount!.Value))
        {
            return string.Format(Defaults.MultiSelectedText, SelectedOptions.Count(), Options.Count);
        }

        return string.Join(Defaults.MultiSeparator ?? "", SelectedOptions.Select(x => x?.Text).ToArray());
    }

    /// <summary>
    /// Maps the style to a Bootstrap button class; null or an unlisted value gives btn-light.
    /// </summary>
    protected new string ButtonClass => ButtonStyle switch
    {
        not null => ButtonStyle switch
        {
            ButtonStyles.Primary => "btn-primary",
            ButtonStyles.Info => "btn-info",
            ButtonStyles.Success => "btn-success",
            ButtonStyles.Warning => "btn-warning",
            ButtonStyles.Danger => "btn-danger",
            ButtonStyles.Custom => "btn-custom",
            _ => "btn-light"
        },
        _ => "btn-light"
    };

    /// <summary>
    /// Rebuilt on each render. Multi-select marks the listbox multiselectable. Single-select points
    /// aria-activedescendant at the selected option's Id, else the first filtered option's Id,
    /// which is null when the list is empty.
    /// </summary>
    protected Dictionary<string, object?> ConditionalAriaAttributes
    {
        get
        {
            var attributes = new Dictionary<string, object?>();

            if (IsMultiple)
            {
                attributes.Add("aria-multiselectable", true);
            }
            else
            {
                var activeDescendantId = SelectedOptions.FirstOrDefault(x => x!.Selected)?.Id;
                if (string.IsNullOrEmpty(activeDescendantId))
                {
                    activeDescendantId = FilteredOptions.FirstOrDefault()?.Id;
                }
                attributes.Add("aria-activedescendant", activeDescendantId);
            }

            return attributes;
        }
    }

    /// <summary>
    /// String form of the current Value, used by LoadOptions to decide which options start as
    /// selected.
    /// </summary>
    public string[]? ValueArray { get; private set; }


    /// <summary>
    /// fieldIdentifier is only created when ValueExpression is given; otherwise the default
    /// identifier is passed to the EditContext calls.
    /// </summary>
    protected override void OnInitialized()
    {
        if (ValueExpression != null)
            fieldIdentifier = FieldIdentifier.Create(ValueExpression);

        innerId = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Focuses the search box only on the first render after the list opens, so typing goes
    /// straight into search; comparing with wasActive keeps later renders from pulling focus back.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        var opened = isActive && !wasActive;
        wasActive = isActive;
        if (opened && DisplaySearch) await SearchInput!.Element!.Value.FocusAsync();
    }

    /// <summary>
    /// Runs on every parameter update, so Options and their selection are always rebuilt from the
    /// Value passed in; a Value assigned locally by SetValue is replaced by whatever the parent
    /// passes next.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Data is not null)
        {
            // For value types such as int or enums, Value is never null, so GetValue is always
            // used. For example, an int Value of 0 gives ["0"]. A null reference-type Value falls
            // back to ValueExpression, which must then be set.
            ValueArray = Value != null
                ? GetValue()
                : GetValueFromExpression(ValueExpression);
            LoadOptions(ValueArray);
        }

        base.OnParametersSet();
    }

    /// <summary>
    /// Compiles and runs the expression on each call; a null result gives an empty array, otherwise
    /// a one-element array holding its ToString.
    /// </summary>
    public static string[] GetValueFromExpression<T>(Expression<Func<T>>? valueExpression)
    {
        var value = valueExpression!.Compile().Invoke();
        return value == null ? [] : [value.ToString()!];
    }

    /// <summary>
    /// Sorts by OrderField, else ValueField, as strings, so values "10" and "9" sort with "10"
    /// first. An option is selected when its value exactly equals an entry of valueArray
    /// (case-sensitive), and every option with a duplicated value is marked selected.
    /// </summary>
    private void LoadOptions(string[]? valueArray)
    {
        Options.Clear();
        Data
            .OrderBy(item => OrderField?.Invoke(item) ?? ValueField?.Invoke(item))
            .ToList()
            .ForEach(item =>
            {
                var value = ValueField?.Invoke(item);
                var text = TextField?.Invoke(item);
                var order = OrderField?.Invoke(item) ?? value;
                var optGroup = OptGroupField?.Invoke(item);
                var keyWords = KeyWordsField?.Invoke(item);
                Options.Add(new DropDownSelectOption
                {
                    Value = value,
                    Text = text,
                    Order = order,
                    OptGroup = optGroup,
                    KeyWords = keyWords ?? Array.Empty<string>(),
                    Selected = valueArray?.Any(x => x == value) ?? false
                });
            });
    }

    /// <summary>
    /// Options are found by Value rather than by reference, so with duplicate values only the first
    /// match is toggled. In single mode, clicking the already-selected option clears it and then
    /// toggles it back on, so it stays selected.
    /// </summary>
    private async Task HandleOptionClick(DropDownSelectOption? value)
    {
        // if single: unselect all options
        if (!IsMultiple)
        {
            foreach (var item in SelectedOptions)
            {
                item!.Selected = false;
            }
        }

        // Select / Unselect option
        Options.First(x => x.Value == value!.Value).Selected = !Options.First(x => x.Value == value!.Value).Selected;

        // if multiple: If max selection reached, unselect last selected option => toast message
        if (IsMultiple)
        {
            if (MaxSelections.HasValue)
            {
                // Undoes an overshoot. For example, with MaxSelections 2 and two selected, a third
                // click selects a third (count 3 > 2), which is then toggled back off and the
                // notice shown; the value is still re-derived and ValueChanged still fires.
                if (SelectedOptions.Count() > MaxSelections.Value)
                {
                    Options.First(x => x.Value == value!.Value).Selected = !Options.First(x => x.Value == value!.Value).Selected;
                    ShowMaxSelectionMessage();
                }
            }
        }

        await SetValueInvokeChanged();

        // Single-select closes after a pick; multi-select stays open for further clicks.
        if (!IsMultiple)
        {
            isActive = false;
        }
    }

    /// <summary>
    /// Value is always updated locally. ValueChanged fires now unless this is multi-select with the
    /// delay on, in which case ToggleDropDown fires it when the list closes.
    /// </summary>
    private async Task SetValueInvokeChanged()
    {
        Value = SetValue();
        if (!IsMultiple || !DelayValueChangedCallUntilClose!.Value)
            await InvokeValueChanged();
    }

    /// <summary>
    /// The parent callback runs before NotifyFieldChanged, so EditContext validation sees the new
    /// value.
    /// </summary>
    private async Task InvokeValueChanged()
    {
        await ValueChanged.InvokeAsync(Value!);
        CascadedEditContext?.NotifyFieldChanged(fieldIdentifier);
    }

    /// <summary>
    /// Converts the selected options back to TType. A string gets the values joined by commas. An
    /// int parses the joined values, so it expects at most one selected option, and nothing
    /// selected gives 0. An enum parses the first selected value with Enum.Parse and throws
    /// InvalidOperationException when nothing is selected.
    /// </summary>
    private TType? SetValue()
    {
        if (typeof(TType) == typeof(string))
        {
            var value = SelectedOptions?.Select(x => x?.Value);
            return (TType?)(object)string.Join(",", value!);
        }

        if (typeof(TType) == typeof(int))
        {
            var value = SelectedOptions?.Select(x => x!.Value ?? "0");
            return value!.Any() ? (TType?)(object)int.Parse(string.Join(",", value)) : (TType?)(object)int.Parse(string.Join(",", "0"));
        }

        if (typeof(TType) == typeof(IEnumerable<string>))
        {
            var value = SelectedOptions?.Select(x => x?.Value).ToList().AsEnumerable();
            return (TType?)(object?)value;
        }

        if (typeof(TType) == typeof(IEnumerable<int>))
        {
            var value = SelectedOptions?.Select(x => int.Parse(x!.Value ?? "0")).ToList().AsEnumerable();
            return (TType?)(object?)value;
        }

        if (typeof(TType).IsEnum)
        {
            if (SelectedOptions != null && SelectedOptions.Any())
            {
                var value = SelectedOptions.First()!.Value;
                return (TType?)Enum.Parse(typeof(TType), value!);
            }
            else
            {
                throw new InvalidOperationException("No value selected for enum type.");
            }
        }


        throw new NotSupportedException($"Type {typeof(TType)} is not supported.");
    }


    /// <summary>
    /// Reverses SetValue. A multi-select string is split on commas, so values that contain commas
    /// cannot round-trip. A single-select string stays whole, so "a,b" is treated as one value.
    /// </summary>
    private string[] GetValue()
    {
        if (typeof(TType) == typeof(string))
        {
            return IsMultiple ? Value!.ToString()!.Split(',') : [Value!.ToString()!];
        }

        if (typeof(TType) == typeof(int))
        {
            return [Value!.ToString()!];
        }

        if (typeof(TType) == typeof(IEnumerable<string>))
        {
            return ((IEnumerable<string>)Value!).ToArray();
        }

        if (typeof(TType) == typeof(IEnumerable<int>))
        {
            return ((IEnumerable<int>)Value!).Select(x => x.ToString()).ToArray();
        }

        if (typeof(TType).IsEnum)
        {
            return [Value!.ToString()!];
        }

        throw new NotSupportedException($"Type {typeof(TType)} is not supported.");
    }


    /// <summary>
    /// One-shot 1500 ms timer; when already running it is restarted, so the notice stays up for 1.5
    /// s after the latest overflow.
    /// </summary>
    private void StartCountdown()
    {
        if (countdown is null)
        {
            countdown = new System.Timers.Timer(1500);
            countdown.Elapsed += HideMaxSelectionMessage;
            countdown.AutoReset = false;
        }
        if (countdown.Enabled)
        {
            countdown.Stop();
            countdown.Start();
        }
        else
        {
            countdown.Start();
        }
    }

    private void ShowMaxSelectionMessage()
    {
        showMaxSelectedMessage = true;
        StartCountdown();
        StateHasChanged();
    }

    /// <summary>
    /// Raised on a timer thread, so the re-render is marshalled through InvokeAsync onto the
    /// renderer's context.
    /// </summary>
    private void HideMaxSelectionMessage(Object source, ElapsedEventArgs args)
    {
        showMaxSelectedMessage = false;
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Unhooks and disposes the timer; nothing to do if the notice was never shown.
    /// </summary>
    public void Dispose()
    {
        if (countdown is null) return;
        countdown.Elapsed -= HideMaxSelectionMessage;
        countdown.Dispose();
    }

    /// <summary>
    /// Also wired to the overlay's mousemove, mousedown and click, so any of those on the overlay
    /// closes the list. Closing a multi-select with the delay on is where the deferred ValueChanged
    /// fires.
    /// </summary>
    private async Task ToggleDropDown()
    {
        isActive = !isActive;
        if (!isActive && IsMultiple && DelayValueChangedCallUntilClose!.Value)
            await InvokeValueChanged();
    }

    /// <summary>
    /// Selects every option regardless of the current search filter or MaxSelections.
    /// </summary>
    private async Task SelectAll()
    {
        Options.ToList().ForEach(item => { item.Selected = true; });

        await SetValueInvokeChanged();
    }

    private async Task DeselectAll()
    {
        Options.ToList().ForEach(item => { item.Selected = false; });

        await SetValueInvokeChanged();
    }

    /// <summary>
    /// Called per keystroke through oninput; SearchValue is kept in step separately by the
    /// InputText's ValueChanged.
    /// </summary>
    private void PerformSearch(ChangeEventArgs e)
    {
        SearchTerm = e.Value!.ToString();
    }

    /// <summary>
    /// Case order matters: the guarded "when isActive" arrow cases come first, so the unguarded
    /// ArrowUp and ArrowDown cases below only open a closed list.
    /// </summary>
    protected async Task OnKeyDown(KeyboardEventArgs e)
    {
        switch (e.Key)
        {
            case "ArrowUp" when isActive:
            case "ArrowDown" when isActive:
            {
                if (DisplaySearch)
                    await SearchInput!.Element!.Value.FocusAsync();
                Func<DropDownSelectOption, bool>? filter = null;

                // Check if the user is searching
                if (!string.IsNullOrWhiteSpace(SearchTerm))
                {
                    // The method group binds to the list computed at this moment, so the filter is
                    // a by-reference membership test against one fixed result.
                    filter = FilteredOptions.Contains;
                }

                // Nothing to move through
                if (!Options.Any(filter ?? (_ => true)))
                    break;

                // Index of the first selected option within the filtered subset, or within all
                // options when not searching; -1 when nothing is selected. In multi-select, only
                // that first selected option moves and the others stay selected.
                var selectedIndex = !string.IsNullOrWhiteSpace(SearchTerm)
                    ? Options.Where(filter!).ToList().IndexOf(Options.Where(filter!)
                        .FirstOrDefault(x => x.Selected)!)
                    : Options.IndexOf(Options.FirstOrDefault(x => x.Selected)!);

                if (e.Key == "ArrowUp")
                {
                    SelectItem = MoveSelectionUp(selectedIndex)!;
                    await SetValueInvokeChanged();
                    StateHasChanged();
                }
                else if (e.Key == "ArrowDown")
                {
                    SelectItem = MoveSelectionDown(selectedIndex)!;
                    await SetValueInvokeChanged();
                    StateHasChanged();
                }
                break;
            }
            case "ArrowUp":
            case "ArrowDown":
                isActive = true;
                break;
            case "Escape" when isActive:
                await ToggleDropDown();
                break;
            // Enter on a closed list keeps it closed.
            case "Enter" when !isActive:
                isActive = false;
                break;
            case "Enter" when isActive:
            {
                // With a search term, Enter toggles the first filtered option. Single-select has
                // already closed inside HandleOptionClick; multi-select is still open and is
                // closed here.
                if (!string.IsNullOrEmpty(SearchTerm))
                {
                    var option = FilteredOptions.FirstOrDefault();
                    if (option is not null)
                        await HandleOptionClick(option);
                    if (isActive)
                        await ToggleDropDown();
                }
                else
                {
                    // Without a search term, Enter closes when a value exists and otherwise opens
                    // the list; for int or enum TType, Value is never null, so it always toggles.
                    if (Value != null)
                    {
                        await ToggleDropDown();
                    }
                    else
                    {
                        isActive = true;
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// A missing selection is treated as index 0, so Up then wraps to the last item. For example,
    /// with 5 options and none selected, index 0 is cleared and (0 - 1 + 5) % 5 = 4 is selected;
    /// from index 2 it moves to 1.
    /// </summary>
    private DropDownSelectOption? MoveSelectionUp(int SelectedIndex)
    {
        if (SelectedIndex == -1)
            SelectedIndex = 0;

        // Check if the user is searching
        if (!string.IsNullOrWhiteSpace(SearchTerm))
        {
            Func<DropDownSelectOption, bool>? filter = FilteredOptions.Contains;
            var filteredList = Options.Where(filter).ToList();

            if (SelectedIndex >= 0)
            {
                filteredList[SelectedIndex].Selected = false;
                // The same wrap-around within the filtered subset: with 3 matches at index 0, (0 -
                // 1 + 3) % 3 = 2.
                SelectedIndex = (SelectedIndex - 1 + filteredList.Count) % filteredList.Count;
                filteredList[SelectedIndex].Selected = true;
            }

            return filteredList[SelectedIndex];
        }

        if (SelectedIndex >= 0)
        {
            Options[SelectedIndex].Selected = false;
            SelectedIndex = (SelectedIndex - 1 + Options.Count) % Options.Count;
            Options[SelectedIndex].Selected = true;
        }

        return Options[SelectedIndex];
    }

    /// <summary>
    /// A missing selection is treated as the last index, so Down wraps to the first item. For
    /// example, with 5 options, index 4 is cleared and (4 + 1) % 5 = 0 is selected. When searching,
    /// the same rule is applied after the filtered list is known.
    /// </summary>
    private DropDownSelectOption? MoveSelectionDown(int SelectedIndex)
    {
        if (SelectedIndex == -1 && string.IsNullOrWhiteSpace(SearchTerm))
            SelectedIndex = Options.Count - 1;

        // Check if the user is searching
        if (!string.IsNullOrWhiteSpace(SearchTerm))
        {
            Func<DropDownSelectOption, bool>? filter = FilteredOptions.Contains;
            var filteredList = Options.Where(filter).ToList();

            if (SelectedIndex == -1)
                SelectedIndex = filteredList.Count - 1;

            if (SelectedIndex >= 0)
            {
                filteredList[SelectedIndex].Selected = false;
                SelectedIndex = (SelectedIndex + 1) % filteredList.Count;
                filteredList[SelectedIndex].Selected = true;
            }

            return filteredList[SelectedIndex];
        }

        if (SelectedIndex >= 0)
        {
            Options[SelectedIndex].Selected = false;
            SelectedIndex = (SelectedIndex + 1) % Options.Count;
            Options[SelectedIndex].Selected = true;
        }

        return Options[SelectedIndex];
    }

    /// <summary>
    /// Sequence numbers are fixed literals that the renderer uses to diff between renders, so each
    /// must stay unique and unchanged; inside the option loop, every iteration reuses the same
    /// numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (isActive)
        {
            // The overlay exists only while open; its mouse handlers close the list.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "overlay");
            builder.AddAttribute(2, "onmousemove", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDropDown));
            builder.AddAttribute(3, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDropDown));
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDropDown));
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(Label))
        {
            builder.OpenElement(5, "label");
            builder.AddAttribute(6, "class", "form-control-label");
            // The label's id is derived from Id with a "-label" suffix.
            builder.AddAttribute(7, "id", Id + "-label");
            builder.AddContent(8, Label);
            builder.CloseElement();
        }

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "id", Id);
        builder.AddAttribute(11, "class", "dropdown dropdown-select " + (IsMultiple ? "dropdown-multi-select" : "") + " show-tick");
        builder.AddAttribute(12, "style", !string.IsNullOrEmpty(Width) ? "width: " + Width + ";" : "");
        builder.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));

        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "type", "button");
        builder.AddAttribute(16, "class", "btn " + ButtonClass + " dropdown-toggle " + FieldCssClasses);
        builder.AddAttribute(17, "role", "combobox");
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDropDown));
        builder.AddAttribute(19, "data-toggle", "dropdown");
        builder.AddAttribute(20, "aria-owns", innerId);
        builder.AddAttribute(21, "aria-haspopup", "listbox");
        builder.AddAttribute(22, "aria-expanded", isActive);
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "filter-option");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "filter-option-inner");
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "filter-option-inner-inner");
        builder.AddContent(29, ButtonText);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "dropdown-menu animated--fade-in " + (isActive ? "show" : ""));
        builder.AddAttribute(32, "role", "combobox");
        builder.AddAttribute(33, "tabindex", "-1");

        if (IsMultiple && ShowActions!.Value)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "bs-actionsbox");
            builder.OpenElement(36, "div");
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "class", "btn btn-sm btn-primary ml-1");
            builder.AddAttribute(39, "style", "font-size: 0.76rem;");
            builder.AddAttribute(40, "type", "button");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectAll));
            builder.AddContent(42, TextSelectAll);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(43, "div");
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "class", "btn btn-sm btn-primary ml-1");
            builder.AddAttribute(46, "style", "font-size: 0.76rem;");
            builder.AddAttribute(47, "type", "button");
            builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeselectAll));
            builder.AddContent(49, TextRemoveAll);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        if (DisplaySearch)
        {
            var searchPlaceholder = SearchPlaceholderText ?? Defaults.SearchPlaceholderText;
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "bs-searchbox");
            builder.OpenComponent<InputText>(52);
            builder.AddComponentParameter(53, "class", CssClass);
            builder.AddComponentParameter(54, "placeholder", searchPlaceholder);
            builder.AddComponentParameter(55, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, PerformSearch));
            builder.AddComponentParameter(56, "Value", SearchValue);
            builder.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { SearchValue = value; }));
            builder.AddComponentParameter(58, "ValueExpression", (Expression<Func<string>>)(() => SearchValue));
            builder.AddComponentReferenceCapture(59, component => SearchInput = (InputText)component);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "inner show");
        builder.AddAttribute(62, "role", "listbox");
        builder.AddAttribute(63, "tabindex", "-1");
        builder.AddAttribute(64, "id", innerId);
        builder.AddMultipleAttributes(65, ConditionalAriaAttributes);
        builder.OpenElement(66, "ul");
        builder.AddAttribute(67, "class", "dropdown-menu inner show");

        string? currentGroup = "";
        var isFirstGroup = true;
        // Truncates to MaximumRecordsShow in Options order (already sorted by OrderField or
        // ValueField), then re-sorts that slice by Order. A header is emitted whenever the group
        // changes between consecutive items, so groups A, B, A produce three headers.
        foreach (var item in FilteredOptions.Take(Defaults.MaximumRecordsShow).OrderBy(c => c.Order))
        {
            // currentGroup starts as "", so a leading run of options whose group is an empty
            // string gets no header; a divider precedes every header after the first.
            if (ShowOptGroups && item.OptGroup != currentGroup)
            {
                if (!isFirstGroup)
                {
                    builder.AddMarkupContent(68, "<li class=\"dropdown-divider\"></li>");
                }
                builder.OpenElement(69, "li");
                builder.AddAttribute(70, "class", "dropdown-header");
                builder.OpenElement(71, "span");
                builder.AddAttribute(72, "class", "text");
                builder.AddContent(73, item.OptGroup);
                builder.CloseElement();
                builder.CloseElement();
                currentGroup = item.OptGroup;
                isFirstGroup = false;
            }

            builder.OpenElement(74, "li");
            builder.OpenElement(75, "a");
            builder.AddAttribute(76, "id", item.Id);
            builder.AddAttribute(77, "role", "option");
            builder.AddAttribute(78, "class", "dropdown-item " + (item.Selected ? "selected" : "") + " " + (!IsMultiple && item.Selected ? "active" : ""));
            builder.AddAttribute(79, "aria-disabled", "false");
            builder.AddAttribute(80, "tabindex", "0");
            builder.AddAttribute(81, "aria-selected", item.Selected);
            // Each handler captures its own item, and a click runs the full selection logic in
            // HandleOptionClick.
            builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOptionClick(item)));

            // A checkbox is shown in multi-select mode or when ShowTick is on. Its ValueChanged
            // writes item.Selected directly, without calling SetValue.
            if (IsMultiple || ShowTick!.Value)
            {
                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "form-check mb-1 mt-1");
                builder.OpenComponent<InputCheckbox>(85);
                builder.AddComponentParameter(86, "class", "form-check-input");
                builder.AddComponentParameter(87, "id", "item");
                builder.AddComponentParameter(88, "type", "checkbox");
                builder.AddComponentParameter(89, "Value", item.Selected);
                builder.AddComponentParameter(90, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { item.Selected = value; }));
                builder.AddComponentParameter(91, "ValueExpression", (Expression<Func<bool>>)(() => item.Selected));
                builder.CloseComponent();
                builder.OpenElement(92, "span");
                builder.AddAttribute(93, "class", "text");
                builder.AddAttribute(94, "for", "item");
                builder.AddContent(95, item.Text);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(96, "span");
                builder.AddAttribute(97, "class", "text");
                builder.AddContent(98, item.Text);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        // A no-results row appears only while a search term is set and nothing matches.
        if (!string.IsNullOrEmpty(SearchTerm) && !FilteredOptions.Any())
        {
            builder.OpenElement(99, "li");
            builder.AddAttribute(100, "class", "no-results");
            builder.AddContent(101, NotFoundText ?? Defaults.SearchNotFoundText);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        if (showMaxSelectedMessage)
        {
            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "notify");
            builder.OpenElement(104, "div");
            // MaxSelections fills the placeholder in MaxSelectionsText.
            builder.AddContent(105, string.Format(Defaults.MaxSelectionsText, MaxSelections));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // Rendered outside the drop-down container, after it closes.
        if (ValidationFor != null)
        {
            builder.OpenComponent<ValidationMessage<TType>>(106);
            builder.AddComponentParameter(107, "For", ValidationFor);
            builder.CloseComponent();
        }
    }
}
