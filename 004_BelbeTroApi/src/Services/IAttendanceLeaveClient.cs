using BelbeTro.Attendance.Application;
using BelbeTro.Communication.Application;

namespace BelbeTro.Api.Services;

/// <summary>
/// Attendance and leave-request surface.
/// </summary>
public interface IAttendanceLeaveClient
{
    /// <summary>
    /// Groups the two services behind one injectable surface.
    /// </summary>
    IAttendanceService Attendance { get; }
    ILeaveClient Leave { get; }
}
