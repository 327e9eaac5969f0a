/*
 * Runs a timed, one-question-at-a-time assessment attempt. After the first render it initializes
 * the API client and loads the current question. Each load cancels the previous countdown, derives
 * the seconds left from the question's expiry and starts a new one-second timer. At zero, the
 * chosen option (or else the first option) is submitted; when no question comes back, the attempt
 * is submitted for its result. One token source is shared by the timer, submit, finish and dispose
 * paths.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

public partial class OnlineAssessmentAttempt : IAsyncDisposable
{
    [Parameter] public long AttemptId { get; set; }
    private bool loading = true, submitting;
    private long? selected;
    private int remaining;
    private OnlineAssessmentQuestionResponse? question;
    private OnlineAssessmentResultResponse? result;
    private CancellationTokenSource? timerSource;
    /// <summary>
    /// Minutes and seconds, zero-padded; for example 125 shows "02:05".
    /// </summary>
    private string TimeText => $"{remaining / 60:00}:{remaining % 60:00}";

    protected override async Task OnAfterRenderAsync(bool first)
    {
        if (!first) return;
        await ApiClient.InitializeAsync();
        await LoadQuestionAsync();
        loading = false;
        StateHasChanged();
    }

    private async Task LoadQuestionAsync()
    {
        timerSource?.Cancel();
        selected = null;
        question = await ApiClient.GetCurrentOnlineAssessmentQuestionAsync(AttemptId);
        if (question is null) { await FinishAsync(); return; }
        // Partial seconds round up, so 4.2 s shows 5; a past expiry clamps to 0 and expires on the
        // first tick.
        remaining = Math.Max(0, (int)Math.Ceiling((question.ExpiresAt - DateTime.UtcNow).TotalSeconds));
        timerSource = new CancellationTokenSource();
        // Not awaited; the token lets the next load or disposal stop this loop.
        _ = RunTimerAsync(timerSource.Token);
    }

    private async Task RunTimerAsync(CancellationToken token)
    {
        try
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            while (await timer.WaitForNextTickAsync(token))
            {
                remaining = Math.Max(0, remaining - 1);
                await InvokeAsync(StateHasChanged);
                if (remaining == 0)
                {
                    // Runs expiry on the renderer's context; the break ensures it fires once per
                    // timer.
                    await InvokeAsync(ExpireAsync);
                    break;
                }
            }
        }
        catch (OperationCanceledException) { }
    }

    private async Task ExpireAsync()
    {
        // The submitting flag stops expiry from submitting again while a manual submit is
        // awaiting.
        if (question is null || submitting) return;
        selected ??= question.Options.FirstOrDefault()?.OptionId;
        if (selected is not null) await SubmitAnswerAsync();
        else await FinishAsync();
    }

    private async Task SubmitAnswerAsync()
    {
        if (question is null || selected is null) return;
        submitting = true;
        // Cancelled before the network call so the countdown cannot expire during the await.
        timerSource?.Cancel();
        await ApiClient.SubmitOnlineAssessmentAnswerAsync(AttemptId, question.AttemptQuestionId, selected.Value);
        await LoadQuestionAsync();
        submitting = false;
        StateHasChanged();
    }

    private async Task FinishAsync()
    {
        timerSource?.Cancel();
        result = await ApiClient.SubmitOnlineAssessmentAsync(AttemptId);
        question = null;
    }

    private void Back() => Navigation.NavigateTo("/online-assessments");
    public ValueTask DisposeAsync()
    {
        timerSource?.Cancel();
        timerSource?.Dispose();
        return ValueTask.CompletedTask;
    }
}
