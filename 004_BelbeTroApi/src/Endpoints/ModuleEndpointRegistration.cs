/*
 * Attaches every module's HTTP endpoints to the application under one shared route prefix. It
 * calls each module's own mapping extension in turn with the same prefix, then hands back the same
 * application instance so startup code can keep configuring it.
 */
using Microsoft.AspNetCore.Builder;

namespace BelbeTro.Api.Endpoints;

public static class ModuleEndpointRegistration
{
    public static WebApplication MapBelbeTroModuleEndpoints(this WebApplication app, string apiRoutePrefix)
    {
        app.MapPlatformEndpoints(apiRoutePrefix);
        app.MapIdentityEndpoints(apiRoutePrefix);
        app.MapAdmissionsStudentsEndpoints(apiRoutePrefix);
        app.MapAttendanceEndpoints(apiRoutePrefix);
        app.MapFinanceEndpoints(apiRoutePrefix);
        app.MapAcademicsEndpoints(apiRoutePrefix);
        app.MapInventoryEndpoints(apiRoutePrefix);
        app.MapReportingEndpoints(apiRoutePrefix);
        app.MapLicensingBillingMobileEndpoints(apiRoutePrefix);
        app.MapAdminSettingsEndpoints(apiRoutePrefix);
        app.MapCommunicationEndpoints(apiRoutePrefix);
        app.MapSecurityAdminEndpoints(apiRoutePrefix);
        // Returning the same app instance lets the caller chain further setup calls after mapping.
        return app;
    }
}
