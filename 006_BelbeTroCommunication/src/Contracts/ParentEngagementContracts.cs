/*
 * Records for parent engagement: a dashboard lists students, each with campus, grade, section and
 * subjects. Two request records each target one student, subject and teacher.
 */
namespace BelbeTro.Communication.Contracts;

public sealed record ParentEngagementStudentResponse(
    long StudentId,
    string StudentCode,
    string StudentName,
    string CampusName,
    string GradeName,
    string SectionName,
    IReadOnlyCollection<ParentEngagementSubjectResponse> Subjects);

public sealed record ParentEngagementDashboardResponse(
    IReadOnlyCollection<ParentEngagementStudentResponse> Students);

/// <summary>
/// Callers that omit Channel get "WhatsApp".
/// </summary>
public sealed record SendParentEngagementMessageRequest(
    long StudentId,
    long SubjectId,
    long TeacherStaffId,
    string MessageBody,
    string Channel = "WhatsApp");

/// <summary>
/// Holds no message body, unlike the send request.
/// </summary>
public sealed record QueueParentTeacherWhatsAppRequest(
    long StudentId,
    long SubjectId,
    long TeacherStaffId);
