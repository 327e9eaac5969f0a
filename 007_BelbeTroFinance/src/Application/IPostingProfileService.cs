/*
 * Declares two interfaces, IPostingProfileRepository and IPostingProfileService, whose members
 * have identical signatures for reading and saving posting profiles.
 */
using BelbeTro.Finance.Contracts;

namespace BelbeTro.Finance.Application;

public interface IPostingProfileRepository
{
    Task<IReadOnlyCollection<PostingProfileResponse>> GetAsync(
        long userId,
        CancellationToken cancellationToken);

    /// <summary>
    /// postingProfileId is nullable, and canManageGlobal arrives as a caller-supplied flag beside
    /// userId. The service's SaveAsync takes the same arguments.
    /// </summary>
    Task<PostingProfileResponse> SaveAsync(
        long? postingProfileId,
        SavePostingProfileRequest request,
        long userId,
        bool canManageGlobal,
        CancellationToken cancellationToken);
}

public interface IPostingProfileService
{
    Task<IReadOnlyCollection<PostingProfileResponse>> GetAsync(
        long userId,
        CancellationToken cancellationToken);

    Task<PostingProfileResponse> SaveAsync(
        long? postingProfileId,
        SavePostingProfileRequest request,
        long userId,
        bool canManageGlobal,
        CancellationToken cancellationToken);
}
