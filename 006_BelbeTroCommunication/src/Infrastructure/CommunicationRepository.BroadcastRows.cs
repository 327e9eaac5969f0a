/*
 * Defines the private record shapes that query rows are mapped onto, and builds a broadcast
 * response from an already loaded header row. The recipients are fetched separately by the
 * header's broadcast id and attached to the response. The header's fields are copied across
 * unchanged, and the recipient list is added last.
 */
using System.Security.Cryptography;
using Dapper;
using BelbeTro.Communication.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;
using Microsoft.Data.SqlClient;

namespace BelbeTro.Communication.Infrastructure;

public sealed partial class CommunicationRepository
    : DapperRepository, ICommunicationRepository
{
    /// <summary>
    /// One row per student and subject, carrying the teacher. SubjectPosition, Percentage and
    /// ThreadId are nullable, so a row maps even when those columns come back NULL.
    /// </summary>
    private sealed record ParentEngagementSubjectRow(
        long StudentId,
        string StudentCode,
        string StudentName,
        string CampusName,
        string GradeName,
        string SectionName,
        long SubjectId,
        string SubjectName,
        long TeacherStaffId,
        string TeacherName,
        int? SubjectPosition,
        decimal? Percentage,
        long? ThreadId);

    private sealed record ParentEngagementMessageRow(
        long MessageId,
        long SenderUserId,
        string SenderName,
        string SenderRole,
        string MessageBody,
        DateTime SentAt,
        long ThreadId);

    /// <summary>
    /// Holds every field of a broadcast except its recipients. RowVersion and the other values are
    /// passed to the response as they are.
    /// </summary>
    private sealed record BroadcastHeader(
        long BroadcastId,
        string BroadcastType,
        string Subject,
        string MessageBody,
        string Channels,
        string DeliveryMode,
        DateTime? ScheduledAt,
        long? SourceRecordId,
        long? RecipientGroupId,
        string? RecipientGroupName,
        string Status,
        string? ReworkComments,
        DateTime CreatedAt,
        DateTime UpdatedAt,
        DateTime? SubmittedAt,
        string CreatedBy,
        string? ReviewedBy,
        DateTime? ReviewedAt,
        byte[] RowVersion);

    private async Task<BroadcastResponse> LoadBroadcastAsync(
        BroadcastHeader header,
        CancellationToken cancellationToken)
    {
        // Grade is joined with INNER JOIN, so a recipient whose student has no current grade level
        // is left out, while Section is joined with LEFT JOIN, so SectionName can be NULL. For a
        // NULL LastName the name becomes "Ana" + " " + "", and the trim gives "Ana".
        const string query =
            """
            SELECT recipient.BroadcastRecipientID AS BroadcastRecipientId,recipient.StudentID AS StudentId,student.StudentCode,
            LTRIM(RTRIM(CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')))) AS StudentName,grade.GradeName,section.SectionName,
            recipient.DocumentType,recipient.DocumentSourceID AS DocumentSourceId,recipient.DocumentFileName,recipient.AttachmentStatus,recipient.ReviewComments
            FROM communication.BroadcastRecipient recipient INNER JOIN core.Student student ON student.StudentID=recipient.StudentID INNER JOIN core.Person person ON person.PersonID=student.PersonID
            INNER JOIN core.GradeLevel grade ON grade.GradeLevelID=student.CurrentGradeLevelID LEFT JOIN core.Section section ON section.SectionID=student.CurrentSectionID
            WHERE recipient.BroadcastID=@BroadcastId ORDER BY grade.GradeName,section.SectionName,student.StudentCode;
            """;
        // The rows are materialised with ToArray, so the response holds a fixed array ordered by
        // grade, section and student code.
        var recipients = (await this.QueryAsync<BroadcastRecipientResponse>(query,
            new { BroadcastId = header.BroadcastId }, cancellationToken).ConfigureAwait(false)).ToArray();
        // Each header field is copied across in order, with the recipient array appended as the
        // final argument.
        return new BroadcastResponse(
            header.BroadcastId,
            header.BroadcastType,
            header.Subject,
            header.MessageBody,
            header.Channels,
            header.DeliveryMode,
            header.ScheduledAt,
            header.SourceRecordId,
            header.RecipientGroupId,
            header.RecipientGroupName,
            header.Status,
            header.ReworkComments,
            header.CreatedAt,
            header.UpdatedAt,
            header.SubmittedAt,
            header.CreatedBy,
            header.ReviewedBy,
            header.ReviewedAt,
            header.RowVersion,
            recipients);
    }
}
