namespace BelbeTro.Students.Contracts;

/// <summary>
/// The rejected-file members are set only when rows failed validation.
/// </summary>
public sealed record StudentRegistrationExcelImportResponse(
    bool Succeeded,
    int TotalRows,
    int ImportedRows,
    int FailedRows,
    string Message,
    string? RejectedFileName = null,
    string? RejectedContentType = null,
    byte[]? RejectedContent = null);

public sealed record StudentRegistrationExcelTemplateResponse(
    string FileName,
    string ContentType,
    byte[] Content);
