/*
 * Renders a status banner for a message string, choosing success or error styling by keyword
 * matching on the text and, for messages not judged a success, adding a link to a page that may
 * resolve the problem. IsSuccess and IsError are recomputed from Message on every read.
 * BuildRenderTree reads IsSuccess once and only asks Guidance for a link when the message is not a
 * success. An explicit ActionHref takes priority over links derived from keywords.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace BelbeTro.Web.Client;

public class ActionableStatus : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element this component builds, including the arrow
    /// icon inside the link's raw markup string.
    /// </summary>
    private const string ScopeAttribute = "b-gud6p8qpw1";

    [Parameter]
    public string? Message { get; set; }

    [Parameter]
    public string? ActionHref { get; set; }

    [Parameter]
    public string? ActionLabel { get; set; }

    /// <summary>
    /// Error keywords take priority: "Saved, but sync failed" contains both "saved" and "failed",
    /// so it is not a success. A message matching neither list is also not a success and renders
    /// with error styling.
    /// </summary>
    private bool IsSuccess =>
        !IsError &&
        (Message?.Contains("created", StringComparison.OrdinalIgnoreCase) == true ||
         Message?.Contains("saved", StringComparison.OrdinalIgnoreCase) == true ||
         Message?.Contains("generated", StringComparison.OrdinalIgnoreCase) == true ||
         Message?.Contains("recorded", StringComparison.OrdinalIgnoreCase) == true ||
         Message?.Contains("updated", StringComparison.OrdinalIgnoreCase) == true ||
         Message?.Contains("deleted", StringComparison.OrdinalIgnoreCase) == true ||
         Message?.Contains("published", StringComparison.OrdinalIgnoreCase) == true ||
         Message?.Contains("marked", StringComparison.OrdinalIgnoreCase) == true ||
         Message?.Contains("loaded", StringComparison.OrdinalIgnoreCase) == true ||
         Message?.Contains("successfully", StringComparison.OrdinalIgnoreCase) == true ||
         Message?.Contains("accepted", StringComparison.OrdinalIgnoreCase) == true ||
         Message?.Contains("declined", StringComparison.OrdinalIgnoreCase) == true);

    /// <summary>
    /// Each check is a case-insensitive substring match, so "Errors", "REQUIRED" or "unalready" all
    /// count. A null Message makes every check false.
    /// </summary>
    private bool IsError =>
        Message?.Contains("failed", StringComparison.OrdinalIgnoreCase) == true ||
        Message?.Contains("could not", StringComparison.OrdinalIgnoreCase) == true ||
        Message?.Contains("cannot", StringComparison.OrdinalIgnoreCase) == true ||
        Message?.Contains("required", StringComparison.OrdinalIgnoreCase) == true ||
        Message?.Contains("not found", StringComparison.OrdinalIgnoreCase) == true ||
        Message?.Contains("no active", StringComparison.OrdinalIgnoreCase) == true ||
        Message?.Contains("no pending", StringComparison.OrdinalIgnoreCase) == true ||
        Message?.Contains("already", StringComparison.OrdinalIgnoreCase) == true ||
        Message?.Contains("invalid", StringComparison.OrdinalIgnoreCase) == true ||
        Message?.Contains("error", StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// Checks run in order and the first match wins. For "Invoice needs a campus", "campus" is
    /// checked before "invoice", so it gives /master-data/campus. A message with "grade section"
    /// gives the grade route. Null means no link.
    /// </summary>
    private (string Href, string Label)? Guidance
    {
        get
        {
            // An explicit href wins even if Message matches a keyword; a blank ActionLabel falls
            // back to "Open setup".
            if (!string.IsNullOrWhiteSpace(ActionHref))
                return (ActionHref, string.IsNullOrWhiteSpace(ActionLabel) ? "Open setup" : ActionLabel);

            // A null message becomes empty, so every Contains call is false and the getter returns
            // null.
            var message = Message ?? string.Empty;
            if (message.Contains("fee structure", StringComparison.OrdinalIgnoreCase))
                return ("/fees/setup", "Set up fee structure");
            if (message.Contains("academic year", StringComparison.OrdinalIgnoreCase))
                return ("/master-data/academic-year", "Set up academic year");
            if (message.Contains("campus", StringComparison.OrdinalIgnoreCase))
                return ("/master-data/campus", "Set up campus");
            if (message.Contains("grade", StringComparison.OrdinalIgnoreCase))
                return ("/master-data/grade-level", "Set up grade");
            if (message.Contains("section", StringComparison.OrdinalIgnoreCase))
                return ("/master-data/section", "Set up section");
            if (message.Contains("enrolled student", StringComparison.OrdinalIgnoreCase))
                return ("/student-admin/onboarding", "Review student enrollment");
            if (message.Contains("invoice", StringComparison.OrdinalIgnoreCase))
                return ("/fees/records", "Receive Payments");

            return null;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing at all is rendered for null, empty or whitespace-only messages.
        if (string.IsNullOrWhiteSpace(Message))
            return;

        // Read once so the class, role, icon and heading all agree for this render.
        var success = IsSuccess;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "actionable-status " + (success ? "success" : "error"));
        // A success uses the "status" role and anything else uses "alert".
        builder.AddAttribute(2, "role", success ? "status" : "alert");
        builder.AddAttribute(3, ScopeAttribute);

        builder.OpenElement(4, "i");
        builder.AddAttribute(5, "class", "bi " + (success ? "bi-check-circle" : "bi-exclamation-triangle"));
        builder.AddAttribute(6, "aria-hidden", "true");
        builder.AddAttribute(7, ScopeAttribute);
        builder.CloseElement();

        builder.AddMarkupContent(8, "\n        ");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "status-content");
        builder.AddAttribute(11, ScopeAttribute);
        builder.OpenElement(12, "strong");
        builder.AddAttribute(13, ScopeAttribute);
        builder.AddContent(14, success ? "Completed" : "Action required");
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n            ");
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, ScopeAttribute);
        builder.AddContent(18, Message);
        builder.CloseElement();
        builder.CloseElement();

        // Success messages never get a link, even when ActionHref is set.
        var guidance = success ? null : Guidance;
        if (guidance.HasValue)
        {
            var (href, label) = guidance.Value;
            // The class goes in as a component parameter and ChildContent holds the label followed
            // by an arrow icon.
            builder.OpenComponent<NavLink>(19);
            builder.AddComponentParameter(20, "class", "status-action");
            builder.AddComponentParameter(21, "href", href);
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(23, label);
                content.AddMarkupContent(24, " <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" " + ScopeAttribute + "></i>");
            }));
            builder.CloseComponent();
        }

        // Closes the outer div, so the link sits inside the banner after the content div.
        builder.CloseElement();
    }
}
