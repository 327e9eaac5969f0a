/*
 * Each call either reaches the connection factory or is refused with an ArgumentException whose
 * exact message is compared. Tests pair passing requests with with-expression variants that change
 * one field, so every refusal is tied to that field. Where neighbouring rows differ only in case
 * or spacing, they show which inputs are trimmed or compared case-insensitively.
 */
using System.Data.Common;
using BelbeTro.Communication.Application;
using BelbeTro.Communication.Contracts;
using BelbeTro.Communication.Infrastructure;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Communication.Tests;

/// <summary>
/// Service and repository joined as the program registers them. The connection factory throws
/// DatabaseReached, so a request that passes validation ends there, and a refused one never gets
/// that far.
/// </summary>
public sealed class CommunicationServiceValidationTests
{
    /// <summary>
    /// Its own exception type means reaching the database cannot be mistaken for any exception
    /// thrown during validation.
    /// </summary>
    private sealed class DatabaseReached : Exception;

    private sealed class UnreachableDatabase : IBelbeTroDbConnectionFactory
    {
        /// <summary>
        /// Throwing here stops every request that passes validation at its first database step.
        /// </summary>
        public Task<DbConnection> CreateOpenConnectionAsync(CancellationToken cancellationToken) => throw new DatabaseReached();
    }

    private static readonly ICommunicationService Service =
        new CommunicationService(new CommunicationRepository(new UnreachableDatabase()));

    /// <summary>
    /// ThrowsAsync needs exactly DatabaseReached, so a validation exception thrown first fails the
    /// check.
    /// </summary>
    private static Task Reaches(Func<ICommunicationService, Task> call) => Assert.ThrowsAsync<DatabaseReached>(() => call(Service));

    /// <summary>
    /// The whole message must match, punctuation included, and the exception type must be exactly
    /// ArgumentException, not a derived type.
    /// </summary>
    private static async Task Refused(string message, Func<ICommunicationService, Task> call)
        => Assert.Equal(message, (await Assert.ThrowsAsync<ArgumentException>(() => call(Service))).Message);

    /// <summary>
    /// Eight bytes long; the decision test shows a seven-byte version is refused where this one
    /// passes.
    /// </summary>
    private static readonly byte[] Version = new byte[8];

    [Fact]
    public async Task ParentTeacherMessages_TrimmedBodyUpTo2000Passes_MissingIdsOrLongBodiesAreRefused()
    {
        // 2000 characters plus trailing spaces passes while 2001 is refused, so the limit is
        // measured after trimming.
        var message = new SendParentEngagementMessageRequest(1, 2, 3, new string('a', 2000) + "   ");
        await Reaches(s => s.SendParentEngagementMessageAsync(message, 1, false, default));
        // A zero id counts as missing.
        await Refused("Student, subject, and teacher are required.", s => s.SendParentEngagementMessageAsync(message with { SubjectId = 0 }, 1, false, default));
        await Refused("Message text is required.", s => s.SendParentEngagementMessageAsync(message with { MessageBody = "  " }, 1, false, default));
        await Refused("Message text cannot exceed 2,000 characters.", s => s.SendParentEngagementMessageAsync(message with { MessageBody = new string('a', 2001) }, 1, false, default));
    }

    [Fact]
    public async Task LeaveRequests_PairedIdsDatesAndEvidencePass_OtherShapesAreRefused()
    {
        // Exactly 5 MB (5,242,880 bytes) with an upper-case content type passes, so content types
        // are compared without regard to case.
        var pdf = new LeaveEvidenceUploadRequest("note.pdf", "APPLICATION/PDF", new byte[5_242_880]);
        // The requester type " Staff " has spaces around it and the leave lasts a single day; both
        // pass.
        var staff = new CreateLeaveRequestRequest(null, null, 4, " Staff ", new DateOnly(2026, 3, 2), new DateOnly(2026, 3, 2), "Fever", "Pending", 1, null, pdf);
        // The parent variant swaps to a student id and drops the evidence, showing evidence is
        // optional.
        var parent = staff with { RequesterType = "Parent", StudentId = 9, StaffId = null, Evidence = null };
        await Reaches(s => s.CreateLeaveRequestAsync(staff, 1, false, default));
        await Reaches(s => s.CreateLeaveRequestAsync(parent, 1, false, default));
        await Refused("Requester type must be Parent, Student, Staff, or Teacher.", s => s.CreateLeaveRequestAsync(staff with { RequesterType = "Guardian" }, 1, false, default));
        await Refused("From date cannot be after To date.", s => s.CreateLeaveRequestAsync(staff with { FromDate = new DateOnly(2026, 3, 3) }, 1, false, default));
        await Refused("A leave reason is required.", s => s.CreateLeaveRequestAsync(staff with { Reason = " " }, 1, false, default));
        // One byte over the limit and an empty file both get the same size message.
        await Refused("Evidence must contain a file no larger than 5 MB.", s => s.CreateLeaveRequestAsync(staff with { Evidence = pdf with { Content = new byte[5_242_881] } }, 1, false, default));
        await Refused("Evidence must contain a file no larger than 5 MB.", s => s.CreateLeaveRequestAsync(staff with { Evidence = pdf with { Content = [] } }, 1, false, default));
        await Refused("Evidence must be a PDF, JPEG, or PNG file.", s => s.CreateLeaveRequestAsync(staff with { Evidence = pdf with { ContentType = "image/gif" } }, 1, false, default));
        // Each requester kind needs exactly one of the two ids: a staff request with a student, or
        // a parent request with a staff member or no student, is refused.
        await Refused("Staff and Teacher requests require one staff member and no student.", s => s.CreateLeaveRequestAsync(staff with { StudentId = 9 }, 1, false, default));
        await Refused("Parent and Student requests require one student and no staff member.", s => s.CreateLeaveRequestAsync(parent with { StaffId = 4 }, 1, false, default));
        await Refused("Parent and Student requests require one student and no staff member.", s => s.CreateLeaveRequestAsync(parent with { StudentId = null }, 1, false, default));
    }

    [Fact]
    public async Task LeaveDecisions_ApproveNeedsOnlyAVersion_RejectAndReturnNeedComments()
    {
        // " approve " with spaces and no comments passes, so leave decisions are trimmed. The
        // access flags are positional, with only the second set.
        var approve = new DecideLeaveRequestRequest(" approve ", null, Version);
        var access = new LeaveReviewAccess(false, true, false, false, false);
        await Reaches(s => s.DecideLeaveRequestAsync(5, approve, 1, access, default));
        await Reaches(s => s.DecideLeaveRequestAsync(5, new DecideLeaveRequestRequest("Return", "Wrong dates", Version), 1, access, default));
        await Refused("A valid leave request and reviewer are required.", s => s.DecideLeaveRequestAsync(0, approve, 1, access, default));
        await Refused("Decision must be Approve, Reject, or Return.", s => s.DecideLeaveRequestAsync(5, approve with { Decision = "Hold" }, 1, access, default));
        // Reject without comments fails, while Return with comments passes above.
        await Refused("Comments are required when rejecting or returning a request.", s => s.DecideLeaveRequestAsync(5, approve with { Decision = "Reject" }, 1, access, default));
        await Refused("The leave request version is missing or invalid.", s => s.DecideLeaveRequestAsync(5, approve with { RowVersion = new byte[7] }, 1, access, default));
    }

    [Fact]
    public async Task ProxyAnswers_AcceptNeedsNoComment_DeclineDoesAndAVersionIsRequired()
    {
        // Accepting needs no comment; a null row version gets the combined message.
        var accept = new RespondLeaveProxyRequest(true, null, Version);
        await Reaches(s => s.RespondLeaveProxyAsync(5, accept, 1, default));
        await Refused("A valid request, user, and row version are required.", s => s.RespondLeaveProxyAsync(5, accept with { RowVersion = null }, 1, default));
        await Refused("Comments are required when declining proxy coverage.", s => s.RespondLeaveProxyAsync(5, accept with { Accept = false }, 1, default));
    }

    [Fact]
    public async Task LeaveSetup_TypesAndEntitlementsPassWithinTheirRules()
    {
        var type = new SaveLeaveTypeRequest("sick", "Sick", false, true, false, null, true, true, 0, null, false, false, true);
        var entitlement = new SaveStaffLeaveEntitlementRequest(4, 1, 2100, 0);
        await Reaches(s => s.SaveLeaveTypeAsync(null, type, default));
        await Reaches(s => s.SaveStaffLeaveEntitlementAsync(entitlement, 1, default));
        await Refused("Leave type code and name are required.", s => s.SaveLeaveTypeAsync(null, type with { LeaveTypeName = " " }, default));
        // Turning off staff leaves this type applying to nobody, which shows students are not
        // enabled on the passing type.
        await Refused("A leave type must apply to students, staff, or both.", s => s.SaveLeaveTypeAsync(null, type with { AppliesToStaff = false }, default));
        // A balance-tracked type with no annual entitlement is refused, so the passing type must
        // carry one.
        await Refused("Balance-tracked leave types require a non-negative annual entitlement.", s => s.SaveLeaveTypeAsync(null, type with { AnnualEntitlementDays = null }, default));
        await Refused("Entitlement year must be between 2000 and 2100.", s => s.SaveStaffLeaveEntitlementAsync(entitlement with { EntitlementYear = 2101 }, 1, default));
        await Refused("Entitled days cannot be negative.", s => s.SaveStaffLeaveEntitlementAsync(entitlement with { EntitledDays = -1 }, 1, default));
    }

    [Fact]
    public async Task Notices_ScopeOrGroupWithinAWindowPass_MixedOrIncompleteTargetsAreRefused()
    {
        var when = new DateTime(2026, 3, 1);
        // Publish start and end are the same instant, a zero-length window, and pass.
        var notice = new CreateNoticeboardPostRequest(1, 2, 3, null, "Trip", "Bring lunch", when, when, false, true, null);
        await Reaches(s => s.CreateNoticeboardPostAsync(notice, 1, default));
        await Refused("Notice title and message are required.", s => s.CreateNoticeboardPostAsync(notice with { Body = "" }, 1, default));
        await Refused("Publish end cannot be before publish start.", s => s.CreateNoticeboardPostAsync(notice with { PublishEnd = when.AddMinutes(-1) }, 1, default));
        // Campus 1 is still set after grade and section are cleared, and that alone counts as an
        // academic scope beside the group.
        await Refused("Choose either a recipient group or an academic scope, not both.", s => s.CreateNoticeboardPostAsync(notice with { RecipientGroupId = 7, GradeLevelId = null, SectionId = null }, 1, default));
        await Refused("Section notices require a campus and grade.", s => s.CreateNoticeboardPostAsync(notice with { GradeLevelId = null }, 1, default));
    }

    [Fact]
    public async Task BroadcastDecisions_RejectNeedsComments_AndTheDecisionIsNotTrimmed()
    {
        // Lower-case "approve" passes but "Approve " with a trailing space is refused: unlike
        // leave decisions, broadcast decisions are matched case-insensitively but not trimmed.
        await Reaches(s => s.DecideBroadcastAsync(5, new BroadcastDecisionRequest("approve", null, Version), 1, default));
        await Reaches(s => s.DecideBroadcastAttachmentAsync(5, 6, new AttachmentDecisionRequest("Reject", "Wrong term"), 1, default));
        await Refused("Decision must be Approve or Reject.", s => s.DecideBroadcastAsync(5, new BroadcastDecisionRequest("Approve ", null, Version), 1, default));
        await Refused("Rework comments are required when rejecting a broadcast.", s => s.DecideBroadcastAsync(5, new BroadcastDecisionRequest("Reject", " ", Version), 1, default));
        // Lower-case "reject" reaches the comment check, so attachment decisions ignore case too.
        await Refused("Rework comments are required when rejecting an attachment.", s => s.DecideBroadcastAttachmentAsync(5, 6, new AttachmentDecisionRequest("reject", null), 1, default));
    }

    [Fact]
    public async Task ProviderSettings_DisabledChannelMayBeBlank_EnabledOneNeedsEveryField()
    {
        // A disabled channel may leave every field blank.
        var blank = new SaveBroadcastProviderConfigurationRequest(false, "", "", "", "");
        var sms = new SaveBroadcastProviderConfigurationRequest(true, "Gateway", "https://sms.example", "SCHOOL", "SMS_KEY");
        await Reaches(s => s.SaveBroadcastProviderConfigurationAsync("SMS", blank, default));
        await Reaches(s => s.SaveBroadcastProviderConfigurationAsync("SMS", sms, default));
        // The channel name is case-sensitive: "sms" is refused where "SMS" passes.
        await Refused("Channel must be Email, WhatsApp, or SMS.", s => s.SaveBroadcastProviderConfigurationAsync("sms", sms, default));
        // A whitespace-only credential reference counts as missing.
        await Refused("Provider, endpoint, sender identity, and credential environment-variable reference are required when a channel is enabled.",
            s => s.SaveBroadcastProviderConfigurationAsync("SMS", sms with { CredentialReference = " " }, default));
    }

    [Fact]
    public async Task RecipientGroups_NeedNamedPurposefulValidMembers_ContactsNeedPhoneOrEmail()
    {
        // Member type "Teacher" passes while "teacher" is refused, so member types are
        // case-sensitive.
        var group = new SaveRecipientGroupRequest("Band", "Trips", null, null, null, true, [new RecipientGroupMemberRequest("Teacher", 3)]);
        await Reaches(s => s.SaveRecipientGroupAsync(null, group, 1, default));
        // A contact with only an email passes; a blank phone with no email is refused.
        await Reaches(s => s.AddRecipientGroupContactAsync(2, new AddRecipientGroupContactRequest("Driver", null, "d@example.org"), default));
        await Refused("Group name and purpose are required.", s => s.SaveRecipientGroupAsync(null, group with { Purpose = "" }, 1, default));
        await Refused("Select at least one student, parent, teacher, or staff member.", s => s.SaveRecipientGroupAsync(null, group with { Members = [] }, 1, default));
        await Refused("Every group member must have a valid type and ID.", s => s.SaveRecipientGroupAsync(null, group with { Members = [new("teacher", 3)] }, 1, default));
        await Refused("Every group member must have a valid type and ID.", s => s.SaveRecipientGroupAsync(null, group with { Members = [new("Student", 0)] }, 1, default));
        await Refused("Contact name and at least one phone number or email address are required.",
            s => s.AddRecipientGroupContactAsync(2, new AddRecipientGroupContactRequest("Driver", " ", null), default));
    }

    [Fact]
    public async Task Homework_AllowedFileUpTo10MbPasses_MissingPlacementOrBadFilesAreRefused()
    {
        // Exactly 10 MB (10,485,760 bytes) with an upper-case .PDF extension passes, so extensions
        // are matched regardless of case.
        var file = new HomeworkAssignmentFileRequest("sheet.PDF", "application/pdf", new byte[10_485_760]);
        var homework = new SaveHomeworkAssignmentRequest(1, 2, 3, null, null, null, "Fractions", null, null, true, file);
        await Reaches(s => s.SaveHomeworkAssignmentAsync(null, homework, 1, false, default));
        await Refused("Academic year, campus, and grade are required.", s => s.SaveHomeworkAssignmentAsync(null, homework with { CampusId = 0 }, 1, false, default));
        await Refused("Assignment title is required.", s => s.SaveHomeworkAssignmentAsync(null, homework with { Title = " " }, 1, false, default));
        await Refused("The assignment document must be no larger than 10 MB.", s => s.SaveHomeworkAssignmentAsync(null, homework with { File = file with { Content = new byte[10_485_761] } }, 1, false, default));
        await Refused("The assignment document name and content type are required.", s => s.SaveHomeworkAssignmentAsync(null, homework with { File = file with { ContentType = "" } }, 1, false, default));
        // The .exe name is refused even though the content type still says PDF, so the file name
        // itself is checked.
        await Refused("Upload a PDF, Office document, image, ZIP, text, or CSV file.", s => s.SaveHomeworkAssignmentAsync(null, homework with { File = file with { FileName = "run.exe" } }, 1, false, default));
    }
}
