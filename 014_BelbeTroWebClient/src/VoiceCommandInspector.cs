/*
 * Holds the state of a voice command overlay tied to one form context. A caller sets a context,
 * with an optional apply handler, through SetContext or Open. A plan is then stored with SetPlan,
 * and ApplyAcceptedAsync passes that plan to the handler before closing. Each change to state
 * raises Changed.
 */
namespace BelbeTro.Web.Client;

public sealed record VoiceCommandInterpretResponse(
    string PlanId,
    IReadOnlyList<string> SummaryLines,
    IReadOnlyList<VoiceCommandAction> Actions,
    double Confidence,
    IReadOnlyList<string> Warnings,
    bool UnderstandingEnabled);

public sealed class VoiceCommandSession
{
    public event Action? Changed;

    public bool IsOpen { get; private set; }
    public VoiceFormContext? Context { get; private set; }
    public VoiceCommandInterpretResponse? LastPlan { get; private set; }

    public Func<VoiceCommandInterpretResponse, Task>? ApplyHandler { get; private set; }

    public void SetContext(VoiceFormContext context, Func<VoiceCommandInterpretResponse, Task>? applyHandler = null)
    {
        Context = context;
        ApplyHandler = applyHandler;
        Notify();
    }

    public void ClearContext(string? formId = null)
    {
        // With a formId, only a matching context is cleared, compared case-insensitively. A null
        // formId, or no current context, clears everything.
        if (formId is not null && Context is not null && !Context.FormId.Equals(formId, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        Context = null;
        ApplyHandler = null;
        LastPlan = null;
        if (IsOpen)
        {
            IsOpen = false;
        }

        Notify();
    }

    public void Open(VoiceFormContext? context = null, Func<VoiceCommandInterpretResponse, Task>? applyHandler = null)
    {
        if (context is not null)
        {
            Context = context;
            // When no new handler is passed, the existing handler is kept, unlike SetContext,
            // which replaces it even with null.
            ApplyHandler = applyHandler ?? ApplyHandler;
        }

        if (Context is null)
        {
            // With no context from either source, it returns without opening or raising Changed.
            return;
        }

        // Opening always discards any earlier plan.
        LastPlan = null;
        IsOpen = true;
        Notify();
    }

    public void Close()
    {
        IsOpen = false;
        LastPlan = null;
        Notify();
    }

    public void SetPlan(VoiceCommandInterpretResponse plan)
    {
        LastPlan = plan;
        Notify();
    }

    public async Task ApplyAcceptedAsync()
    {
        // If there is no plan or no handler, the overlay just closes.
        if (LastPlan is null || ApplyHandler is null)
        {
            Close();
            return;
        }

        // If the handler throws, the exception propagates before Close runs, so the overlay stays
        // open with its plan.
        await ApplyHandler(LastPlan);
        Close();
    }

    private void Notify() => Changed?.Invoke();
}
