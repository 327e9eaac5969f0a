/*
 * Immutable positional record for one issued document; only the issue id, certificate number,
 * document type and issue date are non-nullable.
 */
using System;

namespace BelbeTro.Academics.Contracts;

/// <summary>
/// No parameter has a default, so callers must pass all twenty in this order.
/// </summary>
public sealed record SchoolDocumentResponse(
    long IssueId,
    string CertificateNumber,
    string DocumentType,
    DateTime IssueDate,
    string? SubjectCode,
    string? SubjectName,
    string? CampusName,
    string? GradeName,
    string? SectionName,
    string? DesignationName,
    DateTime? AdmissionDate,
    DateTime? LeavingDate,
    DateTime? JoinDate,
    DateTime? ExperienceEndDate,
    string? Purpose,
    string? LeavingReason,
    string? Conduct,
    string? Gender,
    string? SignatoryName,
    string? SignatoryTitle);
