namespace BelbeTro.Web.Client;

/// <summary>
/// One concession row; section and fee head are optional, so their ids and names can be null.
/// </summary>
public sealed record FeeReportConcessionRowResponse(
    long FeeConcessionId,
    long StudentId,
    string StudentCode,
    string StudentName,
    long AcademicYearId,
    string AcademicYearName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    long? FeeHeadId,
    string? FeeHeadName,
    string ConcessionType,
    string ValueType,
    decimal Value,
    string ApprovedBy,
    bool IsActive);
