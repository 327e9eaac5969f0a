/*
 * Immutable positional record describing one approval request: campus, amount, status, current
 * stage, submitter, timing, optional vendor and description, and the permission keys listed for
 * it.
 */
using System;
using System.Collections.Generic;
using BelbeTro.Shared.Contracts;

namespace BelbeTro.Finance.Contracts;

/// <summary>
/// Record equality compares RequiredPermissionKeys by reference, not by contents.
/// </summary>
public sealed record ApprovalRequestResponse(
    long ApprovalRequestId,
    string WorkflowType,
    long CampusId,
    string CampusName,
    decimal Amount,
    string Status,
    int? CurrentSequenceNumber,
    string? CurrentStageName,
    string SubmittedBy,
    DateTime SubmittedAt,
    DateTime? CompletedAt,
    long? EntityId,
    string? VendorName,
    string? Description,
    IReadOnlyCollection<string> RequiredPermissionKeys);
