/*
 * Request data for opening a student's fee account for one academic year.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record CreateStudentFeeAccountRequest(
    long StudentId,
    long AcademicYearId,
    decimal OpeningBalance,
    bool IsActive);
