/*
 * Builds and runs the HTTP API host. It registers shared persistence, clock, outbox,
 * authentication, authorization and rate-limiting services, then each module's repositories,
 * services and in-process clients, then CORS and problem details. Most module types are scoped, so
 * each request gets its own instances; a few, such as the clock, the outbox writer and the voice
 * interpreter, are singletons. After Build, the middleware order matters: CORS, then exception
 * handling outside Development, authentication, the trial and license gates, the rate limiter and
 * authorization, and finally the module endpoints under the route prefix.
 */
using BelbeTro.Academics.Application;
using BelbeTro.Academics.Infrastructure;
using BelbeTro.AdminSettings;
using BelbeTro.AdminSettings.Application;
using BelbeTro.Admissions.Application;
using BelbeTro.Api;
using BelbeTro.Api.Endpoints;
using BelbeTro.Api.Services;
using BelbeTro.Attendance.Application;
using BelbeTro.Communication.Application;
using BelbeTro.Communication.Infrastructure;
using BelbeTro.Finance.Application;
using BelbeTro.Identity.Customers;
using BelbeTro.Identity.Hosting;
using BelbeTro.Identity.Implementer;
using BelbeTro.Identity.Trials;
using BelbeTro.Inventory.Application;
using BelbeTro.Licensing.Application;
using BelbeTro.Notifications;
using BelbeTro.Reporting.Application;
using BelbeTro.Shared.Contracts.Directory;
using BelbeTro.Shared.Infrastructure.Messaging;
using BelbeTro.Shared.Infrastructure.Persistence;
using BelbeTro.Shared.Infrastructure.Time;
using BelbeTro.Stubs.Stripe;
using BelbeTro.Students.Application;

// The authorization policies, the trial and license gates and the endpoint mapping all receive
// this one value, so changing it here changes it for all three together.
const string ApiRoutePrefix = "/api/v1";

var builder = WebApplication.CreateBuilder(args);

// Shared services
builder.Services.AddBelbeTroPersistence(builder.Configuration);
// These are created once for the process, so they cannot take a per-request scoped service, such
// as the repositories below, through their constructors.
builder.Services.AddSingleton<IClock, SystemClock>();
builder.Services.AddSingleton<IOutboxWriter, SqlOutboxWriter>();

builder.Services.AddBelbeTroJwtAuthentication(builder.Configuration);
builder.Services.AddBelbeTroAuthorizationPolicies(ApiRoutePrefix);
// The limiter policies registered here only act once UseRateLimiter runs in the pipeline below.
builder.Services.AddBelbeTroApiRateLimiting();

// 001 Academics
builder.Services.AddScoped<IAcademicRepository, AcademicRepository>();
builder.Services.AddScoped<IExamManagementRepository, ExamManagementRepository>();
builder.Services.AddScoped<IOnlineAssessmentRepository, OnlineAssessmentRepository>();
builder.Services.AddScoped<ILessonPlannerRepository, LessonPlannerRepository>();
builder.Services.AddScoped<IIdentityCardRepository, IdentityCardRepository>();
builder.Services.AddScoped<IAcademicService, AcademicService>();
builder.Services.AddScoped<IExamManagementService, ExamManagementService>();
builder.Services.AddScoped<IOnlineAssessmentService, OnlineAssessmentService>();
builder.Services.AddScoped<IOnlineAssessmentIntelligenceService, OnlineAssessmentIntelligenceService>();
builder.Services.AddScoped<ILessonPlannerService, LessonPlannerService>();
builder.Services.AddScoped<IIdentityCardService, IdentityCardService>();

// 002 AdminSettings
builder.Services.AddSingleton<IVoiceCommandInterpreter, NullVoiceCommandInterpreter>();
builder.Services.AddScoped<IVoiceCommandAuditStore, VoiceCommandAuditStore>();
builder.Services.AddScoped<IAdminSettingsRepository, AdminSettingsRepository>();
builder.Services.AddScoped<IAdminSettingsService, AdminSettingsService>();
builder.Services.AddScoped<IMasterDataExcelImportService, MasterDataExcelImportService>();
builder.Services.AddScoped<ISchoolDirectoryLookups, SchoolDirectoryLookupsAdapter>();

// 003 Admissions and 013 Students
builder.Services.AddScoped<IAdmissionsRepository, AdmissionsRepository>();
builder.Services.AddScoped<IAdmissionsService, AdmissionsService>();
builder.Services.AddScoped<IStudentsRepository, StudentsRepository>();
builder.Services.AddScoped<IStudentsService, StudentsService>();
builder.Services.AddScoped<IStudentRegistrationExcelImportService, StudentRegistrationExcelImportService>();
builder.Services.AddScoped<IStudentLifecycleClient, InProcessStudentLifecycleClient>();

// 005 Attendance
builder.Services.AddScoped<IAttendanceRepository, AttendanceRepository>();
builder.Services.AddScoped<IAttendanceService, AttendanceService>();

// 006 Communication
builder.Services.AddScoped<ICommunicationRepository, CommunicationRepository>();
// The concrete CommunicationService is registered once per scope, and the three interfaces below
// resolve to that same instance. Within one request, ICommunicationService, IEngagementClient and
// ILeaveClient therefore share one object. Registering each interface as AddScoped<I,
// CommunicationService> would create three separate instances.
builder.Services.AddScoped<CommunicationService>();
builder.Services.AddScoped<ICommunicationService>(sp => sp.GetRequiredService<CommunicationService>());
builder.Services.AddScoped<IEngagementClient>(sp => sp.GetRequiredService<CommunicationService>());
builder.Services.AddScoped<ILeaveClient>(sp => sp.GetRequiredService<CommunicationService>());

// 007 Finance
builder.Services.AddScoped<IFinanceService, FinanceService>();
builder.Services.AddScoped<IFinanceRepository, FinanceRepository>();
builder.Services.AddScoped<IAccountingService, AccountingRepository>();
builder.Services.AddScoped<IFinanceApprovalService, FinanceApprovalService>();
builder.Services.AddScoped<IFinanceApprovalRepository, FinanceApprovalRepository>();
builder.Services.AddScoped<IFinanceWorkflowService, FinanceWorkflowService>();
builder.Services.AddScoped<IFinanceWorkflowRepository, FinanceWorkflowRepository>();
builder.Services.AddScoped<IPayrollService, PayrollService>();
builder.Services.AddScoped<IPayrollRepository, PayrollRepository>();
builder.Services.AddScoped<IPostingProfileService, PostingProfileService>();
builder.Services.AddScoped<IPostingProfileRepository, PostingProfileRepository>();
builder.Services.AddScoped<IFinanceClient, InProcessFinanceClient>();

// 008 Identity
builder.Services.AddBelbeTroIdentityAuth(builder.Configuration);
builder.Services.AddScoped<ITrialManagementService, TrialManagementService>();
builder.Services.AddScoped<ITrialJourneyService, TrialJourneyService>();
builder.Services.AddScoped<ICustomerManagementService, CustomerManagementService>();
builder.Services.AddScoped<IImplementerGuideService, ImplementerGuideService>();

// 009 Inventory
builder.Services.AddScoped<IInventoryRepository, InventoryRepository>();
builder.Services.AddScoped<IInventoryService, InventoryService>();
builder.Services.AddScoped<IInventoryOperationsRepository, InventoryOperationsRepository>();
builder.Services.AddScoped<IInventoryOperationsService, InventoryOperationsService>();
builder.Services.AddScoped<IResourcesClient, InProcessResourcesClient>();

// 010 Notifications and 011 Reporting
builder.Services.Configure<EmailNotificationOptions>(builder.Configuration.GetSection(EmailNotificationOptions.SectionName));
builder.Services.AddSingleton<IOutboxMessageHandler, EmailNotificationHandler>();
// The dispatcher runs as a hosted background service for the app's lifetime, beside request
// handling, and uses the singleton handler registered above.
builder.Services.AddHostedService<OutboxDispatcherWorker>();
builder.Services.AddScoped<IReportingRepository, ReportingRepository>();
builder.Services.AddScoped<IReportingService, ReportingService>();
builder.Services.AddScoped<IReportingClient, InProcessReportingClient>();

// 016 Licensing, billing and mobile
builder.Services.Configure<LicenseCacheOptions>(builder.Configuration.GetSection(LicenseCacheOptions.SectionName));
// An IDistributedCache held in this process's memory, so cached entries are per instance and are
// lost on restart.
builder.Services.AddDistributedMemoryCache();
builder.Services.AddScoped<LicensingService>();
// LicensingService is registered under its own type as well as behind ILicensingService through
// CachingLicensingService, so the concrete service can also be resolved directly.
builder.Services.AddScoped<ILicensingService, CachingLicensingService>();
builder.Services.AddSingleton<IStripeBillingService, StandInStripeBillingService>();
builder.Services.AddScoped<IMarketplaceService, MarketplaceService>();
builder.Services.AddScoped<IMobileShellService, MobileShellService>();

// Allowed origins come from the Cors:AllowedOrigins array. When that array is missing, the list is
// empty and no cross-origin request is allowed. From the listed origins, any header and any method
// is accepted.
builder.Services.AddCors(options => options.AddDefaultPolicy(policy => policy
    .WithOrigins(builder.Configuration.GetSection("Cors:AllowedOrigins").Get<string[]>() ?? [])
    .AllowAnyHeader()
    .AllowAnyMethod()));
// Registers the problem details service, which the parameterless UseExceptionHandler below needs
// to write its error responses.
builder.Services.AddProblemDetails();

var app = builder.Build();

app.UseCors();
// Failures are answered inside the pipeline, so the client's origin still gets its CORS headers
// (in Development the developer exception page answers them).
if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler();
}

// Authentication runs before the gates and the rate limiter so they can read the signed-in user.
// Authorization runs last, right before the endpoints.
app.UseAuthentication();
app.UseBelbeTroTrialAndLicenseGates(ApiRoutePrefix);
app.UseRateLimiter();
app.UseAuthorization();
// Maps each module's endpoints under the shared prefix, so they run behind every middleware added
// above.
app.MapBelbeTroModuleEndpoints(ApiRoutePrefix);

// Blocks until the host shuts down.
app.Run();

public partial class Program;
