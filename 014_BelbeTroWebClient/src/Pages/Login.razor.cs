/*
 * Drives the sign-in page, where the login form works in two modes. Before the API client is ready
 * the browser posts the form natively to the auth endpoint. Once OnAfterRenderAsync finishes,
 * submits run in the client through HandleSubmitAsync and HandleLoginAsync. The query string is
 * read on init and on every location change. It redirects old paths, shows status text for
 * loginError codes and sets continueTrialJourney, which picks whether a successful or
 * already-active session lands on the trial journey or on /app.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BelbeTro.Web.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

[Layout(typeof(BelbeTro.Web.Client.Layout.PublicLayout))]
[Route("/school-management-software-login")]
public class Login : ComponentBase, IDisposable
{
    /// <summary>
    /// Starts false and becomes true after the first-render initialization attempt ends, whether it
    /// worked or threw. It gates whether the form's native post is suppressed.
    /// </summary>
    private bool isClientReady;
    private bool isLoggingIn;
    private bool showPassword;
    private string? statusMessage;
    /// <summary>
    /// Set only from the continue=trial-journey query value in OnInitialized. Both the
    /// auto-redirect and a manual login read it to choose between Tour.Begin plus
    /// /trial-implementer and /app.
    /// </summary>
    private bool continueTrialJourney;
    private string username = string.Empty;
    private string password = string.Empty;

    [Inject] private RuntimeConfiguration RuntimeConfig { get; set; } = default!;
    [Inject] private TrialImplementerTourState Tour { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            titleBuilder.AddContent(2, "Sign in to BelbeTros365 school management software")));
        builder.CloseComponent();

        builder.OpenComponent<SeoHead>(3);
        builder.AddComponentParameter(4, "Title", "Sign in to BelbeTros365 school management software");
        builder.AddComponentParameter(5, "Description", "Sign in to your licensed BelbeTros365 school management account to open admissions, attendance, exams, fees, payroll, and parent communication.");
        builder.AddComponentParameter(6, "Keywords", "SIS systems for schools, school management software, school management software Pakistan, school ERP, college management system, student information system, BelbeTros365");
        builder.AddComponentParameter(7, "CanonicalPath", "/school-management-software-login");
        builder.AddComponentParameter(8, "Robots", "index, follow, max-image-preview:large, max-snippet:-1, max-video-preview:-1");
        builder.CloseComponent();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "login-shell");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "login-page");

        builder.OpenElement(13, "section");
        builder.AddAttribute(14, "class", "login-context");
        builder.AddMarkupContent(15, "<span class=\"context-kicker\">School trial demo</span>");
        builder.AddMarkupContent(16, "<h1>Trial users &amp; passwords</h1>");
        builder.OpenElement(17, "p");
        builder.AddAttribute(18, "class", "trial-credentials-note");
        builder.AddContent(19, "Shared password: ");
        builder.OpenElement(20, "strong");
        builder.AddContent(21, "BelbeTro@123");
        builder.CloseElement();
        builder.AddContent(22, " · Click any card to fill the sign-in form");
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "trial-credentials");
        builder.AddAttribute(25, "role", "list");
        builder.AddAttribute(26, "aria-label", "Trial login credentials");
        // Each card's click handler captures its own account from the loop variable, so clicking a
        // card fills in that card's credentials.
        foreach (var account in TrialDemoAccounts.All)
        {
            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "type", "button");
            builder.AddAttribute(29, "class", "trial-credential-row");
            builder.AddAttribute(30, "role", "listitem");
            builder.AddAttribute(31, "title", $"Use {account.Role} credentials");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApplyTrialAccount(account)));

            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class", "trial-role-icon");
            builder.AddAttribute(35, "aria-hidden", "true");
            builder.OpenElement(36, "i");
            builder.AddAttribute(37, "class", $"bi {account.Icon}");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "trial-credential-copy");
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "trial-role");
            builder.AddContent(42, account.Role);
            builder.CloseElement();
            builder.OpenElement(43, "span");
            builder.AddAttribute(44, "class", "trial-username");
            builder.AddContent(45, account.Username);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "trial-password");
            builder.AddContent(48, account.Password);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(49, "section");
        builder.AddAttribute(50, "class", "login-panel");
        builder.OpenElement(51, "header");
        builder.AddMarkupContent(52, "<span>Customer access</span>");
        builder.AddMarkupContent(53, "<h2>Sign in</h2>");
        builder.OpenElement(54, "p");
        builder.AddContent(55, "After sign-in you land on the main school dashboard. Use Implementation Guide anytime for your role — or open ");
        builder.OpenComponent<NavLink>(56);
        builder.AddComponentParameter(57, "href", "/trial-implementer");
        builder.AddAttribute(58, "ChildContent", (RenderFragment)(linkBuilder => linkBuilder.AddContent(59, "Trial Journey")));
        builder.CloseComponent();
        builder.AddContent(60, " for the compulsory all-roles tour.");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(61, "form");
        builder.AddAttribute(62, "class", "login-form");
        builder.AddAttribute(63, "method", "post");
        builder.AddAttribute(64, "action", "/auth/browser-login");
        builder.AddAttribute(65, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, HandleSubmitAsync));
        // While isClientReady is false, the submit is not default-prevented and the browser posts
        // username, password and returnTo to the action URL. After the client is ready, the
        // default post is prevented, so only HandleSubmitAsync runs.
        builder.AddEventPreventDefaultAttribute(66, "onsubmit", isClientReady);

        // Sent only with the native post. It holds the path of this page, so a redirect back here
        // can carry a loginError code that ApplyLoginErrorFromQuery turns into a message.
        builder.OpenElement(67, "input");
        builder.AddAttribute(68, "type", "hidden");
        builder.AddAttribute(69, "name", "returnTo");
        builder.AddAttribute(70, "value", "/school-management-software-login");
        builder.CloseElement();

        builder.OpenElement(71, "label");
        builder.AddMarkupContent(72, "<span>Username</span>");
        builder.OpenElement(73, "input");
        builder.AddAttribute(74, "id", "trial-username");
        builder.AddAttribute(75, "name", "username");
        // The value is one-way, and oninput copies each keystroke into the field. That keeps typed
        // text when ApplyTrialAccount or a re-render writes the value back.
        builder.AddAttribute(76, "value", username);
        builder.AddAttribute(77, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, UpdateUsername));
        builder.AddAttribute(78, "autocomplete", "username");
        builder.AddAttribute(79, "placeholder", "admin@yourschool");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(80, "label");
        builder.AddMarkupContent(81, "<span>Password</span>");
        builder.OpenElement(82, "span");
        builder.AddAttribute(83, "class", "password-field");
        builder.OpenElement(84, "input");
        builder.AddAttribute(85, "id", "trial-password");
        builder.AddAttribute(86, "name", "password");
        // Switching the input type between text and password is the whole visibility toggle.
        // ApplyTrialAccount turns it on so the filled card password is visible.
        builder.AddAttribute(87, "type", showPassword ? "text" : "password");
        builder.AddAttribute(88, "value", password);
        builder.AddAttribute(89, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, UpdatePassword));
        builder.AddAttribute(90, "autocomplete", "current-password");
        builder.AddAttribute(91, "placeholder", "Enter your password");
        builder.CloseElement();
        builder.OpenElement(92, "button");
        builder.AddAttribute(93, "type", "button");
        builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePasswordVisibility));
        builder.AddAttribute(95, "title", showPassword ? "Hide password" : "Show password");
        builder.AddAttribute(96, "aria-label", showPassword ? "Hide password" : "Show password");
        builder.OpenElement(97, "i");
        builder.AddAttribute(98, "class", "bi " + (showPassword ? "bi-eye-slash" : "bi-eye"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(99, "button");
        builder.AddAttribute(100, "class", "submit-login");
        builder.AddAttribute(101, "type", "submit");
        // Disabled and showing a spinner while HandleLoginAsync is awaiting. That blocks a second
        // submit until its finally block clears isLoggingIn.
        builder.AddAttribute(102, "disabled", isLoggingIn);
        if (isLoggingIn)
        {
            builder.AddMarkupContent(103, "<span class=\"spinner-border spinner-border-sm\"></span>");
        }

        builder.OpenElement(104, "span");
        builder.AddContent(105, isLoggingIn ? "Signing in..." : "Open dashboard");
        builder.CloseElement();
        builder.AddMarkupContent(106, "<i class=\"bi bi-arrow-right\"></i>");
        builder.CloseElement();

        builder.CloseElement();

        // Null, empty or whitespace messages render no alert at all. Setting statusMessage to null
        // is how each handler clears an earlier error.
        if (!string.IsNullOrWhiteSpace(statusMessage))
        {
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "login-status");
            builder.AddAttribute(109, "role", "alert");
            builder.AddMarkupContent(110, "<i class=\"bi bi-exclamation-circle\"></i>");
            builder.OpenElement(111, "span");
            builder.AddContent(112, statusMessage);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenComponent<NavLink>(113);
        builder.AddComponentParameter(114, "class", "guest-contact-link");
        builder.AddComponentParameter(115, "href", "/contact-us");
        builder.AddAttribute(116, "ChildContent", (RenderFragment)(linkBuilder =>
            linkBuilder.AddMarkupContent(117, "<i class=\"bi bi-envelope-paper\"></i> Contact Us")));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<BelbeTro.Web.Client.Components.PublicLongform>(118);
        builder.AddComponentParameter(119, "Mode", "login");
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Loading a card overwrites both fields and clears any error. It does not submit, so the user
    /// still presses the sign-in button.
    /// </summary>
    private void ApplyTrialAccount(TrialDemoAccounts.Account account)
    {
        username = account.Username;
        password = account.Password;
        showPassword = true;
        statusMessage = null;
    }

    protected override void OnInitialized()
    {
        // The subscription keeps query-driven state current when the URL changes without
        // re-creating this component. Dispose removes it.
        Navigation.LocationChanged += OnLoginLocationChanged;
        // Order matters here. The loginError message is set before the continue-trial hint, and
        // the hint is only written when statusMessage is blank, so an error code always wins over
        // the hint.
        RedirectLegacyLoginPaths();
        ApplyLoginErrorFromQuery();
        ApplyContinueTrialFromQuery();
    }

    private void ApplyContinueTrialFromQuery()
    {
        // The match is case-insensitive. For example, ?continue=Trial-Journey&username=%20admin
        // sets continueTrialJourney true, and username becomes "admin" after unescaping and Trim.
        var continueTarget = GetQueryValue("continue");
        continueTrialJourney = string.Equals(continueTarget, "trial-journey", StringComparison.OrdinalIgnoreCase);
        var suggestedUsername = GetQueryValue("username");
        // An empty or whitespace username parameter leaves the field as it was.
        if (!string.IsNullOrWhiteSpace(suggestedUsername))
        {
            username = suggestedUsername.Trim();
        }

        if (continueTrialJourney && string.IsNullOrWhiteSpace(statusMessage))
        {
            statusMessage = "Sign in as School Admin with the password from your credentials list, then you will open Trial Journey.";
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Initialization and the session check run once per component instance, only after the
        // first render.
        if (!firstRender)
        {
            return;
        }

        try
        {
            var initialize = ApiClient.InitializeAsync();
            // Initialization gets at most 8 seconds. If the delay finishes first, the initialize
            // task is not awaited and keeps running, and the session check still goes ahead.
            if (await Task.WhenAny(initialize, Task.Delay(TimeSpan.FromSeconds(8))) == initialize)
            {
                await initialize;
            }

            // An already-active session skips the form and navigates straight away, using the same
            // target choice as a manual login.
            if (await ApiClient.EnsureSessionActiveAsync())
            {
                if (continueTrialJourney)
                {
                    Tour.Begin();
                    Navigation.NavigateTo("/trial-implementer", forceLoad: false);
                    return;
                }

                Navigation.NavigateTo("/app", forceLoad: false);
            }
        }
        catch
        {
        }
        finally
        {
            // Running this in finally means even a failed or timed-out initialization switches the
            // form to client-side submits. The StateHasChanged call re-renders so the
            // prevent-default flag takes effect.
            isClientReady = true;
            StateHasChanged();
        }
    }

    public void Dispose()
    {
        // Removes the handler added in OnInitialized, so NavigationManager no longer holds this
        // component after disposal.
        Navigation.LocationChanged -= OnLoginLocationChanged;
    }

    /// <summary>
    /// Only the redirect and loginError steps run again here. The continue-trial state and the
    /// suggested username keep the values set in OnInitialized.
    /// </summary>
    private void OnLoginLocationChanged(object? sender, LocationChangedEventArgs args)
    {
        RedirectLegacyLoginPaths();
        ApplyLoginErrorFromQuery();
        // The re-render goes through InvokeAsync so it runs on the component's dispatcher, not on
        // whatever context raised LocationChanged.
        _ = InvokeAsync(StateHasChanged);
    }

    private void ApplyLoginErrorFromQuery()
    {
        var code = GetQueryValue("loginError");
        // Four codes map to messages. A missing or unknown code keeps the current statusMessage
        // instead of clearing it.
        statusMessage = code switch
        {
            "invalid" => "Invalid username or password.",
            "required" => "Enter your username and password.",
            "unavailable" => "The login service is temporarily unavailable.",
            "session" => "Sign-in succeeded but the session could not be stored. Please retry.",
            _ => statusMessage
        };
    }

    private string? GetQueryValue(string key)
    {
        // Reads the query of the current URL. An empty query or one with only "?" returns null.
        var rawQuery = Navigation.ToAbsoluteUri(Navigation.Uri).Query.TrimStart('?');
        if (string.IsNullOrWhiteSpace(rawQuery))
        {
            return null;
        }

        // Pairs are split on '&', and empty or space-padded pairs are trimmed or skipped. The
        // first pair whose unescaped name matches wins, so ?a=1&A=2 returns "1" for key "a".
        foreach (var pair in rawQuery.Split('&', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Splitting with a limit of 2 keeps any later '=' inside the value. For example,
            // token=a=b yields the value "a=b".
            var parts = pair.Split('=', 2);
            var name = Uri.UnescapeDataString(parts[0]);
            if (!name.Equals(key, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // A bare name with no '=' returns an empty string instead of null, so callers can tell
            // "present but empty" from "absent".
            return parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
        }

        return null;
    }

    private void RedirectLegacyLoginPaths()
    {
        var uri = Navigation.ToAbsoluteUri(Navigation.Uri);
        // Trailing slashes are trimmed, so /login/trial/ matches the same as /login/trial.
        var path = uri.AbsolutePath.TrimEnd('/');
        // Three triggers lead to the trial journey: the path /login/trial, start=trial
        // (case-insensitive), or a start-trial parameter with any value or none.
        if (path.Equals("/login/trial", StringComparison.OrdinalIgnoreCase)
            || HasQueryFlag("start", "trial")
            || HasQueryName("start-trial"))
        {
            // The original query string is appended unchanged, including the trigger parameter.
            // replace:true keeps the redirected URL out of browser history.
            Navigation.NavigateTo($"/trial-implementer{uri.Query}", forceLoad: false, replace: true);
            return;
        }

        if (path.Equals("/login", StringComparison.OrdinalIgnoreCase))
        {
            // A plain /login path keeps its query, so a loginError code still reaches this page.
            Navigation.NavigateTo($"/school-management-software-login{uri.Query}", forceLoad: false, replace: true);
        }
    }

    /// <summary>
    /// Matches name and value case-insensitively after unescaping. A name with no '=' compares its
    /// value as an empty string.
    /// </summary>
    private bool HasQueryFlag(string key, string value)
    {
        var rawQuery = Navigation.ToAbsoluteUri(Navigation.Uri).Query.TrimStart('?');
        if (string.IsNullOrWhiteSpace(rawQuery))
        {
            return false;
        }

        foreach (var pair in rawQuery.Split('&', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var parts = pair.Split('=', 2);
            var queryName = Uri.UnescapeDataString(parts[0]);
            var queryValue = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
            if (queryName.Equals(key, StringComparison.OrdinalIgnoreCase)
                && queryValue.Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True if any pair has this name, whatever its value.
    /// </summary>
    private bool HasQueryName(string key)
    {
        var rawQuery = Navigation.ToAbsoluteUri(Navigation.Uri).Query.TrimStart('?');
        if (string.IsNullOrWhiteSpace(rawQuery))
        {
            return false;
        }

        foreach (var pair in rawQuery.Split('&', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var queryName = Uri.UnescapeDataString(pair.Split('=', 2)[0]);
            if (queryName.Equals(key, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private async Task HandleSubmitAsync()
    {
        statusMessage = null;
        // The trimmed username is written back to the field, so surrounding spaces vanish from the
        // input too.
        username = username.Trim();
        if (string.IsNullOrWhiteSpace(username))
        {
            statusMessage = "Enter your username.";
            return;
        }

        // The password is not trimmed, but a whitespace-only password is still rejected before any
        // request is sent.
        if (string.IsNullOrWhiteSpace(password))
        {
            statusMessage = "Enter your password.";
            return;
        }

        await HandleLoginAsync();
    }

    private void UpdateUsername(ChangeEventArgs args)
    {
        username = args.Value?.ToString() ?? string.Empty;
    }

    private void UpdatePassword(ChangeEventArgs args)
    {
        password = args.Value?.ToString() ?? string.Empty;
    }

    private async Task HandleLoginAsync()
    {
        statusMessage = null;
        // Setting this before the first await lets the in-flight render show the spinner and the
        // disabled button.
        isLoggingIn = true;
        try
        {
            var result = await ApiClient.LoginWithDebugAsync(username.Trim(), password);
            if (!result.Succeeded)
            {
                // The status code is checked in order. 0 means the service could not be reached,
                // 401 and 403 read as bad credentials, and any code of 500 or above is a server
                // failure. Anything else is shown raw, so a 429 gives "Sign-in failed (HTTP 429)".
                statusMessage = result.StatusCode switch
                {
                    0 => $"Could not reach the login service at {RuntimeConfig.ApiBaseUrl}. Check ApiBaseUrl, CORS, and that the API is running.",
                    401 or 403 => "Invalid username or password.",
                    >= 500 => "The login service failed. Check the API log and try again.",
                    _ => $"Sign-in failed (HTTP {result.StatusCode})."
                };
                return;
            }

            // A successful login result can still leave the client unauthenticated. In that case
            // one explicit session check must pass before navigating.
            if (!ApiClient.IsAuthenticated)
            {
                var sessionReady = await ApiClient.EnsureSessionActiveAsync();
                if (!sessionReady)
                {
                    statusMessage = "Sign-in succeeded but the session could not be started. Please try again.";
                    return;
                }
            }

            // The trial tour is started before navigation, so the trial page opens with the tour
            // already begun.
            if (continueTrialJourney)
            {
                Tour.Begin();
                Navigation.NavigateTo("/trial-implementer", forceLoad: false);
                return;
            }

            Navigation.NavigateTo("/app", forceLoad: false);
        }
        catch (HttpRequestException)
        {
            // Network failures in the request show the configured API base URL to help find a
            // wrong endpoint.
            statusMessage = $"The login service is temporarily unavailable ({RuntimeConfig.ApiBaseUrl}).";
        }
        catch (TaskCanceledException)
        {
            // A cancelled or timed-out request becomes a retry message and is not rethrown.
            statusMessage = "The login request timed out. Please try again.";
        }
        finally
        {
            // Runs on success, on every failure message and on both handled exceptions, so the
            // button is enabled again afterward.
            isLoggingIn = false;
        }
    }

    private void TogglePasswordVisibility()
    {
        showPassword = !showPassword;
    }
}
