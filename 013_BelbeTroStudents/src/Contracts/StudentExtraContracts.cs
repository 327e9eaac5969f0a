/*
 * Immutable positional records carrying flattened rows for student inquiries, promotions and
 * transfers, each pairing ids with display names.
 */
namespace BelbeTro.Students.Contracts;

/// <summary>
/// Each desired campus, grade and section is optional, given as a nullable id beside a nullable
/// name.
/// </summary>
public sealed record StudentInquiryRowResponse(
    long InquiryId,
    DateOnly InquiryDate,
    string ParentName,
    string ParentPhone,
    string? ParentEmail,
    string StudentName,
    long? DesiredCampusId,
    string? CampusName,
    long? DesiredGradeLevelId,
    string? GradeName,
    long? DesiredSectionId,
    string? SectionName,
    string? Message,
    string Status);

public sealed record StudentPromotionRowResponse(
    long PromotionId,
    long StudentId,
    string StudentCode,
    string StudentName,
    string? ToAcademicYear,
    string? ToCampus,
    string? ToGrade,
    string? ToSection,
    DateOnly PromotedOn,
    string? Remarks);

/// <summary>
/// Both campus names are required, while destination grade and section may be null.
/// </summary>
public sealed record StudentTransferRowResponse(
    long TransferId,
    long StudentId,
    string StudentCode,
    string StudentName,
    string FromCampus,
    string ToCampus,
    string? ToGrade,
    string? ToSection,
    DateOnly TransferDate,
    string? Reason);
