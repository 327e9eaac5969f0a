/*
 * Academic term with an optional identifier and a name defaulting to empty.
 */
namespace BelbeTro.Academics.Domain;

public sealed class AcademicTerm
{
    public long? AcademicTermId { get; init; }

    public string TermName { get; init; } = string.Empty;
}
