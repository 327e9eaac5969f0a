/*
 * Holds one admission request's details as an immutable record, pairing the desired campus and
 * grade ids with their display names.
 */
namespace BelbeTro.Admissions.Contracts;

/// <summary>
/// Only the previous school, monthly fee offer and notes may be null, and record equality compares
/// all fifteen fields by value.
/// </summary>
public sealed record AdmissionDetailResponse(
    long AdmissionRequestId,
    string AdmissionNumber,
    string ApplicantName,
    string GuardianName,
    string ParentPhone,
    long DesiredCampusId,
    string CampusName,
    long DesiredGradeLevelId,
    string GradeName,
    string Status,
    DateOnly RequestDate,
    string SourceType,
    string? PreviousSchool,
    decimal? MonthlyFeeOffer,
    string? Notes
);
