namespace BelbeTro.Reporting.Contracts;

/// <summary>
/// The management dashboard: setup counts, totals, and three label/value breakdowns (admissions by
/// status, today's attendance by status, active enrollments by grade).
/// </summary>
public sealed record ManagementDashboardResponse(
    ManagementSetupSummaryResponse Setup,
    int Students,
    int Parents,
    int Staff,
    decimal OutstandingFees,
    decimal PaidFees,
    decimal Expenses,
    IReadOnlyCollection<ManagementMetricSliceResponse> AdmissionsByStatus,
    IReadOnlyCollection<ManagementMetricSliceResponse> AttendanceToday,
    IReadOnlyCollection<ManagementMetricSliceResponse> EnrollmentsByGrade);

/// <summary>
/// Bound by column alias from the setup row; every value is a COUNT(*).
/// </summary>
public sealed record ManagementSetupSummaryResponse(
    int Campuses,
    int AcademicYears,
    int GradeLevels,
    int Sections,
    int Subjects,
    int Categories,
    int Suppliers,
    int Warehouses);

public sealed record ManagementMetricSliceResponse(string Label, int Value);
