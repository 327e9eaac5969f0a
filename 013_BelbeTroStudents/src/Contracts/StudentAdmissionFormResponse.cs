/*
 * Holds one student's admission form as an immutable record: identity, contact, placement, fee
 * discount, parent details and an optional photo with its content type.
 */
namespace BelbeTro.Students.Contracts;

/// <summary>
/// Record equality compares PhotoContent by array reference, so equal photo bytes held in separate
/// arrays make two responses unequal.
/// </summary>
public sealed record StudentAdmissionFormResponse(
    long StudentId,
    string StudentCode,
    string AdmissionNumber,
    DateTime AdmissionDate,
    string StudentName,
    DateTime? DateOfBirth,
    string Gender,
    string? NationalId,
    string? PrimaryPhone,
    string? Email,
    string? Address,
    string? Religion,
    string? BloodGroup,
    string CampusName,
    string GradeName,
    string SectionName,
    string AcademicYear,
    string RollNumber,
    decimal? FeeDiscountPercent,
    bool IsOrphan,
    string? FatherName,
    string? FatherPhone,
    string? FatherNationalId,
    string? FatherOccupation,
    string? MotherName,
    string? MotherPhone,
    string? MotherNationalId,
    string? MotherOccupation,
    string? PhotoContentType,
    byte[]? PhotoContent);
