/*
 * Draws a modal editor as a backdrop element followed by a dialog section whose header holds the
 * title, an optional subtitle and a close button, with the caller's content in the body. The
 * component never hides itself. The close button and an accepted backdrop click only invoke
 * OnClose, and the parent must set Visible to false. OnParametersSet notices the hidden-to-shown
 * change and arms a short guard, and OnAfterRenderAsync disarms it, so a backdrop click arriving
 * right after opening is ignored.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Components;

public class RecordEditorDialog : Microsoft.AspNetCore.Components.ComponentBase
{
    private const string Scope = "b-3n7za4ioy9";

    private bool _wasVisible;
    /// <summary>
    /// Set on each hidden-to-shown change and cleared about 300 ms after a render while shown, so
    /// the click that opened the dialog, or one just after it, cannot close it through the
    /// backdrop.
    /// </summary>
    private bool _ignoreBackdropClick;

    [Microsoft.AspNetCore.Components.Parameter] public bool Visible { get; set; }
    [Microsoft.AspNetCore.Components.Parameter] public string Title { get; set; } = "New record";
    [Microsoft.AspNetCore.Components.Parameter] public string? Subtitle { get; set; }
    [Microsoft.AspNetCore.Components.Parameter] public Microsoft.AspNetCore.Components.RenderFragment? ChildContent { get; set; }
    [Microsoft.AspNetCore.Components.Parameter] public Microsoft.AspNetCore.Components.EventCallback OnClose { get; set; }
    [Microsoft.AspNetCore.Components.Parameter] public string Size { get; set; } = "md";
    [Microsoft.AspNetCore.Components.Parameter] public bool CloseOnBackdrop { get; set; } = true;

    /// <summary>
    /// Read for both the h2 id and the section's aria-labelledby, so the two carry the same hex
    /// string for one instance.
    /// </summary>
    private string TitleId => $"record-editor-title-{GetHashCode():x}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When hidden, nothing is emitted at all, so the child content is removed from the tree
        // rather than kept hidden.
        if (!Visible)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "record-editor-backdrop");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackdropClick));
        builder.AddAttribute(3, Scope);
        builder.CloseElement();
        builder.AddMarkupContent(4, " ");

        builder.OpenElement(5, "section");
        // Size becomes a class suffix: the default "md" gives record-editor-md.
        builder.AddAttribute(6, "class", "record-editor-dialog record-editor-" + Size);
        builder.AddAttribute(7, "role", "dialog");
        builder.AddAttribute(8, "aria-modal", "true");
        builder.AddAttribute(9, "aria-labelledby", TitleId);
        // Clicks inside the dialog stop bubbling here, so no ancestor click handler sees them.
        builder.AddEventStopPropagationAttribute(10, "onclick", true);
        builder.AddAttribute(11, Scope);

        builder.OpenElement(12, "header");
        builder.AddAttribute(13, "class", "record-editor-head");
        builder.AddAttribute(14, Scope);

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, Scope);
        builder.OpenElement(17, "h2");
        builder.AddAttribute(18, "id", TitleId);
        builder.AddAttribute(19, Scope);
        builder.AddContent(20, Title);
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(Subtitle))
        {
            builder.OpenElement(21, "p");
            builder.AddAttribute(22, Scope);
            builder.AddContent(23, Subtitle);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(24, " ");

        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "class", "record-editor-close");
        builder.AddAttribute(28, "title", "Close");
        builder.AddAttribute(29, "aria-label", "Close");
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddAttribute(31, Scope);
        builder.AddMarkupContent(32, $"<i class=\"bi bi-x-lg\" aria-hidden=\"true\" {Scope}></i>");
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(33, " ");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "record-editor-body");
        builder.AddAttribute(36, Scope);
        builder.AddContent(37, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Comparing against the previous Visible value arms the guard only on the false-to-true
        // change, not on every parameter update while the dialog is already open.
        if (Visible && !_wasVisible)
        {
            _ignoreBackdropClick = true;
        }

        _wasVisible = Visible;
    }

    protected override async System.Threading.Tasks.Task OnAfterRenderAsync(bool firstRender)
    {
        if (!Visible || !_ignoreBackdropClick)
        {
            return;
        }

        // Clearing needs no re-render because the flag is only read inside OnBackdropClick.
        await System.Threading.Tasks.Task.Delay(300);
        _ignoreBackdropClick = false;
    }

    private System.Threading.Tasks.Task OnBackdropClick() =>
        _ignoreBackdropClick || !CloseOnBackdrop
            ? System.Threading.Tasks.Task.CompletedTask
            : CloseAsync();

    private async System.Threading.Tasks.Task CloseAsync()
    {
        if (OnClose.HasDelegate)
        {
            await OnClose.InvokeAsync();
        }
    }
}
