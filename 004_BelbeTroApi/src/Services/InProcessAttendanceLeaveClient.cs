/*
 * Bundles an attendance service and a leave client into one IAttendanceLeaveClient, handing each
 * back unchanged through a read-only property.
 */
using BelbeTro.Attendance.Application;
using BelbeTro.Communication.Application;

namespace BelbeTro.Api.Services;

public sealed class InProcessAttendanceLeaveClient : IAttendanceLeaveClient
{
    public InProcessAttendanceLeaveClient(IAttendanceService attendance, ILeaveClient leave)
    {
        Attendance = attendance;
        Leave = leave;
    }

    public IAttendanceService Attendance { get; }

    public ILeaveClient Leave { get; }
}
