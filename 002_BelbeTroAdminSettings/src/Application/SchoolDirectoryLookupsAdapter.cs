/*
 * Turns admin settings query results into shared directory DTOs. Each method awaits the matching
 * call on the injected admin settings service, copies the needed fields of each row into a
 * directory record, and returns an array.
 */
using BelbeTro.AdminSettings.Application;
using BelbeTro.Shared.Contracts.Directory;

namespace BelbeTro.AdminSettings.Application;

/// <summary>
/// One instance serves both interfaces, so their callers get the same mapping.
/// </summary>
public sealed class SchoolDirectoryLookupsAdapter : IDirectoryClient, ISchoolDirectoryLookups
{
    private readonly IAdminSettingsService _adminSettings;

    public SchoolDirectoryLookupsAdapter(IAdminSettingsService adminSettings)
    {
        _adminSettings = adminSettings;
    }

    public async Task<IReadOnlyCollection<DirectoryCampusDto>> GetCampusesAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        // The user id and super admin flag go to the service unchanged, which decides which
        // campuses are returned.
        var campuses = await _adminSettings.GetCampusesAsync(userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);
        // ToArray runs the projection now, so callers get a finished collection rather than a
        // deferred query.
        return campuses.Select(row => new DirectoryCampusDto(row.CampusId, row.CampusCode, row.CampusName)).ToArray();
    }

    public async Task<IReadOnlyCollection<DirectoryAcademicYearDto>> GetAcademicYearsAsync(CancellationToken cancellationToken)
    {
        var rows = await _adminSettings.GetAcademicYearsAsync(cancellationToken).ConfigureAwait(false);
        return rows.Select(row => new DirectoryAcademicYearDto(row.AcademicYearId, row.YearName)).ToArray();
    }

    public async Task<IReadOnlyCollection<DirectoryGradeLevelDto>> GetGradeLevelsAsync(CancellationToken cancellationToken)
    {
        var rows = await _adminSettings.GetGradeLevelsAsync(cancellationToken).ConfigureAwait(false);
        return rows.Select(row => new DirectoryGradeLevelDto(row.GradeLevelId, row.GradeName)).ToArray();
    }

    public async Task<IReadOnlyCollection<DirectorySectionDto>> GetSectionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        var rows = await _adminSettings.GetSectionsAsync(userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);
        // Each section keeps its CampusId and carries the grade name rather than a grade id.
        return rows.Select(row => new DirectorySectionDto(row.SectionId, row.CampusId, row.GradeName, row.SectionName)).ToArray();
    }
}
