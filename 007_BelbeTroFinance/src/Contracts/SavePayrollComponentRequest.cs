/*
 * Mirrors PayrollComponentResponse without its id, so no component identity travels in this
 * record.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record SavePayrollComponentRequest(
    string ComponentCode,
    string ComponentName,
    string ComponentType,
    string CalculationType,
    decimal DefaultValue,
    bool ApplyByDefault,
    bool IsTaxable,
    bool IsActive);
