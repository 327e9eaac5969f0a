/*
 * Immutable records carry master-data Excel results: a template file's bytes and metadata, and an
 * import outcome with row counts plus an optional rejected-rows file.
 */
namespace BelbeTro.AdminSettings.Contracts;

public sealed record MasterDataExcelTemplateResponse(
    string EntityKey,
    string FileName,
    string ContentType,
    byte[] Content);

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
