using System;

namespace BelbeTro.Web.Client;

/// <summary>
/// FromCampus may be null, while destination campus, grade and section are non-nullable.
/// </summary>
public sealed record StudentTransferRowResponse(
    long TransferId,
    long StudentId,
    string StudentCode,
    string StudentName,
    string? FromCampus,
    string ToCampus,
    string ToGrade,
    string ToSection,
    DateOnly TransferDate,
    string? Reason);
