/*
 * Record shapes for the admissions API: a submission request, its summary reply, a status change
 * request, and one row of an admissions grid.
 */
using System;

namespace BelbeTro.Admissions.Contracts;

public sealed record SubmitAdmissionRequest(
    string StudentName,
    string ParentName,
    string ParentPhone,
    long DesiredCampusId,
    long DesiredGradeLevelId,
    string? PreviousSchool,
    decimal? MonthlyFeeOffer);

public sealed record AdmissionSummaryResponse(
    long AdmissionApplicationId,
    string AdmissionNumber,
    string StudentName,
    string Status,
    string Message);

public sealed record SetAdmissionStatusRequest(string Status);

/// <summary>
/// Unlike the submit request, a row carries campus and grade names rather than ids, and a date
/// without a time of day.
/// </summary>
public sealed record AdmissionGridRowResponse(
    long AdmissionRequestId,
    string AdmissionNumber,
    string ApplicantName,
    string GuardianName,
    string CampusName,
    string GradeName,
    string Status,
    DateOnly RequestDate,
    decimal? MonthlyFeeOffer);
