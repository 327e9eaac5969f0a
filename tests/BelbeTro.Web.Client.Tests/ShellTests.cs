/*
 * Tests for the app shell and two shared components. First, MainLayout chooses a signed-in or
 * guest shell from the session that AuthStore reads through JS interop. Second, the Login form
 * posts trimmed credentials, stores the session and opens the app, or shows the failure text.
 * Third, the voice command dialog drops an interpretation reply that arrives after the dialog was
 * closed and reopened. For that case, PendingContent keeps an HTTP response body unfinished until
 * the test releases it. This lets the test reorder the reply against UI actions.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using BelbeTro.Shared.Contracts;
using BelbeTro.Web.Client.Components;
using BelbeTro.Web.Client.Layout;
using BelbeTro.Web.Client.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Web.Client.Tests;

public sealed class ShellTests
{
    [Fact]
    public void MainLayout_renders_the_signed_in_shell_for_the_session_AuthStore_loads()
    {
        // Every HTTP call fails, so the signed-in shell can come only from the stored session.
        using var context = new ClientTestContext((_, _) => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable));
        var stored = JsonSerializer.Serialize(ClientTestContext.Session("School Admin", "Admin"), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session").SetResult(stored);

        // The Body fragment renders a marker paragraph, so the test can check the page content
        // appears inside the shell.
        var layout = context.Render<MainLayout>(parameters => parameters
            .Add(p => p.Body, (RenderFragment)(builder => builder.AddMarkupContent(0, "<p id=\"page-body\">Page</p>"))));

        // The session is read asynchronously through JS interop, so the authenticated shell
        // appears only after a later render.
        layout.WaitForAssertion(() =>
        {
            Assert.NotNull(layout.Find(".app-shell.authenticated"));
            Assert.Contains("School Admin", layout.Find(".topbar-user").TextContent);
        });
        Assert.NotNull(layout.Find("#page-body"));
        Assert.NotNull(layout.Find(".app-sidebar"));
    }

    [Fact]
    public void MainLayout_shows_only_the_page_when_no_session_is_stored()
    {
        using var context = new ClientTestContext((_, _) => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable));
        context.JSInterop.Setup<string?>("belbeTroAuth.get", _ => true).SetResult(null);

        var layout = context.Render<MainLayout>(parameters => parameters
            .Add(p => p.Body, (RenderFragment)(builder => builder.AddMarkupContent(0, "<p id=\"page-body\">Page</p>"))));

        // Without a stored session the guest shell renders at once, with no sidebar.
        Assert.NotNull(layout.Find(".app-shell.guest"));
        Assert.Empty(layout.FindAll(".app-sidebar"));
        Assert.NotNull(layout.Find("#page-body"));
    }

    [Fact]
    public void Sign_in_form_posts_the_credentials_to_the_login_route_and_opens_the_app()
    {
        var session = ClientTestContext.Session("School Admin", "Admin");
        using var context = new ClientTestContext((request, _) => request.RequestUri!.AbsolutePath == "/api/v1/auth/login"
            ? ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<object>(session, "Signed in."))
            : new HttpResponseMessage(HttpStatusCode.ServiceUnavailable));
        context.JSInterop.Setup<string?>("belbeTroAuth.get", _ => true).SetResult(null);
        var navigation = context.Services.GetRequiredService<NavigationManager>();

        var login = context.Render<Login>();
        // The username is typed with surrounding spaces, and the body check below expects it
        // trimmed. The password is sent exactly as typed.
        login.Find("#trial-username").Input(" schooladmin@belbetro ");
        login.Find("#trial-password").Input("Secret#1");
        login.Find("form.login-form").Submit();

        login.WaitForAssertion(() => Assert.EndsWith("/app", navigation.Uri));
        var post = Assert.Single(context.Handler.Requests, r => r.Url.EndsWith("/api/v1/auth/login"));
        Assert.Equal(HttpMethod.Post, post.Method);
        Assert.Equal($"{ClientTestContext.ApiBaseUrl}api/v1/auth/login", post.Url);
        using var body = JsonDocument.Parse(post.Body!);
        Assert.Equal("schooladmin@belbetro", body.RootElement.GetProperty("username").GetString());
        Assert.Equal("Secret#1", body.RootElement.GetProperty("password").GetString());
        // A successful login stores the session by calling belbeTroAuth.set with the session key
        // as its first argument.
        Assert.Contains(context.JSInterop.Invocations, i => i.Identifier == "belbeTroAuth.set" && (string?)i.Arguments[0] == "belbetro.auth.session");
    }

    [Fact]
    public void Sign_in_shows_the_service_failure_message_when_the_login_route_fails()
    {
        // The login route answers 500, and the form must show its fixed service-failure text
        // instead of a server message.
        using var context = new ClientTestContext((_, _) => new HttpResponseMessage(HttpStatusCode.InternalServerError));
        context.JSInterop.Setup<string?>("belbeTroAuth.get", _ => true).SetResult(null);

        var login = context.Render<Login>();
        login.Find("#trial-username").Input("schooladmin@belbetro");
        login.Find("#trial-password").Input("Secret#1");
        login.Find("form.login-form").Submit();

        login.WaitForAssertion(() => Assert.Equal("The login service failed. Check the API log and try again.", login.Find(".login-status").TextContent.Trim()));
    }

    [Fact]
    public void Voice_dialog_drops_an_interpretation_that_finishes_after_it_was_closed_and_opened_again()
    {
        // The test completes the interpretation reply only when it chooses, so the request stays
        // in flight while the dialog is closed and reopened.
        var reply = new TaskCompletionSource<string>();
        using var context = new ClientTestContext((request, _) => request.RequestUri!.AbsolutePath == "/api/v1/voice-commands/interpret"
            ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new PendingContent(reply.Task) }
            : new HttpResponseMessage(HttpStatusCode.ServiceUnavailable));
        context.JSInterop.Setup<string?>("belbeTroAuth.get", _ => true).SetResult(null);
        var session = context.Services.GetRequiredService<VoiceCommandSession>();
        // The context allows the set_field action that the delayed reply will propose.
        session.SetContext(new VoiceFormContext("notice", "/notices/entry", "Notice", [], ["set_field"]));
        var dialog = context.Render<VoiceCommandDialog>();
        // Open is called on the renderer's dispatcher, because it changes state that the dialog
        // renders.
        dialog.InvokeAsync(() => session.Open());

        dialog.Find("textarea").Input("Set subject to Sports day");
        // Starts an interpretation. Its response body waits on the pending task.
        dialog.FindAll("button").Single(b => b.TextContent.Contains("preview effects")).Click();
        dialog.Find("button.voice-cmd-close").Click();
        // Closing and reopening starts a new dialog session before the first request has finished.
        dialog.InvokeAsync(() => session.Open());
        // The reply is released only now, after the reopen, so it belongs to the earlier session.
        reply.SetResult(JsonSerializer.Serialize(new ApiEnvelope<object>(
            new VoiceCommandInterpretResponse("p1", ["Set subject"], [new VoiceCommandAction("set_field", "subject", "Sports day")], 0.9, [], true), "OK"),
            new JsonSerializerOptions(JsonSerializerDefaults.Web)));

        // Once the busy text is gone, the stale reply must have been dropped. There is no stored
        // plan, no preview, and the reopened textarea is empty.
        dialog.WaitForAssertion(() => Assert.DoesNotContain("Understanding", dialog.Markup));
        Assert.Null(session.LastPlan);
        Assert.Empty(dialog.FindAll(".voice-cmd-preview"));
        Assert.Equal(string.Empty, dialog.Find("textarea").GetAttribute("value") ?? string.Empty);
    }

    /// <summary>
    /// A JSON body that arrives only when the test releases it, so a request stays pending.
    /// </summary>
    private sealed class PendingContent(Task<string> body) : HttpContent
    {
        /// <summary>
        /// Waits for the released body before writing it, so reading the response content stalls
        /// until SetResult is called.
        /// </summary>
        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context) =>
            await stream.WriteAsync(Encoding.UTF8.GetBytes(await body));

        /// <summary>
        /// Reports the length as unknown, so the content is read from the stream and does not
        /// finish early.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = 0;
            return false;
        }
    }
}
