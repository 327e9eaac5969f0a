/*
 * Adapts an injected reporting service to the reporting-client interface by exposing it,
 * unchanged, through a read-only property.
 */
using BelbeTro.Reporting.Application;

namespace BelbeTro.Api.Services;

public sealed class InProcessReportingClient : IReportingClient
{
    public InProcessReportingClient(IReportingService reports)
    {
        Reports = reports;
    }

    public IReportingService Reports { get; }
}
