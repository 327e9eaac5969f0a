namespace BelbeTro.Web.Client;

/// <summary>
/// Required values come first and every later parameter has a default, so new optional fields
/// belong at the end to keep positional calls compiling. RelationshipType and IsPrimaryGuardian are
/// required even when ParentId is null.
/// </summary>
public sealed record StudentOnboardingRequest(
    string StudentCode,
    string AdmissionNumber,
    string FirstName,
    string LastName,
    string Email,
    string PrimaryPhone,
    DateOnly AdmissionDate,
    long CampusId,
    long GradeLevelId,
    long? SectionId,
    string RollNumber,
    long AcademicYearId,
    long? ParentId,
    string RelationshipType,
    bool IsPrimaryGuardian,
    DateOnly? DateOfBirth = null,
    string? Gender = null,
    string? NationalId = null,
    string? Religion = null,
    string? BloodGroup = null,
    string? Address = null,
    bool IsOrphan = false,
    string? Caste = null,
    string? OtherSpecialCategory = null,
    string? IdentificationMark = null,
    string? PreviousSchool = null,
    string? PreviousBoardRollNumber = null,
    string? HealthNotes = null,
    int? TotalSiblings = null,
    decimal? FeeDiscountPercent = null,
    StudentParentDetailsRequest? Father = null,
    StudentParentDetailsRequest? Mother = null,
    IReadOnlyCollection<StudentDocumentUploadRequest>? Documents = null);
