/*
 * Tests for the trial pages: trial journey, trial implementer sign-up and implementer hub.
 * SignedIn seeds the stored session through JS interop, or leaves it empty when passed null, and
 * always leaves the administrator slot empty. Each test renders a page against stubbed routes. The
 * journey test checks how saved step progress is merged into the page's module catalogue and how
 * cards are marked done, ready or locked. The other tests check that a missing session blocks the
 * server call, what the sign-up form posts, and that the hub redirects to the track the server
 * suggests.
 */
using System.Net;
using System.Text.Json;
using BelbeTro.Identity.Implementer;
using BelbeTro.Identity.Trials;
using BelbeTro.Shared.Contracts;
using BelbeTro.Web.Client.Pages;
using Bunit.TestDoubles;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Web.Client.Tests;

public sealed class TrialPagesTests
{
    private static HttpResponseMessage Ok<T>(T data) => ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<T>(data, ""));

    /// <summary>
    /// A null session stores nothing, so pages behave as for a visitor with no login.
    /// </summary>
    private static ClientTestContext SignedIn(Identity.Contracts.AuthResponse? session, Func<HttpRequestMessage, string?, HttpResponseMessage> answer)
    {
        var context = new ClientTestContext(answer);
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session")
            .SetResult(session is null ? null : JsonSerializer.Serialize(session, new JsonSerializerOptions(JsonSerializerDefaults.Web)));
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.administrator").SetResult(null);
        return context;
    }

    [Fact]
    public void Trial_journey_merges_saved_progress_into_the_catalog_and_unlocks_the_next_module()
    {
        var trialAdmin = ClientTestContext.Session("Green Valley Admin", "Admin") with { SchoolName = "Green Valley" };
        // The saved journey has the core step completed, plus a RETIRED step that the page's
        // catalogue does not contain.
        var saved = new TrialJourneyResponse(5, "Green Valley", "Amna", "a@b.org", "InProgress", 1, 0, 1, 100, 0, 0, null, null, null, null,
            [new TrialJourneyStepResponse("core", 1, "foundation", "Start here", "Core", "", "", "/app", 4, false, null, "", "", "Completed", null, null, null),
             new TrialJourneyStepResponse("RETIRED", 99, "x", "x", "Retired", "", "", "/", 5, false, null, "", "", "Completed", null, null, null)], []);
        using var context = SignedIn(trialAdmin, (request, _) => request.RequestUri!.AbsolutePath == "/api/v1/trial-journey"
            ? Ok(saved)
            : new HttpResponseMessage(HttpStatusCode.ServiceUnavailable));

        var page = context.Render<TrialJourney>();

        // 1 of the catalogue's 22 modules: the retired step is dropped, 100 * 1 / 22 rounds to 5.
        page.WaitForAssertion(() => Assert.Equal("5%", page.Find("header aside strong").TextContent.Trim()));
        Assert.Contains("1 of 22 modules covered", page.Find("header aside").TextContent);
        // Finds a module card by its exact heading. Single fails if no card, or more than one, has
        // that title.
        string CardClass(string title) => page.FindAll("article.module-card").Single(card => card.QuerySelector("h3")!.TextContent == title).ClassName!;
        // Core is completed, Master Data is the next module and unlocked, and Admissions after it
        // stays locked.
        Assert.Contains("done", CardClass("Core Platform"));
        Assert.Contains("ready", CardClass("Master Data"));
        Assert.Contains("locked", CardClass("Admissions"));
    }

    [Fact]
    public void Trial_journey_asks_for_a_trial_login_without_calling_the_server()
    {
        using var context = SignedIn(null, (_, _) => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable));

        var page = context.Render<TrialJourney>();

        // The prompt is asserted without waiting, so the page must decide during its first render,
        // before any request.
        Assert.Equal("Sign in with your trial login to continue this journey.", page.Find("section.state").TextContent.Trim());
        Assert.Empty(context.Handler.Requests);
    }

    [Fact]
    public void Trial_implementer_posts_the_new_school_and_shows_the_servers_refusal()
    {
        // The trial route answers 409, and the page must show the server's message as its status.
        using var context = SignedIn(null, (request, _) => request.RequestUri!.AbsolutePath == "/api/v1/auth/trial"
            ? ClientTestContext.Json(HttpStatusCode.Conflict, new ApiEnvelope<string>("trial_exists", "A trial already exists for this email.", false))
            : new HttpResponseMessage(HttpStatusCode.ServiceUnavailable));

        var page = context.Render<TrialImplementer>();
        // The five form inputs are filled in the order they appear.
        string[] values = ["Green Valley", "Amna", "amna@example.org", "0300", "Secret#123"];
        for (var i = 0; i < values.Length; i++)
        {
            // Change raises the change event, so each bound field updates before the form is
            // submitted.
            page.FindAll("form.trial-impl-form input")[i].Change(values[i]);
        }

        page.Find("form.trial-impl-form").Submit();

        page.WaitForAssertion(() => Assert.Equal("A trial already exists for this email.", page.Find(".trial-impl-status").TextContent.Trim()));
        using var body = JsonDocument.Parse(context.Handler.Requests.Single(r => r.Url.EndsWith("/api/v1/auth/trial")).Body!);
        Assert.Equal("amna@example.org", body.RootElement.GetProperty("email").GetString());
        Assert.Equal("Secret#123", body.RootElement.GetProperty("password").GetString());
    }

    [Fact]
    public void Implementer_hub_opens_the_track_the_server_suggests()
    {
        // The hub response has no tracks and suggests finance, which the page must open straight
        // away.
        using var context = SignedIn(ClientTestContext.Session("Accountant", "Accountant"), (request, _) => request.RequestUri!.AbsolutePath == "/api/v1/implementer"
            ? Ok(new ImplementerHubResponse([], "finance"))
            : new HttpResponseMessage(HttpStatusCode.ServiceUnavailable));
        var navigation = context.Services.GetRequiredService<BunitNavigationManager>();

        context.Render<ImplementerHub>();

        // No wait is needed: the redirect has already happened by the time Render returns.
        Assert.EndsWith("/implement/finance", navigation.Uri);
        Assert.Contains(context.Handler.Requests, r => r.Url.EndsWith("/api/v1/implementer"));
    }
}
