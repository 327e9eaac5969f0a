/*
 * Renders the communication pages against a canned map of API answers and checks both what they
 * show and the JSON bodies they send. SignedIn builds each test's context, DirectoryAnswers
 * supplies the lookups the broadcast and group editors load, and BodyOf pulls out the single
 * recorded request a step must have produced. Tests add their own POST answers to a fresh
 * directory map before rendering, then click through the page and wait for its async loads before
 * asserting.
 */
using System.Net;
using System.Text.Json;
using BelbeTro.AdminSettings.Contracts;
using BelbeTro.Communication.Contracts;
using BelbeTro.Shared.Contracts;
using BelbeTro.Students.Contracts;
using BelbeTro.Web.Client.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Web.Client.Tests;

/// <summary>
/// Broadcasts, recipient groups and the parent-teacher page through the real BelbeTroApiClient
/// over a recording handler, with a signed-in session in AuthStore.
/// </summary>
public sealed class CommunicationPagesTests
{
    /// <summary>
    /// Web defaults give camelCase names in the stored session JSON.
    /// </summary>
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Answers each "METHOD path" (or bare path) from the map; anything else gets 503.
    /// </summary>
    internal static ClientTestContext SignedIn(Dictionary<string, object> answers, params string[] roles)
    {
        // The method-qualified key is tried first, so "POST /api/v1/communication/broadcasts"
        // answers only the save, while a bare path answers any method; for example, a GET of
        // /api/v1/exams/terms matches only its bare key. Matched data is wrapped in an OK
        // ApiEnvelope.
        var context = new ClientTestContext((request, _) =>
        {
            var path = request.RequestUri!.AbsolutePath;
            return answers.TryGetValue($"{request.Method} {path}", out var data) || answers.TryGetValue(path, out data)
                ? ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<object>(data, "OK"))
                : new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
        });
        // The serialized session is returned for the belbeTroAuth.get call with the session key,
        // so pages start signed in with the given roles.
        var stored = JsonSerializer.Serialize(ClientTestContext.Session("School Admin", roles), Web);
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session").SetResult(stored);
        return context;
    }

    /// <summary>
    /// Assert.Single fails the test if no recorded request, or more than one, has this method and a
    /// path ending in pathEnd; the body must then parse as JSON.
    /// </summary>
    internal static JsonElement BodyOf(ClientTestContext context, HttpMethod method, string pathEnd) =>
        JsonDocument.Parse(Assert.Single(context.Handler.Requests, r => r.Method == method && new Uri(r.Url).AbsolutePath.EndsWith(pathEnd)).Body!).RootElement;

    /// <summary>
    /// Id 9 matches the submit path the entry test answers; only the status differs between the
    /// draft and submitted replies.
    /// </summary>
    private static BroadcastResponse Broadcast(string status) => new(
        9, "General message", "Sports day", "Sports day is on Friday.", "SMS,Email", "Send now", null, null, null, null,
        status, null, DateTime.UtcNow, DateTime.UtcNow, null, "School Admin", null, null, [1, 2], []);

    /// <summary>
    /// A new dictionary on each call, so answers one test adds never reach another. The two
    /// students sit in grades 5 and 6, which lets a grade filter cut the list to one row.
    /// </summary>
    private static Dictionary<string, object> DirectoryAnswers() => new()
    {
        ["/api/v1/communication/recipient-groups"] = Array.Empty<object>(),
        ["/api/v1/master-data/lookups/campuses"] = new[] { new MasterDataOptionResponse(3, "Main Campus") },
        ["/api/v1/master-data/lookups/grades"] = new[] { new MasterDataOptionResponse(5, "Grade 5") },
        ["/api/v1/master-data/lookups/cascading-sections"] = new[] { new SectionOptionResponse(51, "A", 3, 5) },
        ["/api/v1/master-data/lookups/academic-years"] = Array.Empty<object>(),
        ["/api/v1/student-admin/students"] = new[]
        {
            new StudentOnboardingRowResponse(41, "S-41", "Ayesha Khan", 3, "Main Campus", 5, "Grade 5", 51, "A", "12", new DateOnly(2026, 4, 1), true),
            new StudentOnboardingRowResponse(42, "S-42", "Bilal Ahmed", 3, "Main Campus", 6, "Grade 6", 62, "B", "3", new DateOnly(2026, 4, 1), true)
        },
        ["/api/v1/student-admin/parents"] = Array.Empty<object>(),
        ["/api/v1/master-data/staff"] = Array.Empty<object>(),
        ["/api/v1/exams/terms"] = Array.Empty<object>(),
        ["/api/v1/master-data/subjects"] = Array.Empty<object>()
    };

    [Fact]
    public void Broadcast_entry_saves_the_draft_for_the_picked_students_and_submits_it()
    {
        var answers = DirectoryAnswers();
        // The draft save and its submit use separate keys; the submit path carries the id 9
        // returned by the save.
        answers["POST /api/v1/communication/broadcasts"] = Broadcast("Draft");
        answers["POST /api/v1/communication/broadcasts/9/submit"] = Broadcast("Submitted");
        using var context = SignedIn(answers, "SuperAdmin");

        var page = context.Render<CommunicationWorkspace>(p => p.Add(x => x.Workspace, "broadcasts").Add(x => x.Action, "entry"));
        // Both students are listed before any filter is applied.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".recipient-row").Count));
        // Setting the second filter select to grade id 5 leaves only Ayesha Khan, who is in grade
        // 5.
        page.FindAll(".filter-grid select")[1].Change("5");
        var row = Assert.Single(page.FindAll(".recipient-row"));
        Assert.Contains("Ayesha Khan", row.TextContent);
        // Ticking the row's checkbox makes student 41 the only recipient.
        row.QuerySelector("input")!.Change(true);
        page.Find("input[placeholder='Example: Term 1 result cards']").Change("Sports day");
        page.Find("textarea[maxlength='918']").Change("Sports day is on Friday.");
        page.FindAll("button.primary-action").Single(b => b.TextContent.Contains("Submit for Approval")).Click();

        page.WaitForAssertion(() => Assert.Contains("submitted for Admin approval", page.Markup));
        // The path end "/communication/broadcasts" matches only the draft POST, because the submit
        // path ends in /submit.
        var saved = BodyOf(context, HttpMethod.Post, "/communication/broadcasts");
        Assert.Equal([41L], saved.GetProperty("studentIds").EnumerateArray().Select(id => id.GetInt64()));
        Assert.Equal("SMS,Email", saved.GetProperty("channels").GetString());
        // The submit body must carry the expected rowVersion string.
        Assert.Equal("AQI=", BodyOf(context, HttpMethod.Post, "/broadcasts/9/submit").GetProperty("rowVersion").GetString());
    }

    [Fact]
    public void Broadcast_entry_cannot_submit_without_a_student_recipient()
    {
        // No save or submit answers are mapped, because the test only checks that the page blocks
        // the action itself.
        using var context = SignedIn(DirectoryAnswers(), "SuperAdmin");

        var page = context.Render<CommunicationWorkspace>(p => p.Add(x => x.Workspace, "broadcasts").Add(x => x.Action, "entry"));
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".recipient-row")));
        page.Find("input[placeholder='Example: Term 1 result cards']").Change("Sports day");
        page.Find("textarea[maxlength='918']").Change("Sports day is on Friday.");

        // Title and message are filled but no student is ticked, so the submit button must be
        // disabled and the hint must name the missing recipient.
        Assert.True(page.FindAll("button.primary-action").Single(b => b.TextContent.Contains("Submit for Approval")).HasAttribute("disabled"));
        Assert.Contains("at least one student recipient", page.Find(".validation-hint").TextContent);
    }

    [Fact]
    public void Recipient_group_is_saved_with_the_selected_members()
    {
        var answers = DirectoryAnswers();
        answers["POST /api/v1/communication/recipient-groups"] = new RecipientGroupResponse(
            4, "Grade 5 parents", "Exams", null, null, null, null, null, null, true, DateTime.UtcNow, DateTime.UtcNow, []);
        using var context = SignedIn(answers, "SuperAdmin");

        var page = context.Render<CommunicationWorkspace>(p => p.Add(x => x.Workspace, "messages").Add(x => x.Action, "groups"));
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".recipient-row")));
        page.Find("input[maxlength='150']").Change("Grade 5 parents");
        page.Find("textarea[maxlength='500']").Change("Exams");
        // With no filter set, selecting the visible rows picks both students, which the saved
        // members list in order, 41 then 42.
        page.Find("button.group-select-visible").Click();
        page.FindAll("button.primary-action").Single(b => b.TextContent.Contains("Create Group")).Click();

        page.WaitForAssertion(() => Assert.Contains("Grade 5 parents created successfully", page.Markup));
        var members = BodyOf(context, HttpMethod.Post, "/communication/recipient-groups").GetProperty("members").EnumerateArray()
            .Select(m => (m.GetProperty("memberType").GetString(), m.GetProperty("memberId").GetInt64())).ToArray();
        Assert.Equal([("Student", 41L), ("Student", 42L)], members);
    }

    [Fact]
    public void Communication_reports_and_other_unknown_workspaces_return_to_the_portal()
    {
        using var context = SignedIn(DirectoryAnswers(), "SuperAdmin");
        var navigation = context.Services.GetRequiredService<NavigationManager>();

        // "reports" is not a workspace the page keeps, so rendering it navigates to the
        // communication portal route.
        context.Render<CommunicationWorkspace>(p => p.Add(x => x.Workspace, "reports"));

        Assert.Equal($"{navigation.BaseUri}communication", navigation.Uri);
    }

    [Fact]
    public void Parent_engagement_lists_the_parents_children_and_reports_an_unavailable_service()
    {
        var dashboard = new ParentEngagementDashboardResponse([new ParentEngagementStudentResponse(41, "S-41", "Ayesha Khan", "Main Campus", "Grade 5", "A", [])]);
        // Each context has its own using block, so the first is disposed before the second is
        // built.
        using (var context = SignedIn(new() { ["/api/v1/parent-engagement/dashboard"] = dashboard }, "Parent"))
        {
            var page = context.Render<ParentEngagementDashboard>();
            page.WaitForAssertion(() => Assert.Contains("Ayesha Khan", page.Markup));
        }

        // An empty answer map makes the dashboard request fail with 503, which the page reports as
        // unavailable.
        using (var context = SignedIn(new(), "Parent"))
        {
            var page = context.Render<ParentEngagementDashboard>();
            page.WaitForAssertion(() => Assert.Contains("Parent-teacher information is temporarily unavailable.", page.Markup));
        }
    }
}
