/*
 * Renders a SuperAdmin settings page for building sale packages out of licensed components and for
 * managing the stored package list. After the first render it initializes the API client, loads
 * the catalog and seeds the selection with the core components; until then a loading notice is
 * shown. The selectedKeys set is the shared state: the checkbox handlers, select-all and
 * dependency expansion change it, and each change is sent to the server for validation. The
 * returned remarks and validity flag drive the warnings and the save message. Saving and deleting
 * go through the API client, after which the catalog is fetched again so the register lists and
 * counts reflect the change.
 */
using BelbeTro.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// The page is reachable at this address, and the whole UI is built by hand in BuildRenderTree
/// rather than from markup.
/// </summary>
[Route("/settings/sale-packages")]
public class PackageCatalog : ComponentBase
{
    /// <summary>
    /// Assigned by dependency injection before any lifecycle method runs, so the null! initializer
    /// is never observed by the methods below.
    /// </summary>
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = null!;
    /// <summary>
    /// Holds the component keys of the package being edited and is the only source of selection for
    /// rendering, validation and saving. Keys compare case-insensitively, so "Reports" and
    /// "REPORTS" count as one entry and the summary counts them once.
    /// </summary>
    private readonly HashSet<string> selectedKeys = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// loading starts true so the first render shows the loading notice until OnAfterRenderAsync
    /// finishes. busy disables the Save and Delete buttons while a request is in flight. validation
    /// is the server's answer for the current selection and is null until the first check.
    /// </summary>
    private bool loading = true, busy; private PackageCatalogResponse? catalog; private PackageValidationResponse? validation;
    /// <summary>
    /// The first three fields are bound to the form inputs, and the two filters narrow the lists.
    /// message and succeeded feed the status banner through Show.
    /// </summary>
    private string packageCode = "", packageName = "", packageDescription = "", componentSearch = "", packageFilter = "", message = ""; private bool succeeded;
    /// <summary>
    /// Null means the form creates a new package; a value means Save updates that package. It also
    /// decides the heading and which register row is highlighted.
    /// </summary>
    private long? editingPackageId;
    private bool HasAccess => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin");
    /// <summary>
    /// Only non-core components are checked, because core ones cannot be unticked. If the catalog
    /// has no non-core components, All over an empty sequence is true and the button reads "Clear
    /// all".
    /// </summary>
    private bool AreAllComponentsSelected => catalog is not null && catalog.Components.Where(item => !item.IsCore).All(item => selectedKeys.Contains(item.ComponentKey));
    /// <summary>
    /// Re-evaluated on every enumeration. A blank search returns every component; otherwise a
    /// component is kept when either its name or its key contains the text, ignoring case.
    /// </summary>
    private IEnumerable<LicenseComponentResponse> FilteredComponents => (catalog?.Components ?? Array.Empty<LicenseComponentResponse>()).Where(item => string.IsNullOrWhiteSpace(componentSearch) || item.ComponentName.Contains(componentSearch, StringComparison.OrdinalIgnoreCase) || item.ComponentKey.Contains(componentSearch, StringComparison.OrdinalIgnoreCase));
    /// <summary>
    /// Same matching rule as FilteredComponents but on package name or code. The render enumerates
    /// it twice, once for each package list, so the filter runs twice per render.
    /// </summary>
    private IEnumerable<SalePackageResponse> FilteredPackages => (catalog?.Packages ?? Array.Empty<SalePackageResponse>()).Where(item => string.IsNullOrWhiteSpace(packageFilter) || item.PackageName.Contains(packageFilter, StringComparison.OrdinalIgnoreCase) || item.PackageCode.Contains(packageFilter, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Each sequence number is a fixed literal tied to its position, and the renderer's diff relies
    /// on that. Numbers used inside loops repeat for each item, which is expected. Inserting new
    /// content means giving it numbers that do not collide with the surrounding ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Package Catalog")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "license-page");
        builder.AddMarkupContent(6, "<header class=\"license-head\"><div><span>Administration / Licensing</span><h1>Package Catalog</h1><p>Create, edit, delete and filter sale packages independently. Packages are not tied to any customer here.</p></div></header>");
        // The checks run in this order: authentication, then the SuperAdmin role, then the loading
        // flag, then whether the catalog was obtained. Only when all pass is the editor drawn. A
        // null catalog after loading means the fetch returned nothing.
        if (!ApiClient.IsAuthenticated)
            builder.AddMarkupContent(7, "<section class=\"license-state\">Sign in to manage the package catalog.</section>");
        else if (!HasAccess)
            builder.AddMarkupContent(8, "<section class=\"license-state\">Package Catalog is restricted to SuperAdmin.</section>");
        else if (loading)
            builder.AddMarkupContent(9, "<section class=\"license-state\">Loading component catalog and packages...</section>");
        else if (catalog is null)
            builder.AddMarkupContent(10, "<section class=\"license-state error\">The package catalog could not be loaded. Apply the Sale Package Management database migration and retry.</section>");
        else
        {
            // The banner appears only after Show has set a non-empty message, and its class
            // follows the outcome of the last save or delete.
            if (!string.IsNullOrWhiteSpace(message))
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "license-message " + (succeeded ? "success" : "error"));
                builder.AddAttribute(13, "role", "status");
                builder.AddContent(14, message);
                builder.CloseElement();
            }

            builder.OpenElement(15, "section");
            builder.AddAttribute(16, "class", "license-summary");
            builder.OpenElement(17, "div");
            builder.OpenElement(18, "strong");
            builder.AddContent(19, catalog.Components.Count);
            builder.CloseElement();
            builder.AddMarkupContent(20, "<span>Catalog components</span>");
            builder.CloseElement();
            builder.AddMarkupContent(21, "\n");
            builder.OpenElement(22, "div");
            builder.OpenElement(23, "strong");
            // This is the size of the set, not of the matching catalog entries. Keys loaded from a
            // stored package that no longer appear in catalog.Components still add to this number.
            builder.AddContent(24, selectedKeys.Count);
            builder.CloseElement();
            builder.AddMarkupContent(25, "<span>Selected components</span>");
            builder.CloseElement();
            builder.AddMarkupContent(26, "\n");
            builder.OpenElement(27, "div");
            builder.OpenElement(28, "strong");
            builder.AddContent(29, catalog.Packages.Count);
            builder.CloseElement();
            builder.AddMarkupContent(30, "<span>Packages</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(31, "section");
            builder.AddAttribute(32, "class", "license-workspace");

            builder.OpenElement(33, "article");
            builder.AddAttribute(34, "class", "license-panel package-panel");
            builder.OpenElement(35, "header");
            builder.OpenElement(36, "div");
            builder.AddMarkupContent(37, "<span>Package setup</span>");
            builder.OpenElement(38, "h2");
            builder.AddContent(39, editingPackageId.HasValue ? "Edit package" : "Create package");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(40, "\n");
            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "class", "icon");
            builder.AddAttribute(43, "type", "button");
            builder.AddAttribute(44, "title", "Create new package");
            // Starts a fresh package: it clears the fields and the selection and then adds the
            // core components back.
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewPackage));
            builder.AddMarkupContent(46, "<i class=\"bi bi-file-earmark-plus\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(47, "\n\n");

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "form-grid package-fields");
            builder.OpenElement(50, "label");
            builder.AddContent(51, "Package code");
            builder.OpenElement(52, "input");
            builder.AddAttribute(53, "placeholder", "e.g. DEMO-ACADEMIC");
            builder.AddAttribute(54, "value", BindConverter.FormatValue(packageCode));
            // The binder writes the field on change, which fires when the input is committed
            // rather than on each keystroke. SetUpdatesAttributeName tells the renderer that this
            // event updates the value attribute.
            builder.AddAttribute(55, "onchange", EventCallback.Factory.CreateBinder(this, value => packageCode = value, packageCode));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(56, "\n");
            builder.OpenElement(57, "label");
            builder.AddContent(58, "Package name");
            builder.OpenElement(59, "input");
            builder.AddAttribute(60, "placeholder", "Customer-facing package name");
            builder.AddAttribute(61, "value", BindConverter.FormatValue(packageName));
            builder.AddAttribute(62, "onchange", EventCallback.Factory.CreateBinder(this, value => packageName = value, packageName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(63, "\n");
            builder.OpenElement(64, "label");
            builder.AddAttribute(65, "class", "wide");
            builder.AddContent(66, "Description");
            builder.OpenElement(67, "textarea");
            builder.AddAttribute(68, "rows", "2");
            builder.AddAttribute(69, "placeholder", "Commercial scope or notes");
            builder.AddAttribute(70, "value", BindConverter.FormatValue(packageDescription));
            builder.AddAttribute(71, "onchange", EventCallback.Factory.CreateBinder(this, value => packageDescription = value, packageDescription));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(72, "\n\n");

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "component-toolbar");
            builder.OpenElement(75, "label");
            builder.AddMarkupContent(76, "<i class=\"bi bi-search\"></i>");
            builder.OpenElement(77, "input");
            builder.AddAttribute(78, "type", "search");
            builder.AddAttribute(79, "placeholder", "Search components");
            builder.AddAttribute(80, "value", BindConverter.FormatValue(componentSearch));
            // Bound to oninput rather than onchange, so the component list is filtered on every
            // keystroke.
            builder.AddAttribute(81, "oninput", EventCallback.Factory.CreateBinder(this, value => componentSearch = value, componentSearch));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(82, "\n");
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "action-row");
            builder.OpenElement(85, "button");
            builder.AddAttribute(86, "type", "button");
            builder.AddAttribute(87, "class", "secondary");
            // Both toolbar actions change only non-core keys or add keys, and each ends with a
            // server validation.
            builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAllComponentsAsync));
            builder.AddMarkupContent(89, "<i class=\"bi bi-check2-square\"></i> ");
            builder.AddContent(90, AreAllComponentsSelected ? "Clear all" : "Select all");
            builder.CloseElement();
            builder.AddMarkupContent(91, "\n");
            builder.OpenElement(92, "button");
            builder.AddAttribute(93, "type", "button");
            builder.AddAttribute(94, "class", "secondary");
            builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IncludeDependenciesAsync));
            builder.AddMarkupContent(96, "<i class=\"bi bi-diagram-3\"></i> Include dependencies");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(97, "\n\n");

            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "component-list");
            // The foreach variable is new on each iteration, so each checkbox handler captures its
            // own component.
            foreach (var component in FilteredComponents)
            {
                // Core components count as selected only while their keys are in selectedKeys.
                // The first load, NewPackage and package detail put them there.
                var isSelected = selectedKeys.Contains(component.ComponentKey);
                // Lists the component's dependencies that are not selected. It is empty when the
                // component itself is unselected, so only ticked rows get the warning class.
                var missing = MissingFor(component);
                builder.OpenElement(100, "label");
                // Null pieces concatenate as empty strings. A selected row with a gap comes out as
                // "component-row selected warning", and an unselected row as "component-row"
                // followed by spaces.
                builder.AddAttribute(101, "class", "component-row " + (isSelected ? "selected" : null) + " " + (missing.Count > 0 ? "warning" : null));
                builder.OpenElement(102, "input");
                builder.AddAttribute(103, "type", "checkbox");
                builder.AddAttribute(104, "checked", isSelected);
                builder.AddAttribute(105, "disabled", component.IsCore);
                // A checkbox change carries a boolean. Only a value of true selects, and any other
                // value removes the key.
                builder.AddAttribute(106, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => ToggleComponentAsync(component, args.Value is true)));
                builder.CloseElement();
                builder.AddMarkupContent(107, "\n");
                builder.OpenElement(108, "span");
                builder.AddAttribute(109, "class", "component-icon");
                builder.OpenElement(110, "i");
                builder.AddAttribute(111, "class", "bi " + (component.IsCore ? "bi-lock-fill" : "bi-box"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(112, "\n");
                builder.OpenElement(113, "span");
                builder.AddAttribute(114, "class", "component-copy");
                builder.OpenElement(115, "strong");
                builder.AddContent(116, component.ComponentName);
                builder.CloseElement();
                builder.OpenElement(117, "small");
                builder.AddContent(118, component.Description);
                builder.CloseElement();
                if (component.Dependencies.Count > 0)
                {
                    builder.OpenElement(119, "em");
                    builder.AddContent(120, "Requires: ");
                    builder.AddContent(121, string.Join(", ", component.Dependencies.Select(item => item.ComponentName)));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(122, "\n");
                builder.OpenElement(123, "code");
                builder.AddContent(124, component.ComponentKey);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // When validation is null, the null-conditional gives a null count, and null > 0 is
            // false, so nothing is drawn.
            if (validation?.Remarks.Count > 0)
            {
                builder.OpenElement(125, "section");
                builder.AddAttribute(126, "class", "dependency-remarks");
                builder.AddMarkupContent(127, "<header><i class=\"bi bi-exclamation-triangle\"></i><strong>Dependency remarks</strong></header>");
                foreach (var remark in validation.Remarks)
                {
                    builder.OpenElement(128, "p");
                    builder.OpenElement(129, "b");
                    builder.AddContent(130, remark.ComponentName);
                    builder.CloseElement();
                    builder.AddContent(131, " requires ");
                    builder.OpenElement(132, "b");
                    builder.AddContent(133, remark.RequiredComponentName);
                    builder.CloseElement();
                    builder.AddContent(134, ". ");
                    builder.AddContent(135, remark.Remarks);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(136, "footer");
            builder.OpenElement(137, "span");
            // The comparison with true treats a missing validation the same as an invalid one, so
            // the warning icon shows until the server confirms validity.
            builder.AddAttribute(138, "class", "validation " + (validation?.IsValid == true ? "valid" : null));
            builder.OpenElement(139, "i");
            builder.AddAttribute(140, "class", "bi " + (validation?.IsValid == true ? "bi-check-circle" : "bi-exclamation-circle"));
            builder.CloseElement();
            builder.AddContent(141, " ");
            builder.AddContent(142, selectedKeys.Count);
            builder.AddContent(143, " component(s) selected");
            builder.CloseElement();
            builder.AddMarkupContent(144, "\n");
            builder.OpenElement(145, "button");
            builder.AddAttribute(146, "type", "button");
            builder.AddAttribute(147, "class", "primary");
            builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SavePackageAsync));
            // Disabled only while a save or delete is running, which prevents a second request
            // from overlapping.
            builder.AddAttribute(149, "disabled", busy);
            builder.AddMarkupContent(150, "<i class=\"bi bi-floppy\"></i> Save package");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(151, "\n\n");

            builder.OpenElement(152, "article");
            builder.AddAttribute(153, "class", "license-panel package-register");
            builder.AddMarkupContent(154, "<header><div><span>Package register</span><h2>Existing packages</h2></div></header>\n");
            builder.OpenElement(155, "div");
            builder.AddAttribute(156, "class", "customer-filter");
            builder.OpenElement(157, "label");
            builder.AddContent(158, "Filter packages");
            builder.OpenElement(159, "input");
            builder.AddAttribute(160, "type", "search");
            builder.AddAttribute(161, "placeholder", "Search package code or name");
            builder.AddAttribute(162, "value", BindConverter.FormatValue(packageFilter));
            builder.AddAttribute(163, "oninput", EventCallback.Factory.CreateBinder(this, value => packageFilter = value, packageFilter));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(164, "\n");

            builder.OpenElement(165, "div");
            builder.AddAttribute(166, "class", "register-list");
            foreach (var item in FilteredPackages)
            {
                builder.OpenElement(167, "button");
                // Highlights the package whose id matches editingPackageId, including one just
                // saved, because Save stores the returned id.
                builder.AddAttribute(168, "class", editingPackageId == item.SalePackageId ? "active" : null);
                builder.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditPackageAsync(item.SalePackageId)));
                builder.OpenElement(170, "span");
                builder.OpenElement(171, "strong");
                builder.AddContent(172, item.PackageName);
                builder.CloseElement();
                builder.OpenElement(173, "small");
                builder.AddContent(174, item.PackageCode);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(175, "\n");
                builder.OpenElement(176, "span");
                // The status text is lowercased into a CSS class, so a status "Active" yields
                // class "status active".
                builder.AddAttribute(177, "class", "status " + item.Status.ToLowerInvariant());
                builder.AddContent(178, item.Status);
                builder.CloseElement();
                builder.AddMarkupContent(179, "\n");
                builder.OpenElement(180, "b");
                builder.AddContent(181, item.ComponentCount);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(182, "\n");

            // A second rendering of the same filtered packages that adds Edit and Delete actions
            // per row. Only Delete is disabled while busy.
            builder.OpenElement(183, "div");
            builder.AddAttribute(184, "class", "customer-list");
            foreach (var item in FilteredPackages)
            {
                builder.OpenElement(185, "div");
                builder.AddAttribute(186, "class", "customer-row " + (editingPackageId == item.SalePackageId ? "selected" : null));
                builder.OpenElement(187, "div");
                builder.AddAttribute(188, "class", "meta");
                builder.OpenElement(189, "strong");
                builder.AddContent(190, item.PackageName);
                builder.CloseElement();
                builder.OpenElement(191, "small");
                builder.AddContent(192, item.PackageCode);
                builder.AddMarkupContent(193, " · ");
                builder.AddContent(194, item.ComponentCount);
                builder.AddContent(195, " component(s)");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(196, "\n");
                builder.OpenElement(197, "div");
                builder.AddAttribute(198, "class", "actions");
                builder.OpenElement(199, "button");
                builder.AddAttribute(200, "type", "button");
                builder.AddAttribute(201, "class", "secondary");
                builder.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditPackageAsync(item.SalePackageId)));
                builder.AddContent(203, "Edit");
                builder.CloseElement();
                builder.AddMarkupContent(204, "\n");
                builder.OpenElement(205, "button");
                builder.AddAttribute(206, "type", "button");
                builder.AddAttribute(207, "class", "danger");
                builder.AddAttribute(208, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeletePackageAsync(item.SalePackageId)));
                builder.AddAttribute(209, "disabled", busy);
                builder.AddContent(210, "Delete");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Runs once, after the first render. It sets up the client session, loads the catalog only for
    /// an authenticated SuperAdmin, and then clears loading in every case, so the sign-in or
    /// restricted notice appears for other users. StateHasChanged is needed because changes made
    /// after rendering do not trigger a new render by themselves.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender) { if (!firstRender) return; await ApiClient.InitializeAsync(); if (ApiClient.IsAuthenticated && HasAccess) await LoadAsync(); loading = false; StateHasChanged(); }
    /// <summary>
    /// The order matters. Core keys can only be added once the catalog exists, and validation must
    /// see the selection that includes them.
    /// </summary>
    private async Task LoadAsync() { catalog = await ApiClient.GetPackageCatalogAsync(); SelectCoreComponents(); await ValidateAsync(); }
    /// <summary>
    /// Example: component A is selected and requires B and C, with only C selected. The result
    /// holds B alone, and the row is marked as a warning.
    /// </summary>
    private IReadOnlyCollection<LicenseDependencyResponse> MissingFor(LicenseComponentResponse component) => !selectedKeys.Contains(component.ComponentKey) ? Array.Empty<LicenseDependencyResponse>() : component.Dependencies.Where(item => !selectedKeys.Contains(item.ComponentKey)).ToArray();
    /// <summary>
    /// Sends the whole current selection, so the remarks always describe the full package rather
    /// than only the last change. Without a catalog the previous result is cleared to null.
    /// </summary>
    private async Task ValidateAsync() { validation = catalog is null ? null : await ApiClient.ValidateSalePackageAsync(selectedKeys.ToArray()); }
    /// <summary>
    /// A duplicate add or a remove of an absent key leaves the set unchanged, but the selection is
    /// validated again either way.
    /// </summary>
    private async Task ToggleComponentAsync(LicenseComponentResponse component, bool selected) { if (selected) selectedKeys.Add(component.ComponentKey); else selectedKeys.Remove(component.ComponentKey); await ValidateAsync(); }
    /// <summary>
    /// The choice depends on AreAllComponentsSelected before any change. Core keys are never
    /// touched: with core X and optional Y and Z all ticked, clearing leaves only X, and selecting
    /// restores Y and Z.
    /// </summary>
    private async Task ToggleAllComponentsAsync() { if (catalog is null) return; if (AreAllComponentsSelected) foreach (var item in catalog.Components.Where(item => !item.IsCore)) selectedKeys.Remove(item.ComponentKey); else foreach (var item in catalog.Components.Where(item => !item.IsCore)) selectedKeys.Add(item.ComponentKey); await ValidateAsync(); }
    /// <summary>
    /// Repeats passes until no Add returns true, which follows dependencies transitively. Example:
    /// A requires B and B requires C, with only A ticked. One pass adds B, and C too if B comes
    /// after A in the catalog. The next pass adds nothing and the loop ends. Dependencies are
    /// followed only from components that appear in catalog.Components.
    /// </summary>
    private async Task IncludeDependenciesAsync() { if (catalog is null) return; bool changed; do { changed = false; foreach (var selectedItem in catalog.Components.Where(item => selectedKeys.Contains(item.ComponentKey))) foreach (var dependency in selectedItem.Dependencies) changed |= selectedKeys.Add(dependency.ComponentKey); } while (changed); await ValidateAsync(); }
    /// <summary>
    /// ValidateAsync is started but not awaited, so the method returns at once and validation is
    /// replaced only when that call completes.
    /// </summary>
    private void NewPackage() { editingPackageId = null; packageCode = packageName = packageDescription = ""; selectedKeys.Clear(); SelectCoreComponents(); _ = ValidateAsync(); }
    /// <summary>
    /// Core components are added by the first load and NewPackage, because their disabled
    /// checkboxes cannot be ticked by hand.
    /// </summary>
    private void SelectCoreComponents() { if (catalog is not null) foreach (var item in catalog.Components.Where(item => item.IsCore)) selectedKeys.Add(item.ComponentKey); }
    /// <summary>
    /// If no detail comes back, the form and the selection stay as they were. Otherwise the
    /// selection becomes exactly the stored keys, and core components are not added here.
    /// </summary>
    private async Task EditPackageAsync(long id) { var detail = await ApiClient.GetSalePackageAsync(id); if (detail is null) return; editingPackageId = detail.SalePackageId; packageCode = detail.PackageCode; packageName = detail.PackageName; packageDescription = detail.Description ?? ""; selectedKeys.Clear(); foreach (var key in detail.ComponentKeys) selectedKeys.Add(key); await ValidateAsync(); }
    /// <summary>
    /// A null editingPackageId in the request creates a package, and storing the returned id turns
    /// later saves into updates. The success text depends on the last validation result held by the
    /// page, not on a new check. On failure the server's message is shown, or a fallback if it has
    /// none.
    /// </summary>
    private async Task SavePackageAsync() { busy = true; var saveResult = await ApiClient.SaveSalePackageAsync(new SaveSalePackageRequest(editingPackageId, packageCode, packageName, packageDescription, selectedKeys.ToArray())); busy = false; if (saveResult.SalePackageId is not { } savedId) { Show(false, saveResult.ErrorMessage ?? "Package could not be saved."); return; } editingPackageId = savedId; Show(true, validation?.IsValid == true ? "Package saved." : "Draft saved. Resolve dependency remarks before assignment."); await RefreshAsync(); }
    /// <summary>
    /// The catalog is fetched again whether or not the delete worked. When the deleted package was
    /// the one open in the form, the form is reset so a later save cannot target the removed id.
    /// </summary>
    private async Task DeletePackageAsync(long salePackageId) { busy = true; var deleteResult = await ApiClient.DeleteSalePackageAsync(salePackageId); busy = false; Show(deleteResult.Success, deleteResult.Success ? "Package deleted." : deleteResult.ErrorMessage ?? "Package could not be deleted."); if (deleteResult.Success && editingPackageId == salePackageId) NewPackage(); await RefreshAsync(); }
    /// <summary>
    /// Replaces only the catalog, which updates the lists and counts. The selection, form fields
    /// and validation stay as they are.
    /// </summary>
    private async Task RefreshAsync() => catalog = await ApiClient.GetPackageCatalogAsync();
    /// <summary>
    /// The flag is set together with the text, so the banner's class always matches the message it
    /// shows.
    /// </summary>
    private void Show(bool success, string text) { succeeded = success; message = text; }
}
