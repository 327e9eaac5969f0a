/*
 * Declares private positional records that hold flattened query rows for two crosstab grids:
 * sections by day and period, and teachers by subject. They carry no logic; each record's
 * parameters describe the shape of one result row.
 */
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;

public sealed partial class AcademicRepository
	: DapperRepository, IAcademicRepository
{
	private sealed partial record TeacherPeriodCrossoverSlotRow;

	private sealed record SectionPeriodCrossoverSectionRow(
		long SectionId,
		long GradeLevelId,
		string GradeName,
		string SectionName,
		int SortOrder);

	/// <summary>
	/// SubjectId and StaffId are nullable, so a slot row can exist with no subject or no teacher
	/// assigned.
	/// </summary>
	private sealed record SectionPeriodCrossoverSlotRow(
		long SectionId,
		int DayOfWeek,
		int PeriodNumber,
		long SlotId,
		long? SubjectId,
		long? StaffId,
		string TeacherName,
		string SubjectCode,
		string SubjectName);

	private sealed record TeacherSubjectCrosstabTeacherRow(
		long StaffId,
		string TeacherName,
		long? PrimarySubjectId,
		string PrimarySubjectName,
		string AvailabilityTime);

	private sealed record TeacherSubjectCrosstabAssignmentRow(
		long StaffId,
		string TeacherName,
		long SectionId,
		long SubjectId,
		string SubjectName,
		bool IsInherited);

	/// <summary>
	/// DisciplineId is nullable, so a section row can come back without any discipline.
	/// </summary>
	private sealed record TeacherSubjectCrosstabSectionDisciplineRow(
		long SectionId,
		long? DisciplineId);

	private sealed partial record TeacherSubjectCrosstabDisciplineSubjectRow(
		long DisciplineId,
		long SubjectId,
		string SubjectName);
}
