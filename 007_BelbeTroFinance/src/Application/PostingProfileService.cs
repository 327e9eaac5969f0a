/*
 * Validates a posting-profile save before passing it to the repository, and passes reads straight
 * through. A save is rejected for an unsupported key, a non-positive account ID, or a global
 * profile without global rights; the repository repeats the permission checks against the
 * database.
 */
namespace BelbeTro.Finance.Application;

using BelbeTro.Finance.Contracts;

public sealed class PostingProfileService : IPostingProfileService
{
    /// <summary>
    /// Matching ignores case, so feepayment.cash is accepted while the stored key keeps the
    /// caller's casing.
    /// </summary>
    private static readonly HashSet<string> ProfileKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "Expense.Payment.Cash",
        "Expense.Payment.Bank",
        "FeeInvoice.Receivable",
        "FeeInvoice.Revenue",
        "FeeInvoice.Discount",
        "FeePayment.Cash",
        "FeePayment.Bank",
        "FeePayment.Receivable",
        "FeePayment.Advance",
        "FeeBadDebt.Receivable",
        "FeeBadDebt.Expense",
    };

    private IPostingProfileRepository repository;

    public PostingProfileService(IPostingProfileRepository repository) => this.repository = repository;

    public Task<IReadOnlyCollection<PostingProfileResponse>> GetAsync(long userId, CancellationToken cancellationToken) =>
        this.repository.GetAsync(userId, cancellationToken);

    public Task<PostingProfileResponse> SaveAsync(
        long? postingProfileId,
        SavePostingProfileRequest request,
        long userId,
        bool canManageGlobal,
        CancellationToken cancellationToken)
    {
        // A null key is not found and is rejected here, before Trim is reached.
        if (!ProfileKeys.Contains(request.ProfileKey))
        {
            throw new InvalidOperationException("Posting profile key is not supported.");
        }

        if (request.AccountId <= 0)
        {
            throw new InvalidOperationException("Posting account is required.");
        }

        // Global profiles are SuperAdmin only
        if (!request.CampusId.HasValue && !canManageGlobal)
        {
            throw new InvalidOperationException("Only SuperAdmin can change global posting profiles.");
        }

        // The with expression hands on a trimmed copy, leaving the caller's request unchanged.
        return this.repository.SaveAsync(
            postingProfileId,
            request with { ProfileKey = request.ProfileKey.Trim() },
            userId,
            canManageGlobal,
            cancellationToken);
    }
}
