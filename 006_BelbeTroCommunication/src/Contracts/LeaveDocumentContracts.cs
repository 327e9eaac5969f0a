/*
 * Immutable records for a leave request's attached document: one holds only metadata and sizes,
 * the other the file name, type and raw bytes.
 */
namespace BelbeTro.Communication.Contracts;

public sealed record LeaveDocumentResponse(
    long LeaveDocumentId,
    long LeaveRequestId,
    string FileName,
    string ContentType,
    long FileSizeBytes,
    DateTime UploadedAt);

/// <summary>
/// Content is a byte array, so record equality compares the array reference, not the bytes it
/// holds.
/// </summary>
public sealed record LeaveDocumentContentResponse(
    string FileName,
    string ContentType,
    byte[] Content);
