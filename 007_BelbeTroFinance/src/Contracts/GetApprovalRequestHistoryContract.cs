/*
 * Records pair an approval request with its recorded decisions to form one history view.
 */
using System;
using System.Collections.Generic;
using BelbeTro.Shared.Contracts;

namespace BelbeTro.Finance.Contracts;

/// <summary>
/// Stage name, permission key and remarks are nullable, so a decision need not carry them.
/// </summary>
public sealed record ApprovalHistoryDecisionResponse(
    string? StageName,
    string Decision,
    string DecidedBy,
    string? PermissionKey,
    string? Remarks,
    DateTime DecidedAt);

public sealed record ApprovalRequestHistoryResponse(
    ApprovalRequestResponse Request,
    IReadOnlyCollection<ApprovalHistoryDecisionResponse> Decisions);
