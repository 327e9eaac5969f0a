namespace BelbeTro.Web.Client;

/// <summary>
/// System.Text.Json fills this positional record through its constructor, so renaming a parameter
/// changes which JSON property it reads.
/// </summary>
public sealed record FeeReportStructureRowResponse(
    long FeeStructureId,
    long AcademicYearId,
    string AcademicYearName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    long? RouteId,
    string? RouteName,
    long FeeHeadId,
    string FeeHeadCode,
    string FeeHeadName,
    string Category,
    decimal Amount,
    string Frequency,
    DateTime EffectiveFrom,
    DateTime? EffectiveTo,
    bool IsActive);

/// <summary>
/// Charges and payments are kept as separate debit and credit amounts rather than one signed value.
/// </summary>
public sealed record FeeReportLedgerRowResponse(
    long StudentLedgerEntryId,
    long StudentId,
    string? StudentCode,
    string StudentName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    DateTime EntryDate,
    string EntryType,
    string ReferenceType,
    long? ReferenceId,
    string? ReferenceNumber,
    string Description,
    decimal DebitAmount,
    decimal CreditAmount);
