/*
 * Immutable request shapes for onboarding a student; identity, placement and guardian-link values
 * are required positional fields, while profile details, parent details and uploaded documents are
 * optional.
 */
using System;
using System.Collections.Generic;

namespace BelbeTro.Students.Contracts;

/// <summary>
/// Record equality compares Content by array reference, so two uploads with identical bytes in
/// separate arrays are not equal.
/// </summary>
public sealed record StudentDocumentUploadRequest(
    string DocumentType,
    string FileName,
    string? ContentType,
    byte[] Content);

/// <summary>
/// Every parameter after IsPrimaryGuardian has a default of null or false, so callers may omit
/// them.
/// </summary>
public sealed record StudentOnboardingRequest(
    string StudentCode,
    string AdmissionNumber,
    string FirstName,
    string LastName,
    string? Email,
    string PrimaryPhone,
    DateOnly AdmissionDate,
    long CampusId,
    long GradeLevelId,
    long? SectionId,
    string RollNumber,
    long AcademicYearId,
    long? ParentId,
    string? RelationshipType,
    bool IsPrimaryGuardian,
    DateOnly? DateOfBirth = null,
    string? Gender = null,
    string? NationalId = null,
    string? Religion = null,
    string? BloodGroup = null,
    string? Address = null,
    bool IsOrphan = false,
    string? Caste = null,
    string? OtherSpecialCategory = null,
    string? IdentificationMark = null,
    string? PreviousSchool = null,
    string? PreviousBoardRollNumber = null,
    string? HealthNotes = null,
    int? TotalSiblings = null,
    decimal? FeeDiscountPercent = null,
    StudentParentDetailsRequest? Father = null,
    StudentParentDetailsRequest? Mother = null,
    IReadOnlyCollection<StudentDocumentUploadRequest>? Documents = null);
