namespace BelbeTro.Web.Client;

/// <summary>
/// SectionId may be null; AdmissionNumber defaults to null, so construction can omit it.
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
