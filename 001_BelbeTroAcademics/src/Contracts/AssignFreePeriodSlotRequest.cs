/*
 * Immutable request pairing one slot id with one staff id, compared by value.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record AssignFreePeriodSlotRequest(
    long SlotId,
    long StaffId);
