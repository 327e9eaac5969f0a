/*
 * Immutable record of one payroll component's settings; component and calculation types are plain
 * strings, not enums.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record PayrollComponentResponse(
    long PayrollComponentId,
    string ComponentCode,
    string ComponentName,
    string ComponentType,
    string CalculationType,
    decimal DefaultValue,
    bool ApplyByDefault,
    bool IsTaxable,
    bool IsActive);
