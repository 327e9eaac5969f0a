/*
 * Immutable request and response records for a messaging feature: creating public message threads
 * and replies, acknowledging a created entity by id and name, and listing per-subject parent
 * engagement with any thread messages.
 */
using System;
using System.Collections.Generic;

namespace BelbeTro.Communication.Contracts;

public sealed record CommunicationEntityCreatedResponse(
    long Id,
    string EntityName);

public sealed record CreatePublicMessageThreadRequest(
    string SenderName,
    string SenderEmail,
    string SenderPhone,
    string Subject,
    string MessageBody,
    string Status);

/// <summary>
/// Both replier ids are nullable, and nothing here requires either one to be set.
/// </summary>
public sealed record CreatePublicMessageReplyRequest(
    long ThreadId,
    long? RepliedByStaffId,
    long? RepliedByPersonId,
    string ReplyBody);

/// <summary>
/// ThreadId is nullable, so a subject may have no thread while Messages is still present.
/// </summary>
public sealed record ParentEngagementSubjectResponse(
    long SubjectId,
    string SubjectName,
    long TeacherStaffId,
    string TeacherName,
    int? SubjectPosition,
    decimal? Percentage,
    long? ThreadId,
    IReadOnlyCollection<ParentEngagementMessageResponse> Messages);

public sealed record ParentEngagementMessageResponse(
    long MessageId,
    long SenderUserId,
    string SenderName,
    string SenderRole,
    string MessageBody,
    DateTime SentAt);
