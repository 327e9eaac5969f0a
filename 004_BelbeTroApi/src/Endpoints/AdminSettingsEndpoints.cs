/*
 * Exposes the HTTP API for branding, navigation, schema listing, system settings, master-data
 * maintenance, master-data and student Excel templates and imports, and student administration,
 * with every route placed under a caller-supplied prefix. Each handler takes its services from
 * dependency injection, awaits one service call or a short series of them, and wraps the result in
 * an ApiEnvelope. Success envelopes pass true as the third argument, while error envelopes use the
 * two-argument form. Three route groups attach the Roles.Admin, Roles.MasterDataAccess and
 * Roles.StudentAdminAccess policies once for all of their routes. Handlers map selected exception
 * types to 400 or 409 responses and let any other exception propagate.
 */
using Dapper;
using BelbeTro.AdminSettings.Application;
using BelbeTro.AdminSettings.Contracts;
using BelbeTro.Api.Services;
using BelbeTro.Students.Application;
using BelbeTro.Students.Contracts;
using BelbeTro.Inventory.Application;
using BelbeTro.Inventory.Contracts;
using BelbeTro.Licensing.Application;
using BelbeTro.Shared.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;
using Microsoft.Data.SqlClient;
using Microsoft.AspNetCore.Mvc;

namespace BelbeTro.Api.Endpoints;

/// <summary>
/// Holds no state: everything lives in the one extension method, so registration order and the
/// prefix argument are the only inputs that shape the routes.
/// </summary>
public static class AdminSettingsEndpoints
{
    /// <summary>
    /// Returns the same builder it receives, so calls can be chained after it. The prefix is pasted
    /// verbatim in front of every route: a prefix of "/api" gives "/api/branding", and a trailing
    /// slash in the prefix would produce a double slash. Calling this twice with the same prefix
    /// registers every route twice, and routing then reports an ambiguous match when a request
    /// arrives.
    /// </summary>
    public static IEndpointRouteBuilder MapAdminSettingsEndpoints(this IEndpointRouteBuilder app, string apiRoutePrefix)
    {
        // Carries no authorization requirement of its own, unlike the sidebar and schema routes
        // below. All four theme and contact lookups read the "Global" scope with no campus, and
        // they run one after another, not in parallel.
        app.MapGet($"{apiRoutePrefix}/branding", async ([FromServices] IAdminSettingsService settingsService, [FromServices] ILicensingService licensingService, CancellationToken cancellationToken) =>
        {
            var theme = await settingsService.GetAsync("Brand.Theme", "Global", null, cancellationToken);
            // Normalises the theme so clients can compare it directly: " Dark " becomes "dark". A
            // missing setting, a null value or an all-whitespace value all give null, not an empty
            // string.
            var themeKey = string.IsNullOrWhiteSpace(theme?.SettingValue) ? null : theme.SettingValue.Trim().ToLowerInvariant();
            // Each lookup null-propagates twice, so either a missing setting row or a null value
            // yields null instead of throwing. Trimming leaves an all-whitespace value as "",
            // which is passed on unchanged.
            var contactName = (await settingsService.GetAsync("Brand.ContactName", "Global", null, cancellationToken))?.SettingValue?.Trim();
            var email = (await settingsService.GetAsync("Brand.Email", "Global", null, cancellationToken))?.SettingValue?.Trim();
            var phone = (await settingsService.GetAsync("Brand.Phone", "Global", null, cancellationToken))?.SettingValue?.Trim();

            // Licensed branding, when present, supplies the school name and address and takes
            // precedence over the Brand.Name setting. Theme and contact fields still come from the
            // settings read above in both branches.
            var licensedBranding = await licensingService.GetLicensedBrandingAsync(cancellationToken);
            if (licensedBranding is not null)
            {
                // Only a non-empty logo produces a URL. With a prefix of "/api" the response
                // carries "/api/licensing/branding/logo", a relative path that the client must
                // request separately, not the image bytes. Null content or zero-length content
                // leaves the logo URL null.
                var logoUrl = licensedBranding.LogoContent is { Length: > 0 }
                    ? $"{apiRoutePrefix}/licensing/branding/logo"
                    : null;
                return Results.Ok(new ApiEnvelope<SchoolBrandingResponse>(new SchoolBrandingResponse(licensedBranding.SchoolName, licensedBranding.SchoolAddress, logoUrl, themeKey, contactName, email, phone), "Licensed school branding loaded.", true));
            }

            // Read only in the unlicensed branch, which saves one lookup when a license supplies
            // the name.
            var schoolName = (await settingsService.GetAsync("Brand.Name", "Global", null, cancellationToken))?.SettingValue?.Trim();
            // In the unlicensed branch, address and logo URL are always null. A blank or missing
            // Brand.Name falls back to the fixed default name.
            return Results.Ok(new ApiEnvelope<SchoolBrandingResponse>(
                new SchoolBrandingResponse(string.IsNullOrWhiteSpace(schoolName) ? "School Management System" : schoolName, null, null, themeKey, contactName, email, phone),
                "School branding loaded.", true));
        });

        // Requires an authenticated caller under the default policy but no specific role.
        app.MapGet($"{apiRoutePrefix}/navigation/sidebar", async ([FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var sidebar = await service.GetAsync("Application.SidebarMenu", "Global", null, cancellationToken);
            // A missing sidebar setting returns a bare 404 with no envelope, so clients must
            // handle an empty body here.
            return sidebar is null
                ? Results.NotFound()
                : Results.Ok(new ApiEnvelope<SystemSettingResponse>(sidebar, "Sidebar menu loaded.", true));
        })
            .RequireAuthorization();

        // Lists tables straight from the database catalog, so the result follows the live schema,
        // not any configuration. The Roles.Admin policy is attached to this single route because
        // it sits outside the settings group.
        app.MapGet($"{apiRoutePrefix}/schema/tables", async ([FromServices] IBelbeTroDbConnectionFactory connectionFactory, CancellationToken cancellationToken) =>
        {
            // The using declaration disposes the connection when the handler returns, after the
            // query has completed.
            using var connection = await connectionFactory.CreateOpenConnectionAsync(cancellationToken);
            // Type 'U' restricts sys.objects to user tables, so views and system objects are
            // excluded. Names come back schema-qualified, such as "dbo.Students", and are ordered
            // by schema and then by table name.
            const string tablesSql = """
SELECT SCHEMA_NAME([schema_id]) + '.' + [name]
FROM sys.objects
WHERE [type] = 'U'
ORDER BY SCHEMA_NAME([schema_id]), [name];
""";
            // CommandDefinition carries the request's cancellation token into Dapper, so a dropped
            // request can cancel the query. ToArray turns the result into an array, which
            // satisfies the IReadOnlyCollection<string> envelope type.
            var tables = (await connection.QueryAsync<string>(new CommandDefinition(tablesSql, cancellationToken: cancellationToken))).ToArray();
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<string>>(tables, "Database tables loaded.", true));
        })
            .RequireAuthorization("Roles.Admin");

        // Every route mapped on settingsGroup inherits the Roles.Admin policy from this one call.
        var settingsGroup = app.MapGroup($"{apiRoutePrefix}/settings");
        settingsGroup.RequireAuthorization("Roles.Admin");

        // The key comes from the path, while scope and campusId come from the query string. For
        // example, ".../settings/Brand.Theme?scope=Campus&campusId=3" passes "Campus" and 3. When
        // scope is omitted it defaults to "Global", and campusId stays null.
        settingsGroup.MapGet("/{settingKey}", async (string settingKey, string? scope, long? campusId, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var setting = await service.GetAsync(settingKey, scope ?? "Global", campusId, cancellationToken);
            // A missing setting gives a bare 404, matching the sidebar route.
            return setting is null
                ? Results.NotFound()
                : Results.Ok(new ApiEnvelope<SystemSettingResponse>(setting, "Setting loaded.", true));
        });

        // Any InvalidOperationException from the service becomes a 400 carrying its message. A
        // false return becomes a bodyless 500, and every other exception type propagates.
        settingsGroup.MapPost("/", async (UpsertSystemSettingRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var saved = await service.UpsertAsync(request, cancellationToken);
                return saved
                    ? Results.Ok(new ApiEnvelope<string>("saved", "Setting saved.", true))
                    : Results.StatusCode(StatusCodes.Status500InternalServerError);
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // All master-data routes share the Roles.MasterDataAccess policy attached here.
        var masterDataGroup = app.MapGroup($"{apiRoutePrefix}/master-data").RequireAuthorization("Roles.MasterDataAccess");

        // Passes the caller's id from EndpointAuth.CurrentUserId and a SuperAdmin role check to
        // the service. Any narrowing of the campus list therefore happens in the service, not in
        // this handler.
        masterDataGroup.MapGet("/lookups/campuses", async (HttpContext context, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var campuses = await service.GetCampusOptionsAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<MasterDataOptionResponse>>(campuses, "Campus options loaded.", true));
        });

        // Takes no caller identity, so every caller who passes the group policy receives the same
        // grade list.
        masterDataGroup.MapGet("/lookups/grades", async ([FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var grades = await service.GetGradeOptionsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<MasterDataOptionResponse>>(grades, "Grade options loaded.", true));
        });

        // Not scoped per caller; the service receives only the cancellation token.
        masterDataGroup.MapGet("/lookups/categories", async ([FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var categories = await service.GetCategoryOptionsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<MasterDataOptionResponse>>(categories, "Category options loaded.", true));
        });

        // Not scoped per caller; the service receives only the cancellation token.
        masterDataGroup.MapGet("/lookups/academic-years", async ([FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var years = await service.GetAcademicYearOptionsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<MasterDataOptionResponse>>(years, "Academic year options loaded.", true));
        });

        // Scoped like the campus lookup: the caller's id and SuperAdmin membership go to the
        // service.
        masterDataGroup.MapGet("/lookups/sections", async (HttpContext context, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var sections = await service.GetSectionOptionsAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<MasterDataOptionResponse>>(sections, "Section options loaded.", true));
        });

        // Returns SectionOptionResponse items rather than the MasterDataOptionResponse used by the
        // other lookups, so clients bind a different shape here.
        masterDataGroup.MapGet("/lookups/cascading-sections", async (HttpContext context, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var sections = await service.GetCascadingSectionOptionsAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<SectionOptionResponse>>(sections, "Cascading section options loaded.", true));
        });

        // Passes caller identity and the SuperAdmin flag, as the campus lookup does, but returns
        // full CampusResponse rows.
        masterDataGroup.MapGet("/campuses", async (HttpContext context, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var campuses = await service.GetCampusesAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<CampusResponse>>(campuses, "Campuses loaded.", true));
        });

        // This is the only master-data create that passes the caller's id to the service. It has
        // no catch block, so a service exception is not turned into a 400 here.
        masterDataGroup.MapPost("/campuses", async (CreateCampusRequest request, HttpContext context, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var created = await service.CreateCampusAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(created, "Campus created.", true));
        });

        // The route constraint requires a numeric id; a non-numeric segment does not match this
        // route. Only InvalidOperationException is mapped to 400.
        masterDataGroup.MapPut("/campuses/{campusId:long}", async (long campusId, CreateCampusRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var updated = await service.UpdateCampusAsync(campusId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(updated, "Campus updated.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // Not scoped per caller.
        masterDataGroup.MapGet("/academic-years", async ([FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var years = await service.GetAcademicYearsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<AcademicYearResponse>>(years, "Academic years loaded.", true));
        });

        // Validates the request before the service is called, so an invalid request never reaches
        // it.
        masterDataGroup.MapPost("/academic-years", async (CreateAcademicYearRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                // Null, empty and whitespace-only names such as "  " are all rejected.
                if (string.IsNullOrWhiteSpace(request.YearName))
                {
                    return Results.BadRequest(new ApiEnvelope<string>("validation_error", "Year name is required."));
                }

                // Equal start and end dates pass, so a one-day year is allowed; an end date one
                // day before the start is rejected.
                if (request.EndDate < request.StartDate)
                {
                    return Results.BadRequest(new ApiEnvelope<string>("validation_error", "End date must be on or after the start date."));
                }

                var created = await service.CreateAcademicYearAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(created, "Academic year created.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // Repeats the create checks word for word. A change to either validation rule must be made
        // in both handlers to keep create and update consistent.
        masterDataGroup.MapPut("/academic-years/{academicYearId:long}", async (long academicYearId, CreateAcademicYearRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                if (string.IsNullOrWhiteSpace(request.YearName))
                {
                    return Results.BadRequest(new ApiEnvelope<string>("validation_error", "Year name is required."));
                }

                if (request.EndDate < request.StartDate)
                {
                    return Results.BadRequest(new ApiEnvelope<string>("validation_error", "End date must be on or after the start date."));
                }

                var updated = await service.UpdateAcademicYearAsync(academicYearId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(updated, "Academic year updated.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // Not scoped per caller.
        masterDataGroup.MapGet("/grade-levels", async ([FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var levels = await service.GetGradeLevelsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<GradeLevelResponse>>(levels, "Grade levels loaded.", true));
        });

        // No catch block: service exceptions propagate instead of becoming a 400.
        masterDataGroup.MapPost("/grade-levels", async (CreateGradeLevelRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var created = await service.CreateGradeLevelAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(created, "Grade level created.", true));
        });

        // Only InvalidOperationException is mapped to a validation_error 400.
        masterDataGroup.MapPut("/grade-levels/{gradeLevelId:long}", async (long gradeLevelId, CreateGradeLevelRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var updated = await service.UpdateGradeLevelAsync(gradeLevelId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(updated, "Grade level updated.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // Scoped by the caller's id and SuperAdmin membership, like the section lookups.
        masterDataGroup.MapGet("/sections", async (HttpContext context, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var sections = await service.GetSectionsAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<SectionResponse>>(sections, "Sections loaded.", true));
        });

        // No catch block, unlike the matching update route.
        masterDataGroup.MapPost("/sections", async (CreateSectionRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var created = await service.CreateSectionAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(created, "Section created.", true));
        });

        // Only InvalidOperationException is mapped to 400.
        masterDataGroup.MapPut("/sections/{sectionId:long}", async (long sectionId, CreateSectionRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var updated = await service.UpdateSectionAsync(sectionId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(updated, "Section updated.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // Not scoped per caller.
        masterDataGroup.MapGet("/subjects", async ([FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var subjects = await service.GetSubjectsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<SubjectResponse>>(subjects, "Subjects loaded.", true));
        });

        // No catch block: service exceptions propagate.
        masterDataGroup.MapPost("/subjects", async (CreateSubjectRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var created = await service.CreateSubjectAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(created, "Subject created.", true));
        });

        // Only InvalidOperationException is mapped to 400.
        masterDataGroup.MapPut("/subjects/{subjectId:long}", async (long subjectId, CreateSubjectRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var updated = await service.UpdateSubjectAsync(subjectId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(updated, "Subject updated.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // Returns option pairs for pickers, while the next route returns full discipline rows.
        masterDataGroup.MapGet("/lookups/subject-disciplines", async ([FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var subjectDisciplines = await service.GetSubjectDisciplineOptionsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<MasterDataOptionResponse>>(subjectDisciplines, "Subject disciplines loaded.", true));
        });

        masterDataGroup.MapGet("/subject-disciplines", async ([FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var subjectDisciplines = await service.GetSubjectDisciplinesAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<SubjectDisciplineResponse>>(subjectDisciplines, "Subject disciplines loaded.", true));
        });

        // Unlike the other master-data creates, this one maps InvalidOperationException to 400.
        masterDataGroup.MapPost("/subject-disciplines", async (CreateSubjectDisciplineRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var created = await service.CreateSubjectDisciplineAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(created, "Subject discipline created.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // The only master-data update that also catches ArgumentException. Its subclasses, such as
        // ArgumentNullException and ArgumentOutOfRangeException, are therefore mapped to 400 as
        // well.
        masterDataGroup.MapPut("/subject-disciplines/{disciplineId:long}", async (long disciplineId, CreateSubjectDisciplineRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var updated = await service.UpdateSubjectDisciplineAsync(disciplineId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(updated, "Subject discipline updated.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // Not scoped per caller.
        masterDataGroup.MapGet("/categories", async ([FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var categories = await service.GetCategoriesAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<CategoryResponse>>(categories, "Categories loaded.", true));
        });

        // No catch block: service exceptions propagate.
        masterDataGroup.MapPost("/categories", async (CreateCategoryRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var created = await service.CreateCategoryAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(created, "Category created.", true));
        });

        // Only InvalidOperationException is mapped to 400.
        masterDataGroup.MapPut("/categories/{categoryId:long}", async (long categoryId, CreateCategoryRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var updated = await service.UpdateCategoryAsync(categoryId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(updated, "Category updated.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // Not scoped per caller.
        masterDataGroup.MapGet("/suppliers", async ([FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var suppliers = await service.GetSuppliersAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<SupplierResponse>>(suppliers, "Suppliers loaded.", true));
        });

        // No catch block: service exceptions propagate.
        masterDataGroup.MapPost("/suppliers", async (CreateSupplierRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var created = await service.CreateSupplierAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(created, "Supplier created.", true));
        });

        // Only InvalidOperationException is mapped to 400.
        masterDataGroup.MapPut("/suppliers/{supplierId:long}", async (long supplierId, CreateSupplierRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var updated = await service.UpdateSupplierAsync(supplierId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(updated, "Supplier updated.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // Scoped by the caller's id and SuperAdmin membership.
        masterDataGroup.MapGet("/warehouses", async (HttpContext context, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var warehouses = await service.GetWarehousesAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<WarehouseResponse>>(warehouses, "Warehouses loaded.", true));
        });

        // No catch block: service exceptions propagate.
        masterDataGroup.MapPost("/warehouses", async (CreateWarehouseRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var created = await service.CreateWarehouseAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(created, "Warehouse created.", true));
        });

        // Only InvalidOperationException is mapped to 400.
        masterDataGroup.MapPut("/warehouses/{warehouseId:long}", async (long warehouseId, CreateWarehouseRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var updated = await service.UpdateWarehouseAsync(warehouseId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(updated, "Warehouse updated.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // Goes through IResourcesClient.Operations rather than the settings service, registering
        // the product and its opening stock in one call attributed to the caller's id. No
        // exception is caught here.
        masterDataGroup.MapPost("/products", async (RegisterProductWithOpeningStockRequest request, HttpContext context, [FromServices] IResourcesClient resources, CancellationToken cancellationToken) =>
        {
            var created = await resources.Operations.RegisterProductWithOpeningStockAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<RegisterProductWithOpeningStockResponse>(created, "Product and opening stock registered.", true));
        });

        // Any InvalidOperationException from the service becomes a 409 Conflict with code
        // duplicate_designation, not the 400 used elsewhere. A non-duplicate failure of that type
        // is reported the same way.
        masterDataGroup.MapPost("/staff-designations", async (CreateStaffDesignationRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                // Rejects null, empty and whitespace-only names before the service is called.
                if (string.IsNullOrWhiteSpace(request.DesignationName))
                {
                    return Results.BadRequest(new ApiEnvelope<string>("validation_error", "Designation name is required."));
                }

                var created = await service.CreateStaffDesignationAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(created, "Staff designation created.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.Conflict(new ApiEnvelope<string>("duplicate_designation", ex.Message));
            }
        });

        // Uses the same whitespace check and the same 409 mapping as the create route.
        masterDataGroup.MapPut("/staff-designations/{designationId:long}", async (long designationId, CreateStaffDesignationRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                if (string.IsNullOrWhiteSpace(request.DesignationName))
                {
                    return Results.BadRequest(new ApiEnvelope<string>("validation_error", "Designation name is required."));
                }

                var updated = await service.UpdateStaffDesignationAsync(designationId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(updated, "Staff designation updated.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.Conflict(new ApiEnvelope<string>("duplicate_designation", ex.Message));
            }
        });

        // Not scoped per caller.
        masterDataGroup.MapGet("/staff-designations", async ([FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var designations = await service.GetStaffDesignationsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<StaffDesignationResponse>>(designations, "Staff designations loaded.", true));
        });

        // No catch block: service exceptions propagate.
        masterDataGroup.MapPost("/transport-routes", async (CreateTransportationRouteRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var created = await service.CreateTransportationRouteAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(created, "Transportation route created.", true));
        });

        // Catches ArgumentException and its subclasses, not InvalidOperationException, which is
        // the reverse of most handlers in this group.
        masterDataGroup.MapPost("/staff", async (CreateStaffRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var created = await service.CreateStaffAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(created, "Staff created.", true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // Maps only ArgumentException to 400, like the create route.
        masterDataGroup.MapPut("/staff/{staffId:long}", async (long staffId, CreateStaffRequest request, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var updated = await service.UpdateStaffAsync(staffId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreatedEntityResponse>(updated, "Staff information updated.", true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // Scoped by the caller's id and SuperAdmin membership.
        masterDataGroup.MapGet("/staff", async (HttpContext context, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            var staffMembers = await service.GetStaffMembersAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<StaffMemberResponse>>(staffMembers, "Staff loaded.", true));
        });

        // A single route serves deletes for every entity type, with the service interpreting
        // entityKey. A non-numeric id does not match the route.
        masterDataGroup.MapDelete("/{entityKey}/{entityId:long}", async (string entityKey, long entityId, [FromServices] IAdminSettingsService service, CancellationToken cancellationToken) =>
        {
            try
            {
                // A false result means nothing was deleted and becomes a 404 with an envelope. For
                // example, key "suppliers" with id 9 yields "No suppliers record found for id 9.".
                var deleted = await service.DeleteEntityAsync(entityKey, entityId, cancellationToken);
                return deleted
                    ? Results.Ok(new ApiEnvelope<string>("deleted", $"{entityKey} record deleted.", true))
                    : Results.NotFound(new ApiEnvelope<string>("not_found", $"No {entityKey} record found for id {entityId}."));
            }
            catch (InvalidOperationException ex)
            {
                // The specific catch must stay before the general one; C# rejects a catch clause
                // that a previous clause already covers.
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
            catch (Exception ex)
            {
                // Every other exception, including cancellation of the request token, becomes a
                // 400 with code delete_failed and the exception message.
                return Results.BadRequest(new ApiEnvelope<string>("delete_failed", ex.Message));
            }
        });

        // Synchronous: building the template takes no cancellation token. An
        // InvalidOperationException from the service becomes a 400 with code template_unavailable.
        masterDataGroup.MapGet("/excel/{entityKey}/template", (string entityKey, [FromServices] IMasterDataExcelImportService service) =>
        {
            try
            {
                var template = service.CreateTemplate(entityKey);
                // Returns the generated content as a download, using the file name and content
                // type supplied by the service.
                return Results.File(template.Content, template.ContentType, template.FileName);
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("template_unavailable", ex.Message));
            }
        });

        // Reads the upload from the raw request instead of a bound form parameter.
        // DisableAntiforgery opts this route out of antiforgery validation, so a client can post
        // the multipart form without an antiforgery token.
        masterDataGroup.MapPost("/excel/{entityKey}/import", async (string entityKey, HttpRequest request, HttpContext context, [FromServices] IMasterDataExcelImportService service, CancellationToken cancellationToken) =>
        {
            // This check must come before request.Form, because reading Form on a request without
            // a form content type throws.
            if (!request.HasFormContentType)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_upload", "Upload a multipart Excel file."));
            }

            // Only the first uploaded file is used, and any further files are ignored. The file
            // extension is not checked here; the file name goes on to the service.
            var file = request.Form.Files.FirstOrDefault();
            if (file is null || file.Length == 0)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_upload", "Choose an Excel .xlsx file to upload."));
            }

            // The await using declaration keeps the stream open until the handler returns, so
            // ImportAsync can read it fully.
            await using var stream = file.OpenReadStream();
            try
            {
                // The HTTP status is 200 whenever the service returns, even when result.Succeeded
                // is false. Clients must read the envelope's success flag and message rather than
                // the status code.
                var result = await service.ImportAsync(entityKey, stream, file.FileName, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
                return Results.Ok(new ApiEnvelope<MasterDataExcelImportResponse>(result, result.Message, result.Succeeded));
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException is mapped, with code import_failed; other
                // exceptions propagate.
                return Results.BadRequest(new ApiEnvelope<string>("import_failed", ex.Message));
            }
        }).DisableAntiforgery();

        // All student-admin routes share the Roles.StudentAdminAccess policy. Each one calls
        // through lifecycle.Students.
        var studentAdminGroup = app.MapGroup($"{apiRoutePrefix}/student-admin").RequireAuthorization("Roles.StudentAdminAccess");

        // No catch block: service exceptions propagate.
        studentAdminGroup.MapPost("/parents", async (CreateParentRequest request, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var parent = await lifecycle.Students.CreateParentAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<StudentEntityCreatedResponse>(parent, "Parent created.", true));
        });

        // Scoped by the caller's id and SuperAdmin membership.
        studentAdminGroup.MapGet("/parents", async (HttpContext context, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var parents = await lifecycle.Students.GetParentsAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ParentRowResponse>>(parents, "Parents loaded.", true));
        });

        // Database errors are caught as SqlException and passed to
        // EndpointAuth.StudentRegistrationSqlMessage. That helper supplies the text of the 400
        // response, so the raw SQL message is not returned as-is.
        studentAdminGroup.MapPost("/onboarding", async (StudentOnboardingRequest request, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await lifecycle.Students.CreateStudentOnboardingAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<StudentOnboardingResponse>(result, "Student onboarding completed.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
            catch (SqlException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", EndpointAuth.StudentRegistrationSqlMessage(ex)));
            }
        });

        // Synchronous and without a catch block: a failure to build the template propagates.
        studentAdminGroup.MapGet("/excel/registration/template", ([FromServices] IStudentRegistrationExcelImportService service) =>
        {
            var template = service.CreateTemplate();
            return Results.File(template.Content, template.ContentType, template.FileName);
        });

        // Uses the same upload checks as the master-data import, but nothing around ImportAsync is
        // caught. Any exception from the service therefore propagates instead of becoming
        // import_failed.
        studentAdminGroup.MapPost("/excel/registration/import", async (HttpRequest request, HttpContext context, [FromServices] IStudentRegistrationExcelImportService service, CancellationToken cancellationToken) =>
        {
            if (!request.HasFormContentType)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_upload", "Upload a multipart Excel file."));
            }

            var file = request.Form.Files.FirstOrDefault();
            if (file is null || file.Length == 0)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_upload", "Choose an Excel .xlsx file to upload."));
            }

            await using var stream = file.OpenReadStream();
            // The status is 200 even when result.Succeeded is false; the outcome is carried in the
            // envelope.
            var result = await service.ImportAsync(stream, file.FileName, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<StudentRegistrationExcelImportResponse>(result, result.Message, result.Succeeded));
        }).DisableAntiforgery();

        // Scoped by the caller's id and SuperAdmin membership.
        studentAdminGroup.MapGet("/students", async (HttpContext context, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var students = await lifecycle.Students.GetStudentsAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<StudentOnboardingRowResponse>>(students, "Students loaded.", true));
        });

        // A null result becomes a 404 with an envelope. The service receives the caller's
        // identity, so a student outside the caller's scope may also surface as null.
        studentAdminGroup.MapGet("/students/{studentId:long}/edit", async (long studentId, HttpContext context, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var student = await lifecycle.Students.GetStudentForEditAsync(studentId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return student is null
                ? Results.NotFound(new ApiEnvelope<string>("not_found", "Student was not found."))
                : Results.Ok(new ApiEnvelope<StudentEditResponse>(student, "Student loaded.", true));
        });

        // The update itself receives no caller identity, unlike the edit read above. A false
        // result becomes a 404, and a successful response echoes the student id as its data.
        studentAdminGroup.MapPut("/students/{studentId:long}", async (long studentId, StudentOnboardingRequest request, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            try
            {
                var updated = await lifecycle.Students.UpdateStudentAsync(studentId, request, cancellationToken);
                return updated
                    ? Results.Ok(new ApiEnvelope<long>(studentId, "Student updated.", true))
                    : Results.NotFound(new ApiEnvelope<string>("not_found", "Student was not found."));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
            catch (SqlException ex)
            {
                // Uses the same SqlException message mapping as onboarding.
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", EndpointAuth.StudentRegistrationSqlMessage(ex)));
            }
        });

        // A null form becomes a 404 with an envelope.
        studentAdminGroup.MapGet("/students/{studentId:long}/admission-form", async (long studentId, HttpContext context, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var form = await lifecycle.Students.GetStudentAdmissionFormAsync(studentId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return form is null
                ? Results.NotFound(new ApiEnvelope<string>("not_found", "Student admission form was not found."))
                : Results.Ok(new ApiEnvelope<StudentAdmissionFormResponse>(form, "Student admission form loaded.", true));
        });

        // No catch block: service exceptions propagate.
        studentAdminGroup.MapPost("/inquiries", async (CreateStudentInquiryRequest request, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var inquiry = await lifecycle.Students.CreateStudentInquiryAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<StudentEntityCreatedResponse>(inquiry, "Student inquiry created.", true));
        });

        // Scoped by the caller's id and SuperAdmin membership.
        studentAdminGroup.MapGet("/inquiries", async (HttpContext context, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var inquiries = await lifecycle.Students.GetStudentInquiriesAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<StudentInquiryRowResponse>>(inquiries, "Student inquiries loaded.", true));
        });

        // No catch block. A false result becomes a 404, and a successful response echoes the
        // inquiry id.
        studentAdminGroup.MapPut("/inquiries/{inquiryId:long}", async (long inquiryId, CreateStudentInquiryRequest request, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var updated = await lifecycle.Students.UpdateStudentInquiryAsync(inquiryId, request, cancellationToken);
            return updated
                ? Results.Ok(new ApiEnvelope<long>(inquiryId, "Student inquiry updated.", true))
                : Results.NotFound(new ApiEnvelope<string>("not_found", "Student inquiry was not found."));
        });

        // No catch block: service exceptions propagate.
        studentAdminGroup.MapPost("/promotions", async (CreateStudentPromotionRequest request, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var promotion = await lifecycle.Students.CreateStudentPromotionAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<StudentEntityCreatedResponse>(promotion, "Student promotion recorded.", true));
        });

        // Scoped by the caller's id and SuperAdmin membership.
        studentAdminGroup.MapGet("/promotions", async (HttpContext context, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var promotions = await lifecycle.Students.GetStudentPromotionsAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<StudentPromotionRowResponse>>(promotions, "Student promotions loaded.", true));
        });

        // No catch block: service exceptions propagate.
        studentAdminGroup.MapPost("/transfers", async (CreateStudentTransferRequest request, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var transfer = await lifecycle.Students.CreateStudentTransferAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<StudentEntityCreatedResponse>(transfer, "Student transfer recorded.", true));
        });

        // Scoped by the caller's id and SuperAdmin membership.
        studentAdminGroup.MapGet("/transfers", async (HttpContext context, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var transfers = await lifecycle.Students.GetStudentTransfersAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<StudentTransferRowResponse>>(transfers, "Student transfers loaded.", true));
        });

        // Unlike the master-data delete, only InvalidOperationException is caught, so other
        // exceptions propagate. The success message omits the word "record".
        studentAdminGroup.MapDelete("/{entityKey}/{entityId:long}", async (string entityKey, long entityId, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            try
            {
                var deleted = await lifecycle.Students.DeleteStudentAdminEntityAsync(entityKey, entityId, cancellationToken);
                return deleted
                    ? Results.Ok(new ApiEnvelope<string>("deleted", $"{entityKey} deleted.", true))
                    : Results.NotFound(new ApiEnvelope<string>("not_found", $"No {entityKey} record found for id {entityId}."));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message));
            }
        });

        // Returns the original builder, not any of the groups, so later chained calls act at the
        // root level.
        return app;
    }
}
