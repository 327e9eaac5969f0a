using BelbeTro.AdminSettings;
using BelbeTro.Api;
using BelbeTro.Api.Endpoints;
using BelbeTro.Api.Services;
using BelbeTro.Identity.Hosting;
using BelbeTro.Inventory.Application;
using BelbeTro.Notifications;
using BelbeTro.Reporting.Application;
using BelbeTro.Shared.Infrastructure.Messaging;
using BelbeTro.Shared.Infrastructure.Persistence;
using BelbeTro.Shared.Infrastructure.Time;

const string ApiRoutePrefix = "/api/v1";

var builder = WebApplication.CreateBuilder(args);

// Shared services
builder.Services.AddBelbeTroPersistence(builder.Configuration);
builder.Services.AddSingleton<IClock, SystemClock>();
builder.Services.AddSingleton<IOutboxWriter, SqlOutboxWriter>();

builder.Services.AddBelbeTroJwtAuthentication(builder.Configuration);
builder.Services.AddBelbeTroAuthorizationPolicies(ApiRoutePrefix);
builder.Services.AddBelbeTroApiRateLimiting();

// 001 Academics
builder.Services.AddScoped<BelbeTro.Academics.Infrastructure.IAcademicRepository, BelbeTro.Academics.Infrastructure.AcademicRepository>();
builder.Services.AddScoped<BelbeTro.Academics.Infrastructure.IExamManagementRepository, BelbeTro.Academics.Infrastructure.ExamManagementRepository>();
builder.Services.AddScoped<BelbeTro.Academics.Infrastructure.IOnlineAssessmentRepository, BelbeTro.Academics.Infrastructure.OnlineAssessmentRepository>();
builder.Services.AddScoped<BelbeTro.Academics.Infrastructure.ILessonPlannerRepository, BelbeTro.Academics.Infrastructure.LessonPlannerRepository>();
builder.Services.AddScoped<BelbeTro.Academics.Infrastructure.IIdentityCardRepository, BelbeTro.Academics.Infrastructure.IdentityCardRepository>();
builder.Services.AddScoped<BelbeTro.Academics.Application.IAcademicService, BelbeTro.Academics.Application.AcademicService>();
builder.Services.AddScoped<BelbeTro.Academics.Application.IExamManagementService, BelbeTro.Academics.Application.ExamManagementService>();
builder.Services.AddScoped<BelbeTro.Academics.Application.IOnlineAssessmentService, BelbeTro.Academics.Application.OnlineAssessmentService>();
builder.Services.AddScoped<BelbeTro.Academics.Application.IOnlineAssessmentIntelligenceService, BelbeTro.Academics.Application.OnlineAssessmentIntelligenceService>();
builder.Services.AddScoped<BelbeTro.Academics.Application.ILessonPlannerService, BelbeTro.Academics.Application.LessonPlannerService>();
builder.Services.AddScoped<BelbeTro.Academics.Application.IIdentityCardService, BelbeTro.Academics.Application.IdentityCardService>();
builder.Services.AddScoped<BelbeTro.Api.Services.ITeachingAssessmentClient, BelbeTro.Api.Services.InProcessTeachingAssessmentClient>();

// 002 AdminSettings
builder.Services.AddSingleton<IVoiceCommandInterpreter, NullVoiceCommandInterpreter>();
builder.Services.AddScoped<IVoiceCommandAuditStore, VoiceCommandAuditStore>();
builder.Services.AddScoped<BelbeTro.AdminSettings.Application.IAdminSettingsRepository, BelbeTro.AdminSettings.Application.AdminSettingsRepository>();
builder.Services.AddScoped<BelbeTro.AdminSettings.Application.IAdminSettingsService, BelbeTro.AdminSettings.Application.AdminSettingsService>();
builder.Services.AddScoped<BelbeTro.AdminSettings.Application.IMasterDataExcelImportService, BelbeTro.AdminSettings.Application.MasterDataExcelImportService>();
builder.Services.AddScoped<BelbeTro.AdminSettings.Application.SchoolDirectoryLookupsAdapter>();
builder.Services.AddScoped<BelbeTro.Shared.Contracts.Directory.ISchoolDirectoryLookups>(sp => sp.GetRequiredService<BelbeTro.AdminSettings.Application.SchoolDirectoryLookupsAdapter>());
builder.Services.AddScoped<BelbeTro.AdminSettings.Application.IDirectoryClient>(sp => sp.GetRequiredService<BelbeTro.AdminSettings.Application.SchoolDirectoryLookupsAdapter>());

// 003 Admissions and 013 Students
builder.Services.AddScoped<BelbeTro.Admissions.Application.IAdmissionsRepository, BelbeTro.Admissions.Application.AdmissionsRepository>();
builder.Services.AddScoped<BelbeTro.Admissions.Application.IAdmissionsService, BelbeTro.Admissions.Application.AdmissionsService>();
builder.Services.AddScoped<BelbeTro.Students.Application.IStudentsRepository, BelbeTro.Students.Application.StudentsRepository>();
builder.Services.AddScoped<BelbeTro.Students.Application.IStudentsService, BelbeTro.Students.Application.StudentsService>();
builder.Services.AddScoped<BelbeTro.Students.Application.IStudentRegistrationExcelImportService, BelbeTro.Students.Application.StudentRegistrationExcelImportService>();
builder.Services.AddScoped<BelbeTro.Api.Services.IStudentLifecycleClient, BelbeTro.Api.Services.InProcessStudentLifecycleClient>();

// 005 Attendance
builder.Services.AddScoped<BelbeTro.Attendance.Application.IAttendanceRepository, BelbeTro.Attendance.Application.AttendanceRepository>();
builder.Services.AddScoped<BelbeTro.Attendance.Application.IAttendanceService, BelbeTro.Attendance.Application.AttendanceService>();
builder.Services.AddScoped<IAttendanceLeaveClient, InProcessAttendanceLeaveClient>();

// 006 Communication
builder.Services.AddScoped<BelbeTro.Communication.Infrastructure.ICommunicationRepository, BelbeTro.Communication.Infrastructure.CommunicationRepository>();
builder.Services.AddScoped<BelbeTro.Communication.Application.CommunicationService>();
builder.Services.AddScoped<BelbeTro.Communication.Application.ICommunicationService>(sp => sp.GetRequiredService<BelbeTro.Communication.Application.CommunicationService>());
builder.Services.AddScoped<BelbeTro.Communication.Application.IEngagementClient>(sp => sp.GetRequiredService<BelbeTro.Communication.Application.CommunicationService>());
builder.Services.AddScoped<BelbeTro.Communication.Application.ILeaveClient>(sp => sp.GetRequiredService<BelbeTro.Communication.Application.CommunicationService>());

// 007 Finance
builder.Services.AddScoped<BelbeTro.Finance.Application.IFinanceService, BelbeTro.Finance.Application.FinanceService>();
builder.Services.AddScoped<BelbeTro.Finance.Application.IFinanceRepository, BelbeTro.Finance.Application.FinanceRepository>();
builder.Services.AddScoped<BelbeTro.Finance.Application.IAccountingService, BelbeTro.Finance.Application.AccountingRepository>();
builder.Services.AddScoped<BelbeTro.Finance.Application.IFinanceApprovalService, BelbeTro.Finance.Application.FinanceApprovalService>();
builder.Services.AddScoped<BelbeTro.Finance.Application.IFinanceApprovalRepository, BelbeTro.Finance.Application.FinanceApprovalRepository>();
builder.Services.AddScoped<BelbeTro.Finance.Application.IFinanceWorkflowService, BelbeTro.Finance.Application.FinanceWorkflowService>();
builder.Services.AddScoped<BelbeTro.Finance.Application.IFinanceWorkflowRepository, BelbeTro.Finance.Application.FinanceWorkflowRepository>();
builder.Services.AddScoped<BelbeTro.Finance.Application.IPayrollService, BelbeTro.Finance.Application.PayrollService>();
builder.Services.AddScoped<BelbeTro.Finance.Application.IPayrollRepository, BelbeTro.Finance.Application.PayrollRepository>();
builder.Services.AddScoped<BelbeTro.Finance.Application.IPostingProfileService, BelbeTro.Finance.Application.PostingProfileService>();
builder.Services.AddScoped<BelbeTro.Finance.Application.IPostingProfileRepository, BelbeTro.Finance.Application.PostingProfileRepository>();
builder.Services.AddScoped<IFinanceClient, InProcessFinanceClient>();

// 008 Identity
builder.Services.AddBelbeTroIdentityAuth(builder.Configuration);
builder.Services.AddScoped<BelbeTro.Identity.Trials.ITrialManagementService, BelbeTro.Identity.Trials.TrialManagementService>();
builder.Services.AddScoped<BelbeTro.Identity.Trials.ITrialJourneyService, BelbeTro.Identity.Trials.TrialJourneyService>();
builder.Services.AddScoped<BelbeTro.Identity.Customers.ICustomerManagementService, BelbeTro.Identity.Customers.CustomerManagementService>();
builder.Services.AddScoped<BelbeTro.Identity.Implementer.IImplementerGuideService, BelbeTro.Identity.Implementer.ImplementerGuideService>();

// 009 Inventory
builder.Services.AddScoped<IInventoryRepository, InventoryRepository>();
builder.Services.AddScoped<IInventoryService, InventoryService>();
builder.Services.AddScoped<IInventoryOperationsRepository, InventoryOperationsRepository>();
builder.Services.AddScoped<IInventoryOperationsService, InventoryOperationsService>();
builder.Services.AddScoped<IResourcesClient, InProcessResourcesClient>();

// 010 Notifications and 011 Reporting
builder.Services.Configure<EmailNotificationOptions>(builder.Configuration.GetSection(EmailNotificationOptions.SectionName));
builder.Services.AddSingleton<IOutboxMessageHandler, EmailNotificationHandler>();
builder.Services.AddHostedService<OutboxDispatcherWorker>();
builder.Services.AddScoped<IReportingRepository, ReportingRepository>();
builder.Services.AddScoped<IReportingService, ReportingService>();
builder.Services.AddScoped<IReportingClient, InProcessReportingClient>();

// 016 Licensing, billing and mobile
builder.Services.Configure<LicenseCacheOptions>(builder.Configuration.GetSection(LicenseCacheOptions.SectionName));
builder.Services.AddDistributedMemoryCache();
builder.Services.AddScoped<BelbeTro.Licensing.Application.LicensingService>();
builder.Services.AddScoped<BelbeTro.Licensing.Application.ILicensingService, CachingLicensingService>();
builder.Services.AddSingleton<IStripeBillingService, BelbeTro.Stubs.Stripe.StandInStripeBillingService>();
builder.Services.AddScoped<IMarketplaceService, MarketplaceService>();
builder.Services.AddScoped<IMobileShellService, MobileShellService>();

builder.Services.AddCors(options => options.AddDefaultPolicy(policy => policy
    .WithOrigins(builder.Configuration.GetSection("Cors:AllowedOrigins").Get<string[]>() ?? [])
    .AllowAnyHeader()
    .AllowAnyMethod()));
builder.Services.AddProblemDetails();

var app = builder.Build();

app.UseCors();
// Failures are answered inside the pipeline, so the client's origin still gets its CORS headers
// (in Development the developer exception page answers them).
if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler();
}

app.UseAuthentication();
app.UseBelbeTroTrialAndLicenseGates(ApiRoutePrefix);
app.UseRateLimiter();
app.UseAuthorization();
app.MapBelbeTroModuleEndpoints(ApiRoutePrefix);

app.Run();

public partial class Program;
