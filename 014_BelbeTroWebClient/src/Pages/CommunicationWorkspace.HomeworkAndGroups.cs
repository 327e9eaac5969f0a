/*
 * Backs the homework-assignment, recipient-group and broadcast screens of one routed page. After
 * the page renders it loads data once per workspace/action pair, then fills shared fields that the
 * handlers below read and change. Recipient selections are held as "Audience:Id" keys and turned
 * into member requests when a group is saved. Saves and deletes set the shared feedback and
 * feedbackIsError fields, and after a successful write they reload the affected list from the API.
 * A broadcast is first saved as a draft, and the saved record (its id and RowVersion) is then used
 * to submit it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

public partial class CommunicationWorkspace : ComponentBase
{
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This runs after every render, and the StateHasChanged call at the end causes another
        // render. Storing the last handled "workspace/action" pair means a given route loads its
        // data only once, and a change of route loads again, for example going from
        // "assignments/entry" to "assignments/records".
        var currentRoute = Workspace + "/" + Action;
        if (initializedRoute == currentRoute)
        {
            return;
        }

        // The route is recorded before the support check, so an unsupported route redirects only
        // once and is not checked again on the renders that follow.
        initializedRoute = currentRoute;
        if (!IsSupportedRoute)
        {
            Navigation.NavigateTo("/communication", replace: true);
            return;
        }

        isLoading = true;
        await ApiClient.InitializeAsync();
        // When the user is not signed in or lacks access, nothing is loaded and the page only
        // stops showing its loading state.
        if (ApiClient.IsAuthenticated && HasAccess)
        {
            try
            {
                if (IsBroadcastRecords)
                {
                    await LoadProviderConfigurationsAsync();
                    await LoadBroadcastsAsync();
                }

                if (IsBroadcastSetup)
                {
                    await LoadProviderConfigurationsAsync();
                }

                // The assignment list is loaded for every assignments action, so the entry branch
                // below can find the record named in the query string.
                if (Workspace.Equals("assignments", StringComparison.OrdinalIgnoreCase))
                {
                    homeworkAssignments = await ApiClient.GetHomeworkAssignmentsAsync();
                }

                // The records view needs only the assignment list, so it returns early and skips
                // the shared option loads. StateHasChanged is called here because the call at the
                // end of the method is skipped; the finally block still runs.
                if (IsAssignmentRecords)
                {
                    isLoading = false;
                    StateHasChanged();
                    return;
                }

                if (IsAssignmentEntry)
                {
                    // The entry form gets every dropdown list in one call. If the result is null,
                    // the lists keep whatever they held before.
                    var options = await ApiClient.GetHomeworkAssignmentOptionsAsync();
                    if (options is not null)
                    {
                        academicYears = options.AcademicYears;
                        campuses = options.Campuses;
                        grades = options.Grades;
                        sections = options.Sections;
                        subjects = options.Subjects;
                        recipientGroups = options.RecipientGroups;
                    }

                    if (QueryLong("id") is { } homeworkId)
                    {
                        // An id that matches no loaded assignment gives null, and
                        // LoadHomeworkForEdit then leaves the form blank, as it is for a new
                        // assignment.
                        LoadHomeworkForEdit(homeworkAssignments.FirstOrDefault(item => item.HomeworkId == homeworkId));
                    }

                    isLoading = false;
                    StateHasChanged();
                    return;
                }

                if (IsRecipientGroups || IsCommunicationEntry)
                {
                    recipientGroups = await ApiClient.GetRecipientGroupsAsync();
                }

                // All nine requests start before any is awaited, so they run at the same time.
                // Awaiting each task after Task.WhenAll only reads a result that is already
                // complete.
                var campusTask = ApiClient.GetCampusOptionsAsync();
                var gradeTask = ApiClient.GetGradeOptionsAsync();
                var sectionTask = ApiClient.GetCascadingSectionOptionsAsync();
                var studentTask = ApiClient.GetStudentsAsync();
                var parentTask = ApiClient.GetParentsAsync();
                var staffTask = ApiClient.GetStaffMembersAsync();
                var termTask = ApiClient.GetExamTermsAsync();
                var academicYearTask = ApiClient.GetAcademicYearOptionsAsync();
                var subjectTask = ApiClient.GetSubjectsAsync();

                await Task.WhenAll(campusTask, gradeTask, sectionTask, studentTask, parentTask,
                    staffTask, termTask, academicYearTask, subjectTask);

                campuses = await campusTask;
                grades = await gradeTask;
                sections = await sectionTask;
                // Only the student and parent lists fall back to empty arrays when the API returns
                // null; the other lists take the result as it comes.
                students = await studentTask ?? [];
                parents = await parentTask ?? [];
                staff = await staffTask;
                examTerms = await termTask;
                academicYears = await academicYearTask;
                subjects = await subjectTask;

                // A broadcast is loaded for editing only after the lookup lists above are filled,
                // so the form it fills has its options in place.
                if (IsBroadcastEntry && QueryLong("id") is { } broadcastId)
                {
                    await LoadBroadcastForEditAsync(broadcastId);
                }
            }
            finally
            {
                isLoading = false;
            }
        }
        else
        {
            isLoading = false;
        }

        StateHasChanged();
    }


    /// <summary>
    /// The workspace is matched without regard to case, but the action is compared exactly. An
    /// empty or whitespace action opens the default view: "Broadcasts" with "setup" is supported,
    /// "messages" with "entry" is not, and so is any workspace not listed.
    /// </summary>
    private bool IsSupportedRoute =>
        Workspace.ToLowerInvariant() switch
        {
            "broadcasts" => string.IsNullOrWhiteSpace(Action) || Action is "entry" or "records" or "groups" or "setup",
            "assignments" => string.IsNullOrWhiteSpace(Action) || Action is "entry" or "records" or "groups",
            "messages" => string.IsNullOrWhiteSpace(Action) || Action == "groups",
            _ => false
        };

    /// <summary>
    /// The selection is a set of recipient keys, so adding a key twice or removing one that is
    /// absent has no effect.
    /// </summary>
    private void ToggleRecipient(string key, bool selected)
    {
        if (selected)
        {
            selectedRecipients.Add(key);
        }
        else
        {
            selectedRecipients.Remove(key);
        }
    }

    /// <summary>
    /// Only the date parts are compared, so an assignment due today is not overdue until the next
    /// day. An assignment with no due date is never overdue.
    /// </summary>
    private static bool IsHomeworkOverdue(HomeworkAssignmentResponse item) =>
        item.DueDate.HasValue && item.DueDate.Value.Date < DateTime.Today;

    /// <summary>
    /// The result is one of three CSS class names: "unset" when there is no due date, "overdue"
    /// when the date is before today, and "scheduled" otherwise.
    /// </summary>
    private static string HomeworkDueClass(HomeworkAssignmentResponse item)
    {
        if (!item.DueDate.HasValue)
        {
            return "unset";
        }

        return IsHomeworkOverdue(item) ? "overdue" : "scheduled";
    }

    /// <summary>
    /// A section that is no longer in HomeworkSections is cleared, so a stale section id is not
    /// saved alongside a different campus or grade.
    /// </summary>
    private void ResetInvalidHomeworkSection()
    {
        if (homeworkSectionId.HasValue
            && !HomeworkSections.Any(item => item.Id == homeworkSectionId.GetValueOrDefault()))
        {
            homeworkSectionId = null;
        }
    }

    /// <summary>
    /// Copies an assignment into the edit form. Setting editingHomeworkId makes SaveHomeworkAsync
    /// pass that id to the API.
    /// </summary>
    private void LoadHomeworkForEdit(HomeworkAssignmentResponse? item)
    {
        if (item is null)
        {
            return;
        }

        editingHomeworkId = item.HomeworkId;
        homeworkAcademicYearId = item.AcademicYearId;
        homeworkCampusId = item.CampusId;
        homeworkGradeId = item.GradeLevelId;
        homeworkSectionId = item.SectionId;
        homeworkSubjectId = item.SubjectId;
        selectedRecipientGroupId = item.RecipientGroupId;
        homeworkTitle = item.Title;
        homeworkDetails = item.Details ?? string.Empty;
        homeworkDueDate = item.DueDate;
        homeworkIsPublished = item.IsPublished;
        // The stored file name is shown only when the assignment has a document. homeworkFile is
        // cleared so that a file picked earlier is not uploaded with this record.
        existingHomeworkFileName = item.HasDocument ? item.FileName : null;
        homeworkFile = null;
    }

    private async Task SaveHomeworkAsync()
    {
        feedback = string.Empty;
        feedbackIsError = false;
        // Section, subject, recipient group and due date are optional; the year, campus and grade
        // ids must be positive, and the title must not be blank.
        if (homeworkAcademicYearId <= 0
            || homeworkCampusId <= 0
            || homeworkGradeId <= 0
            || string.IsNullOrWhiteSpace(homeworkTitle))
        {
            feedback = "Academic year, campus, grade, and title are required.";
            feedbackIsError = true;
            return;
        }

        isSavingHomework = true;
        try
        {
            // The due date is sent as a DateOnly, so any time of day on the picker value is
            // dropped.
            var request = new SaveHomeworkAssignmentRequest(
                homeworkAcademicYearId,
                homeworkCampusId,
                homeworkGradeId,
                homeworkSectionId,
                homeworkSubjectId,
                selectedRecipientGroupId,
                homeworkTitle.Trim(),
                homeworkDetails,
                homeworkDueDate.HasValue ? DateOnly.FromDateTime(homeworkDueDate.Value) : null,
                homeworkIsPublished,
                homeworkFile);
            // Creates and edits use the same call. editingHomeworkId is null unless
            // LoadHomeworkForEdit set it.
            var (saved, error) = await ApiClient.SaveHomeworkAssignmentAsync(editingHomeworkId, request);
            if (saved is null)
            {
                feedback = error ?? "Assignment could not be saved.";
                feedbackIsError = true;
                return;
            }

            // The page moves to the records view only after a save succeeds; on failure the form
            // stays open with its values and the error message.
            Navigation.NavigateTo("/communication/assignments/records", replace: false);
        }
        finally
        {
            isSavingHomework = false;
        }
    }

    /// <summary>
    /// Asks for confirmation through the browser's confirm dialog and stops if the user cancels.
    /// After a successful delete the whole list is fetched again instead of removing the item
    /// locally.
    /// </summary>
    private async Task DeleteHomeworkAsync(HomeworkAssignmentResponse item)
    {
        if (!await JS.InvokeAsync<bool>("confirm", $"Delete assignment '{item.Title}'?"))
        {
            return;
        }

        var (success, error) = await ApiClient.DeleteHomeworkAssignmentAsync(item.HomeworkId);
        if (!success)
        {
            feedback = error ?? "Assignment could not be deleted.";
            feedbackIsError = true;
            return;
        }

        homeworkAssignments = await ApiClient.GetHomeworkAssignmentsAsync();
        feedback = $"{item.Title} deleted.";
        feedbackIsError = false;
    }

    private async Task SelectHomeworkDocumentAsync(InputFileChangeEventArgs args)
    {
        feedback = string.Empty;
        feedbackIsError = false;
        try
        {
            var file = args.File;
            // OpenReadStream throws when the file is larger than 10 × 1024 × 1024 = 10,485,760
            // bytes. The catch below then clears the selection and shows the error. An accepted
            // file is held in memory in full until it is saved.
            await using var stream = file.OpenReadStream(10L * 1024 * 1024);
            using var memory = new MemoryStream();
            await stream.CopyToAsync(memory);
            homeworkFile = new HomeworkAssignmentFileRequest(
                file.Name, file.ContentType, memory.ToArray());
        }
        catch (Exception ex)
        {
            homeworkFile = null;
            feedback = $"Document selection failed: {ex.Message}";
            feedbackIsError = true;
        }
    }

    /// <summary>
    /// A null result means the document could not be fetched, and the message says so. Otherwise
    /// the bytes go to the script as Base64, because JS interop sends arguments as JSON.
    /// </summary>
    private async Task ViewHomeworkDocumentAsync(HomeworkAssignmentResponse item)
    {
        var file = await ApiClient.GetHomeworkAssignmentDocumentAsync(item.HomeworkId);
        if (file is null)
        {
            feedback = "This document is unavailable or your access has been removed.";
            feedbackIsError = true;
            return;
        }

        await JS.InvokeVoidAsync("belbeTroFiles.open",
            file.FileName, file.ContentType, Convert.ToBase64String(file.Content));
    }

    /// <summary>
    /// Works the same way as ViewHomeworkDocumentAsync, but passes the file to a different script
    /// function.
    /// </summary>
    private async Task DownloadHomeworkDocumentAsync(HomeworkAssignmentResponse item)
    {
        var file = await ApiClient.GetHomeworkAssignmentDocumentAsync(item.HomeworkId);
        if (file is null)
        {
            feedback = "This document is unavailable or your access has been removed.";
            feedbackIsError = true;
            return;
        }

        await JS.InvokeVoidAsync("belbeTroFiles.download",
            file.FileName, file.ContentType, Convert.ToBase64String(file.Content));
    }

    /// <summary>
    /// Sizes below 1 MiB are shown in whole KB, with a minimum of 1: 500 bytes gives 0.49 and is
    /// shown as "1 KB". Sizes of 1 MiB or more are shown in MB: 1,572,864 bytes gives "1.5 MB".
    /// Just under the limit, 1,048,575 bytes rounds to "1024 KB".
    /// </summary>
    private static string FormatHomeworkFileSize(long bytes) => bytes switch
    {
        < 1024L * 1024L => $"{Math.Max(1d, bytes / 1024d):0} KB",
        _ => $"{bytes / 1024d / 1024d:0.0} MB"
    };

    private void ToggleGroupMember(string key, bool selected)
    {
        if (selected)
        {
            selectedGroupMembers.Add(key);
        }
        else
        {
            selectedGroupMembers.Remove(key);
        }
    }

    /// <summary>
    /// Counts selected keys whose prefix is the audience followed by a colon, so "Staff" counts
    /// "Staff:9" but not a key such as "StaffX:9".
    /// </summary>
    private int GroupTypeCount(string audience) =>
        selectedGroupMembers.Count(key => key.StartsWith(audience + ":", StringComparison.Ordinal));

    /// <summary>
    /// Is false when nothing is visible, so an empty filtered list never shows as all selected.
    /// </summary>
    private bool AllVisibleGroupMembersSelected =>
        VisibleRecipients.Any() && VisibleRecipients.All(recipient => selectedGroupMembers.Contains(recipient.Key));

    /// <summary>
    /// When every visible member is already selected, all of them are cleared; otherwise, even when
    /// some are selected, all of them are added. Selected members hidden by the current filter are
    /// left as they are.
    /// </summary>
    private void ToggleVisibleGroupMembers()
    {
        var keys = VisibleRecipients.Select(recipient => recipient.Key).ToArray();
        if (keys.Length == 0)
        {
            return;
        }

        if (keys.All(selectedGroupMembers.Contains))
        {
            foreach (var key in keys)
            {
                selectedGroupMembers.Remove(key);
            }
        }
        else
        {
            foreach (var key in keys)
            {
                selectedGroupMembers.Add(key);
            }
        }
    }

    private void SetActiveAudience(string audience)
    {
        activeAudience = audience;
    }

    /// <summary>
    /// Clears the group section filter when the section is not among FilteredSections, in the same
    /// way that ResetInvalidHomeworkSection works for the homework form.
    /// </summary>
    private void ResetInvalidGroupSection()
    {
        if (sectionId.HasValue && !FilteredSections.Any(item => item.Id == sectionId.GetValueOrDefault()))
        {
            sectionId = null;
        }
    }

    /// <summary>
    /// Builds the selection key used throughout this page. Any member type other than the three
    /// named ones becomes "Staff", so "Teacher" with 7 gives "Teachers:7".
    /// </summary>
    private static string MemberKey(string memberType, long memberId) => memberType switch
    {
        "Student" => $"Students:{memberId}",
        "Parent" => $"Parents:{memberId}",
        "Teacher" => $"Teachers:{memberId}",
        _ => $"Staff:{memberId}"
    };

    /// <summary>
    /// Reverses MemberKey: "Teachers:7" gives ("Teacher", 7). Splitting into at most two parts
    /// keeps everything after the first colon as the id, and long.Parse throws if that part is not
    /// a number. A member type that MemberKey mapped to "Staff" comes back as "Staff", not as its
    /// original type.
    /// </summary>
    private static RecipientGroupMemberRequest MemberRequest(string key)
    {
        var parts = key.Split(':', 2);
        var memberType = parts[0] switch
        {
            "Students" => "Student",
            "Parents" => "Parent",
            "Teachers" => "Teacher",
            _ => "Staff"
        };
        return new RecipientGroupMemberRequest(memberType, long.Parse(parts[1]));
    }

    /// <summary>
    /// Adds the group's members to the current recipients without clearing any that are already
    /// chosen. Members without an id are skipped, and an unknown group id does nothing.
    /// </summary>
    private void ApplySelectedRecipientGroup()
    {
        if (!selectedRecipientGroupId.HasValue)
        {
            return;
        }

        var group = recipientGroups.FirstOrDefault(item => item.RecipientGroupId == selectedRecipientGroupId);
        if (group is null)
        {
            return;
        }

        foreach (var member in group.Members.Where(item => item.MemberId.HasValue))
        {
            selectedRecipients.Add(MemberKey(member.MemberType, member.MemberId!.Value));
        }
    }

    /// <summary>
    /// Puts the group form back in create mode. feedbackIsError is not reset here; callers that
    /// show a message set it themselves.
    /// </summary>
    private void NewRecipientGroup()
    {
        editingGroupId = null;
        groupName = string.Empty;
        groupPurpose = string.Empty;
        groupIsActive = true;
        campusId = null;
        gradeId = null;
        sectionId = null;
        activeAudience = "Students";
        selectedGroupMembers.Clear();
        feedback = string.Empty;
    }

    /// <summary>
    /// Loads a group into the form. Members are copied as keys, so the form works with them like
    /// any other selection; members without an id are dropped. The active audience tab is left as
    /// it is.
    /// </summary>
    private void EditRecipientGroup(RecipientGroupResponse group)
    {
        editingGroupId = group.RecipientGroupId;
        groupName = group.GroupName;
        groupPurpose = group.Purpose;
        groupIsActive = group.IsActive;
        campusId = group.CampusId;
        gradeId = group.GradeLevelId;
        sectionId = group.SectionId;
        selectedGroupMembers.Clear();
        foreach (var member in group.Members.Where(item => item.MemberId.HasValue))
        {
            selectedGroupMembers.Add(MemberKey(member.MemberType, member.MemberId!.Value));
        }

        feedback = string.Empty;
    }

    private async Task SaveRecipientGroupAsync()
    {
        feedback = string.Empty;
        feedbackIsError = false;
        if (string.IsNullOrWhiteSpace(groupName) || string.IsNullOrWhiteSpace(groupPurpose)
            || selectedGroupMembers.Count == 0)
        {
            feedback = "Group name, purpose, and at least one member are required.";
            feedbackIsError = true;
            return;
        }

        isSavingGroup = true;
        try
        {
            // This is read before saving because the branch below chooses between clearing the
            // form and reloading it.
            var isCreating = !editingGroupId.HasValue;
            var request = new SaveRecipientGroupRequest(
                groupName.Trim(), groupPurpose.Trim(), campusId, gradeId, sectionId,
                groupIsActive, selectedGroupMembers.Select(MemberRequest).ToArray());
            var result = await ApiClient.SaveRecipientGroupAsync(editingGroupId, request);
            if (result.Group is null)
            {
                feedback = result.Error ?? "Recipient group could not be saved.";
                feedbackIsError = true;
                return;
            }

            // The list is fetched again so it shows the server's copy. The feedback text is set
            // after NewRecipientGroup or EditRecipientGroup, because both of them clear feedback.
            recipientGroups = await ApiClient.GetRecipientGroupsAsync();
            var savedGroupName = result.Group.GroupName;
            if (isCreating)
            {
                NewRecipientGroup();
                feedback = $"{savedGroupName} created successfully. All selections were cleared.";
            }
            else
            {
                EditRecipientGroup(result.Group);
                feedback = $"{savedGroupName} updated successfully.";
            }
        }
        finally
        {
            isSavingGroup = false;
        }
    }

    private async Task DeleteRecipientGroupAsync(RecipientGroupResponse group)
    {
        if (!await JS.InvokeAsync<bool>("confirm", $"Delete recipient group '{group.GroupName}'?"))
        {
            return;
        }

        var (success, error) = await ApiClient.DeleteRecipientGroupAsync(group.RecipientGroupId);
        if (!success)
        {
            feedback = error ?? "Recipient group could not be deleted.";
            feedbackIsError = true;
            return;
        }

        recipientGroups = await ApiClient.GetRecipientGroupsAsync();
        // When the deleted group is the one being edited, the form is reset so a later save does
        // not send that group's id.
        if (editingGroupId == group.RecipientGroupId)
        {
            NewRecipientGroup();
        }

        feedback = $"{group.GroupName} deleted.";
        feedbackIsError = false;
    }

    /// <summary>
    /// Joins the campus, grade and section names that are not blank: with no section this gives
    /// "North / Grade 5". When all three are blank it returns "All school".
    /// </summary>
    private static string GroupScope(RecipientGroupResponse group)
    {
        var scope = string.Join(" / ", new[] { group.CampusName, group.GradeName, group.SectionName }
            .Where(value => !string.IsNullOrWhiteSpace(value)));
        return string.IsNullOrWhiteSpace(scope) ? "All school" : scope;
    }

    /// <summary>
    /// A template name that is not in the list leaves the current message body unchanged, so a body
    /// the user has typed is kept.
    /// </summary>
    private void ApplyMessageTemplate()
    {
        messageBody = template switch
        {
            "Result card published" => "Your result card is ready. Please review the attached result card and contact the school if any correction is required.",
            "Fee challan issued" => "Your fee challan is ready. Please review the attached challan and pay by the due date.",
            "Parent meeting reminder" => "This is a reminder about the upcoming parent-teacher meeting. Please contact the school if you need further details.",
            "Student absent" => "Your child has been marked absent today. Please contact the school if this information is incorrect.",
            "Student arrived late" => "Your child arrived late today. Please contact the school if you need further details.",
            "Fee payment overdue" => "The student fee payment is overdue. Please arrange payment or contact the accounts office.",
            "Emergency closure" => "The school is closed due to an emergency. Further updates will follow through official channels.",
            _ => messageBody
        };
    }

    private void OpenApprovalWorkbench()
    {
        // Relies on savedBroadcast having been set by a successful draft save.
        Navigation.NavigateTo($"/communication/broadcasts/records?id={savedBroadcast!.BroadcastId}");
    }

    /// <summary>
    /// Only builds a summary in feedback from the delivery mode and the selected count; no API call
    /// is made here.
    /// </summary>
    private void SubmitCommunication()
    {
        feedback = deliveryMode switch
        {
            "Schedule" => $"{(IsSmsEntry ? "SMS" : "Broadcast")} prepared for {scheduledFor:dd MMM yyyy HH:mm} with {SelectedCount} recipients.",
            "Save as draft" => $"Draft prepared with {SelectedCount} recipients.",
            _ => $"{(IsSmsEntry ? "SMS" : "Broadcast")} prepared for {SelectedCount} recipients."
        };
    }

    private async Task<bool> SaveBroadcastDraftAsync()
    {
        isSavingBroadcast = true;
        feedback = string.Empty;
        feedbackIsError = false;
        try
        {
            // Ticked channels are joined with commas in a fixed order: SMS and WhatsApp give
            // "SMS,WhatsApp", and no channels give an empty string.
            var channels = new[] { sendSms ? "SMS" : null, sendEmail ? "Email" : null, sendWhatsApp ? "WhatsApp" : null };
            var request = new SaveBroadcastRequest(
                broadcastType,
                subject,
                messageBody,
                string.Join(',', channels.Where(item => item is not null)),
                deliveryMode,
                scheduledFor,
                broadcastSourceRecordId,
                selectedRecipientGroupId,
                SelectedStudentIds);
            // The first save passes a null id; later saves pass the id of the draft already saved,
            // so the same record is updated each time.
            var (saved, error) = await ApiClient.SaveBroadcastAsync(savedBroadcast?.BroadcastId, request);
            if (saved is null)
            {
                feedback = error ?? "The draft could not be saved.";
                feedbackIsError = true;
                return false;
            }

            savedBroadcast = saved;
            feedback = $"Draft #{savedBroadcast.BroadcastId} saved successfully.";
            // Returns whether the save worked, so SaveAndSubmitBroadcastAsync submits only a draft
            // that was saved.
            return true;
        }
        catch (Exception ex)
        {
            feedback = $"Draft save failed: {ex.Message}";
            feedbackIsError = true;
            return false;
        }
        finally
        {
            isSavingBroadcast = false;
        }
    }

    private async Task SaveAndSubmitBroadcastAsync()
    {
        if (!await SaveBroadcastDraftAsync() || savedBroadcast is null)
        {
            return;
        }

        // The submit uses the RowVersion returned by the save that just happened, and
        // savedBroadcast is replaced with the submitted record.
        var (submitted, error) = await ApiClient.SubmitBroadcastAsync(savedBroadcast.BroadcastId, savedBroadcast.RowVersion);
        if (submitted is null)
        {
            feedback = error ?? "The broadcast could not be submitted.";
            feedbackIsError = true;
            return;
        }

        savedBroadcast = submitted;
        feedback = $"Broadcast #{savedBroadcast.BroadcastId} submitted for Admin approval.";
        feedbackIsError = false;
    }

    private async Task LoadBroadcastsAsync()
    {
        broadcasts = await ApiClient.GetBroadcastsAsync();
    }

    /// <summary>
    /// For each channel the first configuration whose name matches exactly fills that channel's
    /// form fields. When a channel has no configuration, its fields keep their earlier values.
    /// </summary>
    private async Task LoadProviderConfigurationsAsync()
    {
        providerConfigurations = await ApiClient.GetBroadcastProviderConfigurationsAsync();
        var email = providerConfigurations.FirstOrDefault(item => item.Channel == "Email");
        if (email is not null)
        {
            emailProviderEnabled = email.IsEnabled;
            emailProviderName = email.ProviderName;
            emailProviderEndpoint = email.Endpoint;
            emailSenderIdentity = email.SenderIdentity;
            emailCredentialReference = email.CredentialReference;
        }

        var whatsAppAccount = providerConfigurations.FirstOrDefault(item => item.Channel == "WhatsApp");
        if (whatsAppAccount is not null)
        {
            whatsAppProviderEnabled = whatsAppAccount.IsEnabled;
            whatsAppProviderName = whatsAppAccount.ProviderName;
            whatsAppProviderEndpoint = whatsAppAccount.Endpoint;
            whatsAppSenderIdentity = whatsAppAccount.SenderIdentity;
            whatsAppCredentialReference = whatsAppAccount.CredentialReference;
        }

        var sms = providerConfigurations.FirstOrDefault(item => item.Channel == "SMS");
        if (sms is not null)
        {
            smsProviderEnabled = sms.IsEnabled;
            smsProvider = sms.ProviderName;
            gatewayEndpoint = sms.Endpoint;
            senderId = sms.SenderIdentity;
            smsCredentialReference = sms.CredentialReference;
        }
    }
}
