/*
 * Private enums for the timetable report component name the conflict targets, report projections,
 * combinable parameter kinds and single required parameter.
 */
using System;
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

public partial class TimetableReports : ComponentBase
{
    private enum ConflictTarget
    {
        Teacher,
        Room,
        Section
    }

    /// <summary>
    /// Each member is a distinct power of two, so kinds combine with bitwise OR into one value; for
    /// example, Year | Campus | Day is 19.
    /// </summary>
    [Flags]
    private enum ParameterKind
    {
        /// <summary>
        /// Zero holds no bit, so None means an empty set.
        /// </summary>
        None = 0,
        Year = 1,
        Campus = 2,
        Grade = 4,
        Section = 8,
        Day = 16,
        Teacher = 32,
        Subject = 64,
        Room = 128,
        Period = 256,
        Publication = 512,
        Threshold = 1024
    }

    private enum Projection
    {
        Detail,
        Timetable,
        Teacher,
        TeacherDay,
        Designation,
        Room,
        Subject,
        SectionSubject,
        Period,
        Day,
        Grade,
        Publication,
        TeacherConflict,
        RoomConflict,
        SectionConflict,
        TimeOverlap,
        TeacherMovement,
        RoomTransition,
        Consecutive
    }

    /// <summary>
    /// Not a flags enum, so each value names at most one parameter.
    /// </summary>
    private enum RequiredParameter
    {
        None,
        Section,
        Teacher,
        Room
    }
}
