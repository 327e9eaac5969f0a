/*
 * Tests the Excel student import round trip: the template the service creates is fed back into
 * ImportAsync. The students service and directory lookups are NSubstitute fakes. The directory
 * fakes answer one academic year, grade and section, and each test sets which campus exists. The
 * tests check whether the sample row resolves to ids and is created, or whether the whole file is
 * rejected with remarks and nothing is created.
 */
using BelbeTro.Shared.Contracts.Directory;
using BelbeTro.Students.Application;
using BelbeTro.Students.Contracts;
using NSubstitute;

namespace BelbeTro.Students.Tests;

public sealed class StudentRegistrationExcelImportTests
{
    private readonly IStudentsService students = Substitute.For<IStudentsService>();
    private readonly ISchoolDirectoryLookups directory = Substitute.For<ISchoolDirectoryLookups>();
    private readonly StudentRegistrationExcelImportService service;

    public StudentRegistrationExcelImportTests()
    {
        // One year, grade and section, named to match the template's sample row. Section 40
        // belongs to campus 10.
        directory.GetAcademicYearsAsync(default).ReturnsForAnyArgs([new DirectoryAcademicYearDto(20, "2026-2027")]);
        directory.GetGradeLevelsAsync(default).ReturnsForAnyArgs([new DirectoryGradeLevelDto(30, "Grade 1")]);
        directory.GetSectionsAsync(default, default, default).ReturnsForAnyArgs([new DirectorySectionDto(40, 10, "Grade 1", "A")]);
        // No existing students, so the sample row cannot clash with one.
        students.GetStudentsAsync(default, default, default).ReturnsForAnyArgs(Array.Empty<StudentOnboardingRowResponse>());
        service = new StudentRegistrationExcelImportService(students, directory);
    }

    [Fact]
    public async Task The_downloaded_template_imports_its_sample_row_with_resolved_placement()
    {
        directory.GetCampusesAsync(default, default, default).ReturnsForAnyArgs([new DirectoryCampusDto(10, "MAIN", "Main")]);
        StudentOnboardingRequest? created = null;
        // Arg.Do captures the request passed for creation, so its resolved fields can be checked
        // afterwards.
        students.CreateStudentOnboardingAsync(Arg.Do<StudentOnboardingRequest>(request => created = request), Arg.Any<CancellationToken>())
            .Returns(new StudentOnboardingResponse(1, 2, null, "STU-26-27-00001"));

        var template = service.CreateTemplate();
        var result = await service.ImportAsync(new MemoryStream(template.Content), template.FileName, 1, false, CancellationToken.None);

        Assert.True(result.Succeeded, result.Message);
        // One row in the file, one imported, none failed.
        Assert.Equal((1, 1, 0), (result.TotalRows, result.ImportedRows, result.FailedRows));
        Assert.NotNull(created);
        // Names from the sheet resolve to ids: year 20, campus 10, grade 30, section 40.
        Assert.Equal((20L, 10L, 30L, (long?)40L), (created.AcademicYearId, created.CampusId, created.GradeLevelId, created.SectionId));
        // The admission date comes from the template's sample row.
        Assert.Equal(new DateOnly(2026, 4, 1), created.AdmissionDate);
        Assert.Equal(("Imran", "Sana"), (created.Father?.FirstName, created.Mother?.FirstName));
    }

    [Fact]
    public async Task An_unknown_campus_rejects_the_file_with_remarks_and_imports_nothing()
    {
        // Only campus code "CITY" exists, so the sample row's campus cannot be resolved.
        directory.GetCampusesAsync(default, default, default).ReturnsForAnyArgs([new DirectoryCampusDto(10, "CITY", "City")]);

        var template = service.CreateTemplate();
        var result = await service.ImportAsync(new MemoryStream(template.Content), template.FileName, 1, false, CancellationToken.None);
        // The same bytes under a .csv name are refused, so the file name alone decides whether the
        // type is accepted.
        var wrongType = await service.ImportAsync(new MemoryStream(template.Content), "students.csv", 1, false, CancellationToken.None);

        Assert.False(result.Succeeded);
        Assert.Equal((1, 0, 1), (result.TotalRows, result.ImportedRows, result.FailedRows));
        // The refused import returns content holding the remarks.
        Assert.NotEmpty(result.RejectedContent!);
        Assert.False(wrongType.Succeeded);
        // Neither import created a student.
        await students.DidNotReceiveWithAnyArgs().CreateStudentOnboardingAsync(default!, default);
    }
}
