/*
 * Defines immutable records for campuses, academic years, grade levels and sections, plus an async
 * lookup interface that returns read-only collections of each. Campus and section lookups take a
 * user id and a boolean besides the cancellation token; year and grade lookups take only the
 * token.
 */
using BelbeTro.SharedKernel;

namespace BelbeTro.Shared.Contracts.Directory;

public sealed record DirectoryCampusDto(
    long CampusId,
    string CampusCode,
    string CampusName);

public sealed record DirectoryAcademicYearDto(
    long AcademicYearId,
    string YearName);

public sealed record DirectoryGradeLevelDto(
    long GradeLevelId,
    string GradeName);

/// <summary>
/// The section carries a CampusId that matches the one on DirectoryCampusDto, but it names its
/// grade by text rather than by a GradeLevelId.
/// </summary>
public sealed record DirectorySectionDto(
    long SectionId,
    long CampusId,
    string GradeName,
    string SectionName);

public interface ISchoolDirectoryLookups
{
    Task<IReadOnlyCollection<DirectoryCampusDto>> GetCampusesAsync(
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);

    Task<IReadOnlyCollection<DirectoryAcademicYearDto>> GetAcademicYearsAsync(
        CancellationToken cancellationToken);

    Task<IReadOnlyCollection<DirectoryGradeLevelDto>> GetGradeLevelsAsync(
        CancellationToken cancellationToken);

    Task<IReadOnlyCollection<DirectorySectionDto>> GetSectionsAsync(
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
}
