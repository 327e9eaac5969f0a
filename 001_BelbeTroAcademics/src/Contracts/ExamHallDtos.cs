/*
 * Immutable exam hall shapes: one returned with campus name and capacity, one accepted when saving
 * a hall.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record ExamHallResponse(
    long ExamHallId,
    long CampusId,
    string CampusName,
    string HallCode,
    string HallName,
    int Capacity,
    int SeatRows,
    int SeatColumns,
    string Location,
    bool IsActive);

/// <summary>
/// Carries no capacity or campus name, allows a null location, and leaves a hall active when
/// IsActive is omitted.
/// </summary>
public sealed record SaveExamHallRequest(
    long CampusId,
    string HallCode,
    string HallName,
    int SeatRows,
    int SeatColumns,
    string? Location,
    bool IsActive = true);
