namespace BelbeTro.Web.Client;

/// <summary>
/// Record equality compares PhotoContent by array reference, so responses holding identical photo
/// bytes in separate arrays are unequal. Nullable members such as DateOfBirth may be absent.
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
    string? CampusName,
    string GradeName,
    string SectionName,
    string AcademicYear,
    string? RollNumber,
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
