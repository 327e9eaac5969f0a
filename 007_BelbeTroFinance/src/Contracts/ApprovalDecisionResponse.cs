/*
 * Immutable record giving an approval request's status after a decision, with optional sequence
 * number and entity id.
 */
using BelbeTro.Shared.Contracts;

namespace BelbeTro.Finance.Contracts;

public sealed record ApprovalDecisionResponse(
    long ApprovalRequestId,
    string Status,
    int? CurrentSequenceNumber,
    long? EntityId);
