/*
 * Init-only snapshot of a student's code, name and current placement.
 */
using BelbeTro.SharedKernel;

namespace BelbeTro.Students.Domain;

public sealed class StudentProfile : AggregateRoot
{
    /// <summary>
    /// Only the id may be null; text fields default to empty strings.
    /// </summary>
    public long? StudentId { get; init; }
    public string StudentCode { get; init; } = string.Empty;
    public string FullName { get; init; } = string.Empty;
    public string CurrentCampus { get; init; } = string.Empty;
    public string CurrentGrade { get; init; } = string.Empty;
    public string CurrentSection { get; init; } = string.Empty;
}
