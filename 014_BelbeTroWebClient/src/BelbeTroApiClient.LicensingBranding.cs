/*
 * Wraps the sidebar menu, licensing, marketplace, billing and school branding calls of the API
 * client. Each remote call goes through SendAsync: on success it unwraps the envelope with
 * ReadEnvelopeAsync, and on failure it returns null or the message from ReadErrorMessageAsync.
 * Sidebar payloads are parsed by ParseSidebarMenuPayload, which finds the menu array with
 * TryGetMenuArrayJson and builds entries with ReadMenuEntries and the ReadJson helpers, all using
 * the case-insensitive TryGetProperty. Branding is cached as a task in _schoolBrandingTask. Calls
 * that change brand settings or customers clear that cache through RefreshSchoolBrandingAsync,
 * which reloads it and raises the change events.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace BelbeTro.Web.Client
{
    public sealed partial class BelbeTroApiClient
    {
        /// <summary>
        /// True only when there is a session and its SchoolName holds more than whitespace; a null
        /// session gives false.
        /// </summary>
        public bool IsTrialSession => !string.IsNullOrWhiteSpace(_session?.SchoolName);

        /// <summary>
        /// Same value as IsTrialSession; LoadSchoolBrandingAsync uses it to choose between
        /// session-based and server-based branding.
        /// </summary>
        public bool HasTrialSchoolContext => IsTrialSession;

        /// <summary>
        /// Uses the trimmed session school name when one is set, otherwise falls back to
        /// TrialSchoolName.
        /// </summary>
        public string TrialDisplaySchoolName => !string.IsNullOrWhiteSpace(_session?.SchoolName)
            ? _session.SchoolName.Trim()
            : TrialSchoolName;

        // Load sidebar menu entries from Application.SidebarMenu.
        // Accepts envelope data as a SidebarMenuEntry[] array or JSON string.
        // Returns null when the setting cannot be parsed.
        private static IReadOnlyList<SidebarMenuEntry>? ParseSidebarMenuPayload(string raw)
        {
            // Text starting with '<' cannot be JSON, so it is rejected as unparseable before
            // JsonDocument.Parse would throw on it.
            if (string.IsNullOrWhiteSpace(raw) || raw.TrimStart().StartsWith('<'))
            {
                return null;
            }

            try
            {
                // The outer document is parsed first because the menu may sit inside it as JSON
                // text in a string, which needs a second parse below.
                using var root = JsonDocument.Parse(raw);
                // A readable payload that holds no menu array yields an empty list, not null, so
                // callers can tell "no menu configured" apart from "payload could not be parsed".
                if (!TryGetMenuArrayJson(root.RootElement, out var settingJson) || string.IsNullOrWhiteSpace(settingJson))
                {
                    return Array.Empty<SidebarMenuEntry>();
                }

                // Re-parses the extracted text; when settingValue was a string that is not valid
                // JSON, this throws JsonException and the method returns null.
                using var document = JsonDocument.Parse(settingJson);
                // Valid JSON that is not an array, such as "{}", also counts as an empty menu.
                return document.RootElement.ValueKind == JsonValueKind.Array
                    ? ReadMenuEntries(document.RootElement)
                    : Array.Empty<SidebarMenuEntry>();
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Accepts three shapes: a bare array, {"data": [...]}, or {"data": {"settingValue": ...}}
        /// where settingValue is an array or a string holding JSON. Property names match
        /// case-insensitively, so "Data" or "SettingValue" also work. Returns the array as raw JSON
        /// text for the caller to parse.
        /// </summary>
        private static bool TryGetMenuArrayJson(JsonElement root, out string? settingJson)
        {
            settingJson = null;

            if (root.ValueKind == JsonValueKind.Array)
            {
                settingJson = root.GetRawText();
                return true;
            }

            if (!TryGetProperty(root, "data", out var data))
            {
                return false;
            }

            if (data.ValueKind == JsonValueKind.Array)
            {
                settingJson = data.GetRawText();
                return true;
            }

            if (data.ValueKind == JsonValueKind.Object
                && TryGetProperty(data, "settingValue", out var stored))
            {
                // A string settingValue yields its unescaped text, for example "[{\"id\":\"a\"}]"
                // becomes [{"id":"a"}]; an array yields its raw text; any other kind yields null.
                settingJson = stored.ValueKind switch
                {
                    JsonValueKind.String => stored.GetString(),
                    JsonValueKind.Array => stored.GetRawText(),
                    _ => null
                };

                // An empty or whitespace-only string counts as not found, so the caller returns an
                // empty list.
                return !string.IsNullOrWhiteSpace(settingJson);
            }

            return false;
        }

        /// <summary>
        /// Items that are not objects, or that lack a non-blank id, are skipped without error.
        /// Missing fields get defaults. For example, {"id":"reports"} gives MenuName "reports",
        /// Icon "bi-window", SortOrder 0, IsVisible and IsActive true, and null ParentMenuId, Route
        /// and Permission.
        /// </summary>
        private static IReadOnlyList<SidebarMenuEntry> ReadMenuEntries(JsonElement array)
        {
            var entries = new List<SidebarMenuEntry>();
            foreach (var item in array.EnumerateArray())
            {
                if (item.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }

                // Because ReadJsonString returns the raw text of non-string values, a numeric id
                // such as 7 becomes "7" and is kept.
                var id = ReadJsonString(item, "id", "Id");
                if (string.IsNullOrWhiteSpace(id))
                {
                    continue;
                }

                entries.Add(new SidebarMenuEntry
                {
                    Id = id,
                    MenuName = ReadJsonString(item, "menuName", "MenuName") ?? id,
                    ParentMenuId = EmptyToNull(ReadJsonString(item, "parentMenuId", "ParentMenuId", "parentMenuID")),
                    Route = EmptyToNull(ReadJsonString(item, "route", "Route")),
                    Icon = ReadJsonString(item, "icon", "Icon") ?? "bi-window",
                    SortOrder = ReadJsonInt(item, "sortOrder", "SortOrder"),
                    Permission = EmptyToNull(ReadJsonString(item, "permission", "Permission")),
                    IsVisible = ReadJsonBool(item, true, "isVisible", "IsVisible"),
                    IsActive = ReadJsonBool(item, true, "isActive", "IsActive")
                });
            }

            return entries;
        }

        private static string? EmptyToNull(string? value) =>
            string.IsNullOrWhiteSpace(value) ? null : value;

        /// <summary>
        /// Tries the names in order and returns the first one that is present and not null. A
        /// string yields its value and any other kind yields its raw JSON text, for example 12
        /// becomes "12". Because TryGetProperty also matches case-insensitively, the first name
        /// already matches any casing of itself.
        /// </summary>
        private static string? ReadJsonString(JsonElement element, params string[] names)
        {
            foreach (var name in names)
            {
                // An explicit JSON null is skipped so that a later name can still supply the
                // value; when every name is missing or null, the result is null.
                if (!TryGetProperty(element, name, out var property) || property.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined)
                {
                    continue;
                }

                return property.ValueKind == JsonValueKind.String
                    ? property.GetString()
                    : property.ToString();
            }

            return null;
        }

        /// <summary>
        /// Unlike ReadJsonString, a property that is present but unusable does not stop the search.
        /// A number that is not an Int32, such as 2.5, or a non-numeric string moves on to the next
        /// name, and the final default is 0. A string such as "15" parses to 15.
        /// </summary>
        private static int ReadJsonInt(JsonElement element, params string[] names)
        {
            foreach (var name in names)
            {
                if (!TryGetProperty(element, name, out var property))
                {
                    continue;
                }

                if (property.ValueKind == JsonValueKind.Number && property.TryGetInt32(out var number))
                {
                    return number;
                }

                if (property.ValueKind == JsonValueKind.String && int.TryParse(property.GetString(), out var parsed))
                {
                    return parsed;
                }
            }

            return 0;
        }

        /// <summary>
        /// Accepts JSON booleans or strings that bool.TryParse accepts, such as "false" in any
        /// casing. Numbers like 0 or 1 are not accepted and fall through to the next name, then to
        /// fallback.
        /// </summary>
        private static bool ReadJsonBool(JsonElement element, bool fallback, params string[] names)
        {
            foreach (var name in names)
            {
                if (!TryGetProperty(element, name, out var property))
                {
                    continue;
                }

                if (property.ValueKind is JsonValueKind.True or JsonValueKind.False)
                {
                    return property.GetBoolean();
                }

                if (property.ValueKind == JsonValueKind.String && bool.TryParse(property.GetString(), out var parsed))
                {
                    return parsed;
                }
            }

            return fallback;
        }

        /// <summary>
        /// Tries an exact-case lookup first, then scans the object's properties and returns the
        /// first one, in document order, whose name matches ignoring case.
        /// </summary>
        private static bool TryGetProperty(JsonElement element, string name, out JsonElement value)
        {
            if (element.TryGetProperty(name, out value))
            {
                return true;
            }

            if (element.ValueKind != JsonValueKind.Object)
            {
                value = default;
                return false;
            }

            foreach (var property in element.EnumerateObject())
            {
                if (!property.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                value = property.Value;
                return true;
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Stores the whole list as one global setting of type "Json", with the list serialized to
        /// JSON text. ParseSidebarMenuPayload accepts that text when it comes back as a string
        /// settingValue.
        /// </summary>
        public async Task<bool> SaveSidebarMenuAsync(IReadOnlyCollection<SidebarMenuEntry> entries)
        {
            var response = await SendAsync(HttpMethod.Post, "api/v1/settings", new UpsertSystemSettingRequest(
                "Application.SidebarMenu",
                JsonSerializer.Serialize(entries, JsonOptions),
                "Json",
                "Global",
                null,
                false));

            if (!response.IsSuccessStatusCode)
            {
                return false;
            }

            // Subscribers are notified only after the server accepted the save, so they never
            // reload a menu that was not stored.
            SidebarMenuChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Like the other single-result getters here, this returns null for any non-success status
        /// without reading an error message.
        /// </summary>
        public async Task<PackageCatalogResponse?> GetPackageCatalogAsync()
        {
            var response = await SendAsync(HttpMethod.Get, "api/v1/licensing/packages/catalog");
            return response.IsSuccessStatusCode
                ? await ReadEnvelopeAsync<PackageCatalogResponse>(response)
                : null;
        }

        public async Task<PublicPricingCatalogResponse?> GetPublicPricingAsync()
        {
            var response = await SendAsync(HttpMethod.Get, "api/v1/licensing/packages/public-pricing");
            return response.IsSuccessStatusCode
                ? await ReadEnvelopeAsync<PublicPricingCatalogResponse>(response)
                : null;
        }

        /// <summary>
        /// Like the other tuple-returning calls here, this gives a null Response and the server's
        /// error message on failure, and a null ErrorMessage on success.
        /// </summary>
        public async Task<(CreateStripeCheckoutResponse? Response, string? ErrorMessage)> CreateStripeCheckoutAsync(
            CreateStripeCheckoutRequest request)
        {
            var response = await SendAsync(HttpMethod.Post, "api/v1/billing/stripe/checkout", request);
            if (response.IsSuccessStatusCode)
            {
                return (await ReadEnvelopeAsync<CreateStripeCheckoutResponse>(response), null);
            }

            var message = await ReadErrorMessageAsync(response);
            return (null, message);
        }

        public async Task<MarketplaceCatalogResponse?> GetMarketplaceCatalogAsync()
        {
            var response = await SendAsync(HttpMethod.Get, "api/v1/licensing/marketplace/catalog");
            return response.IsSuccessStatusCode
                ? await ReadEnvelopeAsync<MarketplaceCatalogResponse>(response)
                : null;
        }

        public async Task<(MarketplaceQuoteResponse? Response, string? ErrorMessage)> QuoteMarketplaceAsync(
            MarketplaceQuoteRequest request)
        {
            var response = await SendAsync(HttpMethod.Post, "api/v1/licensing/marketplace/quote", request);
            if (response.IsSuccessStatusCode)
            {
                return (await ReadEnvelopeAsync<MarketplaceQuoteResponse>(response), null);
            }

            var message = await ReadErrorMessageAsync(response);
            return (null, message);
        }

        public async Task<(CreateStripeCheckoutResponse? Response, string? ErrorMessage)> CreateMarketplaceCheckoutAsync(
            CreateMarketplaceCheckoutRequest request)
        {
            // Uses the module checkout endpoint but the same response type as
            // CreateStripeCheckoutAsync.
            var response = await SendAsync(HttpMethod.Post, "api/v1/billing/stripe/checkout-modules", request);
            if (response.IsSuccessStatusCode)
            {
                return (await ReadEnvelopeAsync<CreateStripeCheckoutResponse>(response), null);
            }

            var message = await ReadErrorMessageAsync(response);
            return (null, message);
        }

        public async Task<(MarketplacePurchaseStatusResponse? Response, string? ErrorMessage)> GetMarketplacePurchaseAsync(
            Guid orderId,
            string email)
        {
            // The email is escaped with Uri.EscapeDataString so characters such as '+', '&' or '='
            // cannot break or alter the query string. For example, '+' becomes %2B instead of
            // being read as a space.
            var response = await SendAsync(
                HttpMethod.Get,
                $"api/v1/licensing/marketplace/purchases/{orderId}?email={Uri.EscapeDataString(email)}");

            if (response.IsSuccessStatusCode)
            {
                return (await ReadEnvelopeAsync<MarketplacePurchaseStatusResponse>(response), null);
            }

            var message = await ReadErrorMessageAsync(response);
            return (null, message);
        }

        public async Task<MarketplaceSharedInstallerInfo?> GetMarketplaceInstallerInfoAsync()
        {
            var response = await SendAsync(HttpMethod.Get, "api/v1/licensing/marketplace/installer");
            return response.IsSuccessStatusCode
                ? await ReadEnvelopeAsync<MarketplaceSharedInstallerInfo>(response)
                : null;
        }

        /// <summary>
        /// Returns the same type as GetMarketplaceInstallerInfoAsync but reads it from the
        /// cloud-pack endpoint.
        /// </summary>
        public async Task<MarketplaceSharedInstallerInfo?> GetMarketplaceCloudPackInfoAsync()
        {
            var response = await SendAsync(HttpMethod.Get, "api/v1/licensing/marketplace/cloud-pack");
            return response.IsSuccessStatusCode
                ? await ReadEnvelopeAsync<MarketplaceSharedInstallerInfo>(response)
                : null;
        }

        public async Task<MarketplacePricingWorkspaceResponse?> GetMarketplacePricingAsync()
        {
            var response = await SendAsync(HttpMethod.Get, "api/v1/licensing/marketplace/pricing");
            return response.IsSuccessStatusCode
                ? await ReadEnvelopeAsync<MarketplacePricingWorkspaceResponse>(response)
                : null;
        }

        public async Task<(MarketplacePricingWorkspaceResponse? Response, string? ErrorMessage)> SaveMarketplacePricingAsync(
            UpdateMarketplacePricingRequest request)
        {
            // Sends PUT and, on success, returns the pricing workspace in the server's reply
            // rather than the request.
            var response = await SendAsync(HttpMethod.Put, "api/v1/licensing/marketplace/pricing", request);
            if (response.IsSuccessStatusCode)
            {
                return (await ReadEnvelopeAsync<MarketplacePricingWorkspaceResponse>(response), null);
            }

            var message = await ReadErrorMessageAsync(response);
            return (null, message);
        }

        public async Task<SalePackageDetailResponse?> GetSalePackageAsync(long salePackageId)
        {
            var response = await SendAsync(HttpMethod.Get, $"api/v1/licensing/packages/{salePackageId}");
            return response.IsSuccessStatusCode
                ? await ReadEnvelopeAsync<SalePackageDetailResponse>(response)
                : null;
        }

        /// <summary>
        /// The body is the bare collection of component keys, serialized as a JSON array.
        /// </summary>
        public async Task<PackageValidationResponse?> ValidateSalePackageAsync(IReadOnlyCollection<string> componentKeys)
        {
            var response = await SendAsync(HttpMethod.Post, "api/v1/licensing/validate", componentKeys);
            return response.IsSuccessStatusCode
                ? await ReadEnvelopeAsync<PackageValidationResponse>(response)
                : null;
        }

        public async Task<(long? CustomerId, string? ErrorMessage)> SaveSaleCustomerAsync(SaveSaleCustomerRequest request)
        {
            var response = await SendAsync(HttpMethod.Post, "api/v1/licensing/customers", request);
            // The envelope is read only on success. An empty or null body leaves envelope null,
            // and the CustomerId returned below is then null even though the call succeeded.
            var envelope = response.IsSuccessStatusCode
                ? await response.Content.ReadFromJsonAsync<ApiEnvelope<long>>(JsonOptions)
                : null;

            if (!response.IsSuccessStatusCode)
            {
                var message = await ReadErrorMessageAsync(response);
                return (null, message);
            }

            // After a successful save, the cached branding is cleared and reloaded, and the change
            // events fire before the method returns.
            await RefreshSchoolBrandingAsync();
            return (envelope?.Data, null);
        }

        public async Task<CustomerDirectoryResponse?> GetCustomerDirectoryAsync()
        {
            var response = await SendAsync(HttpMethod.Get, "api/v1/licensing/customers/directory");
            return response.IsSuccessStatusCode
                ? await ReadEnvelopeAsync<CustomerDirectoryResponse>(response)
                : null;
        }

        public async Task<(bool Success, string? ErrorMessage)> DeleteSaleCustomerAsync(long customerId)
        {
            var response = await SendAsync(HttpMethod.Delete, $"api/v1/licensing/customers/{customerId}");
            if (response.IsSuccessStatusCode)
            {
                return (true, null);
            }

            var message = await ReadErrorMessageAsync(response);
            return (false, message);
        }

        public async Task<(long? SalePackageId, string? ErrorMessage)> SaveSalePackageAsync(SaveSalePackageRequest request)
        {
            var response = await SendAsync(HttpMethod.Post, "api/v1/licensing/packages", request);
            var envelope = response.IsSuccessStatusCode
                ? await response.Content.ReadFromJsonAsync<ApiEnvelope<long>>(JsonOptions)
                : null;

            // Follows the same pattern as SaveSaleCustomerAsync but does not refresh branding.
            return response.IsSuccessStatusCode
                ? (envelope?.Data, null)
                : (null, await ReadErrorMessageAsync(response));
        }

        public async Task<(bool Success, string? ErrorMessage)> DeleteSalePackageAsync(long salePackageId)
        {
            var response = await SendAsync(HttpMethod.Delete, $"api/v1/licensing/packages/{salePackageId}");
            if (response.IsSuccessStatusCode)
            {
                return (true, null);
            }

            var message = await ReadErrorMessageAsync(response);
            return (false, message);
        }

        public async Task<AssignmentWorkspaceResponse?> GetAssignmentWorkspaceAsync()
        {
            var response = await SendAsync(HttpMethod.Get, "api/v1/licensing/assignments");
            return response.IsSuccessStatusCode
                ? await ReadEnvelopeAsync<AssignmentWorkspaceResponse>(response)
                : null;
        }

        public async Task<(PackageAssignmentResponse? Assignment, string? ErrorMessage)> AssignPackageAsync(AssignPackageRequest request)
        {
            var response = await SendAsync(HttpMethod.Post, "api/v1/licensing/assignments", request);
            if (response.IsSuccessStatusCode)
            {
                var assignment = await ReadEnvelopeAsync<PackageAssignmentResponse>(response);
                return (assignment, null);
            }

            var message = await ReadErrorMessageAsync(response);
            return (null, message);
        }

        public async Task<(bool Success, string? ErrorMessage)> DeleteAssignmentAsync(long assignmentId)
        {
            var response = await SendAsync(HttpMethod.Delete, $"api/v1/licensing/assignments/{assignmentId}");
            if (response.IsSuccessStatusCode)
            {
                return (true, null);
            }

            var message = await ReadErrorMessageAsync(response);
            return (false, message);
        }

        public async Task<LicenseIssuanceWorkspaceResponse?> GetLicenseIssuanceWorkspaceAsync()
        {
            var response = await SendAsync(HttpMethod.Get, "api/v1/licensing/licenses/workspace");
            return response.IsSuccessStatusCode
                ? await ReadEnvelopeAsync<LicenseIssuanceWorkspaceResponse>(response)
                : null;
        }

        public async Task<(IssuedLicenseResponse? License, string? ErrorMessage)> IssueSalePackageLicenseAsync(IssueLicenseRequest request)
        {
            var response = await SendAsync(HttpMethod.Post, "api/v1/licensing/licenses/issue", request);
            if (response.IsSuccessStatusCode)
            {
                var license = await ReadEnvelopeAsync<IssuedLicenseResponse>(response);
                return (license, null);
            }

            var message = await ReadErrorMessageAsync(response);
            return (null, message);
        }

        public async Task<(LicenseActivationResponse? Result, string? ErrorMessage)> ActivateComponentLicenseAsync(ActivateComponentRequest request)
        {
            var response = await SendAsync(HttpMethod.Post, "api/v1/licensing/activate", request);
            if (response.IsSuccessStatusCode)
            {
                var result = await ReadEnvelopeAsync<LicenseActivationResponse>(response);
                return (result, null);
            }

            var message = await ReadErrorMessageAsync(response);
            return (null, message);
        }

        public async Task<LicenseStateResponse?> GetLicenseStateAsync()
        {
            var response = await SendAsync(HttpMethod.Get, "api/v1/licensing/state");
            return response.IsSuccessStatusCode
                ? await ReadEnvelopeAsync<LicenseStateResponse>(response)
                : null;
        }

        public async Task<(bool Success, string? ErrorMessage)> SetLicenseEnforcementAsync(bool enabled)
        {
            // The flag is wrapped in a request object, so the body is a JSON object rather than a
            // bare boolean.
            var response = await SendAsync(HttpMethod.Put, "api/v1/licensing/enforcement",
                new SetLicenseEnforcementRequest(enabled));

            if (response.IsSuccessStatusCode)
            {
                return (true, null);
            }

            var message = await ReadErrorMessageAsync(response);
            return (false, message);
        }

        public Task<string> GetSchoolNameAsync() => GetSchoolNameCoreAsync();

        /// <summary>
        /// The ??= stores the load task itself, so concurrent callers share one load and later
        /// callers get the finished result without a new request. Only RefreshSchoolBrandingAsync
        /// clears it. Because LoadSchoolBrandingAsync turns failures inside its body into fallback
        /// branding, a fallback stays cached until the next refresh.
        /// </summary>
        public Task<SchoolBrandingResponse> GetSchoolBrandingAsync() =>
            _schoolBrandingTask ??= LoadSchoolBrandingAsync();

        public async Task<IReadOnlyCollection<string>?> GetDatabaseTablesAsync()
        {
            var response = await SendAsync(HttpMethod.Get, "api/v1/schema/tables");
            return response.IsSuccessStatusCode
                ? await ReadEnvelopeAsync<IReadOnlyCollection<string>>(response, Array.Empty<string>())
                : null;
        }

        /// <summary>
        /// The name is trimmed before saving; success returns null, and failure returns an error
        /// message.
        /// </summary>
        public async Task<string?> SaveSchoolNameAsync(string schoolName) =>
            await SaveBrandSettingAsync("Brand.Name", schoolName.Trim(), "The school name could not be saved.");

        /// <summary>
        /// Writes three separate settings in order and stops at the first failure, leaving earlier
        /// writes saved. Each successful write refreshes branding, so a full success reloads it
        /// three times.
        /// </summary>
        public async Task<string?> SaveSchoolContactAsync(string contactName, string email, string phone)
        {
            var error = await SaveBrandSettingAsync("Brand.ContactName", contactName.Trim(), "The contact person could not be saved.");
            if (error is not null)
            {
                return error;
            }

            error = await SaveBrandSettingAsync("Brand.Email", email.Trim(), "The email address could not be saved.");
            if (error is not null)
            {
                return error;
            }

            return await SaveBrandSettingAsync("Brand.Phone", phone.Trim(), "The phone number could not be saved.");
        }

        public async Task<string?> SaveThemeAsync(string themeKey)
        {
            // A blank key is saved as a null value; otherwise the key is trimmed and lower-cased,
            // so " Dark " is stored as "dark".
            var normalized = string.IsNullOrWhiteSpace(themeKey) ? null : themeKey.Trim().ToLowerInvariant();
            return await SaveBrandSettingAsync("Brand.Theme", normalized, "The application theme could not be saved.");
        }

        private async Task<string?> SaveBrandSettingAsync(string settingKey, string? settingValue, string fallbackError)
        {
            // Brand values are saved as global "Text" settings. When the server gives no readable
            // error, the caller's fallback message is returned instead.
            var request = new UpsertSystemSettingRequest(settingKey, settingValue, "Text", "Global", null, false);
            var response = await SendAsync(HttpMethod.Post, "api/v1/settings", request);
            if (!response.IsSuccessStatusCode)
            {
                return await ReadErrorMessageAsync(response) ?? fallbackError;
            }

            await RefreshSchoolBrandingAsync();
            return null;
        }

        public async Task RefreshSchoolBrandingAsync()
        {
            // The cache must be cleared first; otherwise GetSchoolBrandingAsync would hand back
            // the old task and the events would carry stale values.
            _schoolBrandingTask = null;
            var branding = await GetSchoolBrandingAsync();
            SchoolNameChanged?.Invoke(branding.SchoolName);
            SchoolBrandingChanged?.Invoke(branding);
        }

        private async Task<string> GetSchoolNameCoreAsync()
        {
            var branding = await GetSchoolBrandingAsync();
            return branding.SchoolName;
        }

        /// <summary>
        /// In a trial session, the name and other fields come from the session and only the theme
        /// is read from the server. Otherwise branding comes from the server, with the logo
        /// inlined. Any exception falls back to trial or default branding.
        /// </summary>
        private async Task<SchoolBrandingResponse> LoadSchoolBrandingAsync()
        {
            try
            {
                if (HasTrialSchoolContext)
                {
                    // Errors while fetching the theme are swallowed, so trial branding still
                    // loads, with a null ThemeKey.
                    var trialThemeKey = (string?)null;

                    try
                    {
                        var settingResponse = await _httpClient.GetAsync("api/v1/branding");
                        var settingBranding = await ReadEnvelopeAsync<SchoolBrandingResponse>(settingResponse);
                        trialThemeKey = settingBranding?.ThemeKey;
                    }
                    catch
                    {
                    }

                    // The with expression copies the trial branding and replaces only ThemeKey.
                    return CreateTrialBranding(_session) with { ThemeKey = trialThemeKey };
                }

                var response = await _httpClient.GetAsync("api/v1/branding");
                var branding = await ReadEnvelopeAsync<SchoolBrandingResponse>(response);
                // A missing envelope or blank school name gives the generic "School Management
                // System" branding, with every other field null.
                if (branding is null || string.IsNullOrWhiteSpace(branding.SchoolName))
                {
                    return new SchoolBrandingResponse(
                        "School Management System",
                        null,
                        null,
                        null,
                        null,
                        null,
                        null);
                }

                // The logo is downloaded here and embedded as a base64 data URL, so consumers get
                // the image without another request. If the response has no content type,
                // "image/png" is assumed. A failed download drops the logo rather than keeping a
                // URL that did not load.
                if (!string.IsNullOrWhiteSpace(branding.LogoUrl))
                {
                    var logoResponse = await _httpClient.GetAsync(branding.LogoUrl);
                    if (logoResponse.IsSuccessStatusCode)
                    {
                        var contentType = logoResponse.Content.Headers.ContentType?.MediaType ?? "image/png";
                        var bytes = await logoResponse.Content.ReadAsByteArrayAsync();
                        var dataUrl = $"data:{contentType};base64,{Convert.ToBase64String(bytes)}";
                        branding = branding with { LogoUrl = dataUrl };
                    }
                    else
                    {
                        branding = branding with { LogoUrl = null };
                    }
                }

                // The school name is trimmed, so surrounding spaces from the server do not appear
                // in the UI.
                return branding with { SchoolName = branding.SchoolName.Trim() };
            }
            catch
            {
                // Any failure falls back to trial branding without a theme, or to the generic
                // default when the session is not a trial.
                return HasTrialSchoolContext
                    ? CreateTrialBranding(_session)
                    : new SchoolBrandingResponse("School Management System", null, null, null, null, null, null);
            }
        }
    }
}
