/*
 * Prices, quotes and sells licensed modules, then serves what buyers download afterwards. The
 * catalog comes from the licensing service. Per-module prices come from an optional database
 * table, with a configured default for keys that have no row, and the modules in AlwaysIncluded
 * are always free. A quote expands the requested keys through their dependencies and validates the
 * set. Checkout reuses that quote, saves a sale package and asks the billing service for a
 * subscription session. Fulfillment stores the license JSON and a random download token per order,
 * which status lookups and token downloads read back, while the shared installer and cloud-pack
 * files are found on disk under configured roots.
 */
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Dapper;
using BelbeTro.Licensing.Application;
using BelbeTro.Licensing.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace BelbeTro.Api.Services;

public sealed class MarketplaceService : IMarketplaceService
{
    /// <summary>
    /// Keys that are added to every quote and always priced at zero, whatever the catalog's IsCore
    /// flag or the price table says. Lookups ignore case, and callers normalize keys to upper case
    /// with underscores before they look here.
    /// </summary>
    private static readonly HashSet<string> AlwaysIncluded = new(StringComparer.OrdinalIgnoreCase)
    {
        "CORE",
        "MASTER_DATA"
    };

    private readonly IConfiguration _configuration;
    private readonly ILicensingService _licensing;
    private readonly IStripeBillingService _stripeBilling;
    /// <summary>
    /// Each method that touches the database opens its own connection through this factory and
    /// disposes it before returning, so no connection is shared between calls.
    /// </summary>
    private readonly IBelbeTroDbConnectionFactory _connectionFactory;
    private readonly IHostEnvironment _environment;

    public MarketplaceService(
        IConfiguration configuration,
        ILicensingService licensingService,
        IStripeBillingService stripeBillingService,
        IBelbeTroDbConnectionFactory connectionFactory,
        IHostEnvironment environment)
    {
        _configuration = configuration;
        _licensing = licensingService;
        _stripeBilling = stripeBillingService;
        _connectionFactory = connectionFactory;
        _environment = environment;
    }

    /// <summary>
    /// Lists every catalog component in SortOrder with its category, effective price and direct
    /// dependency keys. A component is included, and therefore free, when the catalog marks it core
    /// or its normalized key is in AlwaysIncluded. Otherwise ResolvePrice uses the price-table row
    /// if there is one, else the default price. Example: with no price table and no configured
    /// default, a non-core ATTENDANCE module shows 1.00 and is billable.
    /// </summary>
    public async Task<MarketplaceCatalogResponse> GetCatalogAsync(CancellationToken cancellationToken)
    {
        var catalog = await _licensing.GetPackageCatalogAsync(cancellationToken).ConfigureAwait(false);
        var priceMap = await LoadPriceMapAsync(cancellationToken).ConfigureAwait(false);
        var defaultPrice = DefaultMonthlyPriceUsd();

        var modules = catalog.Components
            .OrderBy(c => c.SortOrder)
            .Select(c =>
            {
                // Normalized so that 'master-data' or ' Master Data ' match the MASTER_DATA entry
                // and the price-table keys, which LoadPriceMapAsync normalizes the same way. The
                // response still carries the catalog's own key.
                var key = NormalizeKey(c.ComponentKey);
                var isIncluded = c.IsCore || AlwaysIncluded.Contains(key);
                var (price, billable) = ResolvePrice(key, isIncluded, priceMap, defaultPrice);
                return new MarketplaceModulePriceResponse(
                    c.ComponentKey,
                    c.ComponentName,
                    c.Description,
                    ResolveCategory(c.ComponentKey),
                    isIncluded,
                    billable,
                    c.SortOrder,
                    price,
                    c.Dependencies.Select(d => d.ComponentKey).ToArray());
            })
            .ToArray();

        return new MarketplaceCatalogResponse(
            defaultPrice,
            $"Prices are USD per module per month. CORE and MASTER_DATA are always included at no charge. Default billable module price: ${defaultPrice:N2}/month.",
            modules);
    }

    /// <summary>
    /// Turns the requested keys into the full module set and a priced breakdown. Blank keys are
    /// dropped, the rest are normalized, and the AlwaysIncluded keys are added. Dependencies are
    /// then expanded transitively. A key missing from the catalog, or a set the licensing service
    /// rejects, raises InvalidOperationException. Lines are ordered by catalog SortOrder, and the
    /// total is rounded to cents away from zero.
    /// </summary>
    public async Task<MarketplaceQuoteResponse> QuoteAsync(
        MarketplaceQuoteRequest request,
        CancellationToken cancellationToken)
    {
        var catalog = await _licensing.GetPackageCatalogAsync(cancellationToken).ConfigureAwait(false);
        // Catalog keys must be unique ignoring case, or ToDictionary throws before any quoting
        // starts.
        var byKey = catalog.Components.ToDictionary(c => c.ComponentKey, StringComparer.OrdinalIgnoreCase);
        // A null key list counts as empty, which still yields a quote holding only the
        // AlwaysIncluded modules.
        var requested = (request.ComponentKeys ?? Array.Empty<string>())
            .Where(k => !string.IsNullOrWhiteSpace(k))
            .Select(NormalizeKey)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var key in AlwaysIncluded)
            requested.Add(key);

        var resolved = ExpandDependencies(requested, byKey);
        // Unknown requested keys survive expansion, because ExpandDependencies skips keys it
        // cannot find, so they are caught here. This check must come before the byKey[k] lookups
        // below, which would otherwise throw KeyNotFoundException instead of this message.
        var unknown = resolved.Where(k => !byKey.ContainsKey(k)).ToArray();
        if (unknown.Length > 0)
            throw new InvalidOperationException($"Unknown module key(s): {string.Join(", ", unknown)}.");

        // The licensing service decides whether the expanded set is consistent. Only a generic
        // message is raised when it is not; its own details are not passed on.
        var validation = await _licensing.ValidatePackageAsync(resolved, cancellationToken).ConfigureAwait(false);
        if (!validation.IsValid)
            throw new InvalidOperationException("Resolve module dependencies before checkout.");

        // Loaded only after validation passes, so rejected requests never query the price table.
        var priceMap = await LoadPriceMapAsync(cancellationToken).ConfigureAwait(false);
        var defaultPrice = DefaultMonthlyPriceUsd();
        var lines = resolved
            .OrderBy(k => byKey[k].SortOrder)
            .Select(key =>
            {
                var component = byKey[key];
                var isIncluded = component.IsCore || AlwaysIncluded.Contains(key);
                var (price, billable) = ResolvePrice(key, isIncluded, priceMap, defaultPrice);
                // IsRequired marks lines the buyer cannot drop. These are dependencies added by
                // expansion, plus the AlwaysIncluded keys, which are also in requested and are
                // caught by the second test. Example: asking only for FEES, if FEES depended on
                // ACCOUNTING, would make ACCOUNTING required and FEES not.
                return new MarketplaceQuoteLine(
                    key,
                    component.ComponentName,
                    price,
                    billable,
                    IsRequired: !requested.Contains(key) || AlwaysIncluded.Contains(key));
            })
            .ToArray();

        // Only billable lines count toward the total and the module count, while included modules
        // still appear in Lines at 0. Example: prices 1.005 and 2.00 sum to 3.005, which rounds to
        // 3.01.
        var billableLines = lines.Where(l => l.IsBillable).ToArray();
        var total = Math.Round(billableLines.Sum(l => l.MonthlyPriceUsd), 2, MidpointRounding.AwayFromZero);

        // The resolved keys are returned in the same SortOrder as the lines, and checkout saves
        // them as the package contents.
        return new MarketplaceQuoteResponse(
            resolved.OrderBy(k => byKey[k].SortOrder).ToArray(),
            lines,
            billableLines.Length,
            total);
    }

    /// <summary>
    /// Builds a paid subscription checkout from the caller's module choice. Prices come from
    /// QuoteAsync, so its validation errors surface here unchanged. A quote with nothing to charge
    /// is refused. A new sale package holding the resolved keys is saved before the billing call,
    /// and its id goes to the billing service along with the contact details and per-module cent
    /// amounts.
    /// </summary>
    public async Task<CreateStripeCheckoutResponse> CreateCheckoutAsync(
        CreateMarketplaceCheckoutRequest request,
        CancellationToken cancellationToken)
    {
        // Any value other than SelfHostCloud, Cloud or SelfHost, including null, becomes Local.
        var delivery = NormalizeDeliveryMode(request.DeliveryMode);
        var quote = await QuoteAsync(
            new MarketplaceQuoteRequest(request.ComponentKeys),
            cancellationToken).ConfigureAwait(false);

        // Both checks are needed. A module whose table row is billable at price 0 counts toward
        // BillableModuleCount but adds nothing to the total, so the count test alone would let a
        // zero-value checkout through.
        if (quote.BillableModuleCount < 1 || quote.TotalMonthlyUsd <= 0)
            throw new InvalidOperationException("Select at least one billable module before checkout.");

        var customName = $"Custom modules ({quote.ResolvedComponentKeys.Count})";
        // Package codes combine the UTC time to the second with four random hex characters, so two
        // checkouts in the same second get different codes unless the random part also matches.
        var packageCode = $"MKT-{DateTime.UtcNow:yyyyMMddHHmmss}-{RandomNumberGenerator.GetHexString(4)}";
        var salePackageId = await _licensing.SavePackageAsync(new SaveSalePackageRequest(
            AssignmentId: null,
            PackageCode: packageCode,
            PackageName: customName,
            PackageDescription: "Marketplace module subscription from zaltanix.example",
            ComponentKeys: quote.ResolvedComponentKeys), cancellationToken).ConfigureAwait(false);

        // Amounts become whole cents, rounded away from zero, so 2.345 becomes 234.5 cents and
        // then 235. Zero-priced billable lines are left out, so there can be fewer line items than
        // BillableModuleCount.
        var subscriptionLines = quote.Lines
            .Where(l => l.IsBillable && l.MonthlyPriceUsd > 0)
            .Select(l => new MarketplaceSubscriptionLineItem(
                l.ComponentKey,
                l.ComponentName,
                (long)decimal.Round(l.MonthlyPriceUsd * 100m, 0, MidpointRounding.AwayFromZero)))
            .ToArray();

        // The doubled braces in SuccessPath leave a literal {order_id} token in the path. The
        // email is trimmed and URL-escaped, so request.Email must not be null here.
        var checkout = await _stripeBilling.CreateMarketplaceSubscriptionCheckoutAsync(new CreateMarketplaceSubscriptionCheckoutRequest(
            SalePackageId: salePackageId,
            SchoolName: request.SchoolName,
            ContactName: request.ContactName,
            Email: request.Email,
            Phone: request.Phone,
            DeliveryMode: delivery,
            LineItems: subscriptionLines,
            TotalMonthlyUsd: quote.TotalMonthlyUsd,
            ComponentKeys: quote.ResolvedComponentKeys,
            SuccessPath: $"/modules/purchases?checkout=success&order_id={{order_id}}&email={Uri.EscapeDataString(request.Email.Trim())}",
            CancelPath: "/modules?checkout=cancelled"), cancellationToken).ConfigureAwait(false);

        return checkout;
    }

    /// <summary>
    /// Stores the issued license for a paid order and writes it to disk. The contact email is read
    /// from the order row and becomes empty if there is none. An existing download token is reused,
    /// so repeat calls keep the same download link. The row is upserted as PendingBuild, the
    /// license JSON file is written under the package output root, and the row then moves to
    /// LicenseOnly with that path. A second call for the same order updates the same row and
    /// overwrites the same file.
    /// </summary>
    public async Task RecordFulfillmentAsync(
        Guid orderId,
        long assignmentId,
        IssuedLicenseResponse license,
        CancellationToken cancellationToken)
    {
        using var connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        var email = await connection.QuerySingleOrDefaultAsync<string?>(new CommandDefinition(
            "SELECT ContactEmail FROM admin.StripeCheckoutOrder WHERE OrderID=@OrderId;",
            new { OrderId = orderId },
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken)).ConfigureAwait(false) ?? string.Empty;

        var existingToken = await connection.QuerySingleOrDefaultAsync<string?>(new CommandDefinition("""
            SELECT DownloadToken FROM admin.MarketplaceDownload WHERE OrderID=@OrderId;
            """,
            new { OrderId = orderId },
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        // A new token is 64 lowercase hex characters from 32 random bytes. This token is the only
        // thing GetDownloadAsync needs to find the row.
        var downloadToken = string.IsNullOrWhiteSpace(existingToken)
            ? Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant()
            : existingToken;
        var licenseJson = JsonSerializer.Serialize(license);
        // Expiry defaults to 14 days from now. It is reset on every call, because the MERGE
        // updates ExpiresAt when the row already exists.
        var expiresAt = DateTime.UtcNow.AddDays(_configuration.GetValue<int?>("Marketplace:DownloadExpiryDays") ?? 14);
        var outputRoot = ResolvePackageOutputRoot();
        // Created before the file write so that write cannot fail on a missing folder;
        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(outputRoot);

        // Raises a SQL error if the download table has not been created. The MERGE on OrderID
        // keeps one row per order, and a match overwrites the license, token, email and status.
        await connection.ExecuteAsync(new CommandDefinition("""
            IF OBJECT_ID(N'admin.MarketplaceDownload', N'U') IS NULL
                THROW 52010, 'Apply-Marketplace-Fulfillment.sql has not been applied.', 1;

            MERGE admin.MarketplaceDownload AS target
            USING (SELECT @OrderId OrderID) AS source ON target.OrderID = source.OrderID
            WHEN MATCHED THEN UPDATE SET
                AssignmentID=@AssignmentId,
                IssuedLicenseID=@IssuedLicenseId,
                ContactEmail=@Email,
                LicenseJson=@LicenseJson,
                DownloadToken=@Token,
                PackageStatus=N'PendingBuild',
                UpdatedAt=SYSUTCDATETIME(),
                ExpiresAt=@ExpiresAt
            WHEN NOT MATCHED THEN INSERT(
                OrderID, AssignmentID, IssuedLicenseID, ContactEmail, DownloadToken, LicenseJson,
                PackageStatus, ExpiresAt)
            VALUES(
                @OrderId, @AssignmentId, @IssuedLicenseId, @Email, @Token, @LicenseJson,
                N'PendingBuild', @ExpiresAt);
            """,
            new
            {
                OrderId = orderId,
                AssignmentId = assignmentId,
                IssuedLicenseId = license.IssuedLicenseId,
                Email = email,
                Token = downloadToken,
                LicenseJson = licenseJson,
                ExpiresAt = expiresAt
            },
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        // The N format writes the Guid as 32 hex digits without hyphens, so each order always maps
        // to the same file name.
        var licensePath = Path.Combine(outputRoot, $"{orderId:N}-license.json");
        await File.WriteAllTextAsync(licensePath, licenseJson, cancellationToken).ConfigureAwait(false);

        // Runs only after the file write succeeds, so a row left at PendingBuild means the file
        // step did not finish. The stored path ends in .json, so GetDownloadAsync does not serve
        // it as a zip and falls back to LicenseJson.
        await connection.ExecuteAsync(new CommandDefinition("""
            UPDATE admin.MarketplaceDownload
            SET PackageLocalPath=@LicensePath, PackageStatus=N'LicenseOnly', UpdatedAt=SYSUTCDATETIME()
            WHERE OrderID=@OrderId;
            """,
            new { OrderId = orderId, LicensePath = licensePath },
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Revokes the license tied to an order and flags the order, as two statements sent together on
    /// one connection. The license update joins through the download row, so for an order never
    /// fulfilled no license changes, but the order row is still updated. A reason containing
    /// 'deleted', matched by LIKE under the database collation, sets Cancelled; any other reason
    /// sets PastDue. LastEventType keeps at most the first 100 characters of the reason.
    /// </summary>
    public async Task ExpireLicenseForOrderAsync(Guid orderId, string reason, CancellationToken cancellationToken)
    {
        using var connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        await connection.ExecuteAsync(new CommandDefinition("""
            UPDATE license
            SET Status=N'Revoked', ValidUntil=SYSUTCDATETIME()
            FROM admin.IssuedLicense license
            INNER JOIN admin.MarketplaceDownload d ON d.IssuedLicenseID = license.IssuedLicenseID
            WHERE d.OrderID=@OrderId;

            UPDATE admin.StripeCheckoutOrder
            SET Status=CASE
                    WHEN @Reason LIKE N'%deleted%' THEN N'Cancelled'
                    ELSE N'PastDue'
                END,
                LastEventType=LEFT(@Reason, 100),
                UpdatedAt=SYSUTCDATETIME()
            WHERE OrderID=@OrderId;
            """,
            new { OrderId = orderId, Reason = reason },
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns null when the order does not exist. Throws when the supplied email differs from the
    /// order's contact email after trimming, ignoring case. The download row is left-joined, so an
    /// order not yet fulfilled comes back with no token, no URL, no license and package status
    /// Pending.
    /// </summary>
    public async Task<MarketplacePurchaseStatusResponse?> GetPurchaseStatusAsync(
        Guid orderId,
        string email,
        CancellationToken cancellationToken)
    {
        using var connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        var row = await connection.QuerySingleOrDefaultAsync<PurchaseRow>(new CommandDefinition("""
            SELECT o.OrderID, o.Status, o.AssignmentID, o.ContactEmail,
                   o.DeliveryMode, o.BillingMode, o.StripeSubscriptionId, o.ComponentKeysJson,
                   d.IssuedLicenseID, d.DownloadToken, d.PackageStatus, d.LicenseJson, d.ExpiresAt
            FROM admin.StripeCheckoutOrder o
            LEFT JOIN admin.MarketplaceDownload d ON d.OrderID = o.OrderID
            WHERE o.OrderID=@OrderId;
            """,
            new { OrderId = orderId },
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        if (row is null)
            return null;

        // Two null values compare equal here, so an order with no stored email matches a null
        // email argument.
        if (!string.Equals(row.ContactEmail?.Trim(), email?.Trim(), StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Email does not match this marketplace order.");

        IssuedLicenseResponse? license = null;
        // Read case-insensitively, so it can parse the JSON that RecordFulfillmentAsync wrote with
        // default serializer settings.
        if (!string.IsNullOrWhiteSpace(row.LicenseJson))
            license = JsonSerializer.Deserialize<IssuedLicenseResponse>(
                row.LicenseJson,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

        var keys = Array.Empty<string>();
        // Keys fall back to an empty array when the column is blank or holds JSON null.
        if (!string.IsNullOrWhiteSpace(row.ComponentKeysJson))
            keys = JsonSerializer.Deserialize<string[]>(row.ComponentKeysJson) ?? Array.Empty<string>();

        // The base URL tries the marketplace setting first, then the application URL, then a
        // built-in host. Trailing slashes are removed so the joined download path has a single
        // slash.
        var apiBase = (_configuration["Marketplace:PublicApiBaseUrl"]
                       ?? _configuration["Stripe:ApplicationUrl"]
                       ?? "https://zaltanix-api.example").TrimEnd('/');

        var downloadUrl = string.IsNullOrWhiteSpace(row.DownloadToken)
            ? null
            : $"{apiBase}/api/v1/licensing/marketplace/download/{row.DownloadToken}";

        return new MarketplacePurchaseStatusResponse(
            row.OrderId,
            row.Status,
            row.BillingMode,
            row.DeliveryMode,
            row.StripeSubscriptionId,
            row.AssignmentId,
            row.IssuedLicenseId,
            row.DownloadToken,
            row.PackageStatus ?? "Pending",
            downloadUrl,
            keys,
            license);
    }

    /// <summary>
    /// Finds a download by its token alone. An unknown token returns null and an expired link
    /// throws. A zip at the stored local path is served first. Otherwise the stored license JSON is
    /// served as license.json, and with neither the result is null. Rows written by
    /// RecordFulfillmentAsync point at a .json file, so they reach the JSON branch.
    /// </summary>
    public async Task<(byte[] Content, string FileName, string ContentType)?> GetDownloadAsync(
        string downloadToken,
        CancellationToken cancellationToken)
    {
        using var connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var row = await connection.QuerySingleOrDefaultAsync<DownloadRow>(new CommandDefinition("""
            SELECT DownloadToken, PackageStatus, PackageLocalPath, PackageBlobPath, LicenseJson, ExpiresAt
            FROM admin.MarketplaceDownload
            WHERE DownloadToken=@Token;
            """,
            new { Token = downloadToken },
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        if (row is null)
            return null;
        // Compared with UTC time because ExpiresAt is written from DateTime.UtcNow.
        if (row.ExpiresAt < DateTime.UtcNow)
            throw new InvalidOperationException("This download link has expired. Contact support to re-issue.");

        // All three conditions must hold. A blank path, a missing file or a non-zip file all fall
        // through to the license JSON.
        if (!string.IsNullOrWhiteSpace(row.PackageLocalPath)
            && File.Exists(row.PackageLocalPath)
            && row.PackageLocalPath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
        {
            var bytes = await File.ReadAllBytesAsync(row.PackageLocalPath, cancellationToken).ConfigureAwait(false);
            return (bytes, Path.GetFileName(row.PackageLocalPath), "application/zip");
        }

        if (!string.IsNullOrWhiteSpace(row.LicenseJson))
        {
            var bytes = Encoding.UTF8.GetBytes(row.LicenseJson);
            return (bytes, "license.json", "application/json");
        }

        return null;
    }

    /// <summary>
    /// Gives the admin view the same effective prices buyers see, together with when each price was
    /// last saved. Modules with no price row report the current time, because there is no stored
    /// time to show.
    /// </summary>
    public async Task<MarketplacePricingWorkspaceResponse> GetPricingWorkspaceAsync(CancellationToken cancellationToken)
    {
        var catalog = await _licensing.GetPackageCatalogAsync(cancellationToken).ConfigureAwait(false);
        var priceMap = await LoadPriceMapAsync(cancellationToken).ConfigureAwait(false);
        var defaultPrice = DefaultMonthlyPriceUsd();

        var rows = catalog.Components
            .OrderBy(c => c.SortOrder)
            .Select(c =>
            {
                var key = NormalizeKey(c.ComponentKey);
                var isIncluded = c.IsCore || AlwaysIncluded.Contains(key);
                var (price, billable) = ResolvePrice(key, isIncluded, priceMap, defaultPrice);
                var updatedAt = priceMap.TryGetValue(key, out var row) ? row.UpdatedAt : DateTime.UtcNow;

                return new MarketplaceAdminPriceRow(
                    c.ComponentKey,
                    c.ComponentName,
                    price,
                    billable,
                    updatedAt);
            })
            .ToArray();

        return new MarketplacePricingWorkspaceResponse(defaultPrice, rows);
    }

    /// <summary>
    /// Upserts one price row per submitted module, each as its own statement with no transaction
    /// around them. A negative price partway through the list therefore leaves the earlier rows
    /// saved. AlwaysIncluded keys are stored as not billable at 0, and any module marked not
    /// billable is stored with price 0. Keys are not checked against the catalog.
    /// </summary>
    public async Task SavePricingAsync(UpdateMarketplacePricingRequest request, CancellationToken cancellationToken)
    {
        if (request.Prices is null || request.Prices.Count == 0)
            throw new InvalidOperationException("Provide at least one module price.");

        using var connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        foreach (var item in request.Prices)
        {
            // Keys that are only whitespace normalize to empty and are skipped. A null key would
            // throw inside NormalizeKey.
            var key = NormalizeKey(item.ComponentKey);
            if (string.IsNullOrWhiteSpace(key))
                continue;

            if (item.MonthlyPriceUsd < 0)
                throw new InvalidOperationException($"Price for {key} cannot be negative.");

            // Example: MASTER_DATA sent as billable at 5.00 is stored as not billable at 0, and
            // ATTENDANCE sent as not billable at 3.00 is stored at 0.
            var billable = !AlwaysIncluded.Contains(key) && item.IsBillable;
            var price = billable ? item.MonthlyPriceUsd : 0m;

            await connection.ExecuteAsync(new CommandDefinition("""
                IF OBJECT_ID(N'admin.MarketplaceModulePrice', N'U') IS NULL
                    THROW 52011, 'Apply-Marketplace-Module-Pricing.sql has not been applied.', 1;

                MERGE admin.MarketplaceModulePrice AS target
                USING (SELECT @ComponentKey ComponentKey) AS source ON target.ComponentKey = source.ComponentKey
                WHEN MATCHED THEN UPDATE SET
                    MonthlyPriceUsd=@MonthlyPriceUsd,
                    IsBillable=@IsBillable,
                    UpdatedAt=SYSUTCDATETIME()
                WHEN NOT MATCHED THEN INSERT(ComponentKey, MonthlyPriceUsd, IsBillable)
                VALUES(@ComponentKey, @MonthlyPriceUsd, @IsBillable);
                """,
                new
                {
                    ComponentKey = key,
                    MonthlyPriceUsd = price,
                    IsBillable = billable
                },
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken)).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Describes the configured Windows installer, or else the newest one, without opening it. The
    /// work is synchronous, and the result is wrapped in a completed task.
    /// </summary>
    public Task<MarketplaceSharedInstallerInfo> GetSharedInstallerInfoAsync(CancellationToken cancellationToken)
    {
        var root = ResolveSharedInstallerRoot();
        var publicBase = ResolvePublicApiBase();
        var file = ResolveSharedPackageFile(root, "*.exe", _configuration["Marketplace:SharedInstallerFileName"]);
        var info = BuildSharedPackageInfo(
            file,
            _configuration["Marketplace:SharedInstallerVersion"],
            $"{publicBase.TrimEnd('/')}/api/v1/licensing/marketplace/installer/download",
            missingMessage: "The shared Windows installer is not published on this API yet. Place BelbeTro-Setup-*.exe under Marketplace:SharedInstallerPath (default App_Data/marketplace-installer), then retry.",
            availableMessage: "Download this Setup.exe once. After install, import your Purchases license.json — only subscribed modules unlock. Locked modules stay visible so you can buy more later without reinstalling.",
            cancellationToken);
        return Task.FromResult(info);
    }

    /// <summary>
    /// Picks the file by the same rules as the info method and returns null when there is none. The
    /// caller owns the returned stream and must dispose it. The file is chosen again here, so a
    /// newer upload between the two calls changes which file is served.
    /// </summary>
    public Task<(Stream Stream, string FileName, string ContentType, long Length)?> OpenSharedInstallerAsync(
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var root = ResolveSharedInstallerRoot();
        var file = ResolveSharedPackageFile(root, "*.exe", _configuration["Marketplace:SharedInstallerFileName"]);
        if (file is null)
            return Task.FromResult<(Stream Stream, string FileName, string ContentType, long Length)?>(null);

        Stream stream = file.OpenRead();
        return Task.FromResult<(Stream Stream, string FileName, string ContentType, long Length)?>(
            (stream, file.Name, "application/octet-stream", file.Length));
    }

    /// <summary>
    /// Same flow as the installer info, but for the configured or newest zip under the cloud-pack
    /// root.
    /// </summary>
    public Task<MarketplaceSharedInstallerInfo> GetSharedCloudPackInfoAsync(CancellationToken cancellationToken)
    {
        var root = ResolveSharedCloudPackRoot();
        var publicBase = ResolvePublicApiBase();
        var file = ResolveSharedPackageFile(root, "*.zip", _configuration["Marketplace:SharedCloudPackFileName"]);
        var info = BuildSharedPackageInfo(
            file,
            _configuration["Marketplace:SharedCloudPackVersion"],
            $"{publicBase.TrimEnd('/')}/api/v1/licensing/marketplace/cloud-pack/download",
            missingMessage: "The shared cloud deploy zip is not published on this API yet. Place BelbeTro-CloudDeploy-*.zip under Marketplace:SharedCloudPackPath (default App_Data/marketplace-cloud-pack), then retry.",
            availableMessage: "Download this Api+Web zip, deploy both folders to your hosting (IIS, Azure App Service, or VPS), point SQL at your database, then import Purchases license.json. Locked modules stay visible for later upgrades.",
            cancellationToken);
        return Task.FromResult(info);
    }

    /// <summary>
    /// Same as OpenSharedInstallerAsync but for the cloud-pack zip, which is served as
    /// application/zip. The caller disposes the stream.
    /// </summary>
    public Task<(Stream Stream, string FileName, string ContentType, long Length)?> OpenSharedCloudPackAsync(
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var root = ResolveSharedCloudPackRoot();
        var file = ResolveSharedPackageFile(root, "*.zip", _configuration["Marketplace:SharedCloudPackFileName"]);
        if (file is null)
            return Task.FromResult<(Stream Stream, string FileName, string ContentType, long Length)?>(null);

        Stream stream = file.OpenRead();
        return Task.FromResult<(Stream Stream, string FileName, string ContentType, long Length)?>(
            (stream, file.Name, "application/zip", file.Length));
    }

    /// <summary>
    /// When no file exists, the result reports it unavailable and keeps only the configured
    /// version. Otherwise the version is chosen in this order: the configured value, then a vN.N.N
    /// in the file name, then the file's UTC write date as yyyyMMdd. Example:
    /// BelbeTro-Setup-v2.4.1.exe yields 2.4.1.
    /// </summary>
    private static MarketplaceSharedInstallerInfo BuildSharedPackageInfo(
        FileInfo? file,
        string? configuredVersion,
        string downloadUrl,
        string missingMessage,
        string availableMessage,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (file is null)
        {
            return new MarketplaceSharedInstallerInfo(
                IsAvailable: false,
                Version: configuredVersion,
                FileName: null,
                FileSizeBytes: null,
                UploadedAt: null,
                DownloadUrl: null,
                Message: missingMessage);
        }

        var version = configuredVersion;
        if (string.IsNullOrWhiteSpace(version))
        {
            // Takes the first 'v' followed by three dot-separated numbers, ignoring case, so
            // V1.2.3 also matches but v1.2 alone does not.
            var match = System.Text.RegularExpressions.Regex.Match(file.Name, @"v(?<ver>\d+\.\d+\.\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            version = match.Success ? match.Groups["ver"].Value : file.LastWriteTimeUtc.ToString("yyyyMMdd");
        }

        return new MarketplaceSharedInstallerInfo(
            IsAvailable: true,
            Version: version,
            FileName: file.Name,
            FileSizeBytes: file.Length,
            UploadedAt: file.LastWriteTimeUtc,
            DownloadUrl: downloadUrl,
            Message: availableMessage);
    }

    /// <summary>
    /// A configured file name wins when that file exists under the root. Otherwise the result is
    /// the most recently written match in the top folder only, or null if the folder is missing or
    /// empty. Path.Combine returns the second part unchanged when it is rooted, so a rooted
    /// preferred name bypasses the root.
    /// </summary>
    private static FileInfo? ResolveSharedPackageFile(string root, string searchPattern, string? preferredFileName)
    {
        if (!Directory.Exists(root))
            return null;

        if (!string.IsNullOrWhiteSpace(preferredFileName))
        {
            var preferred = Path.Combine(root, preferredFileName.Trim());
            if (File.Exists(preferred))
                return new FileInfo(preferred);
        }

        var files = new DirectoryInfo(root)
            .EnumerateFiles(searchPattern, SearchOption.TopDirectoryOnly)
            .OrderByDescending(f => f.LastWriteTimeUtc);

        return files.FirstOrDefault();
    }

    /// <summary>
    /// A relative configured path resolves against the content root, not the process working
    /// directory. When the setting is unset, the path falls back to App_Data under the content
    /// root.
    /// </summary>
    private string ResolveSharedInstallerRoot()
    {
        var configured = _configuration["Marketplace:SharedInstallerPath"];
        if (!string.IsNullOrWhiteSpace(configured))
            return Path.IsPathRooted(configured)
                ? configured
                : Path.GetFullPath(configured, _environment.ContentRootPath);

        return Path.Combine(_environment.ContentRootPath, "App_Data", "marketplace-installer");
    }

    /// <summary>
    /// Same resolution rules as the installer root, with its own setting and default folder.
    /// </summary>
    private string ResolveSharedCloudPackRoot()
    {
        var configured = _configuration["Marketplace:SharedCloudPackPath"];
        if (!string.IsNullOrWhiteSpace(configured))
            return Path.IsPathRooted(configured)
                ? configured
                : Path.GetFullPath(configured, _environment.ContentRootPath);

        return Path.Combine(_environment.ContentRootPath, "App_Data", "marketplace-cloud-pack");
    }

    /// <summary>
    /// Tries the marketplace setting, then the application URL, then a built-in host, and removes
    /// trailing slashes.
    /// </summary>
    private string ResolvePublicApiBase()
        => (_configuration["Marketplace:PublicApiBaseUrl"]
            ?? _configuration["Stripe:ApplicationUrl"]
            ?? "https://api.zaltanix.example").TrimEnd('/');

    /// <summary>
    /// Returns an empty map when the price table does not exist yet, so every module that is not
    /// included gets the default price. Row keys are normalized like catalog keys, and two rows
    /// that normalize to the same key make ToDictionary throw.
    /// </summary>
    private async Task<Dictionary<string, PriceRow>> LoadPriceMapAsync(CancellationToken cancellationToken)
    {
        using var connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var tableExists = await connection.ExecuteScalarAsync<int>(new CommandDefinition(
            "SELECT CASE WHEN OBJECT_ID(N'admin.MarketplaceModulePrice', N'U') IS NULL THEN 0 ELSE 1 END;",
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        if (tableExists == 0)
            return new Dictionary<string, PriceRow>(StringComparer.OrdinalIgnoreCase);

        var rows = await connection.QueryAsync<PriceRow>(new CommandDefinition("""
            SELECT ComponentKey, MonthlyPriceUsd, IsBillable, UpdatedAt
            FROM admin.MarketplaceModulePrice;
            """,
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        return rows.ToDictionary(r => NormalizeKey(r.ComponentKey), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A missing or negative setting gives 1.00. Zero is accepted and makes unpriced modules free
    /// but still billable, which checkout then refuses because the total is 0.
    /// </summary>
    private decimal DefaultMonthlyPriceUsd()
    {
        var configured = _configuration.GetValue<decimal?>("Marketplace:DefaultMonthlyPriceUsd") ?? 1.00m;
        return configured >= 0 ? configured : 1.00m;
    }

    /// <summary>
    /// Decides price and billability in order. Included modules are free and not billable. A table
    /// row gives its price when billable, else 0. Anything else gets the default price and is
    /// billable. Example: a row with IsBillable false and price 4.00 yields (0, false).
    /// </summary>
    private static (decimal Price, bool IsBillable) ResolvePrice(
        string componentKey,
        bool isCore,
        IReadOnlyDictionary<string, PriceRow> priceMap,
        decimal defaultPrice)
    {
        if (isCore || AlwaysIncluded.Contains(componentKey))
            return (0m, false);

        if (priceMap.TryGetValue(componentKey, out var row))
            return (row.IsBillable ? row.MonthlyPriceUsd : 0m, row.IsBillable);

        return (defaultPrice, true);
    }

    private static string NormalizeDeliveryMode(string? value)
    {
        // Trimmed and compared ignoring case, so ' cloud ' becomes SelfHostCloud.
        var normalized = (value ?? "Local").Trim();
        if (normalized.Equals("SelfHostCloud", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("Cloud", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("SelfHost", StringComparison.OrdinalIgnoreCase))
            return "SelfHostCloud";
        return "Local";
    }

    /// <summary>
    /// Same resolution rules as the shared roots; this folder receives the per-order license files.
    /// </summary>
    private string ResolvePackageOutputRoot()
    {
        var configured = _configuration["Marketplace:PackageOutputPath"];
        if (!string.IsNullOrWhiteSpace(configured))
            return Path.IsPathRooted(configured)
                ? configured
                : Path.GetFullPath(configured, _environment.ContentRootPath);

        return Path.Combine(_environment.ContentRootPath, "App_Data", "marketplace-packages");
    }

    /// <summary>
    /// Adds every transitive dependency of the seed keys, depth first, using a stack. A key is
    /// pushed only when resolved.Add first succeeds, so cycles and shared dependencies are visited
    /// once. Keys not in the catalog stay in the set but are not expanded. The AlwaysIncluded keys
    /// are added at the end.
    /// </summary>
    private static HashSet<string> ExpandDependencies(
        HashSet<string> seed,
        IReadOnlyDictionary<string, LicenseComponentResponse> byKey)
    {
        var resolved = new HashSet<string>(seed, StringComparer.OrdinalIgnoreCase);
        var queue = new Stack<string>(seed);

        while (queue.Count > 0)
        {
            var current = queue.Pop();
            if (!byKey.TryGetValue(current, out var component))
                continue;

            foreach (var dependency in component.Dependencies)
            {
                if (resolved.Add(dependency.ComponentKey))
                    queue.Push(dependency.ComponentKey);
            }
        }

        foreach (var key in AlwaysIncluded)
            resolved.Add(key);

        return resolved;
    }

    /// <summary>
    /// Trims, turns spaces and hyphens into underscores and upper-cases, so ' lesson-planner '
    /// becomes LESSON_PLANNER. Runs are not collapsed, so 'A  B' becomes A__B. A null value throws.
    /// </summary>
    private static string NormalizeKey(string value)
        => value.Trim().Replace(' ', '_').Replace('-', '_').ToUpperInvariant();

    /// <summary>
    /// Maps normalized keys to display groups; any key not listed falls into Modules.
    /// </summary>
    private static string ResolveCategory(string componentKey)
        => NormalizeKey(componentKey) switch
        {
            "CORE" or "MASTER_DATA" => "Platform foundation",
            "ADMISSIONS" => "Student lifecycle",
            "ATTENDANCE" or "LEAVE" or "DOCUMENTS" => "Daily operations",
            "EXAMS" or "TIMETABLE" or "LESSON_PLANNER" or "ONLINE_ASSESSMENT" or "ASSESSMENT_INTELLIGENCE" or "STUDY_MATERIALS" => "Teaching and learning",
            "FEES" or "ACCOUNTING" or "EXPENSES" or "PAYROLL" => "Financial control",
            "PARENT_ENGAGEMENT" or "NOTICES" or "COMMUNICATION" => "Community engagement",
            "SHOP" or "STORE" or "PURCHASE" => "Resource management",
            _ => "Modules"
        };

    /// <summary>
    /// The property names match the query columns, so Dapper can map each row.
    /// </summary>
    private sealed record PriceRow(string ComponentKey, decimal MonthlyPriceUsd, bool IsBillable, DateTime UpdatedAt);
    /// <summary>
    /// The nullable fields cover orders that have no download row yet, because of the left join.
    /// </summary>
    private sealed record PurchaseRow(
        Guid OrderId,
        string Status,
        long? AssignmentId,
        string? ContactEmail,
        string? DeliveryMode,
        string? BillingMode,
        string? StripeSubscriptionId,
        string? ComponentKeysJson,
        long? IssuedLicenseId,
        string? DownloadToken,
        string? PackageStatus,
        string? LicenseJson,
        DateTime? ExpiresAt);
    private sealed record DownloadRow(
        string DownloadToken,
        string? PackageStatus,
        string? PackageLocalPath,
        string? PackageBlobPath,
        string? LicenseJson,
        DateTime ExpiresAt);
}
