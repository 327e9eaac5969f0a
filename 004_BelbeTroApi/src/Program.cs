using BelbeTro.AdminSettings;
using BelbeTro.Api;
using BelbeTro.Api.Endpoints;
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

// 002 AdminSettings
builder.Services.AddSingleton<IVoiceCommandInterpreter, NullVoiceCommandInterpreter>();

builder.Services.AddCors(options => options.AddDefaultPolicy(policy => policy
    .WithOrigins(builder.Configuration.GetSection("Cors:AllowedOrigins").Get<string[]>() ?? [])
    .AllowAnyHeader()
    .AllowAnyMethod()));

var app = builder.Build();

app.UseCors();
app.UseAuthentication();
app.UseRateLimiter();
app.UseAuthorization();
app.MapPlatformEndpoints(ApiRoutePrefix);

app.Run();

public partial class Program;
