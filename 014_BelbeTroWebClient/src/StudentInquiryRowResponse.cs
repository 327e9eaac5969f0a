namespace BelbeTro.Web.Client;

/// <summary>
/// Only parent name, phone and status are non-nullable strings; desired placement may be null.
/// </summary>
public sealed record StudentInquiryRowResponse(
    long InquiryId,
    DateOnly InquiryDate,
    string ParentName,
    string ParentPhone,
    string? ParentEmail,
    string? StudentName,
    long? DesiredCampusId,
    string? CampusName,
    long? DesiredGradeLevelId,
    string? GradeName,
    long? DesiredSectionId,
    string? SectionName,
    string? Message,
    string Status);
