namespace BelbeTro.Web.Client;

/// <summary>
/// Record equality compares RejectedContent by reference, so equal rejected bytes held in separate
/// arrays make two responses unequal.
/// </summary>
public sealed record MasterDataExcelImportResponse(
    bool Succeeded,
    string EntityKey,
    int TotalRows,
    int ImportedRows,
    int FailedRows,
    string Message,
    string? RejectedFileName,
    string? RejectedContentType,
    byte[]? RejectedContent);

public sealed record StudentRegistrationExcelImportResponse(
    bool Succeeded,
    int TotalRows,
    int ImportedRows,
    int FailedRows,
    string Message,
    string? RejectedFileName,
    string? RejectedContentType,
    byte[]? RejectedContent);

/// <summary>
/// Keeps the rejected-file members of the import responses but drops the row counts.
/// </summary>
public sealed record ExcelBulkImportResult(
    bool Succeeded,
    string Message,
    string? RejectedFileName,
    string? RejectedContentType,
    byte[]? RejectedContent);

public sealed record StudentEntityCreatedResponse(
    long Id,
    string EntityName);
