namespace BelbeTro.Students.Contracts;

/// <summary>
/// Response from creating a new student together with an enrollment.
/// </summary>
public sealed record StudentOnboardingResponse(
    long StudentId,
    long EnrollmentId,
    long? ParentStudentId,
    string StudentCode);
