using System;
using System.Collections.Generic;

namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Both marks are nullable, so one entry can carry theory only, practical only, or neither.
/// </summary>
public sealed record ExamMarkInput(
    long StudentId,
    decimal? TheoryMarks,
    decimal? PracticalMarks,
    string? Remarks);

/// <summary>
/// All entries in Marks share this request's exam and subject ids, and the staff id may be absent.
/// </summary>
public sealed record SaveExamMarksRequest(
    long ExamId,
    long SubjectId,
    long? EnteredByStaffId,
    IReadOnlyCollection<ExamMarkInput> Marks);

public sealed record ExamWorkflowResponse(int AffectedRows, string Status, string Message);

/// <summary>
/// Student-level totals sit beside the nested Subjects rows.
/// </summary>
public sealed record ExamEligibilityResponse(
    long StudentId,
    string StudentCode,
    string StudentName,
    decimal AttendancePercent,
    decimal OutstandingFees,
    string EligibilityStatus,
    string CardNumber,
    string BarcodeValue,
    bool IsReissued,
    IReadOnlyCollection<AdmitCardSubjectEligibilityResponse> Subjects);

/// <summary>
/// Hall and seat fields are nullable, so a row can exist without a seat assignment.
/// </summary>
public sealed record AdmitCardSubjectEligibilityResponse(
    long ExamId,
    DateOnly ExamDate,
    string SubjectName,
    bool IsEligible,
    string? Reason,
    string? HallName,
    int? SeatRow,
    int? SeatColumn,
    string? SeatNumber);
