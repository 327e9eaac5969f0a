/*
 * Renders a modal voice-command dialog driven by an injected VoiceCommandSession: it appears only
 * while the session is open and has a context, and moves from a capture step to a preview step. In
 * capture, browser speech recognition is started and stopped through belbeTroVoice JavaScript
 * functions, which call back into the component with final and interim text that builds up an
 * editable transcript. Interpreting sends the transcript, the session context and the user's roles
 * to the API, stores the returned plan on the session and switches to preview, where the plan's
 * summary, actions and warnings are shown for acceptance or rejection. The session's Changed event
 * resets local state whenever the session closes, and a close counter lets a pending
 * interpretation see that its dialog has since closed.
 */
using BelbeTro.Web.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Components;

/// <summary>Voice-command dialog: capture speech, review interpretation, accept or reject.</summary>
public class VoiceCommandDialog : ComponentBase, IAsyncDisposable, IDisposable
{
    /// <summary>
    /// The two screens of the dialog: Capture edits the instruction, Preview shows the plan from
    /// VoiceSession.LastPlan. BuildRenderTree picks the body from this value.
    /// </summary>
    private enum DialogStep
    {
        Capture,
        Preview,
    }

    /// <summary>
    /// Code is the recognition language sent to the browser and to the interpret request; Label is
    /// the text shown in the language picker.
    /// </summary>
    private sealed record VoiceLanguage(string Code, string Label);

    /// <summary>
    /// Codes are passed unchanged to belbeTroVoice.start as the recognition language.
    /// </summary>
    private static readonly VoiceLanguage[] Languages =
    [
        new("en-US", "English (US)"),
        new("ur-PK", "Urdu (Pakistan)"),
        new("ar-SA", "Arabic (Saudi Arabia)"),
    ];

    /// <summary>
    /// Supplies the dialog's visibility, its form context, the last plan and the Changed event this
    /// component subscribes to.
    /// </summary>
    [Inject]
    private VoiceCommandSession VoiceSession { get; set; } = default!;

    /// <summary>
    /// Used for the interpret call and for the signed-in session's roles.
    /// </summary>
    [Inject]
    private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Calls the belbeTroVoice.isSupported, start and stop functions.
    /// </summary>
    [Inject]
    private IJSRuntime Js { get; set; } = default!;

    private DialogStep step = DialogStep.Capture;
    /// <summary>
    /// Matches the first entry of Languages, so the picker starts on a listed option.
    /// </summary>
    private string selectedLanguage = "en-US";
    private string transcript = string.Empty;
    /// <summary>
    /// Unconfirmed text from the recognizer; it is shown under the editor and never added to
    /// transcript.
    /// </summary>
    private string interimText = string.Empty;
    private string? errorMessage;
    private bool isListening;
    /// <summary>
    /// True while an interpret or accept call runs; it disables the editor and the action buttons.
    /// </summary>
    private bool isBusy;
    /// <summary>
    /// Starts true so the Listen button shows until the support check after the first render says
    /// otherwise.
    /// </summary>
    private bool speechSupported = true;
    /// <summary>
    /// Created on the first Listen and reused for later starts; DisposeAsync releases it.
    /// </summary>
    private DotNetObjectReference<VoiceCommandDialog>? dotNetRef;
    /// <summary>
    /// Guards against subscribing to, or unsubscribing from, VoiceSession.Changed twice.
    /// </summary>
    private bool subscribed;
    /// <summary>
    /// Increases each time the session is seen closing; InterpretAsync compares it before and after
    /// its request.
    /// </summary>
    private int closeCount;

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can diff frames; new elements
    /// need unused numbers, and loops may reuse theirs. When the session is closed or has no
    /// context, nothing is rendered at all.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var context = VoiceSession.Context;
        if (!VoiceSession.IsOpen || context is null)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "voice-cmd-backdrop");
        // Clicking the backdrop behaves like the close button.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.CloseElement();

        builder.OpenElement(5, "section");
        builder.AddAttribute(6, "class", "voice-cmd-dialog");
        builder.AddAttribute(7, "role", "dialog");
        builder.AddAttribute(8, "aria-modal", "true");
        builder.AddAttribute(9, "aria-labelledby", "voice-cmd-title");
        // Stops clicks inside the dialog from bubbling up past the section element.
        builder.AddEventStopPropagationAttribute(10, "onclick", true);

        builder.OpenElement(12, "header");
        builder.AddAttribute(13, "class", "voice-cmd-head");
        builder.OpenElement(15, "div");
        builder.AddMarkupContent(17, "<h2 id=\"voice-cmd-title\">Voice command</h2>\n");
        builder.OpenElement(18, "p");
        builder.AddContent(20, context.Title);
        builder.AddContent(21, " · speak, edit, preview, then accept");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(22, "\n");
        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "type", "button");
        builder.AddAttribute(25, "class", "voice-cmd-close");
        builder.AddAttribute(26, "title", "Close");
        builder.AddAttribute(27, "aria-label", "Close");
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddMarkupContent(30, "<i class=\"bi bi-x-lg\" aria-hidden=\"true\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "voice-cmd-body");
        if (step == DialogStep.Capture)
        {
            BuildCaptureStep(builder);
        }
        else
        {
            BuildPreviewStep(builder);
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildCaptureStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(35, "label");
        builder.AddAttribute(36, "class", "voice-cmd-field");
        builder.AddMarkupContent(38, "<span>Language (select before speaking)</span>\n");
        builder.OpenElement(39, "select");
        builder.AddAttribute(40, "class", "input");
        // The language is fixed once passed to belbeTroVoice.start, so it cannot be changed
        // while recognition runs.
        builder.AddAttribute(41, "disabled", isListening);
        builder.AddAttribute(42, "value", BindConverter.FormatValue(selectedLanguage));
        // The binder writes the chosen option back into selectedLanguage, which the next Listen
        // passes to belbeTroVoice.start; a null value becomes an empty string.
        builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, value => selectedLanguage = value ?? string.Empty, selectedLanguage));
        builder.SetUpdatesAttributeName("value");
        foreach (var language in Languages)
        {
            builder.OpenElement(45, "option");
            builder.AddAttribute(46, "value", language.Code);
            builder.AddContent(48, language.Label);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "voice-cmd-listen-row");
        // When the support check failed or returned false, the Listen button is replaced by a
        // warning, but the text editor below still works.
        if (!speechSupported)
        {
            builder.AddMarkupContent(52, "<p class=\"voice-cmd-warn\">Speech recognition needs Chrome or Edge on this device. You can still type instructions below.</p>");
        }
        else
        {
            builder.OpenElement(53, "button");
            builder.AddAttribute(54, "type", "button");
            builder.AddAttribute(55, "class", "voice-cmd-listen " + (isListening ? "listening" : null));
            builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleListenAsync));
            // Disabled during an interpret call so recognition cannot restart while the transcript
            // is being sent.
            builder.AddAttribute(57, "disabled", isBusy);
            builder.OpenElement(59, "i");
            builder.AddAttribute(60, "class", "bi " + (isListening ? "bi-stop-circle-fill" : "bi-mic-fill"));
            builder.AddAttribute(61, "aria-hidden", "true");
            builder.CloseElement();
            builder.AddMarkupContent(63, "\n");
            builder.AddContent(64, isListening ? "Stop listening" : "Listen");
            builder.CloseElement();
            if (isListening)
            {
                builder.AddMarkupContent(65, "<span class=\"voice-cmd-listening-hint\" aria-live=\"polite\">Listening…</span>");
            }
        }

        builder.CloseElement();

        builder.OpenElement(66, "label");
        builder.AddAttribute(67, "class", "voice-cmd-field");
        builder.AddMarkupContent(69, "<span>Instruction</span>\n");
        builder.OpenElement(70, "textarea");
        builder.AddAttribute(71, "class", "input voice-cmd-editor");
        builder.AddAttribute(72, "rows", "6");
        builder.AddAttribute(73, "placeholder", "Example: Set year name to 2026-2027 and start date to 2026-04-01. Or say: clear the form.");
        builder.AddAttribute(74, "disabled", isBusy);
        builder.AddAttribute(75, "value", BindConverter.FormatValue(transcript));
        // Binding on oninput updates transcript per keystroke, so the Clear and preview buttons
        // enable as soon as text is typed. Speech results also write into this same field.
        builder.AddAttribute(76, "oninput", EventCallback.Factory.CreateBinder(this, value => transcript = value ?? string.Empty, transcript));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(interimText))
        {
            builder.OpenElement(78, "p");
            builder.AddAttribute(79, "class", "voice-cmd-interim");
            builder.AddAttribute(80, "aria-live", "polite");
            builder.AddContent(82, interimText);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(errorMessage))
        {
            builder.OpenElement(83, "p");
            builder.AddAttribute(84, "class", "voice-cmd-error");
            builder.AddContent(86, errorMessage);
            builder.CloseElement();
        }

        builder.OpenElement(87, "footer");
        builder.AddAttribute(88, "class", "voice-cmd-actions");

        builder.OpenElement(90, "button");
        builder.AddAttribute(91, "type", "button");
        builder.AddAttribute(92, "class", "secondary");
        builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddAttribute(94, "disabled", isBusy);
        builder.AddContent(96, "Cancel");
        builder.CloseElement();
        builder.AddMarkupContent(97, "\n");

        builder.OpenElement(98, "button");
        builder.AddAttribute(99, "type", "button");
        builder.AddAttribute(100, "class", "secondary");
        builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearTranscript));
        // Both this and the preview button need a non-blank transcript; whitespace-only text
        // counts as empty.
        builder.AddAttribute(102, "disabled", isBusy || string.IsNullOrWhiteSpace(transcript));
        builder.AddContent(104, "Clear command");
        builder.CloseElement();
        builder.AddMarkupContent(105, "\n");

        builder.OpenElement(106, "button");
        builder.AddAttribute(107, "type", "button");
        builder.AddAttribute(108, "class", "primary");
        builder.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, InterpretAsync));
        builder.AddAttribute(110, "disabled", isBusy || string.IsNullOrWhiteSpace(transcript));
        builder.AddContent(112, isBusy ? "Understanding…" : "OK — preview effects");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildPreviewStep(RenderTreeBuilder builder)
    {
        // The plan lives on the session rather than in this component, so ClearTranscript and
        // RejectAsync clear it through SetPlan(null).
        var plan = VoiceSession.LastPlan;
        if (plan is null)
        {
            builder.AddMarkupContent(113, "<p class=\"voice-cmd-error\">No plan was returned.</p>");
        }
        else
        {
            // A plan with understanding disabled is still shown, but Accept stays disabled.
            if (!plan.UnderstandingEnabled)
            {
                builder.AddMarkupContent(114, "<p class=\"voice-cmd-warn\">Voice understanding is not configured on the server. Dictation still works — configure VoiceCommands in API settings to enable preview and Accept.</p>");
            }

            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "voice-cmd-preview");
            builder.AddMarkupContent(118, "<h3>System will</h3>\n");
            builder.OpenElement(119, "ul");
            foreach (var line in plan.SummaryLines)
            {
                builder.OpenElement(121, "li");
                builder.AddContent(123, line);
                builder.CloseElement();
            }

            builder.CloseElement();

            if (plan.Actions.Count > 0)
            {
                builder.OpenElement(124, "table");
                builder.AddAttribute(125, "class", "voice-cmd-diff");
                builder.AddMarkupContent(127, "<thead><tr><th>Action</th><th>Detail</th></tr></thead>\n");
                builder.OpenElement(128, "tbody");
                foreach (var action in plan.Actions)
                {
                    builder.OpenElement(130, "tr");
                    builder.OpenElement(132, "td");
                    builder.AddContent(134, action.Type);
                    builder.CloseElement();
                    builder.OpenElement(136, "td");
                    builder.AddContent(138, DescribeAction(action));
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            if (plan.Warnings.Count > 0)
            {
                builder.OpenElement(139, "div");
                builder.AddAttribute(140, "class", "voice-cmd-warnings");
                builder.AddMarkupContent(142, "<strong>Warnings</strong>\n");
                builder.OpenElement(143, "ul");
                foreach (var warning in plan.Warnings)
                {
                    builder.OpenElement(145, "li");
                    builder.AddContent(147, warning);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            // Explains why Accept is disabled; it is shown only when understanding is on, since
            // the earlier warning already covers the other case.
            if (plan.Actions.Count == 0 && plan.UnderstandingEnabled)
            {
                builder.AddMarkupContent(148, "<p class=\"voice-cmd-warn\">Accept is disabled because there is nothing to apply on this form. Edit the instruction to set fields, or say “clear the form”.</p>");
            }

            builder.OpenElement(149, "p");
            builder.AddAttribute(150, "class", "voice-cmd-meta");
            builder.AddContent(152, "Confidence: ");
            // P0 formats the fraction as a whole percentage in the current culture, for example
            // 0.87 as 87% in en-US.
            builder.AddContent(153, plan.Confidence.ToString("P0"));
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(errorMessage))
        {
            builder.OpenElement(154, "p");
            builder.AddAttribute(155, "class", "voice-cmd-error");
            builder.AddContent(157, errorMessage);
            builder.CloseElement();
        }

        builder.OpenElement(158, "footer");
        builder.AddAttribute(159, "class", "voice-cmd-actions");

        builder.OpenElement(161, "button");
        builder.AddAttribute(162, "type", "button");
        builder.AddAttribute(163, "class", "secondary");
        builder.AddAttribute(164, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToCapture));
        builder.AddAttribute(165, "disabled", isBusy);
        builder.AddContent(167, "Edit text");
        builder.CloseElement();
        builder.AddMarkupContent(168, "\n");

        builder.OpenElement(169, "button");
        builder.AddAttribute(170, "type", "button");
        builder.AddAttribute(171, "class", "secondary");
        builder.AddAttribute(172, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearInstructionAndBack));
        builder.AddAttribute(173, "disabled", isBusy);
        builder.AddContent(175, "Clear command");
        builder.CloseElement();
        builder.AddMarkupContent(176, "\n");

        builder.OpenElement(177, "button");
        builder.AddAttribute(178, "type", "button");
        builder.AddAttribute(179, "class", "secondary");
        builder.AddAttribute(180, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RejectAsync));
        builder.AddAttribute(181, "disabled", isBusy);
        builder.AddContent(183, "Reject");
        builder.CloseElement();
        builder.AddMarkupContent(184, "\n");

        builder.OpenElement(185, "button");
        builder.AddAttribute(186, "type", "button");
        builder.AddAttribute(187, "class", "primary");
        builder.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AcceptAsync));
        // Accept needs a plan, server understanding and at least one action, and is blocked while
        // busy.
        builder.AddAttribute(189, "disabled", isBusy || plan is null || !plan.UnderstandingEnabled || plan.Actions.Count == 0);
        builder.AddAttribute(190, "title", plan is null || plan.Actions.Count == 0
            ? "Disabled until the instruction maps to form changes"
            : "Apply the planned form changes");
        builder.AddContent(192, "Accept");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Subscribes once so session open, close and plan changes re-render this dialog.
    /// </summary>
    protected override void OnInitialized()
    {
        if (!subscribed)
        {
            VoiceSession.Changed += OnSessionChanged;
            subscribed = true;
        }
    }

    /// <summary>
    /// JavaScript interop is checked only after the first render, when the browser side is
    /// reachable. Any failure of the call counts as unsupported, and the extra StateHasChanged
    /// redraws the listen row with the result.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        try
        {
            speechSupported = await Js.InvokeAsync<bool>("belbeTroVoice.isSupported");
        }
        catch
        {
            speechSupported = false;
        }

        StateHasChanged();
    }

    /// <summary>
    /// On close, any running recognition is stopped without waiting and the capture state is reset,
    /// so the next open starts clean; closeCount marks the close for InterpretAsync. The handler
    /// may run outside the renderer's context, hence InvokeAsync.
    /// </summary>
    private void OnSessionChanged()
    {
        if (!VoiceSession.IsOpen)
        {
            closeCount++;
            _ = StopListeningAsync();
            step = DialogStep.Capture;
            transcript = string.Empty;
            interimText = string.Empty;
            errorMessage = null;
        }

        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Acts as a toggle: while listening it only stops. Otherwise it starts recognition in the
    /// selected language with a reference the script uses to call OnSpeechResult, OnSpeechError and
    /// OnSpeechEnded.
    /// </summary>
    private async Task ToggleListenAsync()
    {
        if (isListening)
        {
            await StopListeningAsync();
            return;
        }

        errorMessage = null;
        dotNetRef ??= DotNetObjectReference.Create(this);
        try
        {
            var start = await Js.InvokeAsync<SpeechStartResult>(
                "belbeTroVoice.start",
                selectedLanguage,
                dotNetRef);
            // A failed start leaves the dialog in the non-listening state with the script's error,
            // or a default message when Error is null.
            if (!start.Ok)
            {
                errorMessage = start.Error ?? "Could not start listening.";
                isListening = false;
                return;
            }

            isListening = true;
        }
        catch (Exception ex)
        {
            errorMessage = ex.Message;
            isListening = false;
        }
    }

    /// <summary>
    /// Returns early when not listening, because recognitionIdle returns true. Otherwise it asks
    /// the script to stop, ignores any failure, and always ends non-listening with the interim text
    /// cleared.
    /// </summary>
    private async Task StopListeningAsync()
    {
        if (!isListening && recognitionIdle())
        {
            return;
        }

        try
        {
            await Js.InvokeVoidAsync("belbeTroVoice.stop");
        }
        catch
        {
            // Browser session may have already ended.
        }

        isListening = false;
        interimText = string.Empty;
    }

    private static bool recognitionIdle()
    {
        return true;
    }

    [JSInvokable]
    public void OnSpeechResult(string finalChunk, string interimChunk)
    {
        if (!string.IsNullOrWhiteSpace(finalChunk))
        {
            transcript = string.IsNullOrWhiteSpace(transcript)
                ? finalChunk.Trim()
                : transcript.Trim() + " " + finalChunk.Trim();
        }

        interimText = interimChunk?.Trim() ?? string.Empty;
        _ = InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public void OnSpeechError(string message)
    {
        isListening = false;
        interimText = string.Empty;
        // The two known recognizer codes get friendly messages; any other code is shown after a
        // "Speech error: " prefix.
        errorMessage = message switch
        {
            "not-allowed" => "Microphone permission was denied.",
            "no-speech" => "No speech was detected. Try again.",
            _ => "Speech error: " + message,
        };
        _ = InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public void OnSpeechEnded()
    {
        isListening = false;
        interimText = string.Empty;
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Does nothing without a context or a non-blank transcript. Listening is stopped first so no
    /// late speech changes the text being sent, and StateHasChanged runs before the request so the
    /// busy label shows while it is pending.
    /// </summary>
    private async Task InterpretAsync()
    {
        var context = VoiceSession.Context;
        if (context is null || string.IsNullOrWhiteSpace(transcript))
        {
            return;
        }

        await StopListeningAsync();
        isBusy = true;
        errorMessage = null;
        StateHasChanged();

        try
        {
            // Roles fall back to an empty array when there is no session or no role list.
            var roles = ApiClient.Session?.Roles?.ToArray() ?? [];
            var request = new VoiceCommandInterpretRequest(
                transcript.Trim(),
                selectedLanguage,
                context.FormId,
                context.Route,
                context.Title,
                context.Fields,
                context.AllowedActions,
                roles);

            var closesBefore = closeCount;
            var (ok, error, data) = await ApiClient.InterpretVoiceCommandAsync(request);
            // A dialog closed while the request was pending, even if opened again since, has
            // already been reset, so the result is dropped.
            if (closeCount != closesBefore)
            {
                return;
            }
            if (!ok || data is null)
            {
                errorMessage = error ?? "Could not interpret the voice command.";
                return;
            }

            // Only a successful call with data moves to preview; errors stay on the capture step
            // with a message.
            VoiceSession.SetPlan(data);
            step = DialogStep.Preview;
        }
        catch (Exception ex)
        {
            errorMessage = ex.Message;
        }
        finally
        {
            // Runs on every path, including the early return for a closed dialog, so the buttons
            // never stay disabled.
            isBusy = false;
        }
    }

    /// <summary>
    /// Keeps the transcript and the stored plan, so the user can edit the text and interpret again.
    /// </summary>
    private void BackToCapture()
    {
        step = DialogStep.Capture;
        errorMessage = null;
    }

    /// <summary>
    /// Also drops the stored plan, so a later preview cannot show the plan of a discarded
    /// instruction.
    /// </summary>
    private void ClearTranscript()
    {
        transcript = string.Empty;
        interimText = string.Empty;
        errorMessage = null;
        VoiceSession.SetPlan(null);
    }

    private void ClearInstructionAndBack()
    {
        ClearTranscript();
        step = DialogStep.Capture;
    }

    /// <summary>
    /// Clears the plan before closing so it is gone from the session as well as from this dialog.
    /// </summary>
    private Task RejectAsync()
    {
        VoiceSession.SetPlan(null);
        return CloseAsync();
    }

    /// <summary>
    /// Errors from applying the plan stay on the preview step as a message; the step itself is not
    /// changed here.
    /// </summary>
    private async Task AcceptAsync()
    {
        isBusy = true;
        errorMessage = null;
        try
        {
            await VoiceSession.ApplyAcceptedAsync();
        }
        catch (Exception ex)
        {
            errorMessage = ex.Message;
        }
        finally
        {
            isBusy = false;
        }
    }

    /// <summary>
    /// Stops recognition before closing the session; the close then raises Changed, which resets
    /// the dialog through OnSessionChanged.
    /// </summary>
    private async Task CloseAsync()
    {
        await StopListeningAsync();
        VoiceSession.Close();
    }

    /// <summary>
    /// A non-blank Label always wins. Otherwise the type is matched case-insensitively: "set_field"
    /// with FieldKey "name" and Value "Blue" gives "name → Blue", "set_fields" with values a=1 and
    /// b=2 gives "a=1, b=2", and an unknown type is returned unchanged.
    /// </summary>
    private static string DescribeAction(VoiceCommandAction action)
    {
        if (!string.IsNullOrWhiteSpace(action.Label))
        {
            return action.Label!;
        }

        return action.Type.ToLowerInvariant() switch
        {
            "set_field" => action.FieldKey + " → " + action.Value,
            "set_fields" when action.Values is not null
                => string.Join(", ", action.Values.Select(pair => pair.Key + "=" + pair.Value)),
            "ensure_grade" => "Create grade “" + action.Value + "” if missing",
            "ensure_section" => "Create section “" + action.Value + "” if missing",
            "create_test_students" when action.Values is not null && action.Values.TryGetValue("count", out var sc)
                => "Create " + sc + " test students",
            "create_test_students" => "Create test students",
            "create_test_teachers" when action.Values is not null && action.Values.TryGetValue("count", out var tc)
                => "Create " + tc + " test teachers",
            "create_test_teachers" => "Create test teachers",
            "save" => "Save the form",
            "clear_fields" => action.Values is { Count: > 0 }
                ? "Clear fields: " + string.Join(", ", action.Values.Keys)
                : "Clear form fields",
            "add_row" => action.Value ?? "Add a row",
            _ => action.Type,
        };
    }

    /// <summary>
    /// Only unsubscribes from the session; recognition and the interop reference are handled in
    /// DisposeAsync.
    /// </summary>
    public void Dispose()
    {
        if (subscribed)
        {
            VoiceSession.Changed -= OnSessionChanged;
            subscribed = false;
        }
    }

    /// <summary>
    /// Stops recognition before releasing the reference, so the script is told to stop while the
    /// reference is still live.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await StopListeningAsync();
        Dispose();
        dotNetRef?.Dispose();
        dotNetRef = null;
    }

    /// <summary>
    /// Shape of the object returned by belbeTroVoice.start. Error may be null even when Ok is
    /// false.
    /// </summary>
    private sealed class SpeechStartResult
    {
        public bool Ok { get; set; }
        public string? Error { get; set; }
    }
}
