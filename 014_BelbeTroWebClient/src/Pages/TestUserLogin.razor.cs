/*
 * Shows a paged list of test user personas and lets the user sign in as one of them. After the
 * first render it initializes the API client and loads personas only if the session's roles and
 * permissions allow this route, then re-renders. Role, grade and search filters are applied to the
 * loaded list in memory, 30 per page. Choosing a persona starts an impersonated session and
 * navigates to the route the API returns.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

[Route("/security/test-users")]
public partial class TestUserLogin : ComponentBase
{
    private const int PageSize = 30;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    private bool initialized;
    private int currentPage = 1;
    private string? roleFilter = "All";
    private string? gradeFilter = "All";
    private string? search = "";
    private IReadOnlyCollection<TestUserPersonaResponse> personas = [];
    private long? switchingUserId;
    private string? message;

    /// <summary>
    /// With no session, null roles and permissions are passed to the access check.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute(
        "/security/test-users",
        ApiClient.Session?.Roles,
        ApiClient.Session?.Permissions);
    private IEnumerable<string> Roles => new[] { "All" }
        .Concat(personas.Select(item => item.Role).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(role => role));
    /// <summary>
    /// Blank grade names are dropped, and grades are sorted by the number in their name through
    /// GradeOrder.
    /// </summary>
    private IEnumerable<string> Grades => personas.Select(item => item.GradeName)
        .Where(grade => !string.IsNullOrWhiteSpace(grade))
        .Cast<string>().Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(GradeOrder);
    /// <summary>
    /// All three filters must match; the search is trimmed and matched case-insensitively against
    /// SearchText.
    /// </summary>
    private IEnumerable<TestUserPersonaResponse> FilteredPersonas =>
        personas.Where(item => (this.roleFilter == "All" || item.Role.Equals(this.roleFilter, StringComparison.OrdinalIgnoreCase))
            && (this.gradeFilter == "All" || string.Equals(item.GradeName, this.gradeFilter, StringComparison.OrdinalIgnoreCase))
            && (string.IsNullOrWhiteSpace(this.search) || SearchText(item).Contains(this.search.Trim(), StringComparison.OrdinalIgnoreCase)));
    private IEnumerable<TestUserPersonaResponse> VisiblePersonas =>
        FilteredPersonas.Skip((this.currentPage - 1) * PageSize).Take(PageSize);
    /// <summary>
    /// Never below 1, so an empty result shows one page; 61 matches gives ceil(61/30) = 3.
    /// </summary>
    private int PageCount => Math.Max(1, (int)Math.Ceiling(FilteredPersonas.Count() / (double)PageSize));

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading runs once, on the first render only.
        if (!firstRender)
        {
            return;
        }

        await this.ApiClient.InitializeAsync();
        if (this.HasAccess)
        {
            this.personas = await this.ApiClient.GetTestUserPersonasAsync();
        }

        this.initialized = true;
        // Blazor does not re-render after OnAfterRenderAsync on its own, so the loaded data would
        // not appear without this call.
        this.StateHasChanged();
    }

    private async Task LoginAsAsync(TestUserPersonaResponse persona)
    {
        this.switchingUserId = persona.UserId;
        this.message = null;
        try
        {
            (var success, var route) = await this.ApiClient.ImpersonateTestUserAsync(persona);
            if (!success)
            {
                this.message = "The test session could not be started.";
                return;
            }

            // A null route falls back to the root page.
            this.Navigation.NavigateTo(route ?? "/", false, false);
        }
        finally
        {
            // Runs on success, failure and exception, so the in-progress marker is always cleared.
            this.switchingUserId = null;
        }
    }

    private void SetRole(string role)
    {
        this.roleFilter = role;
        // A narrower filter can leave the current page past the new page count, so paging restarts
        // at 1.
        this.ResetPage();
    }
    private void ResetPage() => this.currentPage = 1;
    private void PreviousPage()
    {
        if (this.currentPage > 1)
        {
            this.currentPage--;
        }
    }
    private void NextPage()
    {
        if (this.currentPage < this.PageCount)
        {
            this.currentPage++;
        }
    }

    /// <summary>
    /// Counts over all loaded personas, ignoring the grade and search filters.
    /// </summary>
    private int RoleCount(string role) => role == "All"
        ? this.personas.Count
        : this.personas.Count(item => item.Role.Equals(role, StringComparison.OrdinalIgnoreCase));

    private static string SearchText(TestUserPersonaResponse item) =>
        $"{item.DisplayName} {item.Username} {item.ProfileSummary} {item.Role}";

    /// <summary>
    /// Takes the first letter of the first two words, so "jane van doe" gives "JV".
    /// </summary>
    private static string Initials(string name) => string.Concat(name
        .Split(' ', StringSplitOptions.RemoveEmptyEntries)
        .Take(2)
        .Select(part => char.ToUpperInvariant(part[0])));

    /// <summary>
    /// All digits are joined, so "Grade 10" gives 10; no digits, or a number too large for int,
    /// gives int.MaxValue and sorts last.
    /// </summary>
    private static int GradeOrder(string grade) =>
        int.TryParse(new string(grade.Where(char.IsDigit).ToArray()), out var value) ? value : int.MaxValue;
}
