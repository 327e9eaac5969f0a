/*
 * Runs the broadcast side of a Blazor communication workspace. It loads a Draft or Rework
 * broadcast back into the compose fields, drives the admin review of a broadcast and of each
 * recipient's attachment, queues or cancels a broadcast, and saves delivery provider settings for
 * each channel. Each API-backed action writes its outcome into shared fields such as feedback,
 * feedbackIsError and selectedBroadcast, then reloads the affected list so the next render shows
 * current data. Attachment decisions, broadcast decisions and queueing read selectedBroadcast with
 * the null-forgiving operator, so SelectBroadcast has to run before them.
 */
using BelbeTro.Web.Client.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// Code-behind for the data-driven Communication workspaces.
/// </summary>
public partial class CommunicationWorkspace
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    private bool isLoading = true;
    /// <summary>
    /// Every collection starts as an empty array rather than null, so markup that renders before
    /// loading finishes iterates over nothing instead of failing.
    /// </summary>
    private IReadOnlyCollection<MasterDataOptionResponse> campuses = Array.Empty<MasterDataOptionResponse>();
    private IReadOnlyCollection<MasterDataOptionResponse> grades = Array.Empty<MasterDataOptionResponse>();
    private IReadOnlyCollection<SectionOptionResponse> sections = Array.Empty<SectionOptionResponse>();
    private IReadOnlyCollection<StudentOnboardingRowResponse> students = Array.Empty<StudentOnboardingRowResponse>();
    private IReadOnlyCollection<ParentRowResponse> parents = Array.Empty<ParentRowResponse>();
    private IReadOnlyCollection<StaffMemberResponse> staff = Array.Empty<StaffMemberResponse>();
    private IReadOnlyCollection<ExamTermResponse> examTerms = Array.Empty<ExamTermResponse>();
    private IReadOnlyCollection<BroadcastResponse> broadcasts = Array.Empty<BroadcastResponse>();
    private IReadOnlyCollection<BroadcastProviderConfigurationResponse> providerConfigurations = Array.Empty<BroadcastProviderConfigurationResponse>();
    private IReadOnlyCollection<RecipientGroupResponse> recipientGroups = Array.Empty<RecipientGroupResponse>();
    private IReadOnlyCollection<MasterDataOptionResponse> academicYears = Array.Empty<MasterDataOptionResponse>();
    private IReadOnlyCollection<SubjectResponse> subjects = Array.Empty<SubjectResponse>();

    /// <summary>
    /// Builds the request from the field set that belongs to the channel. Any channel other than
    /// "Email" or "WhatsApp" falls through to the SMS fields, so "SMS" and an unrecognised string
    /// both send the SMS settings.
    /// </summary>
    private async Task SaveProviderConfigurationAsync(string channel)
    {
        var request = channel switch
        {
            "Email" => new SaveBroadcastProviderConfigurationRequest(emailProviderEnabled, emailProviderName, emailProviderEndpoint, emailSenderIdentity, emailCredentialReference),
            "WhatsApp" => new SaveBroadcastProviderConfigurationRequest(whatsAppProviderEnabled, whatsAppProviderName, whatsAppProviderEndpoint, whatsAppSenderIdentity, whatsAppCredentialReference),
            _ => new SaveBroadcastProviderConfigurationRequest(smsProviderEnabled, smsProvider, gatewayEndpoint, senderId, smsCredentialReference)
        };
        var (configuration, message) = await ApiClient.SaveBroadcastProviderConfigurationAsync(channel, request);
        // A null configuration marks failure. When the server returns a message, it replaces the
        // default success text in either case, and only a successful save reloads the stored
        // configurations.
        feedbackIsError = configuration is null;
        feedback = message ?? $"{channel} provider configuration saved.";
        if (configuration is not null) await LoadProviderConfigurationsAsync();
    }

    private Task SaveEmailProviderConfigurationAsync() => SaveProviderConfigurationAsync("Email");
    private Task SaveWhatsAppProviderConfigurationAsync() => SaveProviderConfigurationAsync("WhatsApp");
    private Task SaveSmsProviderConfigurationAsync() => SaveProviderConfigurationAsync("SMS");
    private void OpenProviderSetup() => Navigation.NavigateTo("/communication/broadcasts/setup");

    /// <summary>
    /// Copies a stored broadcast into the compose fields. A missing broadcast and one in any status
    /// other than Draft or Rework both get the same refusal message and leave the fields untouched.
    /// </summary>
    private async Task LoadBroadcastForEditAsync(long broadcastId)
    {
        var broadcast = await ApiClient.GetBroadcastAsync(broadcastId);
        if (broadcast is null || broadcast.Status is not ("Draft" or "Rework"))
        {
            feedback = "Only Draft or Rework broadcasts can be edited.";
            return;
        }
        savedBroadcast = broadcast;
        broadcastType = broadcast.BroadcastType;
        subject = broadcast.Subject;
        messageBody = broadcast.MessageBody;
        deliveryMode = broadcast.DeliveryMode;
        scheduledFor = broadcast.ScheduledAt;
        broadcastSourceRecordId = broadcast.SourceRecordId;
        selectedRecipientGroupId = broadcast.RecipientGroupId;
        // Channels is searched as text without regard to case, so a value such as "SMS,Email"
        // turns on sendSms and sendEmail and leaves sendWhatsApp off.
        sendSms = broadcast.Channels.Contains("SMS", StringComparison.OrdinalIgnoreCase);
        sendEmail = broadcast.Channels.Contains("Email", StringComparison.OrdinalIgnoreCase);
        sendWhatsApp = broadcast.Channels.Contains("WhatsApp", StringComparison.OrdinalIgnoreCase);
        // Every stored recipient is rebuilt as a "Students:{id}" key, whatever audience it was
        // first picked from, and earlier selections are cleared first so none carry over.
        selectedRecipients.Clear();
        foreach (var recipient in broadcast.Recipients) selectedRecipients.Add($"Students:{recipient.StudentId}");
        feedback = broadcast.Status is "Rework" ? "Loaded for rework: " + broadcast.ReworkComments : $"Draft #{broadcast.BroadcastId} loaded for editing.";
    }

    /// <summary>
    /// Parses the current URL's query string by hand and returns the first pair whose key matches
    /// the name, ignoring case, and whose value parses as a long. For "?id=abc&amp;id=7" asked for
    /// "id", the first pair fails to parse and the loop moves on to return 7. A key with no '='
    /// gets an empty value, which never parses.
    /// </summary>
    private long? QueryLong(string name)
    {
        var parameters = new Uri(Navigation.Uri).Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries);
        foreach (var parameter in parameters)
        {
            var pieces = parameter.Split('=', 2);
            var key = Uri.UnescapeDataString(pieces[0]); var value = pieces.Length == 2 ? Uri.UnescapeDataString(pieces[1]) : string.Empty;
            if (key.Equals(name, StringComparison.OrdinalIgnoreCase) && long.TryParse(value, out var result)) return result;
        }
        return null;
    }

    /// <summary>
    /// Clearing the review comments stops text typed for the previous broadcast from being sent
    /// with a rejection of this one.
    /// </summary>
    private void SelectBroadcast(BroadcastResponse item)
    {
        selectedBroadcast = item;
        reviewComments = string.Empty;
        feedback = string.Empty;
    }

    /// <summary>
    /// Only a "Result card" attachment with a source id can be previewed. Any other type sets an
    /// error right away, and a fetch failure becomes error text instead of an exception.
    /// </summary>
    private async Task PreviewAttachment(BroadcastRecipientResponse recipient)
    {
        previewRecipient = recipient;
        previewResultCard = null;
        attachmentPreviewError = string.Empty;
        if (recipient.DocumentType != "Result card" || recipient.DocumentSourceId is null)
        {
            attachmentPreviewError = "A generated preview is not available for this attachment type.";
            return;
        }

        isLoadingAttachment = true;
        try
        {
            // The source id is the only filter passed, and the result is narrowed locally to the
            // recipient's student. If several cards match, the first one is shown.
            var cards = await ApiClient.GetPrintableExamReportCardsAsync(recipient.DocumentSourceId.Value, null, null, null);
            previewResultCard = cards.FirstOrDefault(card => card.StudentId == recipient.StudentId);
            if (previewResultCard is null) attachmentPreviewError = "No generated result card was found for this student and exam term.";
        }
        catch (Exception exception)
        {
            attachmentPreviewError = $"Result card preview failed: {exception.Message}";
        }
        finally
        {
            // Clearing the flag in finally means the loading state ends on success, on a missing
            // card and on an exception alike.
            isLoadingAttachment = false;
        }
    }

    /// <summary>
    /// Resets only the preview fields. isLoadingAttachment is left to PreviewAttachment's own
    /// finally block.
    /// </summary>
    private void CloseAttachmentPreview()
    {
        previewRecipient = null;
        previewResultCard = null;
        attachmentPreviewError = string.Empty;
    }
    /// <summary>
    /// Review comments go to the server only with a Reject decision. If no updated broadcast comes
    /// back, the old selection is kept, and the list is reloaded whatever the outcome.
    /// </summary>
    private async Task DecideAttachmentAsync(BroadcastRecipientResponse recipient, string decision)
    {
        var (updated, message) = await ApiClient.DecideBroadcastAttachmentAsync(
            selectedBroadcast!.BroadcastId,
            recipient.BroadcastRecipientId,
            decision,
            decision == "Reject" ? reviewComments : null);
        selectedBroadcast = updated ?? selectedBroadcast;
        // The default text forms a past tense by trimming trailing e's and adding "ed": "Approve"
        // gives "approved" and "Reject" gives "rejected".
        feedback = message ?? $"{recipient.StudentName}'s attachment {decision.ToLowerInvariant().TrimEnd('e')}ed.";
        await LoadBroadcastsAsync();
    }

    private Task ApproveAttachmentAsync(BroadcastRecipientResponse recipient) => DecideAttachmentAsync(recipient, "Approve");
    /// <summary>
    /// Rejection takes two steps. The first call records rejectingRecipient and, while the comments
    /// are blank, only asks for them. A later call with comments entered sends the decision.
    /// </summary>
    private async Task BeginRejectAttachment(BroadcastRecipientResponse recipient)
    {
        rejectingRecipient = recipient;
        if (string.IsNullOrWhiteSpace(reviewComments))
        {
            feedback = "Enter Admin review comments, then select reject again.";
            return;
        }
        // The decision and the list reload are awaited, so the click's re-render shows the result.
        await DecideAttachmentAsync(recipient, "Reject");
    }

    /// <summary>
    /// A Reject decision needs comments before anything is sent. The request carries the RowVersion
    /// held on the selected broadcast.
    /// </summary>
    private async Task DecideBroadcastAsync(string decision)
    {
        if (decision == "Reject" && string.IsNullOrWhiteSpace(reviewComments)) { feedback = "Admin review comments are required for rework."; return; }
        var (updated, message) = await ApiClient.DecideBroadcastAsync(selectedBroadcast!.BroadcastId, decision, reviewComments, selectedBroadcast.RowVersion);
        // The default text uses the status after the update, so an "Approved" result gives
        // "Broadcast approved.". If the server returns nothing, the old status is used instead.
        selectedBroadcast = updated ?? selectedBroadcast; feedback = message ?? "Broadcast " + selectedBroadcast.Status.ToLowerInvariant() + ".";
        await LoadBroadcastsAsync();
    }

    private Task RejectBroadcastAsync() => DecideBroadcastAsync("Reject");
    private Task ApproveBroadcastAsync() => DecideBroadcastAsync("Approve");

    /// <summary>
    /// The busy flag is raised and the old feedback is cleared before the call. A null result and
    /// an exception both end as error feedback, and finally always lowers the flag.
    /// </summary>
    private async Task QueueBroadcastAsync()
    {
        isStartingBroadcast = true;
        feedback = string.Empty;
        feedbackIsError = false;
        try
        {
            var (result, message) = await ApiClient.QueueBroadcastAsync(selectedBroadcast!.BroadcastId, selectedBroadcast.RowVersion);
            if (result is null)
            {
                feedback = message ?? "The broadcast could not be queued.";
                feedbackIsError = true;
                return;
            }

            // Only on success is the selection replaced by the server's copy, whose RowVersion
            // later calls will send, and the list reloaded.
            selectedBroadcast = result;
            feedback = $"Broadcast #{selectedBroadcast.BroadcastId} queued for delivery.";
            await LoadBroadcastsAsync();
        }
        catch (Exception exception)
        {
            feedback = $"Start sending failed: {exception.Message}";
            feedbackIsError = true;
        }
        finally
        {
            isStartingBroadcast = false;
        }
    }

    /// <summary>
    /// Returns without any change when nothing is selected or when the browser's confirm dialog,
    /// called through JS interop, returns false. Otherwise it follows the same steps as
    /// QueueBroadcastAsync.
    /// </summary>
    private async Task CancelBroadcastAsync()
    {
        if (selectedBroadcast is null ||
            !await JS.InvokeAsync<bool>("confirm", $"Cancel broadcast #{selectedBroadcast.BroadcastId}? This keeps its approval history and prevents delivery."))
        {
            return;
        }

        isCancellingBroadcast = true;
        feedback = string.Empty;
        feedbackIsError = false;
        try
        {
            var (result, message) = await ApiClient.CancelBroadcastAsync(selectedBroadcast.BroadcastId, selectedBroadcast.RowVersion);
            if (result is null)
            {
                feedback = message ?? "The broadcast could not be cancelled.";
                feedbackIsError = true;
                return;
            }

            selectedBroadcast = result;
            feedback = $"Broadcast #{selectedBroadcast.BroadcastId} cancelled.";
            await LoadBroadcastsAsync();
        }
        catch (Exception exception)
        {
            feedback = $"Cancellation failed: {exception.Message}";
            feedbackIsError = true;
        }
        finally
        {
            isCancellingBroadcast = false;
        }
    }
    private IReadOnlyCollection<HomeworkAssignmentResponse> homeworkAssignments = Array.Empty<HomeworkAssignmentResponse>();
    /// <summary>
    /// Holds keys in the "Type:Id" form that LoadBroadcastForEditAsync writes. As a set, it drops
    /// duplicate selections.
    /// </summary>
    private readonly HashSet<string> selectedRecipients = new();
    private readonly HashSet<string> selectedGroupMembers = new();
    private string activeAudience = "Students";
    /// <summary>
    /// Keys match without regard to case, so "Broadcasts" and "broadcasts" find the same entry.
    /// Each entry supplies a title, a singular noun, a description and an icon class.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, WorkspaceDefinition> Definitions = new Dictionary<string, WorkspaceDefinition>(StringComparer.OrdinalIgnoreCase)
    {
        ["broadcasts"] = new("Broadcast Management", "Broadcast", "Create, schedule, approve, and track school-wide and targeted broadcasts.", "bi-send"),
        ["assignments"] = new("Assignment & Homework", "assignment", "Create assigned work, monitor submissions, and record feedback.", "bi-journal-check"),
        ["messages"] = new("Recipient Groups", "recipient group", "Maintain reusable student, parent, teacher, staff, and custom-contact groups.", "bi-people")
    };
    /// <summary>
    /// The default activeAudience, "Students", is the first of these four.
    /// </summary>
    private static readonly string[] AudienceTypes = ["Students", "Parents", "Teachers", "Staff"];
    private string broadcastType = "General message";
    private string template = string.Empty;
    private string subject = string.Empty;
    private string messageBody = string.Empty;
    private string deliveryMode = "Send now";
    private string groupName = string.Empty;
    private string groupPurpose = string.Empty;
    private bool groupIsActive = true;
    private string directMobiles = string.Empty;
    private string directEmails = string.Empty;
    private bool sendSms = true;
    private string feedback = string.Empty;
    private string attachmentPreviewError = string.Empty;
    private string reviewComments = string.Empty;
    private string emailProviderName = string.Empty;
    private string emailProviderEndpoint = string.Empty;
    private string emailSenderIdentity = string.Empty;
    private string emailCredentialReference = string.Empty;
    private string whatsAppProviderName = string.Empty;
    private string whatsAppProviderEndpoint = string.Empty;
    private string whatsAppSenderIdentity = string.Empty;
    private string whatsAppCredentialReference = string.Empty;
    private string smsCredentialReference = string.Empty;
    private string homeworkTitle = string.Empty;
    private string homeworkDetails = string.Empty;

    [Parameter] public string Workspace { get; set; } = string.Empty;
    private bool attendanceRuleEnabled = true;
    private bool lateRuleEnabled = true;
    private bool feeRuleEnabled = true;
    private bool emergencyRuleEnabled = true;
    /// <summary>
    /// These defaults equal the values ResetSmsRules restores, so a change to one should be made to
    /// the other as well.
    /// </summary>
    private int attendanceDelayMinutes = 10;
    private int lateThresholdMinutes = 15;
    private int feeReminderDays = 3;
    private string emergencyApproval = "Principal approval";

    private string smsProvider = "Generic HTTP gateway";
    private string senderId = "BelbeTros365";
    private string gatewayEndpoint = string.Empty;
    private string countryCode = "+92";
    private int maxRetryAttempts = 3;
    /// <summary>
    /// The quiet window of 21:00 to 07:00 crosses midnight, so its start is later than its end.
    /// </summary>
    private TimeOnly quietHoursStart = new(21, 0);
    private TimeOnly quietHoursEnd = new(7, 0);
    private bool respectQuietHours = true;
    private bool enableDeliveryReceipts = true;
    private bool normalizeMobileNumbers = true;
    private string providerStatus = "Not tested";

    /// <summary>
    /// Only sets feedback text. No API call saves these rules.
    /// </summary>
    private void SaveSmsRules() => feedback = $"Saved {EnabledRuleCount} enabled SMS alert rules.";
    /// <summary>
    /// The chained assignment sets all four rule toggles back to true before the numeric defaults
    /// are restored.
    /// </summary>
    private void ResetSmsRules() { attendanceRuleEnabled = lateRuleEnabled = feeRuleEnabled = emergencyRuleEnabled = true; attendanceDelayMinutes = 10; lateThresholdMinutes = 15; feeReminderDays = 3; emergencyApproval = "Principal approval"; feedback = "SMS alert rules reset to defaults."; }
    /// <summary>
    /// Both the status and the message come only from the local CanSaveSmsSetup check. No request
    /// reaches the gateway.
    /// </summary>
    private void TestSmsProvider() { providerStatus = CanSaveSmsSetup ? "Configuration valid" : "Configuration incomplete"; feedback = CanSaveSmsSetup ? "Provider configuration passed local validation." : "Enter the required provider settings before testing."; }
    /// <summary>
    /// Marks the provider as configured without calling the API or checking CanSaveSmsSetup.
    /// </summary>
    private void SaveSmsSetup() { providerStatus = "Configured"; feedback = $"{smsProvider} configuration saved for sender {senderId}."; }
    /// <summary>
    /// Counts entries separated by CR, LF, comma or semicolon. Pieces are trimmed before empty ones
    /// are dropped, so "0300 111,\r\n 0300 222; ;" counts 2.
    /// </summary>
    private static int Lines(string value) => value.Split(['\r', '\n', ',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Length;
    private sealed record WorkspaceDefinition(string Title, string Singular, string Description, string Icon);
    private sealed record TaskLink(string Route, string Title, string Description, string Icon);
    private sealed record RecipientOption(string Key, string Type, string Name, string Detail, string Contact);
}
