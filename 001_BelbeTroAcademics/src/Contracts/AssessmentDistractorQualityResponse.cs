/*
 * Immutable record reporting one answer option's correctness, selection count and rate, and an
 * effectiveness flag.
 */
namespace BelbeTro.Academics.Contracts
{
    public sealed record AssessmentDistractorQualityResponse(
        long OptionId,
        string ContentHtml,
        bool IsCorrect,
        int SelectedCount,
        decimal SelectionRate,
        bool IsEffective
    );
}
