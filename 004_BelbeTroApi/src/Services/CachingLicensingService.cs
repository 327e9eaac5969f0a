/*
 * Puts a distributed-cache layer over the two licensing reads the licence middleware makes,
 * licence state and per-component active flags; every other member forwards to the wrapped
 * service. Cache keys embed a version string stored under its own key. Writes that change
 * packages, licences, enforcement or activation call the inner service first and then advance that
 * version, so later reads build new keys and miss. Stale entries are never deleted, only left to
 * expire by their TTL.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using BelbeTro.Licensing.Application;
using BelbeTro.Licensing.Contracts;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Options;

namespace BelbeTro.Api.Services;

/// <summary>
/// Configuration for the optional read-cache over licensing state. Writes made through
/// the caching service bump a version counter baked into the cache key, so they are
/// observed on the next read regardless of TTL; the TTL bounds how long a change made
/// elsewhere takes to be observed.
/// </summary>
public sealed class LicenseCacheOptions
{
    public const string SectionName = "LicenseCache";

    /// <summary>False turns off caching of licensing reads.</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Maximum age of a cached entry in seconds. Defaults to 45 s; values below 5 s are
    /// raised to 5 s.
    /// </summary>
    public int AbsoluteExpirationSeconds { get; set; } = 45;
}

/// <summary>
/// Decorator over <see cref="LicensingService"/> that memoizes licensing state behind a
/// version counter. Reads hit the distributed cache in the common path and the
/// database only on a miss; license-affecting writes go straight to the database and
/// then bump the version key, which makes every existing cache entry unreachable.
/// Per-component active checks are memoized under the version too.
/// </summary>
public sealed class CachingLicensingService : ILicensingService
{
    /// <summary>
    /// Typed as the concrete LicensingService rather than the interface, so the container must be
    /// able to build that class itself for this decorator to resolve.
    /// </summary>
    private readonly LicensingService _inner;
    private readonly IDistributedCache _cache;
    private readonly LicenseCacheOptions _options;
    /// <summary>
    /// Holds the current version string; the v1 in the key name is unrelated to the counter value.
    /// </summary>
    private const string VersionKey = "lic:cache-ver:v1";
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive matching; the same options are used
    /// to write and read entries.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public CachingLicensingService(LicensingService inner, IDistributedCache cache, IOptions<LicenseCacheOptions> options)
    {
        _inner = inner;
        _cache = cache;
        _options = options.Value;
    }

    // --- pass-through calls and invalidating writes ---------------------------------

    public Task<PackageCatalogResponse> GetPackageCatalogAsync(CancellationToken cancellationToken)
        => _inner.GetPackageCatalogAsync(cancellationToken);
    public Task<SalePackageDetailResponse> GetPackageAsync(long salePackageId, CancellationToken cancellationToken)
        => _inner.GetPackageAsync(salePackageId, cancellationToken);
    public Task<PackageValidationResponse> ValidatePackageAsync(IReadOnlyCollection<string> componentKeys, CancellationToken cancellationToken)
        => _inner.ValidatePackageAsync(componentKeys, cancellationToken);
    public async Task<long> SavePackageAsync(SaveSalePackageRequest request, CancellationToken cancellationToken)
    {
        // The version bumps only after the inner write returns. Bumping first would let a read in
        // between cache the old state under the new version until TTL. If the write throws, no
        // bump happens.
        long id = await _inner.SavePackageAsync(request, cancellationToken).ConfigureAwait(false);
        await InvalidateAsync(cancellationToken).ConfigureAwait(false);
        return id;
    }
    public async Task DeletePackageAsync(long salePackageId, CancellationToken cancellationToken)
    {
        await _inner.DeletePackageAsync(salePackageId, cancellationToken).ConfigureAwait(false);
        await InvalidateAsync(cancellationToken).ConfigureAwait(false);
    }
    public Task<CustomerDirectoryResponse> GetCustomerDirectoryAsync(CancellationToken cancellationToken)
        => _inner.GetCustomerDirectoryAsync(cancellationToken);
    /// <summary>
    /// These customer calls, and the assignment calls below, pass straight through without a
    /// version bump, so cached state and active flags show their effects only after entries expire
    /// or another write bumps the version.
    /// </summary>
    public Task<long> SaveCustomerAsync(SaveSaleCustomerRequest request, CancellationToken cancellationToken)
        => _inner.SaveCustomerAsync(request, cancellationToken);
    public Task DeleteCustomerAsync(long customerId, CancellationToken cancellationToken)
        => _inner.DeleteCustomerAsync(customerId, cancellationToken);
    public Task<AssignmentWorkspaceResponse> GetAssignmentWorkspaceAsync(CancellationToken cancellationToken)
        => _inner.GetAssignmentWorkspaceAsync(cancellationToken);
    public Task<PackageAssignmentResponse> AssignPackageAsync(AssignPackageRequest request, CancellationToken cancellationToken)
        => _inner.AssignPackageAsync(request, cancellationToken);
    public Task MarkAssignmentRootUserProvisionedAsync(long assignmentId, string rootUsername, CancellationToken cancellationToken)
        => _inner.MarkAssignmentRootUserProvisionedAsync(assignmentId, rootUsername, cancellationToken);
    public Task DeleteAssignmentAsync(long assignmentId, CancellationToken cancellationToken)
        => _inner.DeleteAssignmentAsync(assignmentId, cancellationToken);
    public Task<LicenseIssuanceWorkspaceResponse> GetLicenseIssuanceWorkspaceAsync(CancellationToken cancellationToken)
        => _inner.GetLicenseIssuanceWorkspaceAsync(cancellationToken);
    public async Task<IssuedLicenseResponse> IssueLicenseAsync(IssueLicenseRequest request, CancellationToken cancellationToken)
    {
        IssuedLicenseResponse result = await _inner.IssueLicenseAsync(request, cancellationToken).ConfigureAwait(false);
        await InvalidateAsync(cancellationToken).ConfigureAwait(false);
        return result;
    }
    public async Task<IssuedLicenseResponse> IssueLicenseForFulfillmentAsync(long assignmentId, CancellationToken cancellationToken)
    {
        IssuedLicenseResponse result = await _inner.IssueLicenseForFulfillmentAsync(assignmentId, cancellationToken).ConfigureAwait(false);
        await InvalidateAsync(cancellationToken).ConfigureAwait(false);
        return result;
    }
    public async Task<IssuedLicenseResponse> IssueLicenseForFulfillmentAsync(long assignmentId, DateTime? validUntil, CancellationToken cancellationToken)
    {
        IssuedLicenseResponse result = await _inner.IssueLicenseForFulfillmentAsync(assignmentId, validUntil, cancellationToken).ConfigureAwait(false);
        await InvalidateAsync(cancellationToken).ConfigureAwait(false);
        return result;
    }
    public Task<InstallationBootstrapResponse> BootstrapInstallationAsync(InstallationBootstrapRequest request, CancellationToken cancellationToken)
        => _inner.BootstrapInstallationAsync(request, cancellationToken);
    public async Task<LicenseActivationResponse> ActivateComponentAsync(ActivateComponentRequest request, CancellationToken cancellationToken)
    {
        LicenseActivationResponse result = await _inner.ActivateComponentAsync(request, cancellationToken).ConfigureAwait(false);
        await InvalidateAsync(cancellationToken).ConfigureAwait(false);
        return result;
    }

    // --- cached reads --------------------------------------------------------------

    public async Task<LicenseStateResponse> GetLicenseStateAsync(CancellationToken cancellationToken)
    {
        // With caching disabled, the inner service answers every call and nothing is written to
        // the cache.
        if (!_options.Enabled)
        {
            return await _inner.GetLicenseStateAsync(cancellationToken).ConfigureAwait(false);
        }
        // Each cached read costs two cache round trips, one for the version and one for the entry.
        // With no version stored the key is lic:state:v1:0; after one write it becomes
        // lic:state:v1:1 and the old entry is no longer looked up.
        string stateKey = await StateKeyAsync(cancellationToken).ConfigureAwait(false);
        string? cached = await _cache.GetStringAsync(stateKey, cancellationToken).ConfigureAwait(false);
        // A blank entry, or JSON that deserializes to null, counts as a miss and is rebuilt from
        // the inner service.
        if (!string.IsNullOrWhiteSpace(cached))
        {
            LicenseStateResponse? parsed = JsonSerializer.Deserialize<LicenseStateResponse>(cached, JsonOptions);
            if (parsed is not null)
            {
                return parsed;
            }
        }
        LicenseStateResponse state = await _inner.GetLicenseStateAsync(cancellationToken).ConfigureAwait(false);
        // The entry is stored under the key computed before the inner call, so if a write bumped
        // the version meanwhile, this entry sits under the old version and is never read.
        await _cache.SetStringAsync(stateKey, JsonSerializer.Serialize(state, JsonOptions), CacheEntryOptions(), cancellationToken).ConfigureAwait(false);
        return state;
    }

    public async Task SetEnforcementAsync(bool enabled, CancellationToken cancellationToken)
    {
        await _inner.SetEnforcementAsync(enabled, cancellationToken).ConfigureAwait(false);
        await InvalidateAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Not cached: the path-to-component lookup goes to the inner service each time.
    /// </summary>
    public Task<string?> ResolveApiComponentAsync(string requestPath, CancellationToken cancellationToken)
        => _inner.ResolveApiComponentAsync(requestPath, cancellationToken);

    public async Task<bool> IsComponentActiveAsync(string componentKey, CancellationToken cancellationToken)
    {
        if (!_options.Enabled)
        {
            return await _inner.IsComponentActiveAsync(componentKey, cancellationToken).ConfigureAwait(false);
        }
        string key = await ActiveKeyAsync(componentKey, cancellationToken).ConfigureAwait(false);
        string? cached = await _cache.GetStringAsync(key, cancellationToken).ConfigureAwait(false);
        // Only the exact strings 1 and 0 count as hits; anything else, including a missing entry,
        // falls through to the inner check.
        if (cached is "1" or "0")
        {
            return cached == "1";
        }
        bool active = await _inner.IsComponentActiveAsync(componentKey, cancellationToken).ConfigureAwait(false);
        await _cache.SetStringAsync(key, active ? "1" : "0", CacheEntryOptions(), cancellationToken).ConfigureAwait(false);
        return active;
    }

    public Task<LicensedBranding> GetLicensedBrandingAsync(CancellationToken cancellationToken)
        => _inner.GetLicensedBrandingAsync(cancellationToken);

    private DistributedCacheEntryOptions CacheEntryOptions()
        => new() { AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(Math.Max(5, _options.AbsoluteExpirationSeconds)) };

    private async Task<string> CurrentVersionAsync(CancellationToken cancellationToken)
    {
        string? version = await _cache.GetStringAsync(VersionKey, cancellationToken).ConfigureAwait(false);
        // A missing or blank version reads as 0, which is also what a fresh cache or a lapsed
        // version key yields.
        return string.IsNullOrWhiteSpace(version) ? "0" : version!;
    }

    private async Task<string> StateKeyAsync(CancellationToken cancellationToken)
    {
        string version = await CurrentVersionAsync(cancellationToken).ConfigureAwait(false);
        return $"lic:state:v1:{version}";
    }

    private async Task<string> ActiveKeyAsync(string componentKey, CancellationToken cancellationToken)
    {
        string version = await CurrentVersionAsync(cancellationToken).ConfigureAwait(false);
        // Trimming and upper-casing lets " exams " and "EXAMS" share one entry, though the inner
        // check still receives the key as passed.
        return $"lic:active:v1:{version}:{componentKey.Trim().ToUpperInvariant()}";
    }

    private async Task InvalidateAsync(CancellationToken cancellationToken)
    {
        string current = await CurrentVersionAsync(cancellationToken).ConfigureAwait(false);
        // Numeric versions step by one, e.g. 7 becomes 8, and a non-numeric value is replaced by
        // the current Unix time in milliseconds. Two concurrent bumps from 7 may both write 8,
        // which still differs from 7, so entries under 7 are skipped.
        string next = long.TryParse(current, out long value) ? (value + 1).ToString() : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
        // The version key lives 30 days; once it lapses, the version reads as 0 again.
        await _cache.SetStringAsync(VersionKey, next, new DistributedCacheEntryOptions { AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(30) }, cancellationToken).ConfigureAwait(false);
    }
}
