/*
 * Checks AttendanceService guards against a substituted repository. Invalid requests must throw
 * ArgumentException and leave the repository uncalled, while valid ones are forwarded. The
 * constructor stubs one active and one inactive absence type for the section-save status check to
 * read.
 */
using BelbeTro.Attendance.Application;
using BelbeTro.Attendance.Contracts;
using NSubstitute;

namespace BelbeTro.Attendance.Tests;

public sealed class AttendanceServiceTests
{
    private readonly IAttendanceRepository repository = Substitute.For<IAttendanceRepository>();
    private readonly AttendanceService service;

    public AttendanceServiceTests()
    {
        service = new AttendanceService(repository);
        // Sick is active and Work inactive, so of these only Sick is acceptable as a status name.
        repository.GetAbsenceTypesAsync(Arg.Any<CancellationToken>()).Returns([new AbsenceTypeResponse(2, "Sick", true), new AbsenceTypeResponse(4, "Work", false)]);
    }

    [Fact]
    public async Task Crosstab_of_the_longest_allowed_range_reaches_the_repository()
    {
        // From the first day to one year and one day later is 367 days counting both ends, the
        // longest span allowed; the route test refuses one day more.
        await service.GetCrosstabAsync(0, new DateOnly(2026, 1, 1), new DateOnly(2027, 1, 2), 7, false, CancellationToken.None);

        await repository.Received(1).GetCrosstabAsync(0, new DateOnly(2026, 1, 1), new DateOnly(2027, 1, 2), 7, false, Arg.Any<CancellationToken>());
    }

    [Fact]
    public async Task Absence_type_needs_a_name()
    {
        await Assert.ThrowsAsync<ArgumentException>(() => service.CreateAbsenceTypeAsync(new CreateAbsenceTypeRequest("  ", true), CancellationToken.None));
        await repository.DidNotReceiveWithAnyArgs().CreateAbsenceTypeAsync(default!, default);
    }

    /// <summary>
    /// Rows cover a zero section id, no student rows, an inactive absence type, and a name that is
    /// neither Present, Absent nor an absence type.
    /// </summary>
    [Theory]
    [InlineData(0, "Present")]
    [InlineData(3, null)]
    [InlineData(3, "Work")]
    [InlineData(3, "Late")]
    public async Task Section_save_rejects_missing_ids_no_rows_and_statuses_that_are_not_allowed(long sectionId, string? status)
    {
        var request = Request(sectionId, status is null ? [] : [status]);

        await Assert.ThrowsAsync<ArgumentException>(() => service.SaveSectionAttendanceAsync(request, CancellationToken.None));
        await repository.DidNotReceiveWithAnyArgs().SaveSectionAttendanceAsync(default!, default);
    }

    [Fact]
    public async Task Section_save_accepts_present_absent_and_active_absence_types_in_any_case()
    {
        // Mixed case across all three kinds of status shows the comparison ignores case.
        var request = Request(3, ["present", "ABSENT", "sick"]);

        await service.SaveSectionAttendanceAsync(request, CancellationToken.None);

        await repository.Received(1).SaveSectionAttendanceAsync(request, Arg.Any<CancellationToken>());
    }

    /// <summary>
    /// Student ids are 1-based positions in the status list; only the section and statuses vary.
    /// </summary>
    private static SaveSectionAttendanceRequest Request(long sectionId, string[] statuses)
        => new(1, 2, sectionId, new DateOnly(2026, 5, 4), "Manual", statuses.Select((status, index) => new SaveSectionAttendanceStudentRequest(index + 1, status)).ToArray());
}
