/*
 * Attendance session aggregate with an optional id, a date and a type that defaults to "Student".
 */
using System;
using BelbeTro.SharedKernel;

namespace BelbeTro.Attendance.Domain;

public sealed class AttendanceSession : AggregateRoot
{
    public long? AttendanceSessionId { get; init; }

    public DateOnly AttendanceDate { get; init; }

    public string AttendanceType { get; init; } = "Student";
}
