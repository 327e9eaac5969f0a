/*
 * Immutable positional records carry the inputs for three student actions: an inquiry, a promotion
 * to another academic year and grade, and a campus transfer.
 */
namespace BelbeTro.Students.Contracts;

/// <summary>
/// Only InquiryDate and Status are non-nullable, so every other inquiry detail may be absent.
/// </summary>
public sealed record CreateStudentInquiryRequest(
    DateOnly InquiryDate,
    string? ParentName,
    string? ParentPhone,
    string? ParentEmail,
    string? StudentName,
    long? DesiredCampusId,
    long? DesiredGradeLevelId,
    long? DesiredSectionId,
    string? Message,
    string Status);

public sealed record CreateStudentPromotionRequest(
    long StudentId,
    long? FromEnrollmentId,
    long ToAcademicYearId,
    long ToCampusId,
    long ToGradeLevelId,
    long? ToSectionId,
    DateOnly PromotedOn,
    string? Remarks);

/// <summary>
/// Unlike a promotion, a transfer requires a Reason string, while its source enrollment and target
/// section stay optional.
/// </summary>
public sealed record CreateStudentTransferRequest(
    long StudentId,
    long FromCampusId,
    long ToCampusId,
    long? FromEnrollmentId,
    long ToGradeLevelId,
    long? ToSectionId,
    DateOnly TransferDate,
    string Reason);
