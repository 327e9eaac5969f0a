/*
 * Checks that the adapter serves AdminSettingsService data through the shared
 * ISchoolDirectoryLookups contract, narrowing each admin-settings record to the few fields the
 * directory DTO carries. Each of the four lookups is stubbed with one row and compared against one
 * expected DTO.
 */
using BelbeTro.AdminSettings.Application;
using BelbeTro.AdminSettings.Contracts;
using BelbeTro.Shared.Contracts.Directory;
using NSubstitute;

namespace BelbeTro.AdminSettings.Tests;

public sealed class SchoolDirectoryLookupsAdapterTests
{
    [Fact]
    public async Task Adapter_maps_the_admin_settings_rows_to_directory_rows_for_the_caller()
    {
        var repository = Substitute.For<IAdminSettingsRepository>();
        // Only calls with 7 and false are stubbed, so the adapter must pass both arguments through
        // unchanged for the stubbed row to come back.
        repository.GetCampusesAsync(7, false, Arg.Any<CancellationToken>()).Returns([new CampusResponse(1, "MAIN", "Main Campus", "Sahiwal", "Pakistan", true)]);
        // The section DTO keeps the id, campus id, grade name and section letter; the campus name,
        // grade id, 40 and active flag are dropped.
        repository.GetSectionsAsync(7, false, Arg.Any<CancellationToken>()).Returns([new SectionResponse(5, 1, "Main Campus", 2, "Grade 1", "A", 40, true)]);
        repository.GetAcademicYearsAsync(Arg.Any<CancellationToken>()).Returns([new AcademicYearResponse(3, "2026-2027", new DateTime(2026, 4, 1), new DateTime(2027, 3, 31), true)]);
        repository.GetGradeLevelsAsync(Arg.Any<CancellationToken>()).Returns([new GradeLevelResponse(2, "Grade 1", 1, true)]);
        ISchoolDirectoryLookups lookups = new SchoolDirectoryLookupsAdapter(new AdminSettingsService(repository));

        Assert.Equal([new DirectoryCampusDto(1, "MAIN", "Main Campus")], await lookups.GetCampusesAsync(7, false, CancellationToken.None));
        Assert.Equal([new DirectorySectionDto(5, 1, "Grade 1", "A")], await lookups.GetSectionsAsync(7, false, CancellationToken.None));
        Assert.Equal([new DirectoryAcademicYearDto(3, "2026-2027")], await lookups.GetAcademicYearsAsync(CancellationToken.None));
        Assert.Equal([new DirectoryGradeLevelDto(2, "Grade 1")], await lookups.GetGradeLevelsAsync(CancellationToken.None));
    }
}
