using BelbeTro.Reporting.Application;

namespace BelbeTro.Api.Services;

/// <summary>
/// Institutional reports.
/// </summary>
public interface IReportingClient
{
    /// <summary>
    /// Single entry point for report generation.
    /// </summary>
    IReportingService Reports { get; }
}
