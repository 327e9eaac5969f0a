/*
 * Renders the study-material list at /study/records. The page shows a header with navigation links
 * and the shared communication tabs. Below them it shows one of three states, chosen on each
 * render: a sign-in prompt, a no-access notice, or the material cards. The list starts empty and
 * is filled once by OnAfterRenderAsync after the first render, which restores the session through
 * ApiClient before fetching; StateHasChanged then redraws with the cards. Each card's View and
 * Download buttons call handlers that fetch the document bytes through ApiClient, pass them as
 * base64 to JavaScript helpers, and report a failed fetch through statusMessage.
 */
namespace BelbeTro.Web.Client.Pages
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// The route string here must stay equal to the one HasAccess passes to RoleAccessMatrix, or
    /// the page would be reachable under one path while being checked against another.
    /// </summary>
    [Route("/study/records")]
    public class Study : ComponentBase
    {
        [Inject]
        private Microsoft.JSInterop.IJSRuntime Js { get; set; } = default!;

        [Inject]
        private BelbeTroApiClient ApiClient { get; set; } = default!;

        /// <summary>
        /// Filled once after the first render and never cleared or reloaded here; while it is empty
        /// the empty-state block renders instead of cards.
        /// </summary>
        private readonly List<StudyMaterialResponse> materials = new();
        /// <summary>
        /// Together with firstRender, keeps the load to a single run per instance, which matters
        /// because AddRange appends to materials rather than replacing them.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Cleared at the start of each View or Download handler and set when a document fetch
        /// returns null; it is rendered only in the access-granted branch, under the cards.
        /// </summary>
        private string? statusMessage;

        /// <summary>
        /// Read on every render, so the page moves from the sign-in prompt to the list once
        /// InitializeAsync has restored a session and StateHasChanged runs.
        /// </summary>
        private bool IsReady => ApiClient.IsAuthenticated;

        /// <summary>
        /// With no session, null roles and permissions go to the matrix; nothing is cached, so a
        /// change of roles shows on the next render.
        /// </summary>
        private bool HasAccess =>
            RoleAccessMatrix.CanAccessRoute("/study/records", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

        /// <summary>
        /// Each integer given to the builder is a sequence number Blazor uses to match output
        /// between renders; a call site keeps its number, so the same numbers repeating inside the
        /// card loop is expected, while renumbering or reordering calls changes how the diff lines
        /// up.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Study View/Filter")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "module-shell");
            builder.AddAttribute(6, "b-h9nwoeb9ej");

            builder.OpenElement(7, "header");
            builder.AddAttribute(8, "class", "module-head");
            builder.AddAttribute(9, "b-h9nwoeb9ej");
            builder.AddMarkupContent(10, "<div b-h9nwoeb9ej><div class=\"eyebrow\" b-h9nwoeb9ej>Mobile-first</div>\n            <h1 b-h9nwoeb9ej>Study View/Filter</h1>\n            <p b-h9nwoeb9ej>Browse and filter study material records with quick access actions.</p></div>\n        ");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "style", "display:flex; gap:0.45rem; flex-wrap:wrap;");
            builder.AddAttribute(13, "b-h9nwoeb9ej");

            builder.OpenComponent<NavLink>(14);
            builder.AddComponentParameter(15, "class", "back-link");
            builder.AddComponentParameter(16, "href", "/study/entry");
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(link => link.AddContent(18, "Open Entry/Edit")));
            builder.CloseComponent();
            builder.AddMarkupContent(19, "\n            ");

            builder.OpenComponent<NavLink>(20);
            builder.AddComponentParameter(21, "class", "back-link");
            builder.AddComponentParameter(22, "href", "/app");
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(link => link.AddContent(24, "Back to hub")));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(25, "\n\n    ");

            builder.OpenComponent<CommunicationModuleTabs>(26);
            builder.CloseComponent();

            // Sign-in is tested before access, so an anonymous user sees the sign-in prompt rather
            // than the no-access notice.
            if (!IsReady)
            {
                builder.AddMarkupContent(27, "<section class=\"panel\" b-h9nwoeb9ej><p b-h9nwoeb9ej>Sign in from Home to use this module.</p></section>");
            }
            else if (!HasAccess)
            {
                builder.AddMarkupContent(28, "<section class=\"panel\" b-h9nwoeb9ej><p b-h9nwoeb9ej>You do not have access to Study Materials.</p></section>");
            }
            else
            {
                builder.OpenElement(29, "section");
                builder.AddAttribute(30, "class", "panel list");
                builder.AddAttribute(31, "b-h9nwoeb9ej");

                // This block also shows between the first render and the end of the load, because
                // the list stays empty until OnAfterRenderAsync fills it.
                if (materials.Count == 0)
                {
                    builder.AddMarkupContent(32, "<div class=\"empty-materials\" b-h9nwoeb9ej><i class=\"bi bi-folder2-open\" b-h9nwoeb9ej></i><strong b-h9nwoeb9ej>No study materials available</strong><p b-h9nwoeb9ej>Materials appear here when a teacher publishes them to one of your recipient groups.</p></div>");
                }

                foreach (var material in materials)
                {
                    builder.OpenElement(33, "article");
                    builder.AddAttribute(34, "class", "item-card");
                    builder.AddAttribute(35, "b-h9nwoeb9ej");

                    builder.OpenElement(36, "div");
                    builder.AddAttribute(37, "class", "material-card-head");
                    builder.AddAttribute(38, "b-h9nwoeb9ej");
                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "tag");
                    builder.AddAttribute(41, "b-h9nwoeb9ej");
                    builder.AddContent(42, material.MaterialType);
                    builder.CloseElement();
                    builder.OpenElement(43, "span");
                    builder.AddAttribute(44, "class", "publish-state");
                    builder.AddAttribute(45, "b-h9nwoeb9ej");
                    builder.AddContent(46, material.IsPublished ? "Published" : "Draft");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(47, "\n                    ");

                    builder.OpenElement(48, "strong");
                    builder.AddAttribute(49, "b-h9nwoeb9ej");
                    builder.AddContent(50, material.Title);
                    builder.CloseElement();
                    builder.AddMarkupContent(51, "\n                    ");

                    // The separators appear only when their part is present: grade 5, section A,
                    // subject Math gives "5  / A  | Math", whose doubled spaces the browser
                    // collapses; with no section it gives "5   | Math".
                    builder.OpenElement(52, "p");
                    builder.AddAttribute(53, "b-h9nwoeb9ej");
                    builder.AddContent(54, material.GradeName);
                    builder.AddContent(55, " ");
                    builder.AddContent(56, string.IsNullOrWhiteSpace(material.SectionName) ? string.Empty : " / " + material.SectionName);
                    builder.AddContent(57, " ");
                    builder.AddContent(58, string.IsNullOrWhiteSpace(material.SubjectName) ? string.Empty : " | " + material.SubjectName);
                    builder.CloseElement();
                    builder.AddMarkupContent(59, "\n                    ");

                    builder.OpenElement(60, "dl");
                    builder.AddAttribute(61, "b-h9nwoeb9ej");

                    builder.OpenElement(62, "div");
                    builder.AddAttribute(63, "b-h9nwoeb9ej");
                    builder.AddMarkupContent(64, "<dt b-h9nwoeb9ej>Teacher</dt>");
                    builder.OpenElement(65, "dd");
                    builder.AddAttribute(66, "b-h9nwoeb9ej");
                    builder.AddContent(67, material.StaffName);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(68, "div");
                    builder.AddAttribute(69, "b-h9nwoeb9ej");
                    builder.AddMarkupContent(70, "<dt b-h9nwoeb9ej>Access group</dt>");
                    builder.OpenElement(71, "dd");
                    builder.AddAttribute(72, "b-h9nwoeb9ej");
                    // Only null falls back to the Creator only label; an empty string leaves the
                    // cell blank.
                    builder.AddContent(73, material.GrantedGroupNames ?? "Creator only");
                    builder.CloseElement();
                    builder.CloseElement();

                    // The document row appears only for materials that carry a stored file; a
                    // material that only links out through ExternalUrl shows no row.
                    if (material.HasDocument)
                    {
                        builder.OpenElement(74, "div");
                        builder.AddAttribute(75, "b-h9nwoeb9ej");
                        builder.AddMarkupContent(76, "<dt b-h9nwoeb9ej>Document</dt>");
                        builder.OpenElement(77, "dd");
                        builder.AddAttribute(78, "b-h9nwoeb9ej");
                        builder.AddContent(79, material.FileName);
                        builder.AddContent(80, " ");
                        builder.AddContent(81, FormatFileSize(material.FileSizeBytes));
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.AddMarkupContent(82, "\n                    ");

                    builder.OpenElement(83, "div");
                    builder.AddAttribute(84, "class", "actions");
                    builder.AddAttribute(85, "b-h9nwoeb9ej");

                    builder.OpenElement(86, "button");
                    builder.AddAttribute(87, "class", "ghost");
                    // The foreach variable is new on each iteration, so each button's lambda keeps
                    // its own material; an EventCallback created with this as receiver re-renders
                    // the component when the handler finishes, which is how a new statusMessage
                    // appears.
                    builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewMaterialAsync(material)));
                    // Enabled for a stored document or a non-blank external URL, the same test
                    // ViewMaterialAsync uses to choose its branch.
                    builder.AddAttribute(89, "disabled", !HasViewSource(material));
                    builder.AddAttribute(90, "b-h9nwoeb9ej");
                    builder.AddMarkupContent(91, "<i class=\"bi bi-eye\" b-h9nwoeb9ej></i> View");
                    builder.CloseElement();
                    builder.AddMarkupContent(92, "\n                        ");

                    builder.OpenElement(93, "button");
                    builder.AddAttribute(94, "class", "ghost");
                    builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadMaterialAsync(material)));
                    // DownloadMaterialAsync does not check HasDocument itself and relies on this
                    // button being disabled for materials without a file.
                    builder.AddAttribute(96, "disabled", !material.HasDocument);
                    builder.AddAttribute(97, "b-h9nwoeb9ej");
                    builder.AddMarkupContent(98, "<i class=\"bi bi-download\" b-h9nwoeb9ej></i> Download");
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }

                if (!string.IsNullOrWhiteSpace(statusMessage))
                {
                    builder.OpenElement(99, "p");
                    builder.AddAttribute(100, "class", "status-message");
                    builder.AddAttribute(101, "b-h9nwoeb9ej");
                    builder.AddContent(102, statusMessage);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Changes made here do not trigger a render on their own, hence the explicit
        /// StateHasChanged after the session restore and the load.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender || initialized)
            {
                return;
            }

            initialized = true;
            await ApiClient.InitializeAsync();
            if (IsReady)
            {
                // Skipped when no session was restored, leaving the list empty; the redraw then
                // shows the sign-in prompt.
                materials.AddRange(await ApiClient.GetStudyMaterialsAsync(null, null, null, null, 20));
            }

            StateHasChanged();
        }

        /// <summary>
        /// When a material has both a stored document and ExternalUrl, the document wins; with
        /// neither, nothing happens, which the disabled View button normally prevents.
        /// </summary>
        private async Task ViewMaterialAsync(StudyMaterialResponse material)
        {
            statusMessage = null;
            if (material.HasDocument)
            {
                // A null result stands for both a missing document and removed access, so one
                // message covers either case.
                var document = await ApiClient.GetStudyMaterialDocumentAsync(material.MaterialId);
                if (document is null)
                {
                    statusMessage = "This document is unavailable or your access has been removed.";
                    return;
                }

                // The bytes cross JS interop as a base64 string, which is about four thirds of the
                // raw size: a 3 MB file travels as roughly 4 MB of text.
                await Js.InvokeVoidAsync(
                    "belbeTroFiles.open",
                    document.FileName,
                    document.ContentType,
                    Convert.ToBase64String(document.Content));
            }
            else if (!string.IsNullOrWhiteSpace(material.ExternalUrl))
            {
                // Calls window.open in a new tab; the noopener and noreferrer features keep the
                // opened page from reaching this window through window.opener and stop the Referer
                // header being sent.
                await Js.InvokeVoidAsync("open", material.ExternalUrl, "_blank", "noopener,noreferrer");
            }
        }

        /// <summary>
        /// Follows the same fetch and null handling as the document branch of ViewMaterialAsync,
        /// but passes the bytes to the download helper instead of the open helper.
        /// </summary>
        private async Task DownloadMaterialAsync(StudyMaterialResponse material)
        {
            statusMessage = null;
            var document = await ApiClient.GetStudyMaterialDocumentAsync(material.MaterialId);
            if (document is null)
            {
                statusMessage = "This document is unavailable or your access has been removed.";
                return;
            }

            await Js.InvokeVoidAsync(
                "belbeTroFiles.download",
                document.FileName,
                document.ContentType,
                Convert.ToBase64String(document.Content));
        }

        /// <summary>
        /// Shared by the View button's disabled state so that the button and ViewMaterialAsync
        /// agree on which materials can be viewed.
        /// </summary>
        private static bool HasViewSource(StudyMaterialResponse material) =>
            material.HasDocument || !string.IsNullOrWhiteSpace(material.ExternalUrl);

        /// <summary>
        /// Null gives an empty string. Below 1 MiB the size is shown in whole KB with a floor of 1:
        /// 300 bytes gives "(1 KB)" and 5000 gives "(5 KB)". From 1048576 bytes up it switches to
        /// MB with one decimal: 1572864 gives "(1.5 MB)".
        /// </summary>
        private static string FormatFileSize(long? bytes)
        {
            if (!bytes.HasValue)
            {
                return string.Empty;
            }

            return bytes.Value < 1024 * 1024
                ? $"({Math.Max(1, bytes.Value / 1024d):0} KB)"
                : $"({bytes.Value / 1048576d:0.0} MB)";
        }
    }
}
