namespace BelbeTro.Web.Client;

/// <summary>
/// One staff member's row in a payroll run, compared by value; CampusName and ExceptionMessage may
/// be null.
/// </summary>
public sealed record PayrollReportStaffRowResponse(
    long PayrollRunStaffId,
    long PayrollRunId,
    string RunNumber,
    long CampusId,
    string? CampusName,
    DateTime PayrollMonth,
    string Status,
    long StaffId,
    string StaffCode,
    string StaffName,
    string DesignationName,
    decimal BasicSalary,
    decimal GrossAmount,
    decimal DeductionAmount,
    decimal NetAmount,
    string? ExceptionMessage);

/// <summary>
/// One pay component row; it shares PayrollRunId and StaffId with the staff row.
/// </summary>
public sealed record PayrollReportComponentRowResponse(
    long PayrollRunStaffComponentId,
    long PayrollRunId,
    string RunNumber,
    long CampusId,
    string? CampusName,
    DateTime PayrollMonth,
    long StaffId,
    string StaffName,
    string ComponentCode,
    string ComponentName,
    string ComponentType,
    decimal Amount,
    string? SourceDescription);
