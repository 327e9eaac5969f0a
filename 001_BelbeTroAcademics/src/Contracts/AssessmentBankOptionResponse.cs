namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Pairs option content with its pick counts, SelectedCount and SelectionRate.
/// </summary>
public sealed record AssessmentBankOptionResponse(
    long BankOptionId,
    string ContentHtml,
    bool IsCorrect,
    int SortOrder,
    int SelectedCount,
    decimal SelectionRate);
