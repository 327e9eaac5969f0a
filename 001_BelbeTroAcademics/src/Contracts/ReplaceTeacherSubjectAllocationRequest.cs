/*
 * Request carrying campus, section and staff ids plus a read-only collection of subject ids.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record ReplaceTeacherSubjectAllocationRequest(
    long CampusId,
    long SectionId,
    long StaffId,
    IReadOnlyCollection<long> SubjectIds);
