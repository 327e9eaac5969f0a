/*
 * Request body holding a decision string and optional comments about an attachment.
 */
namespace BelbeTro.Communication.Contracts;

public sealed record AttachmentDecisionRequest(
    string Decision,
    string? Comments);
