/*
 * Lists submitted lesson plans for review, loads each plan's details, and lets the reviewer
 * approve or return a plan with a comment. On first render it initializes the API client, and only
 * for an authenticated session that the role matrix admits to this route does it fetch up to 100
 * submitted summaries and then every plan's detail concurrently. Approve and return both go
 * through ReviewAsync, which reloads the queue after success. Static helpers score each detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

[Route("/lesson-planner/review")]
public partial class LessonPlannerReview : ComponentBase
{
    private string statusMessage;
    private bool initialized;

    [Inject]
    private BelbeTroApiClient ApiClient { get; set; }

    private readonly List<LessonPlanSummaryResponse> plans = new();
    private readonly Dictionary<long, string> comments = new();
    private readonly Dictionary<long, LessonPlanDetailResponse> details = new();

    private bool IsReady => ApiClient.IsAuthenticated;
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute(
        "/lesson-planner/review",
        ApiClient.Session?.Roles,
        ApiClient.Session?.Permissions
    );

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading runs once per instance; the flag stops a repeat run.
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;

        try
        {
            // Must run before IsReady and HasAccess, which read the client's authentication and
            // session.
            await ApiClient.InitializeAsync();
            if (IsReady && HasAccess)
            {
                await LoadAsync();
            }
        }
        catch (Exception ex)
        {
            // A blank exception message falls back to fixed text.
            statusMessage = string.IsNullOrWhiteSpace(ex.Message)
                ? "The review queue could not be loaded."
                : ex.Message;
        }

        // State changed after rendering is only shown once a new render is requested.
        StateHasChanged();
    }

    private async Task LoadAsync()
    {
        plans.Clear();
        plans.AddRange(await ApiClient.GetLessonPlansAsync(status: "Submitted", take: 100));

        foreach (var plan in plans)
        {
            // TryAdd keeps a comment already typed for a plan still queued across reloads.
            comments.TryAdd(plan.LessonPlanId, "");
        }

        // All detail requests start together; WhenAll faults if any one throws.
        var loaded = await Task.WhenAll(plans.Select(async plan =>
        {
            var detail = await ApiClient.GetLessonPlanAsync(plan.LessonPlanId);
            return (plan.LessonPlanId, detail);
        }));

        details.Clear();
        foreach (var item in loaded)
        {
            // Plans with a null detail get no entry, so lookups must allow a missing key.
            if (item.detail is not null)
            {
                details[item.LessonPlanId] = item.detail;
            }
        }
    }

    private Task ApproveAsync(long lessonPlanId) => ReviewAsync(lessonPlanId, "Approve");
    private Task ReturnAsync(long lessonPlanId) => ReviewAsync(lessonPlanId, "Return");
    private static string PlanHref(long lessonPlanId) => $"/lesson-planner/entry?planId={lessonPlanId}";

    private async Task ReviewAsync(long lessonPlanId, string action)
    {
        // With no entry, comment stays null and is sent as null.
        comments.TryGetValue(lessonPlanId, out var comment);
        var (success, error) = await ApiClient.ReviewLessonPlanAsync(
            lessonPlanId,
            new ReviewLessonPlanRequest(action, comment)
        );

        // On failure the API error is shown and the list is not reloaded.
        statusMessage = success
            ? action == "Approve" ? "Plan approved." : "Plan returned to the teacher."
            : error;

        if (success)
        {
            await LoadAsync();
        }

        StateHasChanged();
    }

    private static bool HasAlignment(LessonPlanDetailResponse plan)
    {
        return plan.StandardIds.Count > 0 || !string.IsNullOrWhiteSpace(plan.StandardsNotes);
    }

    private static bool HasTeaching(LessonPlanDetailResponse plan)
    {
        return !string.IsNullOrWhiteSpace(plan.DirectInstruction) ||
               !string.IsNullOrWhiteSpace(plan.GuidedPractice) ||
               !string.IsNullOrWhiteSpace(plan.IndependentPractice);
    }

    private static int PhaseTotal(LessonPlanDetailResponse plan)
    {
        return plan.HookMinutes +
               plan.DirectInstructionMinutes +
               plan.GuidedPracticeMinutes +
               plan.IndependentPracticeMinutes +
               plan.ClosureMinutes;
    }

    private static int ReadinessScore(LessonPlanDetailResponse plan)
    {
        // Five checks, so the score runs 0 to 5; objectives plus a hook alone scores 2.
        return new[]
        {
            !string.IsNullOrWhiteSpace(plan.Objectives),
            HasAlignment(plan),
            !string.IsNullOrWhiteSpace(plan.Hook),
            HasTeaching(plan),
            !string.IsNullOrWhiteSpace(plan.Assessment)
        }.Count(value => value);
    }

    private static string ReadyClass(bool ready) => ready ? "covered" : "missing";

    private static string Excerpt(string value, int length)
    {
        if (string.IsNullOrWhiteSpace(value)) return "No objective provided.";
        // Longer text is cut to length characters plus an ellipsis, e.g. "Fractions" with length 4
        // gives "Frac…".
        return value.Length <= length ? value : value[..length] + "…";
    }
}
