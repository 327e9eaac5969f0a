/*
 * Registers the HTTP routes for licensing, marketplace, mobile and billing under a shared prefix,
 * hands each request to an injected service and wraps the result in ApiEnvelope, which carries a
 * payload or error code, a message and a success flag. Three route groups are built: licensing and
 * billing set access on each endpoint, while mobile requires authentication for the whole group.
 * Handlers turn service exceptions into status codes: InvalidOperationException mostly becomes
 * 400, UnauthorizedAccessException becomes 401 or 403, and Stripe failures become 400 or 502. Two
 * flows, installation bootstrap and package assignment, combine the licensing service with the
 * identity client to create and record a root administrator.
 */
using BelbeTro.Api.Services;
using BelbeTro.Shared.Contracts;
using BelbeTro.Licensing.Application;
using BelbeTro.Licensing.Contracts;
using Microsoft.AspNetCore.Mvc;
using System.Net;

namespace BelbeTro.Api.Endpoints;

/// <summary>
/// Static holder for the extension method, so the whole route table is added with one call on the
/// endpoint builder during startup.
/// </summary>
public static class LicensingBillingMobileEndpoints {
    /// <summary>
    /// Builds every route from apiRoutePrefix plus a fixed segment. With a prefix of "/api", for
    /// example, the state route becomes "/api/licensing/state". Registration order does not affect
    /// matching, so the package and customer routes near the end work the same as the earlier ones.
    /// Any exception type a handler does not catch passes on to the hosting pipeline.
    /// </summary>
    public static IEndpointRouteBuilder MapLicensingBillingMobileEndpoints(this IEndpointRouteBuilder app, string apiRoutePrefix) {
        // The licensing group has no group-wide authorization. Each endpoint below states its own
        // access: AllowAnonymous, plain RequireAuthorization, a SuperAdmin role check or a named
        // policy.
        var licensing = app.MapGroup(apiRoutePrefix + "/licensing");

        // Anonymous at the authorization layer, but guarded by three checks that run in order: the
        // caller must be local, a token must be configured, and the header must match that token.
        // Only after all three pass is the request body validated. Any failed check returns before
        // a service is called.
        licensing.MapPost("/installation/bootstrap", async (InstallationBootstrapRequest request, HttpContext context, [FromServices] ILicensingService service, [FromServices] BelbeTro.Identity.Application.IIdentityAuthClient identityAuth, [FromServices] IConfiguration configuration, CancellationToken cancellationToken) => {
            var address = context.Connection.RemoteIpAddress;
            if (address is null || !IPAddress.IsLoopback(address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address)) {
                return Results.Json(new ApiEnvelope<string>("loopback_required", "Installation bootstrap is only available from the local machine.", false), statusCode: StatusCodes.Status403Forbidden);
            }
            // An empty or whitespace setting turns the feature off and returns 503, so a blank
            // configured token can never match a blank header.
            var configuredToken = configuration["Installation:BootstrapToken"];
            if (string.IsNullOrWhiteSpace(configuredToken)) {
                return Results.Json(new ApiEnvelope<string>("bootstrap_unavailable", "Installation bootstrap is not configured.", false), statusCode: StatusCodes.Status503ServiceUnavailable);
            }
            var providedToken = context.Request.Headers["X-BelbeTro-Bootstrap-Token"].ToString();
            // The comparison goes through EndpointAuth.FixedTimeTokenEquals rather than string
            // equality. A missing header reads as an empty string, which fails the match and gives
            // 401.
            if (!EndpointAuth.FixedTimeTokenEquals(configuredToken, providedToken)) {
                return Results.Unauthorized();
            }
            // The only password rule enforced here is at least eight non-blank characters. For
            // example, "admin" (5 characters) returns 400 before any identity or licensing call is
            // made.
            if (string.IsNullOrWhiteSpace(request.AdminPassword) || request.AdminPassword.Length < 8) {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_admin_password", "Admin password must be at least 8 characters.", false));
            }
            try {
                // The Admin role is looked up before BootstrapInstallationAsync runs. If the role
                // is missing, the thrown InvalidOperationException is caught below as
                // bootstrap_failed, and the installation service has not been called yet.
                var roleOptions = await identityAuth.GetRoleOptionsAsync(cancellationToken).ConfigureAwait(false);
                var adminRole = roleOptions.FirstOrDefault(role => role.Name.Equals("Admin", StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidOperationException("The migrated database does not contain the Admin role.");
                var response = await service.BootstrapInstallationAsync(request, cancellationToken).ConfigureAwait(false);
                var users = await identityAuth.GetUserOptionsAsync(cancellationToken).ConfigureAwait(false);
                // Usernames are compared without regard to case, so an existing "ADMIN" account
                // counts as the same user as "admin". The user is then neither created nor given
                // the role again, and the request still succeeds.
                var userExists = users.Any(user => user.Name.Equals(response.RootUsername, StringComparison.OrdinalIgnoreCase));
                if (!userExists) {
                    var created = await identityAuth.CreateUserAsync(new(response.RootUsername, request.AdminPassword, null, false, true), cancellationToken).ConfigureAwait(false);
                    var userId = created.Id;
                    await identityAuth.AssignUserRoleAsync(new(userId, adminRole.Id), cancellationToken).ConfigureAwait(false);
                }
                // Runs whether the user was just created or already existed, so the assignment is
                // marked provisioned on both paths. It comes last, so a failure in user creation
                // or role assignment leaves it unmarked.
                await service.MarkAssignmentRootUserProvisionedAsync(response.AssignmentId, response.RootUsername, cancellationToken).ConfigureAwait(false);
                return Results.Ok(new ApiEnvelope<InstallationBootstrapResponse>(response, $"Installation activated for {response.SchoolName}. Root administrator '{response.RootUsername}' created.", true));
            } catch (InvalidOperationException ex) {
                return Results.BadRequest(new ApiEnvelope<string>("bootstrap_failed", ex.Message, false));
            }
        }).AllowAnonymous();
        // Needs any authenticated user, with no role requirement. It only reads the current
        // license state.
        licensing.MapGet("/state", async ([FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            var response = await service.GetLicenseStateAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<LicenseStateResponse>(response, "License state loaded.", true));
        }).RequireAuthorization();

        // The body is bound directly as a collection of component keys. The response is always 200
        // with success true; IsValid only chooses the message, so callers must read the payload to
        // learn whether dependencies are satisfied.
        licensing.MapPost("/validate", async (IReadOnlyCollection<string> componentKeys, [FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            var response = await service.ValidatePackageAsync(componentKeys, cancellationToken);
            return Results.Ok(new ApiEnvelope<PackageValidationResponse>(response, response.IsValid ? "All component dependencies are satisfied." : "Resolve the listed component dependencies.", true));
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // Anonymous pricing page data. It keeps only catalog packages whose code or name matches
        // one of the fixed tiers and converts each tier's PKR per-student price into USD using a
        // configured rate.
        licensing.MapGet("/packages/public-pricing", async ([FromServices] ILicensingService service, [FromServices] IConfiguration configuration, CancellationToken cancellationToken) => {
            var catalog = await service.GetPackageCatalogAsync(cancellationToken);
            // Falls back to 280 when the setting is missing. The check below also replaces zero or
            // negative values with 280, so the later division can never divide by zero or give a
            // negative USD price.
            var pkrPerUsd = configuration.GetValue<decimal?>("Pricing:PkrPerUsd") ?? 280m;
            if (pkrPerUsd <= 0) {
                pkrPerUsd = 280m;
            }
            // The tier names and per-student PKR amounts are fixed in code rather than read from
            // the catalog. The dictionary ignores case, so the tierPricing[tier] indexer below
            // finds the same entry that FirstOrDefault returned.
            var tierPricing = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase) {
                ["CORE"] = 10m,
                ["STANDARD"] = 15m,
                ["PREMIUM"] = 20m
            };
            var plans = new List<PublicPricingPlanResponse>();
            foreach (var package in catalog.Packages) {
                var code = package.PackageCode.Trim();
                var name = package.PackageName.Trim();
                // Matches on the trimmed code first or the trimmed name, ignoring case. For
                // example, a package coded " standard " matches STANDARD. Packages that match no
                // tier are skipped and never appear on the public list.
                var tier = tierPricing.Keys.FirstOrDefault(key => key.Equals(code, StringComparison.OrdinalIgnoreCase)
                    || key.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (tier is null) {
                    continue;
                }
                // One extra service call per matching package fetches its component keys. A
                // package that the catalog lists but GetPackageAsync returns as null is skipped
                // silently.
                var detail = await service.GetPackageAsync(package.SalePackageId, cancellationToken);
                if (detail is null) {
                    continue;
                }
                // Case-insensitive set of the package's component keys. Components are taken from
                // the catalog's component list in SortOrder, so feature text comes from the
                // catalog and keys the catalog does not know are left out.
                var selectedKeys = detail.ComponentKeys.ToHashSet(StringComparer.OrdinalIgnoreCase);
                var features = catalog.Components
                    .Where(component => selectedKeys.Contains(component.ComponentKey))
                    .OrderBy(component => component.SortOrder)
                    .Select(component => new PublicPricingFeatureResponse(component.ComponentKey, component.ComponentName, component.Description))
                    .ToArray();
                var pricePkr = tierPricing[tier];
                // Rounds to cents with midpoint away from zero. At the default rate, CORE is 10 /
                // 280 = 0.0357 → 0.04, STANDARD is 15 / 280 = 0.0536 → 0.05 and PREMIUM is 20 /
                // 280 = 0.0714 → 0.07.
                var priceUsd = Math.Round(pricePkr / pkrPerUsd, 2, MidpointRounding.AwayFromZero);
                plans.Add(new PublicPricingPlanResponse(
                    package.SalePackageId,
                    package.PackageCode,
                    package.PackageName,
                    package.Description,
                    pricePkr,
                    priceUsd,
                    features));
            }
            // The rate is echoed in the payload and formatted with N2 in the note, so 280 shows as
            // "280.00" under the server's current culture. Plans are sorted by PKR price, which
            // places CORE, STANDARD and PREMIUM in that order.
            var response = new PublicPricingCatalogResponse(
                pkrPerUsd,
                $"Monthly Stripe Checkout payments are charged in USD using the configured reference rate of PKR {pkrPerUsd:N2} per USD.",
                plans.OrderBy(plan => plan.PricePkrPerStudent).ToArray());
            return Results.Ok(new ApiEnvelope<PublicPricingCatalogResponse>(response, "Public pricing loaded.", true));
        }).AllowAnonymous();

        // Anonymous read of the marketplace catalog. No errors are mapped here, so service
        // exceptions pass through.
        licensing.MapGet("/marketplace/catalog", async ([FromServices] IMarketplaceService marketplace, CancellationToken cancellationToken) => {
            var response = await marketplace.GetCatalogAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<MarketplaceCatalogResponse>(response, "Marketplace catalog loaded.", true));
        }).AllowAnonymous();

        // Anonymous, but throttled by the "stripe-checkout" rate-limit policy shared with the
        // checkout, purchase lookup and repair routes. Validation failures from QuoteAsync come
        // back as 400 with the service's message.
        licensing.MapPost("/marketplace/quote", async (MarketplaceQuoteRequest request, [FromServices] IMarketplaceService marketplace, CancellationToken cancellationToken) => {
            try {
                var response = await marketplace.QuoteAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<MarketplaceQuoteResponse>(response, "Marketplace quote calculated.", true));
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("quote_validation_error", exception.Message, false));
            }
        }).AllowAnonymous().RequireRateLimiting("stripe-checkout");

        // The guid route constraint means a malformed order id does not match this route at all.
        // The email query value goes to the service with the order id. A null result gives a bare
        // 404; an InvalidOperationException gives 400.
        licensing.MapGet("/marketplace/purchases/{orderId:guid}", async (Guid orderId, [FromQuery] string email, [FromServices] IMarketplaceService marketplace, CancellationToken cancellationToken) => {
            try {
                var response = await marketplace.GetPurchaseStatusAsync(orderId, email, cancellationToken);
                return response is null
                    ? Results.NotFound()
                    : Results.Ok(new ApiEnvelope<MarketplacePurchaseStatusResponse>(response, "Purchase status loaded.", true));
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("purchase_lookup_error", exception.Message, false));
            }
        }).AllowAnonymous().RequireRateLimiting("stripe-checkout");

        // The token in the path is the only input. Results.File takes content, then content type,
        // then download name, so the tuple's Item1 is the content, Item3 the content type and
        // Item2 the file name. This route does not enable range requests.
        licensing.MapGet("/marketplace/download/{token}", async (string token, [FromServices] IMarketplaceService marketplace, CancellationToken cancellationToken) => {
            try {
                var file = await marketplace.GetDownloadAsync(token, cancellationToken);
                return file is null
                    ? Results.NotFound()
                    : Results.File(file.Value.Item1, file.Value.Item3, file.Value.Item2);
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("download_error", exception.Message, false));
            }
        }).AllowAnonymous();

        // Returns metadata about the shared installer without the file itself; the download route
        // that follows serves the bytes.
        licensing.MapGet("/marketplace/installer", async ([FromServices] IMarketplaceService marketplace, CancellationToken cancellationToken) => {
            var info = await marketplace.GetSharedInstallerInfoAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<MarketplaceSharedInstallerInfo>(info, "Shared installer info loaded.", true));
        }).AllowAnonymous();

        // A null result means nothing is published and gives a 404 that still carries an envelope.
        // Range processing is enabled so clients can resume or split large downloads with Range
        // headers.
        licensing.MapGet("/marketplace/installer/download", async ([FromServices] IMarketplaceService marketplace, CancellationToken cancellationToken) => {
            var file = await marketplace.OpenSharedInstallerAsync(cancellationToken);
            return file is null
                ? Results.NotFound(new ApiEnvelope<string>("installer_missing", "Shared installer is not published on this API.", false))
                : Results.File(file.Value.Item1, file.Value.Item3, file.Value.Item2, enableRangeProcessing: true);
        }).AllowAnonymous();

        // Reuses the MarketplaceSharedInstallerInfo payload type for the cloud deploy pack, so
        // both packs' info endpoints return the same shape.
        licensing.MapGet("/marketplace/cloud-pack", async ([FromServices] IMarketplaceService marketplace, CancellationToken cancellationToken) => {
            var info = await marketplace.GetSharedCloudPackInfoAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<MarketplaceSharedInstallerInfo>(info, "Shared cloud deploy pack info loaded.", true));
        }).AllowAnonymous();

        // Same pattern as the installer download: 404 with an envelope when missing, and range
        // support when present, with the tuple items in the same content, name and type positions.
        licensing.MapGet("/marketplace/cloud-pack/download", async ([FromServices] IMarketplaceService marketplace, CancellationToken cancellationToken) => {
            var file = await marketplace.OpenSharedCloudPackAsync(cancellationToken);
            return file is null
                ? Results.NotFound(new ApiEnvelope<string>("cloud_pack_missing", "Shared cloud deploy zip is not published on this API.", false))
                : Results.File(file.Value.Item1, file.Value.Item3, file.Value.Item2, enableRangeProcessing: true);
        }).AllowAnonymous();

        // SuperAdmin-only read of the editable pricing data, which the PUT route below also
        // returns after saving.
        licensing.MapGet("/marketplace/pricing", async ([FromServices] IMarketplaceService marketplace, CancellationToken cancellationToken) => {
            var response = await marketplace.GetPricingWorkspaceAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<MarketplacePricingWorkspaceResponse>(response, "Marketplace pricing loaded.", true));
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // Saves first and then reads the workspace again, so the response shows the stored state
        // rather than echoing the request. If validation fails during save, the second read does
        // not run.
        licensing.MapPut("/marketplace/pricing", async (UpdateMarketplacePricingRequest request, [FromServices] IMarketplaceService marketplace, CancellationToken cancellationToken) => {
            try {
                await marketplace.SavePricingAsync(request, cancellationToken);
                var response = await marketplace.GetPricingWorkspaceAsync(cancellationToken);
                return Results.Ok(new ApiEnvelope<MarketplacePricingWorkspaceResponse>(response, "Marketplace pricing saved.", true));
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("pricing_validation_error", exception.Message, false));
            }
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // Authorization set on the group applies to every mobile route below, so none of them
        // repeats it. Each handler passes the authenticated ClaimsPrincipal to the service.
        var mobile = app.MapGroup(apiRoutePrefix + "/mobile")
            .RequireAuthorization();

        // Unlike the other mobile routes, an UnauthorizedAccessException here gives 401 rather
        // than 403, and an InvalidOperationException gives 400 with mobile_profile_error.
        mobile.MapGet("/me", async (HttpContext context, [FromServices] IMobileShellService service, CancellationToken cancellationToken) => {
            try {
                var response = await service.GetMeAsync(context.User, cancellationToken);
                return Results.Ok(new ApiEnvelope<MobileMeResponse>(response, "Mobile profile loaded.", true));
            } catch (UnauthorizedAccessException) {
                return Results.Unauthorized();
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("mobile_profile_error", exception.Message, false));
            }
        });

        // Only UnauthorizedAccessException is mapped, and it becomes 403 Forbid. Other exceptions
        // from the service are not caught here.
        mobile.MapGet("/teacher/today", async (HttpContext context, [FromServices] IMobileShellService service, CancellationToken cancellationToken) => {
            try {
                var response = await service.GetTeacherTodayAsync(context.User, cancellationToken);
                return Results.Ok(new ApiEnvelope<MobileTeacherTodayResponse>(response, "Teacher today loaded.", true));
            } catch (UnauthorizedAccessException) {
                return Results.Forbid();
            }
        });

        // Same mapping as the teacher route: the service rejecting the user gives 403, and nothing
        // else is caught.
        mobile.MapGet("/parent/home", async (HttpContext context, [FromServices] IMobileShellService service, CancellationToken cancellationToken) => {
            try {
                var response = await service.GetParentHomeAsync(context.User, cancellationToken);
                return Results.Ok(new ApiEnvelope<MobileParentHomeResponse>(response, "Parent home loaded.", true));
            } catch (UnauthorizedAccessException) {
                return Results.Forbid();
            }
        });

        // studentId is an optional query value passed through as null when absent; the service
        // decides what a null student means. An InvalidOperationException gives 400.
        mobile.MapGet("/parent/fees", async ([FromQuery] long? studentId, HttpContext context, [FromServices] IMobileShellService service, CancellationToken cancellationToken) => {
            try {
                var response = await service.GetParentFeesAsync(context.User, studentId, cancellationToken);
                return Results.Ok(new ApiEnvelope<MobileParentFeesResponse>(response, "Parent fees loaded.", true));
            } catch (UnauthorizedAccessException) {
                return Results.Forbid();
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("parent_fees_error", exception.Message, false));
            }
        });

        // The long route constraint rejects non-numeric ids before the handler runs. Here an
        // InvalidOperationException gives 404 rather than 400, so a failed lookup reads as not
        // found.
        mobile.MapGet("/parent/fees/{invoiceId:long}", async (long invoiceId, HttpContext context, [FromServices] IMobileShellService service, CancellationToken cancellationToken) => {
            try {
                var response = await service.GetParentFeeInvoiceAsync(context.User, invoiceId, cancellationToken);
                return Results.Ok(new ApiEnvelope<MobileParentFeeInvoiceDetailResponse>(response, "Fee invoice loaded.", true));
            } catch (UnauthorizedAccessException) {
                return Results.Forbid();
            } catch (InvalidOperationException exception) {
                return Results.NotFound(new ApiEnvelope<string>("parent_fee_invoice_error", exception.Message, false));
            }
        });

        // Student, year and month are all optional and passed through as nulls; any defaulting or
        // range checks happen in the service, and its InvalidOperationException becomes 400.
        mobile.MapGet("/parent/attendance", async ([FromQuery] long? studentId, [FromQuery] int? year, [FromQuery] int? month, HttpContext context, [FromServices] IMobileShellService service, CancellationToken cancellationToken) => {
            try {
                var response = await service.GetParentAttendanceAsync(context.User, studentId, year, month, cancellationToken);
                return Results.Ok(new ApiEnvelope<MobileParentAttendanceResponse>(response, "Parent attendance loaded.", true));
            } catch (UnauthorizedAccessException) {
                return Results.Forbid();
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("parent_attendance_error", exception.Message, false));
            }
        });

        // The envelope message comes from the service response rather than a fixed string. A user
        // the service rejects gets 401, as on the profile route.
        mobile.MapPost("/devices", async (RegisterMobileDeviceRequest request, HttpContext context, [FromServices] IMobileShellService service, CancellationToken cancellationToken) => {
            try {
                var response = await service.RegisterDeviceAsync(context.User, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<MobileDeviceRegistrationResponse>(response, response.Message, true));
            } catch (UnauthorizedAccessException) {
                return Results.Unauthorized();
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("device_registration_error", exception.Message, false));
            }
        });

        // The billing group sets no group-wide authorization. Every billing route is anonymous, so
        // the checkout routes are throttled by rate limiting and the webhook and repair routes are
        // protected by a header.
        var billing = app.MapGroup(apiRoutePrefix + "/billing");

        // Catch order goes from specific to general: validation becomes 400, Stripe API failures
        // become 502 with Stripe's message when it exists, and any other exception becomes 502
        // with a generic message, so internal details are not returned.
        billing.MapPost("/stripe/checkout", async (CreateStripeCheckoutRequest request, [FromServices] IStripeBillingService service, CancellationToken cancellationToken) => {
            try {
                var response = await service.CreateCheckoutAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreateStripeCheckoutResponse>(response, "Stripe Checkout session created.", true));
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("checkout_validation_error", exception.Message, false));
            } catch (Stripe.StripeException exception) {
                return Results.Json(new ApiEnvelope<string>("stripe_error", exception.StripeError?.Message ?? "Stripe could not create the Checkout session.", false), statusCode: StatusCodes.Status502BadGateway);
            } catch (Exception) {
                return Results.Json(new ApiEnvelope<string>("checkout_error", "Checkout could not be started. Please try again in a moment.", false), statusCode: StatusCodes.Status502BadGateway);
            }
        }).AllowAnonymous().RequireRateLimiting("stripe-checkout");

        // Same error mapping as the plan checkout, but the session is built by the marketplace
        // service from the chosen modules and returned in the same CreateStripeCheckoutResponse
        // shape.
        billing.MapPost("/stripe/checkout-modules", async (CreateMarketplaceCheckoutRequest request, [FromServices] IMarketplaceService marketplace, CancellationToken cancellationToken) => {
            try {
                var response = await marketplace.CreateCheckoutAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreateStripeCheckoutResponse>(response, "Marketplace Stripe Checkout session created.", true));
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("checkout_validation_error", exception.Message, false));
            } catch (Stripe.StripeException exception) {
                return Results.Json(new ApiEnvelope<string>("stripe_error", exception.StripeError?.Message ?? "Stripe could not create the Checkout session.", false), statusCode: StatusCodes.Status502BadGateway);
            } catch (Exception) {
                return Results.Json(new ApiEnvelope<string>("checkout_error", "Checkout could not be started. Please try again in a moment.", false), statusCode: StatusCodes.Status502BadGateway);
            }
        }).AllowAnonymous().RequireRateLimiting("stripe-checkout");

        // Anonymous, because Stripe calls it directly. The body is read as raw text and passed to
        // the service unchanged with the Stripe-Signature header, since Stripe signature
        // verification works on the exact payload bytes.
        billing.MapPost("/stripe/webhook", async (HttpRequest request, [FromServices] IStripeBillingService service, CancellationToken cancellationToken) => {
            using var reader = new StreamReader(request.Body);
            var json = await reader.ReadToEndAsync(cancellationToken);
            var signature = request.Headers["Stripe-Signature"].ToString();
            // A missing signature header returns 400 without calling the service. The body has
            // already been read by this point.
            if (string.IsNullOrWhiteSpace(signature)) {
                return Results.BadRequest();
            }
            try {
                await service.HandleWebhookAsync(json, signature, cancellationToken);
                return Results.Ok();
            } catch (Stripe.StripeException) {
                return Results.BadRequest();
            }
        }).AllowAnonymous();

        // Anonymous at the authorization layer but gated by a shared key in a request header. If
        // the configured key is blank, every request gets 401. The route also uses the checkout
        // rate-limit policy.
        billing.MapPost("/stripe/repair-checkout/{orderId:guid}", async (Guid orderId, HttpRequest request, [FromServices] IStripeBillingService service, [FromServices] IConfiguration configuration, CancellationToken cancellationToken) => {
            var configured = configuration["Marketplace:FulfillmentRepairKey"];
            var provided = request.Headers["X-Fulfillment-Repair-Key"].ToString();
            // Both values must be present and equal under a case-sensitive ordinal comparison; an
            // absent header reads as an empty string and fails.
            if (string.IsNullOrWhiteSpace(configured) || !string.Equals(configured, provided, StringComparison.Ordinal)) {
                return Results.Unauthorized();
            }
            try {
                await service.RepairCheckoutFulfillmentAsync(orderId, cancellationToken);
                // On success the order id is echoed as a hyphenated 36-character guid string
                // (format "D").
                return Results.Ok(new ApiEnvelope<string>(orderId.ToString("D"), "Checkout fulfillment repaired.", true));
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("repair_error", exception.Message, false));
            } catch (Stripe.StripeException exception) {
                // Uses the exception's own message when Stripe supplies no error body, so the
                // caller always gets some text with the 502.
                return Results.Json(new ApiEnvelope<string>("stripe_error", exception.StripeError?.Message ?? exception.Message, false), statusCode: StatusCodes.Status502BadGateway);
            }
        }).AllowAnonymous().RequireRateLimiting("stripe-checkout");

        // SuperAdmin-only, full package catalog. The anonymous public-pricing route reads the same
        // data but exposes only the tier-matched subset.
        licensing.MapGet("/packages/catalog", async ([FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            var response = await service.GetPackageCatalogAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<PackageCatalogResponse>(response, "Package catalog loaded.", true));
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // A null result gives a bare 404 with no envelope.
        licensing.MapGet("/packages/{salePackageId:long}", async (long salePackageId, [FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            var response = await service.GetPackageAsync(salePackageId, cancellationToken);
            return response is null ? Results.NotFound() : Results.Ok(new ApiEnvelope<SalePackageDetailResponse>(response, "Sale package loaded.", true));
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // Save returns the package's id as the payload, and validation problems come back as 400
        // validation_error.
        licensing.MapPost("/packages", async (SaveSalePackageRequest request, [FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            try {
                var id = await service.SavePackageAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<long>(id, "Sale package saved.", true));
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // The envelope payload is the constant true; a failed deletion is reported only through
        // the 400 path.
        licensing.MapDelete("/packages/{salePackageId:long}", async (long salePackageId, [FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            try {
                await service.DeletePackageAsync(salePackageId, cancellationToken);
                return Results.Ok(new ApiEnvelope<bool>(true, "Package deleted.", true));
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // SuperAdmin-only customer directory read, with no error mapping.
        licensing.MapGet("/customers/directory", async ([FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            var response = await service.GetCustomerDirectoryAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<CustomerDirectoryResponse>(response, "Customer directory loaded.", true));
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // A FormatException from the service is reported as an invalid Base64 logo upload,
        // separately from general validation errors.
        licensing.MapPost("/customers", async (SaveSaleCustomerRequest request, [FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            try {
                var id = await service.SaveCustomerAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<long>(id, "Sale customer saved.", true));
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            } catch (FormatException) {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_logo", "The uploaded logo is not valid Base64 data.", false));
            }
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // Same pattern as package deletion: true on success, and a 400 carrying the service's
        // message when it throws InvalidOperationException.
        licensing.MapDelete("/customers/{customerId:long}", async (long customerId, [FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            try {
                await service.DeleteCustomerAsync(customerId, cancellationToken);
                return Results.Ok(new ApiEnvelope<bool>(true, "Customer deleted.", true));
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // SuperAdmin-only workspace read used for assigning packages to customers.
        licensing.MapGet("/assignments", async ([FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            var response = await service.GetAssignmentWorkspaceAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<AssignmentWorkspaceResponse>(response, "Package assignment workspace loaded.", true));
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // Assigns the package, then creates the root user only if the assignment is not already
        // marked provisioned, so repeating an assignment does not create another account.
        licensing.MapPost("/assignments", async (AssignPackageRequest request, [FromServices] ILicensingService service, [FromServices] BelbeTro.Identity.Application.IIdentityAuthClient identityAuth, CancellationToken cancellationToken) => {
            try {
                var assignment = await service.AssignPackageAsync(request, cancellationToken);
                if (!assignment.RootUserProvisioned) {
                    var users = await identityAuth.GetUserOptionsAsync(cancellationToken).ConfigureAwait(false);
                    // If the name is already taken (ignoring case), the customer id is appended.
                    // For example, RootUsername "admin" for customer 42 becomes "admin42".
                    var username = users.Any(user => user.Name.Equals(assignment.RootUsername, StringComparison.OrdinalIgnoreCase))
                        ? $"{assignment.RootUsername}{assignment.CustomerId}"
                        : assignment.RootUsername;
                    var roles = await identityAuth.GetRoleOptionsAsync(cancellationToken).ConfigureAwait(false);
                    // Unlike bootstrap, a missing Admin role is not an error here: the user is
                    // still created, only the role assignment is skipped.
                    var adminRole = roles.FirstOrDefault(role => role.Name.Equals("Admin", StringComparison.OrdinalIgnoreCase));
                    var created = await identityAuth.CreateUserAsync(new(username, "admin", null, true, true), cancellationToken).ConfigureAwait(false);
                    var userId = created.Id;
                    if (adminRole is not null) {
                        await identityAuth.AssignUserRoleAsync(new(userId, adminRole.Id), cancellationToken).ConfigureAwait(false);
                    }
                    // Records the username that was actually used, which may carry the customer-id
                    // suffix, so later reads match the created account.
                    await service.MarkAssignmentRootUserProvisionedAsync(assignment.AssignmentId, username, cancellationToken).ConfigureAwait(false);
                    // Copies the record with the final username and provisioned flag, so the
                    // response and the message below show the account that exists rather than the
                    // service's first values.
                    assignment = assignment with { RootUsername = username, RootUserProvisioned = true };
                }
                return Results.Ok(new ApiEnvelope<PackageAssignmentResponse>(assignment, $"Package assigned. Root user '{assignment.RootUsername}' is ready with default password 'admin'.", true));
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // Removes an assignment through the service; refusals come back as 400 with the service's
        // message.
        licensing.MapDelete("/assignments/{assignmentId:long}", async (long assignmentId, [FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            try {
                await service.DeleteAssignmentAsync(assignmentId, cancellationToken);
                return Results.Ok(new ApiEnvelope<bool>(true, "Package assignment removed.", true));
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // SuperAdmin-only read of the data needed to issue licenses.
        licensing.MapGet("/licenses/workspace", async ([FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            var response = await service.GetLicenseIssuanceWorkspaceAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<LicenseIssuanceWorkspaceResponse>(response, "License issuance workspace loaded.", true));
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // InvalidOperationException from issuing becomes 400 license_issue_failed with the
        // service's message.
        licensing.MapPost("/licenses/issue", async (IssueLicenseRequest request, [FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            try {
                var response = await service.IssueLicenseAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<IssuedLicenseResponse>(response, "Signed component licenses issued.", true));
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("license_issue_failed", exception.Message, false));
            }
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // Access uses the named policy "Roles.Admin" rather than an inline role check like the
        // SuperAdmin routes, so who may activate depends on how that policy is registered. The
        // message includes the activated component's name.
        licensing.MapPost("/activate", async (ActivateComponentRequest request, [FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            try {
                var response = await service.ActivateComponentAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<LicenseActivationResponse>(response, $"{response.ComponentName} activated.", true));
            } catch (InvalidOperationException exception) {
                return Results.BadRequest(new ApiEnvelope<string>("activation_failed", exception.Message, false));
            }
        }).RequireAuthorization(new[] { "Roles.Admin" });

        // The payload echoes the requested flag, and the message is chosen from the same flag. The
        // response does not confirm the stored value.
        licensing.MapPut("/enforcement", async (SetLicenseEnforcementRequest request, [FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            await service.SetEnforcementAsync(request.Enabled, cancellationToken);
            return Results.Ok(new ApiEnvelope<bool>(request.Enabled, request.Enabled ? "Component license enforcement enabled." : "Component license enforcement disabled.", true));
        }).RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // Makes no AllowAnonymous or RequireAuthorization call, so only application-wide
        // authorization settings apply. A null branding, null content or zero-length content gives
        // 404.
        licensing.MapGet("/branding/logo", async ([FromServices] ILicensingService service, CancellationToken cancellationToken) => {
            var branding = await service.GetLicensedBrandingAsync(cancellationToken);
            // When a logo exists and no content type is stored, it is served as image/png.
            return branding?.LogoContent is { Length: > 0 } content
                ? Results.File(branding.LogoContent, branding.LogoContentType ?? "image/png")
                : Results.NotFound();
        });

        // Returns the same builder so the call can be chained with other mapping extensions at
        // startup.
        return app;
    }
}
