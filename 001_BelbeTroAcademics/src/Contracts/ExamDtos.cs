/*
 * Defines the data shapes for exam schedules: a response record that pairs each ID with its
 * display name and adds status, publish flag and registered-student count, and a create request
 * that takes only IDs, a date, times and mark settings.
 */
using System.ComponentModel.DataAnnotations;

namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Section, subject, teacher, name, date and times are nullable here, so a response can describe an
/// exam that lacks them.
/// </summary>
public sealed record ExamScheduleResponse(
    long ExamId,
    long ExamTermId,
    string TermName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    long? SubjectId,
    string? SubjectName,
    long? TeacherStaffId,
    string? TeacherName,
    string? ExamName,
    DateTime? ExamDate,
    TimeSpan? StartTime,
    TimeSpan? EndTime,
    decimal MaxMarks,
    decimal WeightagePercent,
    string Status,
    bool IsPublished,
    int RegisteredStudents);

/// <summary>
/// Date and times are required DateOnly and TimeOnly values, unlike the nullable DateTime and
/// TimeSpan in the response.
/// </summary>
public sealed record CreateExamScheduleRequest(
    [Required] long ExamTermId,
    [Required] long CampusId,
    [Required] long GradeLevelId,
    long? SectionId,
    [Required] long SubjectId,
    long? TeacherStaffId,
    string? ExamName,
    DateOnly ExamDate,
    TimeOnly StartTime,
    TimeOnly EndTime,
    decimal MaxMarks,
    decimal WeightagePercent);
