/*
 * Immutable response record for one student's onboarding row, carrying ids beside their display
 * names.
 */
namespace BelbeTro.Students.Contracts;

/// <summary>
/// AdmissionNumber defaults to null when omitted, and SectionId is nullable.
/// </summary>
public sealed record StudentOnboardingRowResponse(
    long StudentId,
    string StudentCode,
    string StudentName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string SectionName,
    string RollNumber,
    DateOnly AdmissionDate,
    bool IsActive,
    string? AdmissionNumber = null);
