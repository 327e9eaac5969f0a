/*
 * Holds row records for teachers, academic years, sections, allocation inserts and slot updates,
 * along with static helpers for timetable work. The helpers abbreviate subject labels, rank a free
 * teacher for a section's uncovered period, and build guide items and failed responses for
 * timetable auto-generation. They are pure functions and share no state.
 */
namespace BelbeTro.Academics.Infrastructure;

using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;
using Microsoft.Data.SqlClient;

public sealed partial class AcademicRepository : DapperRepository, IAcademicRepository
{
    internal sealed record TeacherRow(
        long StaffId,
        string TeacherName,
        long? PrimarySubjectId,
        string AvailabilityTime);

    internal sealed record YearRow(long AcademicYearId, string YearName, DateTime StartDate, DateTime EndDate);

    internal sealed record SectionRow(
        long SectionId,
        long GradeLevelId,
        string GradeName,
        string SectionName,
        long? DisciplineId,
        string DisciplineName);

    internal sealed record AllocationInsertRow(
        long AcademicYearId,
        long CampusId,
        long GradeLevelId,
        long SectionId,
        long SubjectId,
        long StaffId,
        DateTime FromDate,
        DateTime ToDate);

    internal sealed record SlotUpdateRow(long SlotId, long SubjectId, long StaffId);

    /// <summary>
    /// Prefers the first hyphen-separated part of the code, then the name, then "?". Values up to
    /// four characters stay whole, and longer ones are cut to three: "BIOLOGY-X" gives "BIOLOGY",
    /// which becomes "BIO", while "MATH-101" keeps "MATH".
    /// </summary>
    internal static string AbbreviateSubject(string? subjectCode, string? subjectName)
    {
        if (!string.IsNullOrWhiteSpace(subjectCode))
        {
            var code = subjectCode.Split('-', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)[0];
            return code.Length > 4 ? code[..3] : code;
        }

        if (!string.IsNullOrWhiteSpace(subjectName))
        {
            return subjectName.Length > 4 ? subjectName[..3] : subjectName;
        }

        return "?";
    }

    /// <summary>
    /// Returns the first tier that matches, where a lower priority means a better cover. For
    /// example, with gap subject 7 in section 3, a teacher whose primary subject is 5 and whose
    /// teaching set is {(7, 9)} lands in tier 3.
    /// </summary>
    internal static (string Category, int Priority, string Reason) ClassifyTeacherForGap(
        FreePeriodSectionGapResponse gap,
        FreePeriodTeacherResponse teacher,
        HashSet<(long SubjectId, long? SectionId)> teaching)
    {
        // A null teaching set counts as empty, so the Any checks below don't throw.
        if (teaching is null)
        {
            teaching = [];
        }

        if (gap.SubjectId.HasValue
            && gap.SubjectId.GetValueOrDefault() > 0
            && teacher.PrimarySubjectId == gap.SubjectId)
        {
            return ("Specialty", 1, "Specialty: " + (teacher.PrimarySubjectName ?? "subject match"));
        }

        // SectionId is compared as a nullable value, so a gap with no section matches only entries
        // that also have a null section.
        if (gap.SubjectId.HasValue
            && gap.SubjectId.GetValueOrDefault() > 0
            && teaching.Any(item => item.SubjectId == gap.SubjectId && item.SectionId == gap.SectionId))
        {
            return ("SectionTeacher", 2, "Already teaches this subject in this section");
        }

        if (gap.SubjectId.HasValue
            && gap.SubjectId.GetValueOrDefault() > 0
            && teaching.Any(item => item.SubjectId == gap.SubjectId))
        {
            return ("TeachesSubject", 3, "Teaches this subject in another section");
        }

        // A gap with a missing or non-positive subject skips every check and gets the plain tier-4
        // reason.
        if (gap.SubjectId.HasValue && gap.SubjectId.GetValueOrDefault() > 0)
        {
            var specialtyDesc = string.IsNullOrWhiteSpace(teacher.PrimarySubjectName)
                ? "different specialty"
                : "specialty: " + teacher.PrimarySubjectName;
            return ("Available", 4, "Free at same time (" + specialtyDesc + ")");
        }

        return ("Available", 4, "Free at same time");
    }

    internal static AutoGenerateGuideItem CreateGuideItem(string title, string detail, string route, string link)
    {
        return new AutoGenerateGuideItem(title, detail, route, link);
    }

    /// <summary>
    /// Counts are zero, and null warnings become an empty list, so callers always get a non-null
    /// warnings list.
    /// </summary>
    internal static AutoGenerateTimetableResponse CreateFailedResponse(
        string message,
        List<AutoGenerateGuideItem> issues,
        List<AutoGenerateGuideItem>? extraWarnings = null)
    {
        return new AutoGenerateTimetableResponse(
            false,
            message,
            0,
            0,
            0,
            issues,
            extraWarnings ?? []);
    }
}
