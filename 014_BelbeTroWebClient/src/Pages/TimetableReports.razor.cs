/*
 * Holds the state of the Blazor page at /timetable/reports: the chosen report, its result, a
 * parameter error, run flags and one filter value per report parameter.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

[Route("/timetable/reports")]
public partial class TimetableReports : ComponentBase
{
        private bool initialized;
        private bool isRunning;
        private string? parameterError;
        private ReportDefinition? selectedReport;
        private ReportResult? result;
        /// <summary>
        /// Identifier filters are stored as long values, while day and period are stored as int.
        /// </summary>
        private long academicYearId;
        private long campusId;
        private long gradeLevelId;
        private long sectionId;
        private long staffId;
        private long subjectId;
        private int dayOfWeek;
        private int periodNumber;

        /// <summary>
        /// Base combines only the year and campus flags, and Standard adds every other parameter
        /// kind on top of them.
        /// </summary>
        private const ParameterKind Base = ParameterKind.Year | ParameterKind.Campus;
        private const ParameterKind Standard = ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Day | ParameterKind.Teacher | ParameterKind.Subject | ParameterKind.Room | ParameterKind.Period | ParameterKind.Publication;
}
