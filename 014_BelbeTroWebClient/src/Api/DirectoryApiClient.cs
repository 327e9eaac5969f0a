/*
 * Supplies the option lists for campus, grade, academic year and section pickers by forwarding
 * five parameterless calls to the shared client.
 */
namespace BelbeTro.Web.Client.Api;

public sealed class DirectoryApiClient
{
    private readonly BelbeTroApiClient _api;

    public DirectoryApiClient(BelbeTroApiClient api) => _api = api;

    public Task<IReadOnlyCollection<MasterDataOptionResponse>> GetCampusOptionsAsync() =>
        _api.GetCampusOptionsAsync();

    public Task<IReadOnlyCollection<MasterDataOptionResponse>> GetGradeOptionsAsync() =>
        _api.GetGradeOptionsAsync();

    public Task<IReadOnlyCollection<MasterDataOptionResponse>> GetAcademicYearOptionsAsync() =>
        _api.GetAcademicYearOptionsAsync();

    public Task<IReadOnlyCollection<MasterDataOptionResponse>> GetSectionOptionsAsync() =>
        _api.GetSectionOptionsAsync();

    /// <summary>
    /// Unlike the other four calls, this returns SectionOptionResponse items and takes no campus or
    /// grade argument, so the whole list is fetched in one call.
    /// </summary>
    public Task<IReadOnlyCollection<SectionOptionResponse>> GetCascadingSectionOptionsAsync() =>
        _api.GetCascadingSectionOptionsAsync();
}
