/*
 * Student picker with a free-text field and a modal list-of-values dialog, two-way bound through
 * Value and ValueChanged. Typing in the main field parses the text as a student ID and reports it
 * immediately. The search button opens the dialog and queries the API for up to 25 matches of the
 * current text. Picking a row writes its ID into the text, stores a caption, closes the dialog and
 * reports the ID. Both inputs share searchText, so filtering in the dialog changes the main
 * field's text without changing Value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client;

public class StudentLovPicker : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// The GUID "N" format (32 hex digits, no hyphens) keeps label and aria-labelledby ids unique
    /// when several pickers share a page.
    /// </summary>
    private readonly string inputId = $"student-lov-{System.Guid.NewGuid():N}";
    private readonly string titleId = $"student-lov-title-{System.Guid.NewGuid():N}";
    /// <summary>
    /// Results of the last search. They are kept after the dialog closes and replaced only by a
    /// successful search.
    /// </summary>
    private System.Collections.Generic.IReadOnlyCollection<StudentLookupResponse> rows = [];
    /// <summary>
    /// Shown only while Value is positive. It is cleared by typing and whenever the parent sets
    /// Value to 0 or less.
    /// </summary>
    private string? selectedCaption;
    private string searchText = string.Empty;
    private bool isOpen;
    private bool isLoading;

    [Microsoft.AspNetCore.Components.Inject]
    private BelbeTroApiClient ApiClient { get; set; } = null!;

    [Microsoft.AspNetCore.Components.Parameter]
    public long Value { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public Microsoft.AspNetCore.Components.EventCallback<long> ValueChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "lov-field");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "for", inputId);
        builder.AddContent(4, "Student");
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "lov-input-group");
        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "id", inputId);
        builder.AddAttribute(9, "type", "text");
        builder.AddAttribute(10, "value", searchText);
        // Fires on every keystroke, so Value is reported continuously rather than on blur.
        builder.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputChanged));
        builder.AddAttribute(12, "placeholder", "ID, code, name, or phone");
        builder.AddAttribute(13, "autocomplete", "off");
        builder.CloseElement();
        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "type", "button");
        builder.AddAttribute(16, "class", "lov-button");
        builder.AddAttribute(17, "title", "Search students");
        builder.AddAttribute(18, "aria-label", "Search students");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));
        builder.AddMarkupContent(20, "<i class=\"bi bi-search\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        // Both conditions are needed: a caption left over with Value 0 is hidden, and a typed ID
        // with no caption shows none.
        if (Value > 0 && !string.IsNullOrWhiteSpace(selectedCaption))
        {
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "lov-selection");
            builder.AddContent(23, selectedCaption);
            builder.CloseElement();
        }

        builder.CloseElement();

        // While closed, only the field is rendered.
        if (!isOpen)
        {
            return;
        }

        // The backdrop is a sibling of the dialog, not its parent, so only clicks landing directly
        // on it close the picker.
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "lov-backdrop");
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.CloseElement();

        builder.OpenElement(27, "section");
        builder.AddAttribute(28, "class", "lov-dialog");
        builder.AddAttribute(29, "role", "dialog");
        builder.AddAttribute(30, "aria-modal", "true");
        builder.AddAttribute(31, "aria-labelledby", titleId);
        // Stops clicks inside the dialog from reaching handlers on ancestor elements outside this
        // component.
        builder.AddEventStopPropagationAttribute(32, "onclick", true);

        builder.OpenElement(33, "header");
        builder.OpenElement(34, "div");
        builder.AddMarkupContent(35, "<span>List of values</span>");
        builder.OpenElement(36, "h2");
        builder.AddAttribute(37, "id", titleId);
        builder.AddContent(38, "Select student");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(39, "button");
        builder.AddAttribute(40, "type", "button");
        builder.AddAttribute(41, "class", "lov-close");
        builder.AddAttribute(42, "title", "Close");
        builder.AddAttribute(43, "aria-label", "Close");
        builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddMarkupContent(45, "<i class=\"bi bi-x-lg\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "lov-search-row");
        builder.OpenElement(48, "input");
        builder.AddAttribute(49, "value", searchText);
        builder.AddAttribute(50, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInputChanged));
        // Enter runs the search; other keys fall through to normal text entry.
        builder.AddAttribute(51, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleSearchKeyDown));
        builder.AddAttribute(52, "placeholder", "Filter by ID, code, name, or phone");
        // Added as a boolean attribute with no value.
        builder.AddAttribute(53, "autofocus");
        builder.CloseElement();
        builder.OpenElement(54, "button");
        builder.AddAttribute(55, "type", "button");
        builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchAsync));
        builder.AddMarkupContent(57, "<i class=\"bi bi-search\"></i>");
        builder.AddMarkupContent(58, "<span>Search</span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "lov-grid-wrap");
        // Loading takes precedence, so stale rows are hidden while a new search is in flight.
        if (isLoading)
        {
            builder.AddMarkupContent(61, "<div class=\"lov-state\">Loading students...</div>");
        }
        else if (rows.Count == 0)
        {
            builder.AddMarkupContent(62, "<div class=\"lov-state\">No students match this search.</div>");
        }
        else
        {
            builder.OpenElement(63, "table");
            builder.AddMarkupContent(64, "<thead><tr><th>ID</th><th>Code</th><th>Student</th><th>Campus</th><th>Grade / Section</th><th></th></tr></thead>");
            builder.OpenElement(65, "tbody");
            foreach (var row in rows)
            {
                builder.OpenElement(66, "tr");
                // Double-clicking a row selects it just as the Select button does. The lambda
                // captures the per-iteration row.
                builder.AddAttribute(67, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(row)));

                builder.OpenElement(68, "td");
                builder.AddAttribute(69, "class", "lov-code");
                builder.AddContent(70, row.StudentId);
                builder.CloseElement();

                builder.OpenElement(71, "td");
                builder.AddAttribute(72, "class", "lov-code");
                builder.AddContent(73, row.StudentCode);
                builder.CloseElement();

                builder.OpenElement(74, "td");
                builder.AddContent(75, row.StudentName);
                builder.CloseElement();

                builder.OpenElement(76, "td");
                builder.AddContent(77, row.CampusName);
                builder.CloseElement();

                builder.OpenElement(78, "td");
                builder.AddContent(79, row.GradeName);
                // Null content renders nothing, so a blank section shows e.g. "Grade 5", not
                // "Grade 5 / ".
                builder.AddContent(80, string.IsNullOrWhiteSpace(row.SectionName) ? null : " / " + row.SectionName);
                builder.CloseElement();

                builder.OpenElement(81, "td");
                builder.OpenElement(82, "button");
                builder.AddAttribute(83, "type", "button");
                builder.AddAttribute(84, "class", "lov-select");
                builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(row)));
                builder.AddContent(86, "Select");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // The figure matches the limit SearchAsync passes to the API.
        builder.AddMarkupContent(87, "<footer>Showing up to 25 matching active students.</footer>");
        builder.CloseElement();
    }

    /// <summary>
    /// Keeps local state consistent with a Value set by the parent. A positive Value with empty
    /// text fills the text with the ID, e.g. 42 becomes "42". Non-empty text is left alone, so a
    /// later change from 42 to 43 keeps showing "42".
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Value <= 0)
        {
            selectedCaption = null;
        }

        if (Value > 0 && string.IsNullOrWhiteSpace(searchText))
        {
            searchText = Value.ToString();
        }
    }

    /// <summary>
    /// Parses the trimmed text: " 17 " reports 17, while "abc", "0", "-3" or a number beyond the
    /// long range all report 0. The caption is cleared because the text no longer reflects a chosen
    /// row.
    /// </summary>
    private async System.Threading.Tasks.Task OnInputChanged(Microsoft.AspNetCore.Components.ChangeEventArgs args)
    {
        searchText = args.Value?.ToString() ?? string.Empty;
        selectedCaption = null;
        await ValueChanged.InvokeAsync(long.TryParse(searchText.Trim(), out var parsed) && parsed > 0 ? parsed : 0);
    }

    /// <summary>
    /// Updates the filter text only. No ValueChanged is raised and no search runs until Enter or
    /// the Search button.
    /// </summary>
    private void OnSearchInputChanged(Microsoft.AspNetCore.Components.ChangeEventArgs args)
    {
        searchText = args.Value?.ToString() ?? string.Empty;
    }

    private async System.Threading.Tasks.Task HandleSearchKeyDown(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs args)
    {
        if (args.Key == "Enter")
        {
            await SearchAsync();
        }
    }

    /// <summary>
    /// isOpen is set before awaiting, so the re-render that happens while the search is pending
    /// already shows the dialog with its loading message.
    /// </summary>
    private async System.Threading.Tasks.Task OpenAsync()
    {
        isOpen = true;
        await SearchAsync();
    }

    /// <summary>
    /// The finally block clears isLoading even when the API call throws. The exception still
    /// propagates and rows keep their previous value.
    /// </summary>
    private async System.Threading.Tasks.Task SearchAsync()
    {
        isLoading = true;
        try
        {
            rows = await ApiClient.SearchStudentsAsync(searchText.Trim(), 25);
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// Setting the text to the ID keeps the main field consistent with how OnInputChanged parses
    /// it. The caption reads "Name (Code)".
    /// </summary>
    private async System.Threading.Tasks.Task SelectAsync(StudentLookupResponse row)
    {
        searchText = row.StudentId.ToString();
        selectedCaption = $"{row.StudentName} ({row.StudentCode})";
        isOpen = false;
        await ValueChanged.InvokeAsync(row.StudentId);
    }

    /// <summary>
    /// Only hides the dialog; rows and search text are kept for the next opening.
    /// </summary>
    private void Close() => isOpen = false;
}
