/*
 * Holds a success flag, a message, and an optional rejected file's name, type and bytes.
 */
namespace BelbeTro.Web.Client;

/// <summary>
/// The record does not require the three rejected fields to be all set or all null.
/// </summary>
public sealed record ExcelBulkImportResult(
    bool Succeeded,
    string Message,
    string? RejectedFileName,
    string? RejectedContentType,
    byte[]? RejectedContent);
