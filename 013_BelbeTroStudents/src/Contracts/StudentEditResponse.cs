/*
 * Carries one student's full record for editing: identity, enrollment placement (academic year,
 * campus, grade, optional section) as ids paired with display names, personal and background
 * details, optional father and mother details, and an optional photo held as raw bytes with its
 * file name and content type.
 */
namespace BelbeTro.Students.Contracts;

/// <summary>
/// As a positional record it compares by value, but PhotoContent is compared by array reference, so
/// two responses holding equal photo bytes in separate arrays are not equal.
/// </summary>
public sealed record StudentEditResponse(
    long StudentId,
    string StudentCode,
    string AdmissionNumber,
    DateTime AdmissionDate,
    string FirstName,
    string LastName,
    string? Email,
    string? PrimaryPhone,
    long AcademicYearId,
    string AcademicYearName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    string? RollNumber,
    DateTime? DateOfBirth,
    string? Gender,
    string? NationalId,
    string? Religion,
    string? BloodGroup,
    string? Address,
    bool IsOrphan,
    string? Caste,
    string? OtherSpecialCategory,
    string? IdentificationMark,
    string? PreviousSchool,
    string? PreviousBoardRollNumber,
    string? HealthNotes,
    int? TotalSiblings,
    decimal? FeeDiscountPercent,
    StudentParentDetailsRequest? Father,
    StudentParentDetailsRequest? Mother,
    string? PhotoFileName,
    string? PhotoContentType,
    byte[]? PhotoContent);
