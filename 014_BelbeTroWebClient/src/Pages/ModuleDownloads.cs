/*
 * Renders a public downloads page for two packages, a Windows installer and a cloud deploy zip for
 * self-hosting, each with its version, file, size, publish time and download link.
 * OnInitializedAsync requests both package descriptions at once, stores them in installer and
 * cloudPack, and then clears loading. BuildRenderTree shows each package section in one of four
 * states based on those fields. The marketing text, SEO metadata, install steps and navigation
 * links render in every state.
 */
using BelbeTro.Web.Client.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// Uses PublicLayout and makes no session or role check, so the page renders the same for anonymous
/// visitors.
/// </summary>
[Route("/modules/downloads")]
[Layout(typeof(PublicLayout))]
public class ModuleDownloads : ComponentBase
{
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Starts true so both sections show "Checking availability..." until both fetches complete.
    /// </summary>
    private bool loading = true;
    /// <summary>
    /// Null after loading means the installer request returned nothing, which renders the "could
    /// not reach" error instead of details.
    /// </summary>
    private MarketplaceSharedInstallerInfo? installer;
    /// <summary>
    /// Plays the same role as installer, for the cloud deploy zip, and is filled by a separate
    /// request.
    /// </summary>
    private MarketplaceSharedInstallerInfo? cloudPack;

    /// <summary>
    /// Divides by 1,048,576 (the bytes in a mebibyte) as a double and formats with one decimal in
    /// the current culture. For example, 52,428,800 bytes gives "50.0 MB" and 1,572,864 gives "1.5
    /// MB".
    /// </summary>
    private static string FormatMb(long bytes) => $"{bytes / 1_048_576.0:N1} MB";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Download installer | Campus Suite")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n");

        // SeoHead receives a title, description, keywords and a canonical path, and the canonical
        // path matches this page's route.
        builder.OpenComponent<SeoHead>(4);
        builder.AddComponentParameter(5, "Title", "Download school software installer | Campus Suite");
        builder.AddComponentParameter(6, "Description", "Download the Windows Setup or the Api+Web cloud deploy zip. Activate only the modules in your subscription license.");
        builder.AddComponentParameter(7, "Keywords", "school management software pricing, school ERP price, school software subscription Pakistan, BelbeTros365 pricing, school management system cost");
        builder.AddComponentParameter(8, "CanonicalPath", "/modules/downloads");
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\n\n");

        builder.OpenElement(10, "main");
        builder.AddAttribute(11, "class", "marketplace-page");

        builder.OpenElement(12, "section");
        builder.AddAttribute(13, "class", "marketplace-hero compact");
        builder.AddMarkupContent(14, "<span class=\"eyebrow\">Downloads</span>\n        ");
        builder.AddMarkupContent(15, "<h1>Product packages</h1>\n        ");
        builder.OpenElement(16, "p");
        builder.AddMarkupContent(17, "\n            Same full product for every school. Choose ");
        builder.AddMarkupContent(18, "<strong>Windows Setup</strong> for on-prem PCs/servers, or the\n            ");
        builder.AddMarkupContent(19, "<strong>Cloud deploy zip</strong> (Api + Web folders) for your own hosting. Then import\n            ");
        builder.AddMarkupContent(20, "<code>license.json</code> from ");
        // NavLink renders the internal link to the purchases page, where the intro text says
        // license.json is obtained.
        builder.OpenComponent<NavLink>(21);
        builder.AddComponentParameter(22, "href", "/modules/purchases");
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(link => link.AddContent(24, "Purchases")));
        builder.CloseComponent();
        builder.AddMarkupContent(25, ".\n        ");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(26, "\n\n    ");

        builder.OpenElement(27, "section");
        builder.AddAttribute(28, "class", "purchase-result");
        builder.AddAttribute(29, "style", "max-width:800px;margin:0 auto 2rem;");
        // The id gives the section a fragment anchor, #windows, so links can target this section
        // directly.
        builder.AddAttribute(30, "id", "windows");
        builder.AddMarkupContent(31, "<h2>Windows Setup</h2>");
        // Four states: still loading, a null result, a result marked unavailable (its Message
        // shown as an error), and available with details.
        if (loading)
        {
            builder.AddMarkupContent(32, "<p class=\"muted\">Checking availability...</p>");
        }
        else if (installer is null)
        {
            builder.AddMarkupContent(33, "<p class=\"status-msg error\">Could not reach the installer API.</p>");
        }
        else if (!installer.IsAvailable)
        {
            builder.OpenElement(34, "p");
            builder.AddAttribute(35, "class", "status-msg error");
            // When unavailable, Message carries the reason text from the API.
            builder.AddContent(36, installer.Message);
            builder.CloseElement();
        }
        else
        {
            // When the package is available, Message is shown as plain text rather than in the
            // error style.
            builder.OpenElement(37, "p");
            builder.AddContent(38, installer.Message);
            builder.CloseElement();
            builder.AddMarkupContent(39, "\n            ");

            builder.OpenElement(40, "ul");
            builder.AddAttribute(41, "class", "install-steps");
            builder.OpenElement(42, "li");
            builder.AddContent(43, "Version: ");
            builder.OpenElement(44, "strong");
            // A null version shows an em dash instead of an empty strong element.
            builder.AddContent(45, installer.Version ?? "—");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(46, "\n                ");
            builder.OpenElement(47, "li");
            builder.AddContent(48, "File: ");
            builder.OpenElement(49, "code");
            builder.AddContent(50, installer.FileName);
            builder.CloseElement();
            builder.CloseElement();
            // The size and publish rows are left out when the API leaves those values null, so the
            // list may have only the version and file rows.
            if (installer.FileSizeBytes is long installerSize)
            {
                builder.OpenElement(51, "li");
                builder.AddContent(52, "Size: ");
                builder.OpenElement(53, "strong");
                builder.AddContent(54, FormatMb(installerSize));
                builder.CloseElement();
                builder.CloseElement();
            }

            if (installer.UploadedAt is DateTime installerPublished)
            {
                builder.OpenElement(55, "li");
                builder.AddContent(56, "Published: ");
                builder.OpenElement(57, "strong");
                // ToLocalTime converts to the running process's local zone and treats a DateTime
                // of Unspecified kind as UTC. The pattern gives an unpadded day, an abbreviated
                // month name, a four-digit year and 24-hour time.
                builder.AddContent(58, installerPublished.ToLocalTime().ToString("d MMM yyyy HH:mm"));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            // The download button appears only when the URL is non-blank, so an available package
            // without a URL still lists its details.
            if (!string.IsNullOrWhiteSpace(installer.DownloadUrl))
            {
                builder.OpenElement(59, "a");
                builder.AddAttribute(60, "class", "subscribe-button");
                builder.AddAttribute(61, "href", installer.DownloadUrl);
                // Opens in a new tab, and rel=noopener keeps the new page from reaching this one
                // through window.opener.
                builder.AddAttribute(62, "target", "_blank");
                builder.AddAttribute(63, "rel", "noopener");
                builder.AddContent(64, "Download Setup.exe");
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.AddMarkupContent(65, "\n\n    ");

        builder.OpenElement(66, "section");
        builder.AddAttribute(67, "class", "purchase-result");
        builder.AddAttribute(68, "style", "max-width:800px;margin:0 auto 2rem;");
        // Anchor target #cloud-pack, parallel to #windows above.
        builder.AddAttribute(69, "id", "cloud-pack");
        builder.AddMarkupContent(70, "<h2>Cloud / self-host deploy zip</h2>");
        // Uses the same four-state branching as the Windows section, driven by cloudPack instead
        // of installer.
        if (loading)
        {
            builder.AddMarkupContent(71, "<p class=\"muted\">Checking availability...</p>");
        }
        else if (cloudPack is null)
        {
            builder.AddMarkupContent(72, "<p class=\"status-msg error\">Could not reach the cloud-pack API.</p>");
        }
        else if (!cloudPack.IsAvailable)
        {
            builder.OpenElement(73, "p");
            builder.AddAttribute(74, "class", "status-msg error");
            builder.AddContent(75, cloudPack.Message);
            builder.CloseElement();
            builder.AddMarkupContent(76, "\n            ");
            // An unavailable cloud pack also gets an operations hint that names the publish script
            // and the API folder the zip is copied into.
            builder.AddMarkupContent(77, "<p class=\"muted\">Ops: run <code>tools/marketplace/Publish-SharedCloudPack.ps1</code>, then copy the zip to API <code>App_Data/marketplace-cloud-pack</code>.</p>");
        }
        else
        {
            builder.OpenElement(78, "p");
            builder.AddContent(79, cloudPack.Message);
            builder.CloseElement();
            builder.AddMarkupContent(80, "\n            ");

            builder.OpenElement(81, "ul");
            builder.AddAttribute(82, "class", "install-steps");
            builder.OpenElement(83, "li");
            builder.AddContent(84, "Version: ");
            builder.OpenElement(85, "strong");
            builder.AddContent(86, cloudPack.Version ?? "—");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(87, "\n                ");
            builder.OpenElement(88, "li");
            builder.AddContent(89, "File: ");
            builder.OpenElement(90, "code");
            builder.AddContent(91, cloudPack.FileName);
            builder.CloseElement();
            builder.CloseElement();
            if (cloudPack.FileSizeBytes is long packSize)
            {
                builder.OpenElement(92, "li");
                builder.AddContent(93, "Size: ");
                builder.OpenElement(94, "strong");
                builder.AddContent(95, FormatMb(packSize));
                builder.CloseElement();
                builder.CloseElement();
            }

            if (cloudPack.UploadedAt is DateTime packPublished)
            {
                builder.OpenElement(96, "li");
                builder.AddContent(97, "Published: ");
                builder.OpenElement(98, "strong");
                builder.AddContent(99, packPublished.ToLocalTime().ToString("d MMM yyyy HH:mm"));
                builder.CloseElement();
                builder.CloseElement();
            }

            // Fixed text that describes the expected zip layout; it is not read from the API
            // response.
            builder.AddMarkupContent(100, "<li>Contents: <code>api/</code> + <code>web/</code> + <code>README.txt</code></li>");
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(cloudPack.DownloadUrl))
            {
                builder.OpenElement(101, "a");
                builder.AddAttribute(102, "class", "subscribe-button");
                builder.AddAttribute(103, "href", cloudPack.DownloadUrl);
                builder.AddAttribute(104, "target", "_blank");
                builder.AddAttribute(105, "rel", "noopener");
                builder.AddContent(106, "Download Api+Web zip");
                builder.CloseElement();
            }
        }

        // Rendered after the branch in every state, including while loading, and still inside the
        // cloud-pack section, which closes only after the back link.
        builder.OpenElement(107, "ol");
        builder.AddAttribute(108, "class", "install-steps");
        builder.AddAttribute(109, "style", "margin-top:1.25rem;");
        builder.OpenElement(110, "li");
        builder.AddContent(111, "Pay and download ");
        builder.AddMarkupContent(112, "<code>license.json</code> from ");
        builder.OpenComponent<NavLink>(113);
        builder.AddComponentParameter(114, "href", "/modules/purchases");
        builder.AddAttribute(115, "ChildContent", (RenderFragment)(link => link.AddContent(116, "Purchases")));
        builder.CloseComponent();
        builder.AddContent(117, ".");
        builder.CloseElement();
        builder.AddMarkupContent(118, "\n            ");
        builder.AddMarkupContent(119, "<li>Pick Windows Setup <em>or</em> the cloud zip above (not both required).</li>\n            ");
        builder.OpenElement(120, "li");
        builder.AddContent(121, "Follow the ");
        builder.OpenComponent<NavLink>(122);
        builder.AddComponentParameter(123, "href", "/modules/install");
        builder.AddAttribute(124, "ChildContent", (RenderFragment)(link => link.AddContent(125, "install guide")));
        builder.CloseComponent();
        builder.AddContent(126, " for your path.");
        builder.CloseElement();
        builder.AddMarkupContent(127, "\n            ");
        builder.AddMarkupContent(128, "<li>Activate license keys; locked modules stay visible for later upgrades.</li>");
        builder.CloseElement();
        builder.AddMarkupContent(129, "\n        ");

        // The back link to the module catalog is likewise shown in every state.
        builder.OpenElement(130, "p");
        builder.AddAttribute(131, "class", "muted");
        builder.OpenComponent<NavLink>(132);
        builder.AddComponentParameter(133, "href", "/modules");
        builder.AddAttribute(134, "ChildContent", (RenderFragment)(link => link.AddContent(135, "Back to module catalog")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Both requests start before either is awaited, so they run concurrently and the page
        // waits for the slower one rather than for their sum.
        var installerTask = ApiClient.GetMarketplaceInstallerInfoAsync();
        var cloudTask = ApiClient.GetMarketplaceCloudPackInfoAsync();
        await Task.WhenAll(installerTask, cloudTask);
        // Reading Result does not block here, because WhenAll has already completed both tasks.
        installer = installerTask.Result;
        cloudPack = cloudTask.Result;
        // Cleared only after both results are stored. If either request throws, WhenAll rethrows
        // and this line is not reached.
        loading = false;
    }

}
