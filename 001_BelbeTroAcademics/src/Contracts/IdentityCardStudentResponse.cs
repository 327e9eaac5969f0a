/*
 * Immutable record carrying one student's identity-card details, including photo bytes and their
 * content type.
 */
namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Only the ID, code, name, roll number and barcode value are non-nullable.
/// </summary>
public sealed record IdentityCardStudentResponse(
    long StudentId,
    string StudentCode,
    string StudentName,
    string RollNumber,
    string? CampusName,
    string? GradeName,
    string? SectionName,
    DateTime? DateOfBirth,
    string? BloodGroup,
    string? Gender,
    string? ParentName,
    string? EmergencyPhone,
    string BarcodeValue,
    string? PhotoContentType,
    byte[]? PhotoContent);
