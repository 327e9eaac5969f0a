using System.Data.Common;
using System.Security.Cryptography;
using System.Text.Json;
using Dapper;
using BelbeTro.Licensing.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;
using Microsoft.Extensions.Configuration;

namespace BelbeTro.Licensing.Application;

/// <summary>
/// The program's licensing service over the admin licensing tables: LicenseComponent,
/// LicenseComponentDependency and LicenseComponentRoute (the catalogue), SalePackage and
/// SalePackageComponent, SaleCustomer, CustomerPackageAssignment, IssuedLicense and
/// IssuedLicenseComponent (the vendor side), LicenseInstallation and LicenseActivation (this
/// installation), and the Licensing.EnforcementEnabled row of SystemSetting. An activation counts
/// only while its signed key verifies against the configured public key, names this installation
/// and is within its dates.
/// </summary>
public sealed class LicensingService : ILicensingService
{
    /// <summary>
    /// Stored in admin.SystemSetting as a Global row with no campus. SetEnforcementAsync and
    /// LoadEnforcementAsync must use the same key and scope.
    /// </summary>
    private const string EnforcementSettingKey = "Licensing.EnforcementEnabled";
    /// <summary>
    /// Every new assignment starts with this root username and RootUserProvisioned = 0 until
    /// MarkAssignmentRootUserProvisionedAsync records the name it is given.
    /// </summary>
    private const string DefaultRootUsername = "admin";
    /// <summary>
    /// Web defaults mean camelCase names and case-insensitive reads. Licence files and payloads are
    /// written and read with these same options.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// API route groups (after the /api or /api/v1 prefix) and the component that licenses each.
    /// The longest prefix matching whole segments wins; a path none covers is not licence-gated.
    /// </summary>
    private static readonly (string Prefix, string ComponentKey)[] ApiComponentRoutes =
    [
        ("/master-data", "MASTER_DATA"),
        ("/admissions", "ADMISSIONS"),
        ("/student-admin", "ADMISSIONS"),
        ("/attendance", "ATTENDANCE"),
        ("/leave", "LEAVE"),
        ("/communication-admin/leave-requests", "LEAVE"),
        ("/communication-admin/leave-types", "LEAVE"),
        ("/communication-admin/staff-leave-entitlements", "LEAVE"),
        ("/school-documents", "DOCUMENTS"),
        ("/identity-cards", "DOCUMENTS"),
        ("/exams", "EXAMS"),
        ("/academics", "EXAMS"),
        ("/timetables", "TIMETABLE"),
        ("/lesson-plans", "LESSON_PLANNER"),
        ("/online-assessments", "ONLINE_ASSESSMENT"),
        ("/online-assessments/intelligence", "ASSESSMENT_INTELLIGENCE"),
        ("/online-assessments/analytics", "ASSESSMENT_INTELLIGENCE"),
        ("/study-materials", "STUDY_MATERIALS"),
        ("/finance", "FEES"),
        ("/finance/accounting", "ACCOUNTING"),
        ("/finance/accounting-periods", "ACCOUNTING"),
        ("/finance/accounts", "ACCOUNTING"),
        ("/finance/journals", "ACCOUNTING"),
        ("/finance/trial-balance", "ACCOUNTING"),
        ("/finance/posting-profiles", "ACCOUNTING"),
        ("/finance/expenses", "EXPENSES"),
        ("/finance/expense-categories", "EXPENSES"),
        ("/finance/expense-requests", "EXPENSES"),
        ("/finance/payroll", "PAYROLL"),
        ("/parent-engagement", "PARENT_ENGAGEMENT"),
        ("/notices", "NOTICES"),
        ("/communication", "COMMUNICATION"),
        ("/communication-admin", "COMMUNICATION"),
        ("/shop-management", "SHOP"),
        ("/store-management", "STORE"),
        ("/inventory", "STORE"),
        ("/purchase-management", "PURCHASE"),
    ];

    private readonly IBelbeTroDbConnectionFactory _connectionFactory;
    private readonly IConfiguration _configuration;
    private readonly LicenseSigner _signer;

    public LicensingService(IBelbeTroDbConnectionFactory connectionFactory, IConfiguration configuration)
    {
        _connectionFactory = connectionFactory;
        _configuration = configuration;
        // Built from configuration once per service instance. Every sign and verify below goes
        // through it.
        _signer = new LicenseSigner(configuration);
    }

    // --- catalogue and packages ----------------------------------------------------------

    public async Task<PackageCatalogResponse> GetPackageCatalogAsync(CancellationToken cancellationToken)
    {
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        IReadOnlyCollection<LicenseComponentResponse> components = await LoadComponentsAsync(connection, cancellationToken).ConfigureAwait(false);
        IReadOnlyCollection<SalePackageResponse> packages = await LoadPackagesAsync(connection, cancellationToken).ConfigureAwait(false);
        return new PackageCatalogResponse(components, packages);
    }

    /// <summary>
    /// Null for an unknown id. A package with no links gets an empty key array.
    /// </summary>
    public async Task<SalePackageDetailResponse?> GetPackageAsync(long salePackageId, CancellationToken cancellationToken)
    {
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        PackageRow? package = await connection.QuerySingleOrDefaultAsync<PackageRow>(new CommandDefinition("""
            SELECT SalePackageID AS SalePackageId, PackageCode, PackageName, COALESCE(Description, N'') AS Description, Status
            FROM admin.SalePackage
            WHERE SalePackageID=@SalePackageId;
            """, new { SalePackageId = salePackageId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (package is null)
        {
            return null;
        }
        // Keys come back in catalogue SortOrder, and IssueAsync signs them into the licence in
        // this order.
        IEnumerable<string> keys = await connection.QueryAsync<string>(new CommandDefinition("""
            SELECT component.ComponentKey
            FROM admin.SalePackageComponent link
            INNER JOIN admin.LicenseComponent component ON component.ComponentID=link.ComponentID
            WHERE link.SalePackageID=@SalePackageId
            ORDER BY component.SortOrder;
            """, new { SalePackageId = salePackageId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return new SalePackageDetailResponse(package.SalePackageId, package.PackageCode, package.PackageName, package.Description, package.Status, keys.ToArray());
    }

    public async Task<PackageValidationResponse> ValidatePackageAsync(IReadOnlyCollection<string> componentKeys, CancellationToken cancellationToken)
    {
        // Loads the whole catalogue, dependencies included, on every validation.
        PackageCatalogResponse catalog = await GetPackageCatalogAsync(cancellationToken).ConfigureAwait(false);
        return ValidateSelection(componentKeys, catalog.Components);
    }

    /// <summary>
    /// Every selected key must be in the catalogue and every dependency of a selected component
    /// must be selected too; each gap is one remark.
    /// </summary>
    public static PackageValidationResponse ValidateSelection(IReadOnlyCollection<string> componentKeys, IReadOnlyCollection<LicenseComponentResponse> components)
    {
        // Catalogue keys are matched ignoring case. Two catalogue keys that differ only in case
        // make ToDictionary throw.
        Dictionary<string, LicenseComponentResponse> byKey = components.ToDictionary(c => c.ComponentKey, StringComparer.OrdinalIgnoreCase);
        HashSet<string> selected = NormalizeKeys(componentKeys);
        var remarks = new List<PackageValidationRemark>();
        // Only direct dependencies are checked. Because every selected component is checked in
        // turn, a selection with no remarks also holds the dependencies of its dependencies.
        foreach (string key in selected)
        {
            if (!byKey.TryGetValue(key, out LicenseComponentResponse? component))
            {
                // An unknown key gets one remark, and its dependencies are not looked at.
                remarks.Add(new PackageValidationRemark(key, null, null, null, $"{key} is not a known component."));
                continue;
            }
            foreach (LicenseDependencyResponse dependency in component.Dependencies.Where(d => !selected.Contains(d.ComponentKey)))
            {
                remarks.Add(new PackageValidationRemark(
                    component.ComponentKey,
                    component.ComponentName,
                    dependency.ComponentKey,
                    dependency.ComponentName,
                    string.IsNullOrWhiteSpace(dependency.Remarks) ? $"{component.ComponentName} requires {dependency.ComponentName}." : dependency.Remarks));
            }
        }
        // An empty selection is valid here. EnsurePackageRequest is what refuses it.
        return new PackageValidationResponse(remarks.Count == 0, remarks);
    }

    public async Task<long> SavePackageAsync(SaveSalePackageRequest request, CancellationToken cancellationToken)
    {
        EnsurePackageRequest(request);
        // Keys are normalized once so that validation and the link rows below see the same set.
        HashSet<string> keys = NormalizeKeys(request.ComponentKeys);
        PackageValidationResponse validation = await ValidatePackageAsync(keys, cancellationToken).ConfigureAwait(false);
        if (!validation.IsValid)
        {
            throw new InvalidOperationException("Resolve the listed component dependencies before saving the package.");
        }

        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using DbTransaction transaction = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        // A null AssignmentId inserts a new package. Any other value is the SalePackageID of the
        // row to update.
        var parameters = new
        {
            SalePackageId = request.AssignmentId,
            PackageCode = request.PackageCode.Trim().ToUpperInvariant(),
            PackageName = request.PackageName.Trim(),
            Description = request.PackageDescription?.Trim() ?? string.Empty
        };
        // A new package starts Active. An update whose id matches no row gets NULL from the CASE
        // and throws. The transaction is then disposed uncommitted, so nothing is written.
        long salePackageId = request.AssignmentId is null
            ? await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
                INSERT INTO admin.SalePackage(PackageCode, PackageName, Description, Status, CreatedAt, UpdatedAt)
                VALUES(@PackageCode, @PackageName, @Description, N'Active', SYSUTCDATETIME(), SYSUTCDATETIME());
                SELECT CAST(SCOPE_IDENTITY() AS bigint);
                """, parameters, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)
            : await connection.ExecuteScalarAsync<long?>(new CommandDefinition("""
                UPDATE admin.SalePackage
                SET PackageCode=@PackageCode, PackageName=@PackageName, Description=@Description, UpdatedAt=SYSUTCDATETIME()
                WHERE SalePackageID=@SalePackageId;
                SELECT CASE WHEN @@ROWCOUNT=1 THEN CAST(@SalePackageId AS bigint) END;
                """, parameters, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)
              ?? throw new InvalidOperationException("The sale package was not found.");

        // Component links are replaced wholesale: old rows are deleted, then the normalized keys
        // are re-inserted. Dapper expands @ComponentKeys into an IN list. The links commit
        // together with the package row.
        await connection.ExecuteAsync(new CommandDefinition("""
            DELETE FROM admin.SalePackageComponent WHERE SalePackageID=@SalePackageId;
            INSERT INTO admin.SalePackageComponent(SalePackageID, ComponentID)
            SELECT @SalePackageId, component.ComponentID
            FROM admin.LicenseComponent component
            WHERE component.ComponentKey IN @ComponentKeys;
            """, new { SalePackageId = salePackageId, ComponentKeys = keys.ToArray() }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        return salePackageId;
    }

    public async Task DeletePackageAsync(long salePackageId, CancellationToken cancellationToken)
    {
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // A package still assigned to any customer is refused.
        int assigned = await connection.ExecuteScalarAsync<int>(new CommandDefinition(
            "SELECT COUNT(1) FROM admin.CustomerPackageAssignment WHERE SalePackageID=@SalePackageId;",
            new { SalePackageId = salePackageId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (assigned > 0)
        {
            throw new InvalidOperationException("The package is assigned to a customer; remove the assignments first.");
        }
        // Component links are removed before the package row they name.
        await connection.ExecuteAsync(new CommandDefinition("""
            DELETE FROM admin.SalePackageComponent WHERE SalePackageID=@SalePackageId;
            DELETE FROM admin.SalePackage WHERE SalePackageID=@SalePackageId;
            """, new { SalePackageId = salePackageId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    // --- customers and assignments -------------------------------------------------------

    public async Task<CustomerDirectoryResponse> GetCustomerDirectoryAsync(CancellationToken cancellationToken)
    {
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        return new CustomerDirectoryResponse(await LoadCustomersAsync(connection, cancellationToken).ConfigureAwait(false));
    }

    public async Task<long> SaveCustomerAsync(SaveSaleCustomerRequest request, CancellationToken cancellationToken)
    {
        EnsureCustomerRequest(request);
        // A malformed logo throws FormatException here, before anything is written.
        byte[]? logo = string.IsNullOrWhiteSpace(request.LogoBase64) ? null : Convert.FromBase64String(request.LogoBase64.Trim());

        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Codes are stored trimmed and upper-case. Optional text fields stay null when absent
        // rather than becoming empty.
        var parameters = new
        {
            request.CustomerId,
            CustomerCode = request.CustomerCode.Trim().ToUpperInvariant(),
            SchoolName = request.SchoolName.Trim(),
            SchoolAddress = request.SchoolAddress?.Trim(),
            ContactName = request.ContactName?.Trim(),
            ContactEmail = request.ContactEmail?.Trim(),
            ContactPhone = request.ContactPhone?.Trim(),
            OtherInfo = request.OtherInfo?.Trim(),
            LogoContent = logo,
            LogoContentType = logo is null ? null : (string.IsNullOrWhiteSpace(request.LogoContentType) ? "image/png" : request.LogoContentType.Trim())
        };
        // An update without a new logo keeps the stored one.
        return request.CustomerId is null
            ? await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
                INSERT INTO admin.SaleCustomer(CustomerCode, SchoolName, SchoolAddress, ContactName, ContactEmail, ContactPhone, OtherInfo,
                    LogoContent, LogoContentType, IsActive, CreatedAt, UpdatedAt)
                VALUES(@CustomerCode, @SchoolName, @SchoolAddress, @ContactName, @ContactEmail, @ContactPhone, @OtherInfo,
                    @LogoContent, @LogoContentType, 1, SYSUTCDATETIME(), SYSUTCDATETIME());
                SELECT CAST(SCOPE_IDENTITY() AS bigint);
                """, parameters, cancellationToken: cancellationToken)).ConfigureAwait(false)
            : await connection.ExecuteScalarAsync<long?>(new CommandDefinition("""
                UPDATE admin.SaleCustomer
                SET CustomerCode=@CustomerCode, SchoolName=@SchoolName, SchoolAddress=@SchoolAddress, ContactName=@ContactName,
                    ContactEmail=@ContactEmail, ContactPhone=@ContactPhone, OtherInfo=@OtherInfo,
                    LogoContent=COALESCE(@LogoContent, LogoContent), LogoContentType=COALESCE(@LogoContentType, LogoContentType),
                    UpdatedAt=SYSUTCDATETIME()
                WHERE CustomerID=@CustomerId;
                SELECT CASE WHEN @@ROWCOUNT=1 THEN CAST(@CustomerId AS bigint) END;
                """, parameters, cancellationToken: cancellationToken)).ConfigureAwait(false)
              ?? throw new InvalidOperationException("The customer was not found.");
    }

    public async Task DeleteCustomerAsync(long customerId, CancellationToken cancellationToken)
    {
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // A customer with any assignment is refused. Otherwise only the SaleCustomer row is
        // deleted.
        int assigned = await connection.ExecuteScalarAsync<int>(new CommandDefinition(
            "SELECT COUNT(1) FROM admin.CustomerPackageAssignment WHERE CustomerID=@CustomerId;",
            new { CustomerId = customerId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (assigned > 0)
        {
            throw new InvalidOperationException("The customer has package assignments; remove them first.");
        }
        await connection.ExecuteAsync(new CommandDefinition(
            "DELETE FROM admin.SaleCustomer WHERE CustomerID=@CustomerId;",
            new { CustomerId = customerId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    public async Task<AssignmentWorkspaceResponse> GetAssignmentWorkspaceAsync(CancellationToken cancellationToken)
    {
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        return new AssignmentWorkspaceResponse(
            await LoadCustomersAsync(connection, cancellationToken).ConfigureAwait(false),
            await LoadPackagesAsync(connection, cancellationToken).ConfigureAwait(false),
            await LoadAssignmentsAsync(connection, null, cancellationToken).ConfigureAwait(false));
    }

    public async Task<PackageAssignmentResponse> AssignPackageAsync(AssignPackageRequest request, CancellationToken cancellationToken)
    {
        // Zero or negative ids are refused before the database is touched.
        if (request.CustomerId <= 0 || request.SalePackageId <= 0)
        {
            throw new InvalidOperationException("Choose a customer and a sale package.");
        }
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Both rows are checked in the same batch as the insert. If either is missing the batch
        // yields NULL and the exception below is thrown.
        long? assignmentId = await connection.ExecuteScalarAsync<long?>(new CommandDefinition("""
            IF NOT EXISTS (SELECT 1 FROM admin.SaleCustomer WHERE CustomerID=@CustomerId)
               OR NOT EXISTS (SELECT 1 FROM admin.SalePackage WHERE SalePackageID=@SalePackageId)
                SELECT CAST(NULL AS bigint);
            ELSE
            BEGIN
                INSERT INTO admin.CustomerPackageAssignment(CustomerID, SalePackageID, RootUsername, RootUserProvisioned, AssignedAt)
                VALUES(@CustomerId, @SalePackageId, @RootUsername, 0, SYSUTCDATETIME());
                SELECT CAST(SCOPE_IDENTITY() AS bigint);
            END
            """, new { request.CustomerId, request.SalePackageId, RootUsername = DefaultRootUsername }, cancellationToken: cancellationToken)).ConfigureAwait(false)
            ?? throw new InvalidOperationException("The customer or sale package was not found.");
        // Reloads the new row through the joins so the response carries customer and package
        // codes.
        return (await LoadAssignmentsAsync(connection, assignmentId, cancellationToken).ConfigureAwait(false)).Single();
    }

    public async Task MarkAssignmentRootUserProvisionedAsync(long assignmentId, string rootUsername, CancellationToken cancellationToken)
    {
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // An unknown AssignmentId updates nothing and raises no error.
        await connection.ExecuteAsync(new CommandDefinition("""
            UPDATE admin.CustomerPackageAssignment
            SET RootUsername=@RootUsername, RootUserProvisioned=1
            WHERE AssignmentID=@AssignmentId;
            """, new { AssignmentId = assignmentId, RootUsername = rootUsername }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    public async Task DeleteAssignmentAsync(long assignmentId, CancellationToken cancellationToken)
    {
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Only Active issued licences block removal. An assignment whose licences all have another
        // status can be deleted.
        int issued = await connection.ExecuteScalarAsync<int>(new CommandDefinition(
            "SELECT COUNT(1) FROM admin.IssuedLicense WHERE AssignmentID=@AssignmentId AND Status=N'Active';",
            new { AssignmentId = assignmentId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (issued > 0)
        {
            throw new InvalidOperationException("Licences have been issued for this assignment; it cannot be removed.");
        }
        await connection.ExecuteAsync(new CommandDefinition(
            "DELETE FROM admin.CustomerPackageAssignment WHERE AssignmentID=@AssignmentId;",
            new { AssignmentId = assignmentId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    // --- issuance -------------------------------------------------------------------------

    public async Task<LicenseIssuanceWorkspaceResponse> GetLicenseIssuanceWorkspaceAsync(CancellationToken cancellationToken)
    {
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        return new LicenseIssuanceWorkspaceResponse(await LoadAssignmentsAsync(connection, null, cancellationToken).ConfigureAwait(false));
    }

    public Task<IssuedLicenseResponse> IssueLicenseAsync(IssueLicenseRequest request, CancellationToken cancellationToken)
    {
        EnsureIssueRequest(request);
        // InstallationId is trimmed here; ValidFrom and ValidUntil are used as given.
        return IssueAsync(request.AssignmentId, request.InstallationId.Trim(), request.ValidFrom, request.ValidUntil, request.OwnerPassword, cancellationToken);
    }

    /// <summary>
    /// No expiry: a null ValidUntil makes the licence open-ended.
    /// </summary>
    public Task<IssuedLicenseResponse> IssueLicenseForFulfillmentAsync(long assignmentId, CancellationToken cancellationToken)
        => IssueLicenseForFulfillmentAsync(assignmentId, null, cancellationToken);

    /// <summary>
    /// A purchase is not tied to a machine yet, so the licence names a new installation id that the
    /// buyer's installation takes on at bootstrap. The signing key is opened with
    /// Licensing:SigningKeyPassword.
    /// </summary>
    public Task<IssuedLicenseResponse> IssueLicenseForFulfillmentAsync(long assignmentId, DateTime? validUntil, CancellationToken cancellationToken)
        => IssueAsync(assignmentId, Guid.NewGuid().ToString("N"), DateTime.UtcNow, validUntil, _configuration["Licensing:SigningKeyPassword"], cancellationToken);

    // --- this installation ------------------------------------------------------------------

    public async Task<InstallationBootstrapResponse> BootstrapInstallationAsync(InstallationBootstrapRequest request, CancellationToken cancellationToken)
    {
        (LicensePayload payload, IReadOnlyCollection<ComponentKeyPayload> keys, IReadOnlyCollection<string> rawKeys) = ReadLicenseFile(request.LicenseJson, DateTime.UtcNow);

        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using DbTransaction transaction = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        // The whole licence file was verified before the connection opened, so a bad file or key
        // writes nothing. A different stored installation id throws here, and the transaction is
        // never committed.
        await SaveInstallationAsync(connection, transaction, payload.InstallationId, payload.SchoolName, payload.SchoolAddress, payload.CustomerId, payload.AssignmentId, cancellationToken).ConfigureAwait(false);
        var activated = new List<string>();
        // ReadLicenseFile fills keys and rawKeys pairwise, so Zip keeps each payload with the key
        // text it came from.
        foreach ((ComponentKeyPayload key, string rawKey) in keys.Zip(rawKeys))
        {
            // A component missing from this catalogue is skipped rather than failing the
            // bootstrap, and it is left out of the activated list.
            if (await SaveActivationAsync(connection, transaction, key, rawKey, cancellationToken).ConfigureAwait(false) is not null)
            {
                activated.Add(key.ComponentKey);
            }
        }
        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        return new InstallationBootstrapResponse(payload.AssignmentId, payload.RootUsername, payload.SchoolName, payload.InstallationId, activated);
    }

    public async Task<LicenseActivationResponse> ActivateComponentAsync(ActivateComponentRequest request, CancellationToken cancellationToken)
    {
        // Signature, installation and date checks all run before the transaction opens.
        ComponentKeyPayload key = ReadActivationKey(request, DateTime.UtcNow);

        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using DbTransaction transaction = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        // Null address, customer and assignment keep what the bootstrap stored, but the school
        // name is replaced by the key's.
        await SaveInstallationAsync(connection, transaction, key.InstallationId, key.SchoolName, null, null, null, cancellationToken).ConfigureAwait(false);
        // Unlike the bootstrap, an unknown component fails the whole activation here. The key text
        // is stored trimmed, as the bootstrap stores it.
        ActivationRow activation = await SaveActivationAsync(connection, transaction, key, request.ComponentLicenseKey.Trim(), cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException($"{key.ComponentKey} is not a component of this installation's catalogue.");
        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        return new LicenseActivationResponse(activation.ComponentKey, activation.ComponentName, key.SchoolName, activation.Status, activation.ActivatedAt);
    }

    public async Task<LicenseStateResponse> GetLicenseStateAsync(CancellationToken cancellationToken)
    {
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        bool enforcement = await LoadEnforcementAsync(connection, cancellationToken).ConfigureAwait(false);
        InstallationRow? installation = await LoadInstallationAsync(connection, cancellationToken).ConfigureAwait(false);
        // Rows are re-verified on every call. An expired key, or one that no longer verifies,
        // drops out without any write.
        ActivationRow[] activations = (await LoadActivationsAsync(connection, null, cancellationToken).ConfigureAwait(false))
            .Where(row => IsActivationInForce(row, installation, DateTime.UtcNow))
            .ToArray();
        HashSet<string> active = activations.Select(row => row.ComponentKey).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // This route list comes from LicenseComponentRoute and is separate from
        // ApiComponentRoutes, which is what ResolveApiComponent uses.
        IEnumerable<RouteRow> routes = await connection.QueryAsync<RouteRow>(new CommandDefinition("""
            SELECT component.ComponentKey, route.RoutePrefix
            FROM admin.LicenseComponentRoute route
            INNER JOIN admin.LicenseComponent component ON component.ComponentID=route.ComponentID
            ORDER BY route.RoutePrefix;
            """, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // With no installation row, every component is inactive and the school fields are empty.
        return new LicenseStateResponse(
            enforcement,
            installation?.SchoolName ?? string.Empty,
            installation?.SchoolAddress ?? string.Empty,
            installation?.HasLogo ?? false,
            active.ToArray(),
            activations.Select(row => new ActiveComponentResponse(row.ComponentKey, row.ComponentName, row.Status, row.ActivatedAt)).ToArray(),
            routes.Select(route => new LicensedRouteResponse(route.ComponentKey, route.RoutePrefix, active.Contains(route.ComponentKey))).ToArray());
    }

    public async Task SetEnforcementAsync(bool enabled, CancellationToken cancellationToken)
    {
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The Global row is updated first, and inserted only when none matched. The value is
        // stored as lowercase true or false.
        await connection.ExecuteAsync(new CommandDefinition("""
            UPDATE admin.SystemSetting SET SettingValue=@Value
            WHERE SettingKey=@SettingKey AND Scope=N'Global' AND CampusID IS NULL;
            IF @@ROWCOUNT=0
                INSERT INTO admin.SystemSetting(SettingKey, SettingValue, ValueType, Scope, CampusID, IsEncrypted)
                VALUES(@SettingKey, @Value, N'Boolean', N'Global', NULL, 0);
            """, new { SettingKey = EnforcementSettingKey, Value = enabled ? "true" : "false" }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    public Task<string?> ResolveApiComponentAsync(string requestPath, CancellationToken cancellationToken)
        => Task.FromResult(ResolveApiComponent(requestPath));

    /// <summary>
    /// Drops the /api/v1 (or /api) prefix and the query, then takes the longest route prefix that
    /// matches whole segments: "/api/v1/finance/payroll/runs" is PAYROLL, "/api/v1/finance/invoices"
    /// is FEES and "/api/v1/settings" is null.
    /// </summary>
    public static string? ResolveApiComponent(string requestPath)
    {
        // The query is dropped and trailing slashes are trimmed, so "/api/v1/exams/?x=1" becomes
        // "/api/v1/exams".
        string path = (requestPath ?? string.Empty).Split('?')[0].TrimEnd('/');
        // /api/v1 is tried first. Stripping /api first would leave "/v1/...", which matches no
        // route.
        foreach (string prefix in new[] { "/api/v1", "/api" })
        {
            // The prefix must end at a segment boundary, so "/apix/exams" is not stripped and
            // resolves to null.
            if (path.Equals(prefix, StringComparison.OrdinalIgnoreCase) || path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
            {
                path = path[prefix.Length..];
                break;
            }
        }
        // Whole segments only. "/communication-admin/leave-types/3" is LEAVE and
        // "/communication-admin/notes" is COMMUNICATION, while "/communication-admin" never
        // matches "/communication". A bare "/api" leaves an empty path, which resolves to null.
        return ApiComponentRoutes
            .Where(route => path.Equals(route.Prefix, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(route.Prefix + "/", StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(route => route.Prefix.Length)
            .Select(route => route.ComponentKey)
            .FirstOrDefault();
    }

    public async Task<bool> IsComponentActiveAsync(string componentKey, CancellationToken cancellationToken)
    {
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        InstallationRow? installation = await LoadInstallationAsync(connection, cancellationToken).ConfigureAwait(false);
        // The key is trimmed and upper-cased, the same form SaveActivationAsync uses to look up
        // components.
        IReadOnlyCollection<ActivationRow> activations = await LoadActivationsAsync(connection, componentKey.Trim().ToUpperInvariant(), cancellationToken).ConfigureAwait(false);
        // False when there is no installation row or no matching activation.
        return activations.Any(row => IsActivationInForce(row, installation, DateTime.UtcNow));
    }

    public async Task<LicensedBranding?> GetLicensedBrandingAsync(CancellationToken cancellationToken)
    {
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // SaveInstallationAsync refuses any second installation id, so TOP (1) picks this
        // installation's row. With no installation row the result is null.
        return await connection.QuerySingleOrDefaultAsync<LicensedBranding>(new CommandDefinition("""
            SELECT TOP (1) installation.SchoolName, installation.SchoolAddress, customer.LogoContent, customer.LogoContentType
            FROM admin.LicenseInstallation installation
            LEFT JOIN admin.SaleCustomer customer ON customer.CustomerID=installation.CustomerID;
            """, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    // --- rules that run before the database ---------------------------------------------------

    public static void EnsurePackageRequest(SaveSalePackageRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.PackageCode) || string.IsNullOrWhiteSpace(request.PackageName))
        {
            throw new InvalidOperationException("Package code and name are required.");
        }
        // Keys that are all blank count as none.
        if (NormalizeKeys(request.ComponentKeys).Count == 0)
        {
            throw new InvalidOperationException("Select at least one component for the package.");
        }
    }

    public static void EnsureCustomerRequest(SaveSaleCustomerRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerCode) || string.IsNullOrWhiteSpace(request.SchoolName))
        {
            throw new InvalidOperationException("Customer code and school name are required.");
        }
    }

    public static void EnsureIssueRequest(IssueLicenseRequest request)
    {
        if (request.AssignmentId <= 0)
        {
            throw new InvalidOperationException("Choose a package assignment to license.");
        }
        if (string.IsNullOrWhiteSpace(request.InstallationId))
        {
            throw new InvalidOperationException("The installation id is required.");
        }
        // A null ValidUntil means no expiry. Otherwise it must be strictly after ValidFrom, so
        // equal dates are refused.
        if (request.ValidUntil is { } until && until <= request.ValidFrom)
        {
            throw new InvalidOperationException("Valid until must be later than valid from.");
        }
    }

    /// <summary>
    /// The key must verify, name the installation it is activated on and be within its dates.
    /// </summary>
    public ComponentKeyPayload ReadActivationKey(ActivateComponentRequest request, DateTime utcNow)
    {
        // A key that does not verify reads as null.
        ComponentKeyPayload key = _signer.ReadComponentKey(request.ComponentLicenseKey)
            ?? throw new InvalidOperationException("The component licence key is not valid.");
        // Installation ids are compared trimmed and ignoring case.
        if (!string.Equals(key.InstallationId, request.InstallationId?.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("The component licence key was issued for another installation.");
        }
        // Dates are checked only after the signature, so the values checked are the signed ones.
        EnsureWithinDates(key.ValidFrom, key.ValidUntil, utcNow);
        return key;
    }

    /// <summary>
    /// Reads a license.json (an IssuedLicenseResponse): the licence signature and every component key
    /// must verify and name the licence's installation, and the licence must be within its dates.
    /// </summary>
    public (LicensePayload Payload, IReadOnlyCollection<ComponentKeyPayload> Keys, IReadOnlyCollection<string> RawKeys) ReadLicenseFile(string? licenseJson, DateTime utcNow)
    {
        IssuedLicenseResponse? license;
        try
        {
            // Blank input and malformed JSON end in the same error as a bad signature.
            license = string.IsNullOrWhiteSpace(licenseJson) ? null : JsonSerializer.Deserialize<IssuedLicenseResponse>(licenseJson, JsonOptions);
        }
        catch (JsonException)
        {
            license = null;
        }
        if (license is null || string.IsNullOrWhiteSpace(license.LicensePayload) || string.IsNullOrWhiteSpace(license.Signature)
            || !_signer.Verify(license.LicensePayload, license.Signature, license.PublicKeyThumbprint))
        {
            throw new InvalidOperationException("The licence file is not a valid signed licence.");
        }
        LicensePayload payload = JsonSerializer.Deserialize<LicensePayload>(license.LicensePayload, JsonOptions)
            ?? throw new InvalidOperationException("The licence file is not a valid signed licence.");
        // ValidFrom is inclusive and ValidUntil exclusive.
        EnsureWithinDates(payload.ValidFrom, payload.ValidUntil, utcNow);
        var keys = new List<ComponentKeyPayload>();
        var rawKeys = new List<string>();
        // A licence with no component keys still bootstraps the installation, with nothing
        // activated.
        foreach (ComponentLicenseKeyResponse component in license.ComponentKeys ?? [])
        {
            // Every key must name the licence's installation. One bad key fails the whole file.
            keys.Add(ReadActivationKey(new ActivateComponentRequest(component.LicenseKey, payload.InstallationId), utcNow));
            // Kept trimmed so the stored key text matches what ActivateComponentAsync stores.
            rawKeys.Add(component.LicenseKey.Trim());
        }
        return (payload, keys, rawKeys);
    }

    private static void EnsureWithinDates(DateTime validFrom, DateTime? validUntil, DateTime utcNow)
    {
        // With ValidFrom equal to now the licence passes. With ValidUntil equal to now it has
        // already expired.
        if (validFrom > utcNow)
        {
            throw new InvalidOperationException("The licence is not valid yet.");
        }
        if (validUntil is { } until && until <= utcNow)
        {
            throw new InvalidOperationException("The licence has expired.");
        }
    }

    /// <summary>
    /// The stored state decides, and a stored row counts only if its key still verifies.
    /// </summary>
    private bool IsActivationInForce(ActivationRow row, InstallationRow? installation, DateTime utcNow)
    {
        // Only Active rows for the stored installation count. With no installation row, nothing
        // counts.
        if (installation is null || !row.Status.Equals("Active", StringComparison.OrdinalIgnoreCase)
            || !string.Equals(row.InstallationId, installation.InstallationId, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }
        // The stored key is verified again and must name the row's component and installation, so
        // a key copied into another row does not count.
        ComponentKeyPayload? key = _signer.ReadComponentKey(row.LicenseKey);
        return key is not null
            && key.ComponentKey.Equals(row.ComponentKey, StringComparison.OrdinalIgnoreCase)
            && key.InstallationId.Equals(installation.InstallationId, StringComparison.OrdinalIgnoreCase)
            && key.ValidFrom <= utcNow
            && (key.ValidUntil is null || key.ValidUntil > utcNow);
    }

    /// <summary>
    /// Blank keys are dropped and the rest trimmed and upper-cased. For example [" exams", "EXAMS",
    /// ""] gives {"EXAMS"}.
    /// </summary>
    private static HashSet<string> NormalizeKeys(IEnumerable<string>? keys)
        => (keys ?? []).Where(key => !string.IsNullOrWhiteSpace(key))
            .Select(key => key.Trim().ToUpperInvariant())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

    // --- data access ------------------------------------------------------------------------

    private async Task<IssuedLicenseResponse> IssueAsync(long assignmentId, string installationId, DateTime validFrom, DateTime? validUntil, string? password, CancellationToken cancellationToken)
    {
        using DbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // A missing assignment or package throws before anything is signed or written.
        PackageAssignmentResponse assignment = (await LoadAssignmentsAsync(connection, assignmentId, cancellationToken).ConfigureAwait(false)).SingleOrDefault()
            ?? throw new InvalidOperationException("The package assignment was not found.");
        string? schoolAddress = await connection.ExecuteScalarAsync<string?>(new CommandDefinition(
            "SELECT SchoolAddress FROM admin.SaleCustomer WHERE CustomerID=@CustomerId;",
            new { assignment.CustomerId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        SalePackageDetailResponse package = await GetPackageAsync(assignment.SalePackageId, cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("The assigned sale package was not found.");
        PackageCatalogResponse catalog = await GetPackageCatalogAsync(cancellationToken).ConfigureAwait(false);
        // A key missing from the catalogue uses the key itself as its name.
        Dictionary<string, string> names = catalog.Components.ToDictionary(c => c.ComponentKey, c => c.ComponentName, StringComparer.OrdinalIgnoreCase);

        // "LIC-", then a 14-digit UTC timestamp, then 6 random hex characters. Two licences issued
        // in the same second differ only by the random part.
        string licenseNumber = $"LIC-{DateTime.UtcNow:yyyyMMddHHmmss}-{RandomNumberGenerator.GetHexString(6)}";
        var payload = new LicensePayload(licenseNumber, assignment.AssignmentId, assignment.CustomerId, assignment.CustomerCode, assignment.SchoolName,
            schoolAddress, assignment.PackageCode, assignment.RootUsername, installationId, validFrom, validUntil, package.ComponentKeys);
        // This exact string is signed, stored and returned. ReadLicenseFile verifies it as it is,
        // so it must not be re-serialized anywhere on the way.
        string payloadJson = JsonSerializer.Serialize(payload, JsonOptions);
        (string signature, string thumbprint) = _signer.Sign(payloadJson, password);
        // Each component gets its own key, signed with the same password and naming the same
        // licence number, installation and dates.
        ComponentLicenseKeyResponse[] keys = package.ComponentKeys
            .Select(key => new ComponentLicenseKeyResponse(key, names.GetValueOrDefault(key, key),
                _signer.CreateComponentKey(new ComponentKeyPayload(licenseNumber, key, installationId, assignment.SchoolName, validFrom, validUntil), password)))
            .ToArray();

        using DbTransaction transaction = await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        // All signing happens before the transaction, so a signing failure writes nothing. The
        // licence and its component rows commit together.
        long issuedLicenseId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
            INSERT INTO admin.IssuedLicense(LicenseNumber, AssignmentID, CustomerID, SalePackageID, InstallationID, ValidFrom, ValidUntil,
                LicensePayload, Signature, PublicKeyThumbprint, Status, IssuedAt)
            VALUES(@LicenseNumber, @AssignmentId, @CustomerId, @SalePackageId, @InstallationId, @ValidFrom, @ValidUntil,
                @LicensePayload, @Signature, @Thumbprint, N'Active', SYSUTCDATETIME());
            SELECT CAST(SCOPE_IDENTITY() AS bigint);
            """, new
        {
            LicenseNumber = licenseNumber,
            assignment.AssignmentId,
            assignment.CustomerId,
            assignment.SalePackageId,
            InstallationId = installationId,
            ValidFrom = validFrom,
            ValidUntil = validUntil,
            LicensePayload = payloadJson,
            Signature = signature,
            Thumbprint = thumbprint
        }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Dapper runs this insert once per element of the sequence.
        await connection.ExecuteAsync(new CommandDefinition("""
            INSERT INTO admin.IssuedLicenseComponent(IssuedLicenseID, ComponentKey, LicenseKey)
            VALUES(@IssuedLicenseId, @ComponentKey, @LicenseKey);
            """, keys.Select(key => new { IssuedLicenseId = issuedLicenseId, key.ComponentKey, key.LicenseKey }), transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        // This is the licence file content that ReadLicenseFile later reads back as an
        // IssuedLicenseResponse.
        return new IssuedLicenseResponse(issuedLicenseId, licenseNumber, payloadJson, signature, thumbprint, keys);
    }

    private static async Task<IReadOnlyCollection<LicenseComponentResponse>> LoadComponentsAsync(DbConnection connection, CancellationToken cancellationToken)
    {
        IEnumerable<ComponentRow> components = await connection.QueryAsync<ComponentRow>(new CommandDefinition("""
            SELECT ComponentID AS ComponentId, ComponentKey, ComponentName, Description, IsCore, SortOrder
            FROM admin.LicenseComponent
            ORDER BY SortOrder, ComponentKey;
            """, cancellationToken: cancellationToken)).ConfigureAwait(false);
        IEnumerable<DependencyRow> dependencies = await connection.QueryAsync<DependencyRow>(new CommandDefinition("""
            SELECT dependency.ComponentID AS ComponentId, required.ComponentKey, required.ComponentName, COALESCE(dependency.Remarks, N'') AS Remarks
            FROM admin.LicenseComponentDependency dependency
            INNER JOIN admin.LicenseComponent required ON required.ComponentID=dependency.RequiredComponentID;
            """, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // A component with no dependencies gets an empty group from the lookup, so its
        // Dependencies array is empty.
        ILookup<long, DependencyRow> byComponent = dependencies.ToLookup(row => row.ComponentId);
        return components.Select(row => new LicenseComponentResponse(row.ComponentId, row.ComponentKey, row.ComponentName, row.Description, row.IsCore, row.SortOrder,
                byComponent[row.ComponentId].Select(d => new LicenseDependencyResponse(d.ComponentKey, d.ComponentName, d.Remarks)).ToArray()))
            .ToArray();
    }

    /// <summary>
    /// A package with no links shows a ComponentCount of 0.
    /// </summary>
    private static async Task<IReadOnlyCollection<SalePackageResponse>> LoadPackagesAsync(DbConnection connection, CancellationToken cancellationToken)
        => (await connection.QueryAsync<SalePackageResponse>(new CommandDefinition("""
            SELECT package.SalePackageID AS SalePackageId, package.PackageCode, package.PackageName, COALESCE(package.Description, N'') AS Description,
                   package.Status, (SELECT COUNT(1) FROM admin.SalePackageComponent link WHERE link.SalePackageID=package.SalePackageID) AS ComponentCount,
                   package.UpdatedAt
            FROM admin.SalePackage package
            ORDER BY package.PackageName;
            """, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// Logo bytes are not loaded. HasLogo is false for a null or empty logo.
    /// </summary>
    private static async Task<IReadOnlyCollection<SaleCustomerResponse>> LoadCustomersAsync(DbConnection connection, CancellationToken cancellationToken)
        => (await connection.QueryAsync<SaleCustomerResponse>(new CommandDefinition("""
            SELECT CustomerID AS CustomerId, CustomerCode, SchoolName, SchoolAddress, ContactName, ContactEmail, ContactPhone, OtherInfo,
                   CAST(CASE WHEN DATALENGTH(LogoContent) > 0 THEN 1 ELSE 0 END AS bit) AS HasLogo, IsActive
            FROM admin.SaleCustomer
            ORDER BY SchoolName;
            """, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// A null id returns every assignment, newest first. The inner joins leave out assignments
    /// whose customer or package row is missing.
    /// </summary>
    private static async Task<IReadOnlyCollection<PackageAssignmentResponse>> LoadAssignmentsAsync(DbConnection connection, long? assignmentId, CancellationToken cancellationToken)
        => (await connection.QueryAsync<PackageAssignmentResponse>(new CommandDefinition("""
            SELECT assignment.AssignmentID AS AssignmentId, assignment.CustomerID AS CustomerId, customer.CustomerCode, customer.SchoolName,
                   assignment.SalePackageID AS SalePackageId, package.PackageCode, package.PackageName,
                   assignment.RootUsername, assignment.RootUserProvisioned, assignment.AssignedAt
            FROM admin.CustomerPackageAssignment assignment
            INNER JOIN admin.SaleCustomer customer ON customer.CustomerID=assignment.CustomerID
            INNER JOIN admin.SalePackage package ON package.SalePackageID=assignment.SalePackageID
            WHERE @AssignmentId IS NULL OR assignment.AssignmentID=@AssignmentId
            ORDER BY assignment.AssignedAt DESC;
            """, new { AssignmentId = assignmentId }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// A missing setting leaves enforcement on.
    /// </summary>
    private static async Task<bool> LoadEnforcementAsync(DbConnection connection, CancellationToken cancellationToken)
    {
        string? value = await connection.ExecuteScalarAsync<string?>(new CommandDefinition("""
            SELECT TOP (1) SettingValue FROM admin.SystemSetting
            WHERE SettingKey=@SettingKey AND Scope=N'Global' AND CampusID IS NULL;
            """, new { SettingKey = EnforcementSettingKey }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // A missing, blank or unparseable value leaves enforcement on. Only a value that
        // bool.TryParse reads as false, in any letter case, turns it off.
        return !bool.TryParse(value?.Trim(), out bool enabled) || enabled;
    }

    /// <summary>
    /// A missing customer row gives HasLogo false.
    /// </summary>
    private static Task<InstallationRow?> LoadInstallationAsync(DbConnection connection, CancellationToken cancellationToken)
        => connection.QuerySingleOrDefaultAsync<InstallationRow?>(new CommandDefinition("""
            SELECT TOP (1) installation.InstallationID AS InstallationId, installation.SchoolName, installation.SchoolAddress,
                   CAST(CASE WHEN DATALENGTH(customer.LogoContent) > 0 THEN 1 ELSE 0 END AS bit) AS HasLogo
            FROM admin.LicenseInstallation installation
            LEFT JOIN admin.SaleCustomer customer ON customer.CustomerID=installation.CustomerID;
            """, cancellationToken: cancellationToken));

    private static async Task<IReadOnlyCollection<ActivationRow>> LoadActivationsAsync(DbConnection connection, string? componentKey, CancellationToken cancellationToken)
        => (await connection.QueryAsync<ActivationRow>(new CommandDefinition("""
            SELECT component.ComponentKey, component.ComponentName, activation.InstallationID AS InstallationId,
                   activation.LicenseKey, activation.Status, activation.ActivatedAt
            FROM admin.LicenseActivation activation
            INNER JOIN admin.LicenseComponent component ON component.ComponentID=activation.ComponentID
            WHERE @ComponentKey IS NULL OR component.ComponentKey=@ComponentKey
            ORDER BY component.SortOrder;
            """, new { ComponentKey = componentKey }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// The installation row is written once; a key for another installation is refused.
    /// </summary>
    private static async Task SaveInstallationAsync(DbConnection connection, DbTransaction transaction, string installationId, string schoolName, string? schoolAddress, long? customerId, long? assignmentId, CancellationToken cancellationToken)
    {
        // UPDLOCK with HOLDLOCK keeps the read range locked until the transaction ends. Two
        // bootstraps therefore cannot both find the table empty and store different ids.
        string? existing = await connection.ExecuteScalarAsync<string?>(new CommandDefinition(
            "SELECT TOP (1) InstallationID FROM admin.LicenseInstallation WITH (UPDLOCK, HOLDLOCK);",
            transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // An id that differs only in case is not a conflict.
        if (existing is not null && !existing.Equals(installationId, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("This installation is licensed under another installation id.");
        }
        // Null address, customer and assignment keep their stored values. ActivatedAt is set only
        // on the first insert.
        await connection.ExecuteAsync(new CommandDefinition("""
            IF EXISTS (SELECT 1 FROM admin.LicenseInstallation WHERE InstallationID=@InstallationId)
                UPDATE admin.LicenseInstallation
                SET SchoolName=@SchoolName, SchoolAddress=COALESCE(@SchoolAddress, SchoolAddress),
                    CustomerID=COALESCE(@CustomerId, CustomerID), AssignmentID=COALESCE(@AssignmentId, AssignmentID), UpdatedAt=SYSUTCDATETIME()
                WHERE InstallationID=@InstallationId;
            ELSE
                INSERT INTO admin.LicenseInstallation(InstallationID, SchoolName, SchoolAddress, CustomerID, AssignmentID, ActivatedAt, UpdatedAt)
                VALUES(@InstallationId, @SchoolName, @SchoolAddress, @CustomerId, @AssignmentId, SYSUTCDATETIME(), SYSUTCDATETIME());
            """, new { InstallationId = installationId, SchoolName = schoolName, SchoolAddress = schoolAddress, CustomerId = customerId, AssignmentId = assignmentId },
            transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Upserts the activation of one verified key; null when the component is not in the catalogue.
    /// </summary>
    private static Task<ActivationRow?> SaveActivationAsync(DbConnection connection, DbTransaction transaction, ComponentKeyPayload key, string licenseKey, CancellationToken cancellationToken)
        => connection.QuerySingleOrDefaultAsync<ActivationRow?>(new CommandDefinition("""
            DECLARE @ComponentId bigint = (SELECT ComponentID FROM admin.LicenseComponent WHERE ComponentKey=@ComponentKey);
            IF @ComponentId IS NOT NULL
            BEGIN
                MERGE admin.LicenseActivation AS target
                USING (SELECT @ComponentId AS ComponentID, @InstallationId AS InstallationID) AS source
                    ON target.ComponentID=source.ComponentID AND target.InstallationID=source.InstallationID
                WHEN MATCHED THEN UPDATE SET LicenseNumber=@LicenseNumber, LicenseKey=@LicenseKey, ValidFrom=@ValidFrom, ValidUntil=@ValidUntil,
                    Status=N'Active', ActivatedAt=SYSUTCDATETIME()
                WHEN NOT MATCHED THEN INSERT(ComponentID, InstallationID, LicenseNumber, LicenseKey, ValidFrom, ValidUntil, Status, ActivatedAt)
                    VALUES(@ComponentId, @InstallationId, @LicenseNumber, @LicenseKey, @ValidFrom, @ValidUntil, N'Active', SYSUTCDATETIME());

                SELECT component.ComponentKey, component.ComponentName, activation.InstallationID AS InstallationId,
                       activation.LicenseKey, activation.Status, activation.ActivatedAt
                FROM admin.LicenseActivation activation
                INNER JOIN admin.LicenseComponent component ON component.ComponentID=activation.ComponentID
                WHERE activation.ComponentID=@ComponentId AND activation.InstallationID=@InstallationId;
            END
            """, new
        {
            ComponentKey = key.ComponentKey.Trim().ToUpperInvariant(),
            key.InstallationId,
            key.LicenseNumber,
            LicenseKey = licenseKey,
            key.ValidFrom,
            key.ValidUntil
        }, transaction, cancellationToken: cancellationToken));

    /// <summary>
    /// Dapper fills these positional records by constructor parameter name and type, which is why
    /// the queries alias ID columns, as in ComponentID AS ComponentId.
    /// </summary>
    private sealed record PackageRow(long SalePackageId, string PackageCode, string PackageName, string Description, string Status);
    private sealed record ComponentRow(long ComponentId, string ComponentKey, string ComponentName, string? Description, bool IsCore, int SortOrder);
    private sealed record DependencyRow(long ComponentId, string ComponentKey, string ComponentName, string Remarks);
    private sealed record RouteRow(string ComponentKey, string RoutePrefix);
    private sealed record InstallationRow(string InstallationId, string SchoolName, string? SchoolAddress, bool HasLogo);
    private sealed record ActivationRow(string ComponentKey, string ComponentName, string InstallationId, string LicenseKey, string Status, DateTime ActivatedAt);
}
