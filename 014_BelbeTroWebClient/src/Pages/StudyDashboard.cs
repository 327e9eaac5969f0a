/*
 * Renders the Study Materials hub at /study, with a header linking back to /app and the shared
 * communication tabs. Below them it shows a sign-in prompt, a no-access notice, or links into the
 * module's pages. Access comes from ApiClient's session through RoleAccessMatrix, checked once for
 * /study itself and again for /study/entry, so the Add Material link appears only for users
 * allowed to open that page.
 */
namespace BelbeTro.Web.Client.Pages
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;

    /// <summary>
    /// Must match the route string passed to RoleAccessMatrix in BuildRenderTree so the page is
    /// checked against the path it is served on.
    /// </summary>
    [Route("/study")]
    public class StudyDashboard : ComponentBase
    {
        /// <summary>
        /// Its IsAuthenticated and Session values choose between the three render branches; apart
        /// from InitializeAsync, this page only reads it.
        /// </summary>
        [Inject]
        private BelbeTroApiClient ApiClient { get; set; } = default!;

        /// <summary>
        /// Restores the stored session once after the first render, then redraws so the sign-in
        /// and access checks see it, as the other module hubs do.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // firstRender is true only once per component instance, so this single check stands in
            // for the separate flag the records page keeps.
            if (!firstRender)
            {
                return;
            }

            await ApiClient.InitializeAsync();
            StateHasChanged();
        }

        /// <summary>
        /// Access is read on every render. This page does not load data.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Study Materials Dashboard")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "communication-dashboard");
            builder.AddAttribute(6, "b-z1v9ospwxo");

            builder.OpenElement(7, "header");
            builder.AddAttribute(8, "class", "dashboard-head");
            builder.AddAttribute(9, "b-z1v9ospwxo");
            builder.AddMarkupContent(10, "<div b-z1v9ospwxo><div class=\"eyebrow\" b-z1v9ospwxo>Communication</div><h1 b-z1v9ospwxo>Study Materials</h1></div>\n        ");

            builder.OpenComponent<NavLink>(11);
            builder.AddComponentParameter(12, "class", "hub-link page-action");
            builder.AddComponentParameter(13, "href", "/app");
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(link =>
                link.AddMarkupContent(15, "<i class=\"bi bi-house-door\" aria-hidden=\"true\" b-z1v9ospwxo></i> Back to hub")));
            builder.CloseComponent();

            builder.CloseElement();
            builder.AddMarkupContent(16, "\n    ");

            builder.OpenComponent<CommunicationModuleTabs>(17);
            builder.CloseComponent();

            // Sign-in is tested first, so an anonymous user never reaches the role check and sees
            // the sign-in prompt instead.
            if (!ApiClient.IsAuthenticated)
            {
                builder.AddMarkupContent(18, "<section class=\"status-panel\" b-z1v9ospwxo>Sign in from the dashboard to use Study Materials.</section>");
            }
            else if (!RoleAccessMatrix.CanAccessRoute("/study", ApiClient.Session?.Roles, ApiClient.Session?.Permissions))
            {
                builder.AddMarkupContent(19, "<section class=\"status-panel\" b-z1v9ospwxo>You do not have access to Study Materials.</section>");
            }
            else
            {
                builder.OpenElement(20, "section");
                builder.AddAttribute(21, "class", "workspace-grid");
                builder.AddAttribute(22, "aria-label", "Study Materials pages");
                builder.AddAttribute(23, "b-z1v9ospwxo");

                // Shown to everyone who passes the /study check; the records page applies its own
                // /study/records check, so the matrix decides separately whether the link leads to
                // the list or to a no-access notice.
                builder.OpenComponent<NavLink>(24);
                builder.AddComponentParameter(25, "class", "workspace-link");
                builder.AddComponentParameter(26, "href", "/study/records");
                builder.AddAttribute(27, "ChildContent", (RenderFragment)(link =>
                {
                    link.AddMarkupContent(28, "<i class=\"bi bi-collection\" b-z1v9ospwxo></i>");
                    link.AddMarkupContent(29, "<span b-z1v9ospwxo><strong b-z1v9ospwxo>View Materials</strong><small b-z1v9ospwxo>Browse published resources by grade and subject.</small></span><i class=\"bi bi-arrow-right\" b-z1v9ospwxo></i>");
                }));
                builder.CloseComponent();

                // The same session roles and permissions are checked against the entry route, so
                // this link is hidden from users the matrix would refuse there.
                if (RoleAccessMatrix.CanAccessRoute("/study/entry", ApiClient.Session?.Roles, ApiClient.Session?.Permissions))
                {
                    builder.OpenComponent<NavLink>(30);
                    builder.AddComponentParameter(31, "class", "workspace-link");
                    builder.AddComponentParameter(32, "href", "/study/entry");
                    builder.AddAttribute(33, "ChildContent", (RenderFragment)(link =>
                    {
                        link.AddMarkupContent(34, "<i class=\"bi bi-file-earmark-plus\" b-z1v9ospwxo></i>");
                        link.AddMarkupContent(35, "<span b-z1v9ospwxo><strong b-z1v9ospwxo>Add Material</strong><small b-z1v9ospwxo>Create and publish a learning resource.</small></span><i class=\"bi bi-arrow-right\" b-z1v9ospwxo></i>");
                    }));
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
