/*
 * Runs a trial-school onboarding page where a visitor creates a trial, resumes one by email and
 * password, or falls back to public demo accounts, then walks role tracks in a fixed order. Create
 * and resume responses both pass through ApplyWorkspace, which turns the stock demo role list into
 * school-specific logins and syncs finished tracks into the injected tour state. ActiveRoles
 * chooses between those school roles and the stock ones, and NextTrackKey limits StartRoleAsync to
 * the first unfinished track. StartRoleAsync signs in as that role before navigating, while
 * createdTrial and sharedPasswordHint feed the credentials modal and a text file downloaded
 * through JS interop.
 */
using System.Text;
using BelbeTro.Web.Client.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

[Layout(typeof(PublicLayout))]
[Route("/trial-implementer")]
public partial class TrialImplementer
{
    [Inject] private IJSRuntime Js { get; set; } = default!;
    /// <summary>
    /// Holds track completion for the tour; Clear, Begin and SyncCompletedTracks are called on it
    /// from several paths below, so its state outlives a single trial choice on this page.
    /// </summary>
    [Inject] private TrialImplementerTourState Tour { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Guards create, resume and role start against re-entry while an awaited call is pending; the
    /// download uses its own flag, so it only blocks a second download.
    /// </summary>
    private bool busy;
    private bool downloadBusy;
    private bool showGate = true;
    /// <summary>
    /// Set in this code to "create", "resume" or "demo"; StartRoleAsync switches it to "resume"
    /// when no password is known.
    /// </summary>
    private string gateMode = "create";
    private string createSchoolName = string.Empty;
    private string createContactName = string.Empty;
    private string createEmail = string.Empty;
    private string createPhone = string.Empty;
    private string createPassword = string.Empty;
    private string resumeEmail = string.Empty;
    private string resumePassword = string.Empty;
    /// <summary>
    /// Track key of the role currently signing in, reset in StartRoleAsync's finally block.
    /// </summary>
    private string? busyRole;
    private string? statusMessage;
    private bool usingPublicDemo;
    private bool showCredentialsModal;
    /// <summary>
    /// Set true only right after a trial is created; ShowCreateForm, UsePublicDemo and ResetToGate
    /// clear it.
    /// </summary>
    private bool awaitingSchoolAdminLogin;
    /// <summary>
    /// Filled by creation, and rebuilt from the workspace on resume, so the modal and the download
    /// work for both paths.
    /// </summary>
    private CreateTrialResponse? createdTrial;
    private TrialWorkspaceResponse? workspace;
    private List<TrialDemoAccounts.ImplementerRoleOption> schoolRoles = [];
    private string? activeSchoolName;
    /// <summary>
    /// One password shared by every role user of the trial, taken from the create or resume input,
    /// or set to a fixed value for the public demo.
    /// </summary>
    private string? sharedPasswordHint;
    private bool revealSharedPassword;

    /// <summary>
    /// School roles win only outside public-demo mode and after ApplyWorkspace has filled them.
    /// After UsePublicDemo empties schoolRoles, the stock list is used.
    /// </summary>
    private IReadOnlyList<TrialDemoAccounts.ImplementerRoleOption> ActiveRoles =>
        !usingPublicDemo && schoolRoles.Count > 0
            ? schoolRoles
            : TrialDemoAccounts.ImplementerRoles;

    /// <summary>
    /// Takes the first role, in ActiveRoles order, whose track is not complete, or null when all
    /// are. With admin, principal and teacher where only admin is done, the result is "principal".
    /// </summary>
    private string? NextTrackKey
    {
        get
        {
            var roles = ActiveRoles;
            return roles.Select(role => role.TrackKey)
                .FirstOrDefault(trackKey => !Tour.IsTrackComplete(trackKey));
        }
    }

    /// <summary>
    /// Acts only on the first render. An already authenticated session with a school name loads its
    /// workspace and skips the gate. StateHasChanged is needed because these fields change after
    /// rendering has finished.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        Tour.Begin();
        await ApiClient.InitializeAsync();

        if (ApiClient.IsAuthenticated &&
            !string.IsNullOrWhiteSpace(ApiClient.Session?.SchoolName))
        {
            var loaded = await ApiClient.GetTrialWorkspaceAsync();
            if (loaded is not null)
            {
                ApplyWorkspace(loaded);
                showGate = false;
                usingPublicDemo = false;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// Returns to the create form but keeps createdTrial, workspace and schoolRoles, unlike
    /// ResetToGate.
    /// </summary>
    private void ShowCreateForm()
    {
        usingPublicDemo = false;
        showGate = true;
        gateMode = "create";
        statusMessage = null;
        showCredentialsModal = false;
        awaitingSchoolAdminLogin = false;
    }

    /// <summary>
    /// Discards any loaded trial. The tour is cleared before Begin so completion from a school
    /// trial does not carry into the demo accounts.
    /// </summary>
    private void UsePublicDemo()
    {
        gateMode = "demo";
        usingPublicDemo = true;
        showGate = false;
        createdTrial = null;
        workspace = null;
        schoolRoles = [];
        activeSchoolName = null;
        sharedPasswordHint = "BelbeTro@123";
        showCredentialsModal = false;
        awaitingSchoolAdminLogin = false;
        Tour.Clear();
        Tour.Begin();
        statusMessage = "Using the public BelbeTro demo accounts.";
    }

    /// <summary>
    /// Full reset to the create gate, dropping trial data and the password and restarting the tour
    /// from an empty state.
    /// </summary>
    private void ResetToGate()
    {
        showGate = true;
        usingPublicDemo = false;
        gateMode = "create";
        createdTrial = null;
        workspace = null;
        schoolRoles = [];
        activeSchoolName = null;
        sharedPasswordHint = null;
        showCredentialsModal = false;
        awaitingSchoolAdminLogin = false;
        Tour.Clear();
        Tour.Begin();
    }

    private void OpenCredentialsModal()
    {
        // The modal can only open when credentials exist to show.
        showCredentialsModal = createdTrial is not null;
    }

    /// <summary>
    /// Prefers the persona whose track key is "admin", ignoring case, and otherwise builds a
    /// username from the short name. With short name "oak" and no admin persona, it navigates to
    /// "/?continue=trial-journey&amp;username=schooladmin%40oak", because EscapeDataString encodes
    /// the "@".
    /// </summary>
    private void AcknowledgeCredentials()
    {
        showCredentialsModal = false;
        var loginUsername = createdTrial?.Personas
            .FirstOrDefault(p => p.TrackKey.Equals("admin", StringComparison.OrdinalIgnoreCase))
            ?.Username;
        if (string.IsNullOrWhiteSpace(loginUsername) && createdTrial is not null)
        {
            loginUsername = $"schooladmin@{createdTrial.ShortSchoolName}";
        }

        var query = new List<string> { "continue=trial-journey" };
        if (!string.IsNullOrWhiteSpace(loginUsername))
        {
            query.Add($"username={Uri.EscapeDataString(loginUsername)}");
        }

        statusMessage = null;
        Navigation.NavigateTo($"/?{string.Join('&', query)}");
    }

    /// <summary>
    /// On a null response, the API's error text is shown, or a fallback when none is given. On
    /// success, the page leaves the gate, opens the credentials modal and waits for the admin
    /// login.
    /// </summary>
    private async Task CreateTrialAsync()
    {
        if (busy)
        {
            return;
        }

        busy = true;
        statusMessage = null;

        try
        {
            var (response, error) = await ApiClient.CreateTrialAsync(
                new CreateTrialRequest(
                    createSchoolName,
                    createContactName,
                    createEmail,
                    createPhone,
                    createPassword));

            if (response is null)
            {
                statusMessage = error ?? "Could not create the trial school.";
                return;
            }

            createdTrial = response;
            // The response carries usernames but no passwords, so the typed password becomes the
            // shared one.
            sharedPasswordHint = createPassword;
            // A workspace is built from the create response so the same ApplyWorkspace path as
            // resume is used; every persona starts at 0 percent, so no track is marked complete.
            ApplyWorkspace(
                new TrialWorkspaceResponse(
                    response.LeadId,
                    response.SchoolName,
                    response.ShortSchoolName,
                    response.Username,
                    response.TrialExpiresAt,
                    response.Personas
                        .Select(p => new TrialWorkspacePersonaResponse(p.TrackKey, p.RoleLabel, p.Username, 0))
                        .ToArray()),
                passwordHint: createPassword);

            showGate = false;
            usingPublicDemo = false;
            showCredentialsModal = true;
            awaitingSchoolAdminLogin = true;
            statusMessage =
                "Trial ready. Save or download your credentials, then go to Login as School Admin.";
        }
        catch (Exception exception)
        {
            statusMessage = exception.Message;
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Mirrors CreateTrialAsync, but it leaves the credentials modal closed and tells the user to
    /// continue from the next unlocked role.
    /// </summary>
    private async Task ResumeTrialAsync()
    {
        if (busy)
        {
            return;
        }

        busy = true;
        statusMessage = null;

        try
        {
            var (response, error) = await ApiClient.ResumeTrialAsync(
                new ResumeTrialRequest(resumeEmail, resumePassword));

            if (response is null)
            {
                statusMessage = error ?? "Could not resume this trial.";
                return;
            }

            // Copied so the credentials file's signup-email line is filled for a resumed trial.
            createEmail = resumeEmail;
            sharedPasswordHint = resumePassword;
            ApplyWorkspace(response, passwordHint: resumePassword);
            showGate = false;
            usingPublicDemo = false;
            // Rebuilds a create response from the workspace so the modal and download work;
            // DateTime.UtcNow fills the slot a real create response would set.
            createdTrial = new CreateTrialResponse(
                response.LeadId,
                response.SchoolName,
                response.ShortSchoolName,
                response.OwnerUsername,
                DateTime.UtcNow,
                response.TrialExpiresAt,
                response.Personas
                    .Select(p => new TrialPersonaCredentialResponse(p.TrackKey, p.RoleLabel, p.Username))
                    .ToArray());
            showCredentialsModal = false;

            statusMessage =
                $"Welcome back to {response.SchoolName}. Continue from the next unlocked role, or reopen Show / download credentials if you need the list again.";
        }
        catch (Exception exception)
        {
            statusMessage = exception.Message;
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Does nothing without trial credentials or while a download runs; any failure is shown as a
    /// status message.
    /// </summary>
    private async Task DownloadCredentialsAsync()
    {
        if (createdTrial is null || downloadBusy)
        {
            return;
        }

        downloadBusy = true;

        try
        {
            var text = BuildCredentialsText();
            var bytes = Encoding.UTF8.GetBytes(text);
            // Keeps only letters, digits, '-' and '_' for the file name, so "St. Mary's" becomes
            // "StMarys"; if nothing is left, "trial" is used.
            var safeShort = new string(createdTrial.ShortSchoolName
                .Where(ch => char.IsLetterOrDigit(ch) || ch is '-' or '_')
                .ToArray());
            if (string.IsNullOrWhiteSpace(safeShort))
            {
                safeShort = "trial";
            }

            var fileName = $"BelbeTros365-trial-credentials-{safeShort}.txt";

            // The text is passed as base64 with a file name and MIME type to a browser-side
            // function.
            await Js.InvokeVoidAsync(
                "belbeTroFiles.download",
                fileName,
                "text/plain;charset=utf-8",
                Convert.ToBase64String(bytes));

            statusMessage = "Credentials file downloaded. Keep it private and use it to finish every role track.";
        }
        catch (Exception exception)
        {
            statusMessage = $"Download failed: {exception.Message}";
        }
        finally
        {
            downloadBusy = false;
        }
    }

    /// <summary>
    /// Throws without a trial; DownloadCredentialsAsync checks first, and its catch would surface
    /// the message. A missing shared password prints as empty, and every persona line repeats the
    /// same password.
    /// </summary>
    private string BuildCredentialsText()
    {
        var trial = createdTrial ?? throw new InvalidOperationException("Trial credentials are not available.");
        var sharedPassword = sharedPasswordHint ?? string.Empty;
        var sb = new StringBuilder();
        sb.AppendLine("BelbeTros365 — Trial school login credentials");
        sb.AppendLine("================================================");
        sb.AppendLine($"School: {trial.SchoolName}");
        sb.AppendLine($"Short name: {trial.ShortSchoolName}");
        sb.AppendLine($"Signup email: {createEmail}");
        sb.AppendLine($"Trial expires (UTC): {trial.TrialExpiresAt:yyyy-MM-dd HH:mm}");
        sb.AppendLine();
        sb.AppendLine("IMPORTANT");
        sb.AppendLine("- Save this file. Do not rely on email delivery alone.");
        sb.AppendLine("- Use these logins to complete Trial Journey for ALL roles.");
        sb.AppendLine("- Login: https://portal.example/school-management-software-login");
        sb.AppendLine("- Trial Journey: https://portal.example/trial-implementer");
        sb.AppendLine("- Resume later with your signup email + shared password.");
        sb.AppendLine();
        sb.AppendLine($"Shared password (all users below): {sharedPassword}");
        sb.AppendLine();
        sb.AppendLine("Owner (full admin)");
        sb.AppendLine($"  Username: {trial.Username}");
        sb.AppendLine($"  Password: {sharedPassword}");
        sb.AppendLine();
        sb.AppendLine("Role users for Trial Journey");

        foreach (var persona in trial.Personas)
        {
            sb.AppendLine($"  {persona.RoleLabel}");
            sb.AppendLine($"    Username: {persona.Username}");
            sb.AppendLine($"    Password: {sharedPassword}");
        }

        sb.AppendLine();
        sb.AppendLine("Suggested order: School Admin → Principal → Teacher → Student → Parent → Finance → Store → Shop → HR");
        sb.AppendLine();
        sb.AppendLine("Developed by Northwind Labs — https://northwind-labs.example/");
        return sb.ToString();
    }

    /// <summary>
    /// Maps each stock role to the loaded persona with the same track key, ignoring case, and keeps
    /// stock values where none matches. The list stays in stock order, so NextTrackKey ordering is
    /// preserved. The password falls back from the passed hint to the stored one and then to empty.
    /// After a first-render load with no hint, roles get an empty password, which StartRoleAsync
    /// then handles.
    /// </summary>
    private void ApplyWorkspace(TrialWorkspaceResponse loaded, string? passwordHint = null)
    {
        workspace = loaded;
        activeSchoolName = loaded.SchoolName;
        if (!string.IsNullOrWhiteSpace(passwordHint))
        {
            sharedPasswordHint = passwordHint;
        }

        schoolRoles = TrialDemoAccounts.ImplementerRoles
            .Select(demo =>
            {
                var persona = loaded.Personas.FirstOrDefault(p =>
                    p.TrackKey.Equals(demo.TrackKey, StringComparison.OrdinalIgnoreCase));
                if (persona is null)
                {
                    return demo;
                }

                return demo with
                {
                    Username = persona.Username,
                    Password = passwordHint ?? sharedPasswordHint ?? string.Empty,
                    Title = persona.RoleLabel,
                    LoginRoleLabel = persona.RoleLabel,
                };
            })
            .ToList();

        // Tracks at 100 percent or more count as complete in the tour.
        Tour.SyncCompletedTracks(
            loaded.Personas.Where(p => p.PercentComplete >= 100).Select(p => p.TrackKey));
        Tour.Begin();
    }

    /// <summary>
    /// Skips finished tracks and rejects any track other than NextTrackKey. It uses the role's
    /// password or the shared one, and sends the user to the resume gate when neither is set.
    /// </summary>
    private async Task StartRoleAsync(TrialDemoAccounts.ImplementerRoleOption role)
    {
        if (busy || Tour.IsTrackComplete(role.TrackKey))
        {
            return;
        }

        if (!role.TrackKey.Equals(NextTrackKey, StringComparison.OrdinalIgnoreCase))
        {
            statusMessage = "Complete the earlier role tracks in order first.";
            return;
        }

        var password = string.IsNullOrWhiteSpace(role.Password) ? sharedPasswordHint : role.Password;
        if (string.IsNullOrWhiteSpace(password))
        {
            statusMessage = "Enter your trial password via Resume, or create a new trial, before starting a role.";
            showGate = true;
            gateMode = "resume";
            return;
        }

        busy = true;
        busyRole = role.TrackKey;
        statusMessage = null;

        try
        {
            // The session is refreshed before comparing it. An existing login as this role is
            // reused; any other session is logged out before signing in.
            await ApiClient.InitializeAsync();
            var alreadySignedInAsRole =
                ApiClient.IsAuthenticated &&
                string.Equals(ApiClient.Session?.Username, role.Username, StringComparison.OrdinalIgnoreCase);

            if (!alreadySignedInAsRole)
            {
                if (ApiClient.IsAuthenticated)
                {
                    await ApiClient.LogoutAsync();
                }

                var signedIn = await ApiClient.LoginAsync(role.Username, password);
                if (!signedIn)
                {
                    statusMessage =
                        $"Could not sign in as {role.Username}. " +
                        "Open Show / download credentials and verify the password.";
                    return;
                }
            }

            Tour.Begin();
            Navigation.NavigateTo($"/implement/{role.TrackKey}");
        }
        catch (Exception exception)
        {
            statusMessage = exception.Message;
        }
        finally
        {
            busy = false;
            busyRole = null;
        }
    }
}
