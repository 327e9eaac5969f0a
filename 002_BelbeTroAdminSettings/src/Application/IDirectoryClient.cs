using BelbeTro.Shared.Contracts.Directory;

namespace BelbeTro.AdminSettings.Application;

/// <summary>
/// The school directory (campuses, academic years, grades, sections) as other modules call it; it
/// carries the same lookups as ISchoolDirectoryLookups.
/// </summary>
public interface IDirectoryClient : ISchoolDirectoryLookups;
