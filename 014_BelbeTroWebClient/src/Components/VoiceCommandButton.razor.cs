/*
 * Shows a microphone button that opens the shared voice-command session, either for its own form
 * context or for the context the session already holds. It subscribes to the session's Changed
 * event on initialization and re-renders on each notification, so the enabled state follows the
 * session. Dispose removes the handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Components;

public class VoiceCommandButton : Microsoft.AspNetCore.Components.ComponentBase, System.IDisposable
{
    private const string Scope = "b-9fcje04tpt";

    private bool subscribed;

    [Microsoft.AspNetCore.Components.Inject] private VoiceCommandSession VoiceSession { get; set; } = null!;
    [Microsoft.AspNetCore.Components.Parameter] public VoiceFormContext? Context { get; set; }
    [Microsoft.AspNetCore.Components.Parameter] public System.Func<VoiceCommandInterpretResponse, System.Threading.Tasks.Task>? OnApply { get; set; }
    [Microsoft.AspNetCore.Components.Parameter] public bool Enabled { get; set; } = true;
    [Microsoft.AspNetCore.Components.Parameter] public bool Compact { get; set; }
    [Microsoft.AspNetCore.Components.Parameter] public string? Title { get; set; }

    /// <summary>
    /// True only when Enabled is set and a context exists either locally or on the session;
    /// otherwise the button is rendered disabled.
    /// </summary>
    private bool IsAvailable => Enabled && (Context is not null || VoiceSession.Context is not null);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var label = Title ?? "Voice command";

        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        // When not compact, the null concatenates as empty, leaving a trailing space in the class
        // list.
        builder.AddAttribute(2, "class", "voice-command-btn " + (Compact ? "compact" : null));
        builder.AddAttribute(3, "title", label);
        builder.AddAttribute(4, "aria-label", label);
        builder.AddAttribute(5, "disabled", !IsAvailable);
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));
        builder.AddAttribute(7, Scope);
        builder.AddMarkupContent(8, $"<i class=\"bi bi-mic-fill\" aria-hidden=\"true\" {Scope}></i>");
        if (!Compact)
        {
            builder.AddMarkupContent(9, $"<span {Scope}>Voice</span>");
        }
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        if (!subscribed)
        {
            VoiceSession.Changed += OnSessionChanged;
            subscribed = true;
        }
    }

    private void OnSessionChanged()
    {
        // The re-render is marshalled through InvokeAsync so a Changed notification raised off the
        // renderer's context can still update the component; the task is not awaited.
        _ = InvokeAsync(StateHasChanged);
    }

    private void OpenAsync()
    {
        if (Context is not null)
        {
            VoiceSession.Open(Context, OnApply);
            return;
        }

        // Without a local context, the session is reopened with null for its context, and the
        // caller's OnApply is used or the session's current handler kept. With no context
        // anywhere, the click does nothing.
        if (VoiceSession.Context is not null)
        {
            VoiceSession.Open(null, OnApply ?? VoiceSession.ApplyHandler);
        }
    }

    public void Dispose()
    {
        if (subscribed)
        {
            VoiceSession.Changed -= OnSessionChanged;
            subscribed = false;
        }
    }
}
