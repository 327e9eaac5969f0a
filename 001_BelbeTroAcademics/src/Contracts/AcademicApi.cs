/*
 * Immutable response records for the academic API, covering study materials, timetable
 * auto-generation results and exam dashboard totals.
 */
namespace BelbeTro.Academics.Contracts;

/// <summary>
/// File name, content type and size are nullable, while the document and link are reported
/// separately through HasDocument and ExternalUrl.
/// </summary>
public sealed record StudyMaterialResponse(
    long MaterialId,
    string Title,
    string MaterialType,
    string GradeName,
    string SectionName,
    string SubjectName,
    string? FileName,
    string? ContentType,
    long? FileSizeBytes,
    bool HasDocument,
    string? ExternalUrl,
    bool IsPublished,
    string StaffName,
    string GrantedGroupNames,
    bool CanManage);

/// <summary>
/// Carries the outcome, counts and two separate lists of guide items: blocking issues and warnings.
/// </summary>
public sealed record AutoGenerateTimetableResponse(
    bool Generated,
    string Message,
    int AllocationCount,
    int SlotFillCount,
    int SectionCount,
    IReadOnlyCollection<AutoGenerateGuideItem> BlockingIssues,
    IReadOnlyCollection<AutoGenerateGuideItem> Warnings);

/// <summary>
/// Whole-number counts plus PassPercent as a decimal.
/// </summary>
public sealed record ExamDashboardResponse(
    int Terms,
    int ScheduledExams,
    int PublishedExams,
    int PendingApproval,
    int AdmitCardsIssued,
    int ReportCardsPublished,
    decimal PassPercent);
