/*
 * Tests the licensing rules that need no database. These cover the API path-to-component mapping,
 * dependency checks on a package selection, and verification of ECDSA-signed component keys and
 * license files. They also cover requests that must be refused before a connection is made.
 * Signing and verification both read their keys from an in-memory configuration; the private key
 * is PEM-encrypted with OwnerPassword.
 */
using System.Security.Cryptography;
using System.Text.Json;
using BelbeTro.Licensing.Application;
using BelbeTro.Licensing.Contracts;
using Microsoft.Extensions.Configuration;

namespace BelbeTro.Licensing.Tests;

public sealed class LicensingRulesTests
{
    private const string OwnerPassword = "owner-pass";
    /// <summary>
    /// Captured once. Keys are signed valid from a day before this instant to thirty days after it,
    /// and every check is made against it.
    /// </summary>
    private static readonly DateTime Now = DateTime.UtcNow;
    /// <summary>
    /// Built once for the class, so every key signed and verified here shares one key pair.
    /// </summary>
    private static readonly IConfiguration Keys = KeyConfiguration(withPublicKey: true);

    /// <summary>
    /// Every call makes a new P-256 key pair. With withPublicKey false, the private key is still
    /// present but no public key is configured.
    /// </summary>
    private static IConfiguration KeyConfiguration(bool withPublicKey)
    {
        using ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // The private key is stored as encrypted PKCS#8 PEM with AES-256-CBC, SHA-256 and 1000
        // iterations, so signing needs OwnerPassword.
        var values = new Dictionary<string, string?>
        {
            ["Licensing:SigningKeyPem"] = key.ExportEncryptedPkcs8PrivateKeyPem(OwnerPassword, new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000)),
            ["Licensing:PublicKeyPem"] = withPublicKey ? key.ExportSubjectPublicKeyInfoPem() : null
        };
        return new ConfigurationBuilder().AddInMemoryCollection(values).Build();
    }

    /// <summary>
    /// Signs a key for one component and installation, valid from Now minus one day to Now plus
    /// thirty days.
    /// </summary>
    private static string ComponentKey(string component = "FEES", string installation = "INST-1")
        => new LicenseSigner(Keys).CreateComponentKey(new ComponentKeyPayload("LIC-1", component, installation, "Green School", Now.AddDays(-1), Now.AddDays(30)), OwnerPassword);

    /// <summary>
    /// "/api/v1/financial-reports" gets no component, so "finance" must match a whole segment, not
    /// a text prefix. The "?page=2" query is ignored.
    /// </summary>
    [Theory]
    [InlineData("/api/v1/finance/payroll/runs", "PAYROLL")]
    [InlineData("/api/v1/finance/invoices?page=2", "FEES")]
    [InlineData("/api/v1/online-assessments/intelligence", "ASSESSMENT_INTELLIGENCE")]
    [InlineData("/api/v1/financial-reports", null)]
    [InlineData("/api/v1/settings", null)]
    public void Api_paths_map_to_the_component_of_their_longest_whole_segment_prefix(string path, string? expected)
        => Assert.Equal(expected, LicensingService.ResolveApiComponent(path));

    [Fact]
    public void A_package_must_hold_every_dependency_of_its_components()
    {
        LicenseComponentResponse[] catalog =
        [
            new(1, "MASTER_DATA", "Master data", null, true, 1, []),
            new(2, "ATTENDANCE", "Attendance", null, false, 2, [new("MASTER_DATA", "Master data", "")]),
        ];

        // "attendance" matches ATTENDANCE regardless of case. GHOST is not in the catalog.
        PackageValidationResponse missing = LicensingService.ValidateSelection(["attendance", "GHOST"], catalog);

        Assert.False(missing.IsValid);
        // Two remarks: one for ATTENDANCE lacking MASTER_DATA and one for the unknown GHOST.
        Assert.Equal(2, missing.Remarks.Count);
        Assert.Contains(missing.Remarks, remark => remark.ComponentKey == "ATTENDANCE" && remark.RequiredComponentKey == "MASTER_DATA");
        Assert.True(LicensingService.ValidateSelection(["ATTENDANCE", "MASTER_DATA"], catalog).IsValid);
    }

    [Fact]
    public void A_component_key_activates_only_when_signed_for_this_installation_and_in_date_and_a_public_key_is_configured()
    {
        var service = new LicensingService(new UnreachableDatabase(), Keys);
        string key = ComponentKey();
        string[] parts = key.Split('.');
        // Joins the first dot-separated part of a PAYROLL key to the second part of the FEES key.
        // Such a mix must not verify.
        string tampered = ComponentKey("PAYROLL").Split('.')[0] + "." + parts[1];

        Assert.Equal("FEES", service.ReadActivationKey(new ActivateComponentRequest(key, "INST-1"), Now).ComponentKey);
        Assert.Throws<InvalidOperationException>(() => service.ReadActivationKey(new ActivateComponentRequest(key, "INST-2"), Now));
        // Thirty-one days on is past the key's thirty-day end.
        Assert.Throws<InvalidOperationException>(() => service.ReadActivationKey(new ActivateComponentRequest(key, "INST-1"), Now.AddDays(31)));
        Assert.Throws<InvalidOperationException>(() => service.ReadActivationKey(new ActivateComponentRequest(tampered, "INST-1"), Now));
        var unconfigured = new LicensingService(new UnreachableDatabase(), KeyConfiguration(withPublicKey: false));
        // With no public key configured, even a correctly signed key is refused.
        Assert.Throws<InvalidOperationException>(() => unconfigured.ReadActivationKey(new ActivateComponentRequest(key, "INST-1"), Now));
    }

    [Fact]
    public async Task Requests_that_break_a_rule_are_refused_before_the_database()
    {
        var service = new LicensingService(new UnreachableDatabase(), Keys);

        // A code of only spaces is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.SavePackageAsync(new SaveSalePackageRequest(null, " ", "Core", null, ["CORE"]), default));
        // A component key of only spaces is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.SavePackageAsync(new SaveSalePackageRequest(null, "CORE", "Core", null, [" "]), default));
        // Badly formed base64 logo data fails with FormatException rather than
        // InvalidOperationException.
        await Assert.ThrowsAsync<FormatException>(() => service.SaveCustomerAsync(new SaveSaleCustomerRequest(null, "C1", "Green School", "", "", "", "", "", "not base64!", "image/png"), default));
        // An end date before the start date is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.IssueLicenseAsync(new IssueLicenseRequest(7, Now, Now.AddDays(-1), "INST-1", OwnerPassword), default));
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.ActivateComponentAsync(new ActivateComponentRequest("not-a-key", "INST-1"), default));
        // The wrong password cannot decrypt the signing key, and the failure surfaces as
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new LicenseSigner(Keys).Sign("payload", "wrong password"));
    }

    [Fact]
    public async Task Bootstrap_reads_a_signed_license_file_and_refuses_an_altered_one()
    {
        var service = new LicensingService(new UnreachableDatabase(), Keys);
        var signer = new LicenseSigner(Keys);
        // Serialized with the web defaults, the same settings as the signed text, so the body
        // signed here is exactly the body later checked.
        string payload = JsonSerializer.Serialize(new LicensePayload("LIC-1", 5, 3, "C1", "Green School", null, "CORE", "admin", "INST-1", Now.AddDays(-1), null, ["FEES"]), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        (string signature, string thumbprint) = signer.Sign(payload, OwnerPassword);
        // Wraps a body in a license file that always carries the signature made over the unaltered
        // payload.
        string Json(string body) => JsonSerializer.Serialize(new IssuedLicenseResponse(1, "LIC-1", body, signature, thumbprint, [new("FEES", "Fees", ComponentKey())]));

        // An intact file passes verification and goes on to the database.
        await Assert.ThrowsAsync<DatabaseReached>(() => service.BootstrapInstallationAsync(new InstallationBootstrapRequest(Json(payload), "Secret123"), default));
        // Changing one word of the body with the old signature kept makes the file fail
        // verification before any database work.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.BootstrapInstallationAsync(new InstallationBootstrapRequest(Json(payload.Replace("Green", "Other")), "Secret123"), default));
    }
}
