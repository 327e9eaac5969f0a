/*
 * Request bodies a parent sends to change guardian and student details. Every field, whatever its
 * value type, is wrapped in NullableFieldPatch from the shared contracts, so the update rules live
 * in that one type rather than in these records.
 */
using BelbeTro.Academics.Domain;
using BelbeTro.Shared.Contracts;

namespace BelbeTro.Academics.Contracts;

// ── Parent Patch: per-field nullable "what to update" structs ─────────────────

public sealed record UpdateParentGuardianRequest(
    NullableFieldPatch<string?> FirstName,
    NullableFieldPatch<string?> LastName,
    NullableFieldPatch<string?> Citizenship,
    NullableFieldPatch<Gender?> Gender,
    NullableFieldPatch<string?> EmailAddress,
    NullableFieldPatch<string?> MobileNumber,
    NullableFieldPatch<string?> Profession,
    NullableFieldPatch<string?> Designation,
    NullableFieldPatch<string?> Company,
    NullableFieldPatch<string?> OfficeEmail,
    NullableFieldPatch<string?> AddressLine1,
    NullableFieldPatch<string?> AddressLine2,
    NullableFieldPatch<string?> City,
    NullableFieldPatch<string?> StateProvince,
    NullableFieldPatch<string?> PostalCode,
    NullableFieldPatch<string?> Country);

/// <summary>
/// The student request covers only identity and birth details: names, citizenship, date of birth,
/// gender and blood group. Contact, work and address fields exist only on the guardian request.
/// </summary>
public sealed record UpdateParentStudentRequest(
    NullableFieldPatch<string?> FirstName,
    NullableFieldPatch<string?> MiddleName,
    NullableFieldPatch<string?> LastName,
    NullableFieldPatch<string?> Citizenship,
    NullableFieldPatch<DateOnly?> DateOfBirth,
    NullableFieldPatch<Gender?> Gender,
    NullableFieldPatch<BloodGroup?> BloodGroup);
