/*
 * Carries one teacher's dashboard as a single immutable value: who the teacher is and where they
 * teach, today's attendance and workload counts, outstanding fees, and read-only lists of detail
 * rows behind those counts.
 */
namespace BelbeTro.Reporting.Contracts;

using System.Collections.Generic;

/// <summary>
/// Each positional parameter becomes an init-only property, and record equality compares every one;
/// the collection properties are compared with their own Equals, not item by item.
/// </summary>
public sealed record TeacherDashboardResponse(
    long StaffId,
    string TeacherName,
    string StaffCode,
    string CampusName,
    string GradeName,
    string SectionName,
    int ActiveStudents,
    int PresentToday,
    int LateToday,
    int AbsentToday,
    bool AttendanceRecorded,
    int ParentMessagesLast24Hours,
    int PapersToMark,
    int FeeDefaulters,
    decimal OutstandingFees,
    IReadOnlyCollection<TeacherDashboardMessageResponse> RecentParentMessages,
    IReadOnlyCollection<TeacherDashboardMarkingResponse> MarkingQueue,
    IReadOnlyCollection<TeacherDashboardPeriodResponse> TodayPeriods,
    IReadOnlyCollection<TeacherDashboardLateDateResponse> LateAttendanceDates,
    IReadOnlyCollection<TeacherDashboardLateStudentResponse> LateStudentsToday,
    IReadOnlyCollection<TeacherDashboardFeeDefaulterResponse> FeeDefaulterStudents);
