/*
 * Request and per-seat result shapes for building one seating plan across several exams and halls.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record GenerateSeatingPlanRequest(
    IReadOnlyCollection<long> ExamIds,
    IReadOnlyCollection<long> ExamHallIds);

/// <summary>
/// One record per seated student, placed by row and column within its hall's grid.
/// </summary>
public sealed record ExamSeatResponse(
    Guid SeatingPlanId,
    long ExamId,
    string? ExamName,
    string? GradeName,
    string? SubjectName,
    long ExamHallId,
    string? HallName,
    int HallRows,
    int HallColumns,
    int SeatRow,
    int SeatColumn,
    string SeatNumber,
    long StudentId,
    string? StudentCode,
    string? StudentName);
