/*
 * Renders an editable table of sidebar menu entries that users with settings access can filter,
 * search, add to, delete from and save through BelbeTroApiClient. Entries form a tree through
 * ParentMenuId links, compared case-insensitively. Each row's type (Component, Module or Form) is
 * not stored; it is worked out from the entry's place in the tree and whether it has children. The
 * page subscribes to the client's SidebarMenuChanged event on initialization, loads its data after
 * the first render, and unsubscribes on Dispose. All edits bind directly to the in-memory entries
 * list, which holds copies of the loaded entries; nothing reaches the server until SaveAsync
 * passes Validate and calls SaveSidebarMenuAsync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages
{
    /// <summary>
    /// Both routes open the same page. HasAccess always checks against the /settings route,
    /// whichever path was used.
    /// </summary>
    [Route("/settings/application-modules")]
    [Route("/settings/sidebar-menu")]
    public class SidebarMenuSettings : ComponentBase, IDisposable
    {
        /// <summary>
        /// Added as a valueless attribute to the page's elements, and repeated inside the raw
        /// markup strings, so scoped styles match. Changing it means changing every literal that
        /// repeats it.
        /// </summary>
        private const string CssScope = "b-22wjfygsbw";

        [Inject] private IJSRuntime JS { get; set; } = null!;
        /// <summary>
        /// Provides the session roles, the authentication state, the load and save calls, and the
        /// SidebarMenuChanged event.
        /// </summary>
        [Inject] private BelbeTroApiClient ApiClient { get; set; } = null!;

        /// <summary>
        /// Starts true, so an authenticated, authorized user sees the loading notice until
        /// OnAfterRenderAsync finishes the first load.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Guards OnAfterRenderAsync so that client initialization and the first load run only
        /// once.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// True while SaveAsync waits for the server. It disables the Reload and Save buttons.
        /// </summary>
        private bool isSaving;
        /// <summary>
        /// Chooses the success or error style for message. AddMenuItem and DeleteAsync set it to
        /// true because their notices are informational.
        /// </summary>
        private bool saveSucceeded;
        private string? message;
        private string searchText = string.Empty;
        /// <summary>
        /// Empty means no component filter. Otherwise it holds the Id of a top-level entry chosen
        /// in the Components select.
        /// </summary>
        private string selectedComponentId = string.Empty;
        private string selectedModuleId = string.Empty;
        /// <summary>
        /// Working copy that the table bindings edit in place. LoadAsync replaces it as a whole.
        /// </summary>
        private List<SidebarMenuEntry> entries = [];

        /// <summary>
        /// Evaluated on every render against the current session roles, so a change of session
        /// changes what the page shows.
        /// </summary>
        private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/settings", ApiClient.Session?.Roles);
        /// <summary>
        /// Top-level entries, with or without children, ordered by SortOrder and then by name.
        /// These feed the Components filter.
        /// </summary>
        private IReadOnlyList<SidebarMenuEntry> ComponentOptions => entries.Where(entry => string.IsNullOrWhiteSpace(entry.ParentMenuId)).OrderBy(entry => entry.SortOrder).ThenBy(entry => entry.MenuName).ToArray();

        /// <summary>
        /// Entries whose derived type is Module, ordered by name. When a component is selected,
        /// only its descendants are kept. OnComponentFilterChanged relies on this narrowing to drop
        /// a module selection that no longer fits.
        /// </summary>
        private IReadOnlyList<SidebarMenuEntry> ModuleOptions
        {
            get
            {
                IEnumerable<SidebarMenuEntry> source = entries.Where(entry => MenuType(entry) == "Module");
                if (!string.IsNullOrWhiteSpace(selectedComponentId))
                {
                    HashSet<string> scope = DescendantIds(selectedComponentId);
                    source = source.Where(entry => scope.Contains(entry.Id));
                }

                return source.OrderBy(entry => entry.MenuName).ToArray();
            }
        }

        /// <summary>
        /// Rows shown in the table. The module filter takes precedence over the component filter,
        /// and each keeps the chosen entry plus all its descendants; the search text then narrows
        /// the result. Example: component C holds module M, and M holds forms F1 and F2. Selecting
        /// M shows M, F1 and F2; selecting only C shows those three plus C.
        /// </summary>
        private IReadOnlyList<SidebarMenuEntry> FilteredEntries
        {
            get
            {
                IEnumerable<SidebarMenuEntry> source = OrderedEntries;
                if (!string.IsNullOrWhiteSpace(selectedModuleId))
                    source = source.Where(entry => InFilterScope(entry, selectedModuleId));
                else if (!string.IsNullOrWhiteSpace(selectedComponentId))
                    source = source.Where(entry => InFilterScope(entry, selectedComponentId));

                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    // Trimmed so leading or trailing spaces do not block matches. Whitespace-only
                    // search text applies no filter.
                    string trimmed = searchText.Trim();
                    source = source.Where(entry => Matches(entry, trimmed));
                }

                return source.ToArray();
            }
        }

        /// <summary>
        /// Top-level entries come first, then nested entries grouped by their parent's name, then
        /// by SortOrder and name. A nested row is therefore placed by its parent's name among all
        /// nested rows, not directly after its parent.
        /// </summary>
        private IReadOnlyList<SidebarMenuEntry> OrderedEntries => entries.OrderBy(entry => string.IsNullOrWhiteSpace(entry.ParentMenuId) ? 0 : 1).ThenBy(entry => ParentName(entry.ParentMenuId)).ThenBy(entry => entry.SortOrder).ThenBy(entry => entry.MenuName).ToArray();

        /// <summary>
        /// Builds the page with constant sequence numbers, which Blazor's diffing uses to match
        /// frames between renders. New frames need their own unique numbers. After the header,
        /// exactly one of four states is drawn: the sign-in notice, the access notice, the loading
        /// notice, or the editor with its toolbar, status message and table.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Application Modules")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");

            builder.OpenElement(4, "main");
            builder.AddAttribute(5, "class", "menu-settings-page");
            builder.AddAttribute(6, CssScope);

            builder.OpenElement(7, "header");
            builder.AddAttribute(8, "class", "menu-settings-head");
            builder.AddAttribute(9, CssScope);
            builder.AddMarkupContent(10, "<div b-22wjfygsbw><span b-22wjfygsbw>Settings / Application Modules</span><h1 b-22wjfygsbw>Application Modules</h1><p b-22wjfygsbw>Configure every component, module, and form shown in the database-backed sidebar.</p></div>\n        ");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "menu-count");
            builder.AddAttribute(13, CssScope);
            builder.OpenElement(14, "strong");
            builder.AddAttribute(15, CssScope);
            // Counts every entry in the working list, not only the filtered rows.
            builder.AddContent(16, entries.Count);
            builder.CloseElement();
            builder.AddMarkupContent(17, "<span b-22wjfygsbw>items</span>");
            builder.CloseElement();
            builder.CloseElement();

            // Checked in this order, so an unauthenticated user never reaches the role check.
            if (!ApiClient.IsAuthenticated)
            {
                builder.AddMarkupContent(18, "<section class=\"menu-state\" b-22wjfygsbw>Sign in from the dashboard to manage the sidebar menu.</section>");
            }
            else if (!HasAccess)
            {
                builder.AddMarkupContent(19, "<section class=\"menu-state\" b-22wjfygsbw>You do not have access to Sidebar Menu settings.</section>");
            }
            else if (isLoading)
            {
                builder.AddMarkupContent(20, "<section class=\"menu-state\" b-22wjfygsbw>Loading the database menu configuration...</section>");
            }
            else
            {
                builder.OpenElement(21, "section");
                builder.AddAttribute(22, "class", "menu-toolbar");
                builder.AddAttribute(23, CssScope);

                builder.OpenElement(24, "label");
                builder.AddAttribute(25, "class", "search-field");
                builder.AddAttribute(26, CssScope);
                builder.AddMarkupContent(27, "<i class=\"bi bi-search\" b-22wjfygsbw></i>");
                builder.OpenElement(28, "input");
                builder.AddAttribute(29, "type", "search");
                builder.AddAttribute(30, "placeholder", "Search components, modules, forms, routes, or permissions");
                builder.AddAttribute(31, "value", BindConverter.FormatValue(searchText));
                // Binds on oninput, so the table refilters on every keystroke. The other fields
                // bind on onchange and commit only when the control reports a change.
                builder.AddAttribute(32, "oninput", EventCallback.Factory.CreateBinder(this, value => searchText = value, searchText));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(33, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(34, "\n            ");

                builder.OpenElement(35, "label");
                builder.AddAttribute(36, "class", "filter-select");
                builder.AddAttribute(37, CssScope);
                builder.AddMarkupContent(38, "<span b-22wjfygsbw>Components</span>\n                ");
                builder.OpenElement(39, "select");
                builder.AddAttribute(40, "aria-label", "Filter by component");
                builder.AddAttribute(41, "value", BindConverter.FormatValue(selectedComponentId));
                builder.AddAttribute(42, "onchange", EventCallback.Factory.CreateBinder(this, value =>
                {
                    selectedComponentId = value;
                    // Runs after the new component is stored. It clears the module filter if the
                    // selected module lies outside that component.
                    OnComponentFilterChanged();
                }, selectedComponentId));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(43, CssScope);
                builder.OpenElement(44, "option");
                // The empty option value means no filter, matching the IsNullOrWhiteSpace checks
                // in FilteredEntries.
                builder.AddAttribute(45, "value");
                builder.AddAttribute(46, CssScope);
                builder.AddContent(47, "All components");
                builder.CloseElement();
                foreach (SidebarMenuEntry component in ComponentOptions)
                {
                    builder.OpenElement(48, "option");
                    builder.AddAttribute(49, "value", component.Id);
                    builder.AddAttribute(50, CssScope);
                    builder.AddContent(51, component.MenuName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(52, "\n            ");

                builder.OpenElement(53, "label");
                builder.AddAttribute(54, "class", "filter-select");
                builder.AddAttribute(55, CssScope);
                builder.AddMarkupContent(56, "<span b-22wjfygsbw>Modules</span>\n                ");
                builder.OpenElement(57, "select");
                builder.AddAttribute(58, "aria-label", "Filter by module");
                builder.AddAttribute(59, "value", BindConverter.FormatValue(selectedModuleId));
                builder.AddAttribute(60, "onchange", EventCallback.Factory.CreateBinder(this, value => selectedModuleId = value, selectedModuleId));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(61, CssScope);
                builder.OpenElement(62, "option");
                builder.AddAttribute(63, "value");
                builder.AddAttribute(64, CssScope);
                builder.AddContent(65, "All modules");
                builder.CloseElement();
                foreach (SidebarMenuEntry module in ModuleOptions)
                {
                    builder.OpenElement(66, "option");
                    builder.AddAttribute(67, "value", module.Id);
                    builder.AddAttribute(68, CssScope);
                    builder.AddContent(69, module.MenuName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(70, "\n            ");

                builder.OpenElement(71, "button");
                builder.AddAttribute(72, "class", "secondary");
                builder.AddAttribute(73, "type", "button");
                // Replacing the working list throws away any unsaved edits, additions and
                // deletions.
                builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
                builder.AddAttribute(75, "disabled", isSaving);
                builder.AddAttribute(76, CssScope);
                builder.AddMarkupContent(77, "<i class=\"bi bi-arrow-clockwise\" b-22wjfygsbw></i> Reload");
                builder.CloseElement();
                builder.AddMarkupContent(78, "\n            ");

                builder.OpenElement(79, "button");
                builder.AddAttribute(80, "class", "secondary");
                builder.AddAttribute(81, "type", "button");
                builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddMenuItem));
                builder.AddAttribute(83, CssScope);
                builder.AddMarkupContent(84, "<i class=\"bi bi-plus-lg\" b-22wjfygsbw></i> Add item");
                builder.CloseElement();
                builder.AddMarkupContent(85, "\n            ");

                builder.OpenElement(86, "button");
                builder.AddAttribute(87, "class", "primary");
                builder.AddAttribute(88, "type", "button");
                builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                builder.AddAttribute(90, "disabled", isSaving);
                builder.AddAttribute(91, CssScope);
                builder.AddMarkupContent(92, "<i class=\"bi bi-floppy\" b-22wjfygsbw></i> ");
                builder.AddContent(93, isSaving ? "Saving..." : "Save changes");
                builder.CloseElement();
                builder.CloseElement();

                // Shown only when set. SaveAsync and ReloadAsync both clear it before they wait on
                // the client.
                if (!string.IsNullOrWhiteSpace(message))
                {
                    builder.OpenElement(94, "div");
                    builder.AddAttribute(95, "class", "menu-message " + (saveSucceeded ? "success" : "error"));
                    builder.AddAttribute(96, "role", "status");
                    builder.AddAttribute(97, CssScope);
                    builder.AddContent(98, message);
                    builder.CloseElement();
                }

                builder.OpenElement(99, "section");
                builder.AddAttribute(100, "class", "menu-grid-wrap");
                builder.AddAttribute(101, CssScope);
                builder.OpenElement(102, "table");
                builder.AddAttribute(103, CssScope);
                builder.AddMarkupContent(104, "<thead b-22wjfygsbw><tr b-22wjfygsbw><th b-22wjfygsbw>Type</th><th b-22wjfygsbw>Name</th><th b-22wjfygsbw>Placement</th><th b-22wjfygsbw>Route</th><th b-22wjfygsbw>Icon</th><th b-22wjfygsbw>Sort</th><th b-22wjfygsbw>Permission</th><th b-22wjfygsbw>Visible</th><th b-22wjfygsbw>Active</th><th b-22wjfygsbw><span class=\"visually-hidden\" b-22wjfygsbw>Actions</span></th></tr></thead>\n                ");
                builder.OpenElement(105, "tbody");
                builder.AddAttribute(106, CssScope);

                foreach (SidebarMenuEntry entry in FilteredEntries)
                {
                    builder.OpenElement(107, "tr");
                    // Highlights any row still named New Item, ignoring case. A null class makes
                    // Blazor leave the attribute out.
                    builder.AddAttribute(108, "class", string.Equals(entry.MenuName, "New Item", StringComparison.OrdinalIgnoreCase) ? "new-item-row" : null);
                    builder.AddAttribute(109, CssScope);
                    // Rows are keyed by Id, so inputs stay attached to the right entry when
                    // filtering or reordering changes which rows render.
                    builder.SetKey(entry.Id);

                    builder.OpenElement(110, "td");
                    builder.AddAttribute(111, "class", "item-type");
                    builder.AddAttribute(112, CssScope);
                    builder.OpenElement(113, "span");
                    // MenuType scans all entries and is called twice per row. The lowercased type
                    // ('component', 'module' or 'form') is used as the CSS class.
                    builder.AddAttribute(114, "class", MenuType(entry).ToLowerInvariant());
                    builder.AddAttribute(115, CssScope);
                    builder.AddContent(116, MenuType(entry));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(117, "\n                            ");

                    builder.OpenElement(118, "td");
                    builder.AddAttribute(119, CssScope);
                    builder.OpenElement(120, "input");
                    builder.AddAttribute(121, "aria-label", "Menu name");
                    builder.AddAttribute(122, "value", BindConverter.FormatValue(entry.MenuName));
                    // Edits write directly into the entry object held in entries. They survive
                    // filter changes but are lost on reload.
                    builder.AddAttribute(123, "onchange", EventCallback.Factory.CreateBinder(this, value => entry.MenuName = value, entry.MenuName));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddAttribute(124, CssScope);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(125, "\n                            ");

                    builder.OpenElement(126, "td");
                    builder.AddAttribute(127, CssScope);
                    builder.OpenElement(128, "select");
                    builder.AddAttribute(129, "aria-label", "Menu placement");
                    builder.AddAttribute(130, "value", BindConverter.FormatValue(entry.ParentMenuId));
                    // Changing the parent can change the derived type of this row and of others on
                    // the next render. Example: moving the only form out of a module turns that
                    // module into a Form.
                    builder.AddAttribute(131, "onchange", EventCallback.Factory.CreateBinder(this, value => entry.ParentMenuId = value, entry.ParentMenuId));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddAttribute(132, CssScope);
                    builder.OpenElement(133, "option");
                    // The empty option makes the entry top-level. An empty or whitespace parent
                    // value counts as top-level everywhere in this class.
                    builder.AddAttribute(134, "value");
                    builder.AddAttribute(135, CssScope);
                    builder.AddContent(136, "Top-level component");
                    builder.CloseElement();
                    // ParentOptions leaves out the entry itself and its descendants, so this
                    // select cannot create a cycle. Validate still checks for cycles before
                    // saving.
                    foreach (SidebarMenuEntry parent in ParentOptions(entry))
                    {
                        builder.OpenElement(137, "option");
                        builder.AddAttribute(138, "value", parent.Id);
                        builder.AddAttribute(139, CssScope);
                        builder.AddContent(140, parent.MenuName);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(141, "\n                            ");

                    builder.OpenElement(142, "td");
                    builder.AddAttribute(143, CssScope);
                    builder.OpenElement(144, "input");
                    builder.AddAttribute(145, "aria-label", "Route");
                    builder.AddAttribute(146, "placeholder", "Optional for groups");
                    builder.AddAttribute(147, "value", BindConverter.FormatValue(entry.Route));
                    builder.AddAttribute(148, "onchange", EventCallback.Factory.CreateBinder(this, value => entry.Route = value, entry.Route));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddAttribute(149, CssScope);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(150, "\n                            ");

                    builder.OpenElement(151, "td");
                    builder.AddAttribute(152, CssScope);
                    builder.OpenElement(153, "input");
                    builder.AddAttribute(154, "aria-label", "Bootstrap icon");
                    builder.AddAttribute(155, "placeholder", "bi-window");
                    builder.AddAttribute(156, "value", BindConverter.FormatValue(entry.Icon));
                    builder.AddAttribute(157, "onchange", EventCallback.Factory.CreateBinder(this, value => entry.Icon = value, entry.Icon));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddAttribute(158, CssScope);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(159, "\n                            ");

                    builder.OpenElement(160, "td");
                    builder.AddAttribute(161, CssScope);
                    builder.OpenElement(162, "input");
                    builder.AddAttribute(163, "class", "number");
                    builder.AddAttribute(164, "type", "number");
                    builder.AddAttribute(165, "aria-label", "Sort order");
                    // Invariant culture matches the number format that number inputs use, whatever
                    // the user's locale.
                    builder.AddAttribute(166, "value", BindConverter.FormatValue(entry.SortOrder, CultureInfo.InvariantCulture));
                    builder.AddAttribute(167, "onchange", EventCallback.Factory.CreateBinder(this, value => entry.SortOrder = value, entry.SortOrder, CultureInfo.InvariantCulture));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddAttribute(168, CssScope);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(169, "\n                            ");

                    builder.OpenElement(170, "td");
                    builder.AddAttribute(171, CssScope);
                    builder.OpenElement(172, "input");
                    builder.AddAttribute(173, "aria-label", "Required permission");
                    builder.AddAttribute(174, "placeholder", "Optional; comma-separated");
                    builder.AddAttribute(175, "value", BindConverter.FormatValue(entry.Permission));
                    builder.AddAttribute(176, "onchange", EventCallback.Factory.CreateBinder(this, value => entry.Permission = value, entry.Permission));
                    builder.SetUpdatesAttributeName("value");
                    builder.AddAttribute(177, CssScope);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(178, "\n                            ");

                    builder.OpenElement(179, "td");
                    builder.AddAttribute(180, "class", "check");
                    builder.AddAttribute(181, CssScope);
                    builder.OpenElement(182, "input");
                    builder.AddAttribute(183, "type", "checkbox");
                    builder.AddAttribute(184, "aria-label", "Menu is visible");
                    builder.AddAttribute(185, "checked", BindConverter.FormatValue(entry.IsVisible));
                    builder.AddAttribute(186, "onchange", EventCallback.Factory.CreateBinder(this, value => entry.IsVisible = value, entry.IsVisible));
                    builder.SetUpdatesAttributeName("checked");
                    builder.AddAttribute(187, CssScope);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(188, "\n                            ");

                    builder.OpenElement(189, "td");
                    builder.AddAttribute(190, "class", "check");
                    builder.AddAttribute(191, CssScope);
                    builder.OpenElement(192, "input");
                    builder.AddAttribute(193, "type", "checkbox");
                    builder.AddAttribute(194, "aria-label", "Menu is active");
                    builder.AddAttribute(195, "checked", BindConverter.FormatValue(entry.IsActive));
                    builder.AddAttribute(196, "onchange", EventCallback.Factory.CreateBinder(this, value => entry.IsActive = value, entry.IsActive));
                    builder.SetUpdatesAttributeName("checked");
                    builder.AddAttribute(197, CssScope);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(198, "\n                            ");

                    builder.OpenElement(199, "td");
                    builder.AddAttribute(200, "class", "row-action");
                    builder.AddAttribute(201, CssScope);
                    builder.OpenElement(202, "button");
                    builder.AddAttribute(203, "type", "button");
                    builder.AddAttribute(204, "title", "Delete menu item");
                    builder.AddAttribute(205, "aria-label", "Delete " + entry.MenuName);
                    // The lambda captures the entry for this iteration, so each button deletes its
                    // own row.
                    builder.AddAttribute(206, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAsync(entry)));
                    builder.AddAttribute(207, CssScope);
                    builder.AddMarkupContent(208, "<i class=\"bi bi-trash3\" b-22wjfygsbw></i>");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                // Recomputes the filtered list to decide whether the empty-result notice appears
                // under the table.
                if (FilteredEntries.Count == 0)
                    builder.AddMarkupContent(209, "<div class=\"menu-empty\" b-22wjfygsbw>No menu items match the current filters.</div>");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Subscribes early, so menu changes reported by the client while the page is open trigger
        /// a reload. Dispose removes the handler.
        /// </summary>
        protected override void OnInitialized()
        {
            ApiClient.SidebarMenuChanged += OnSidebarMenuChanged;
        }

        /// <summary>
        /// Loading waits until after the first render and runs only once because of the initialized
        /// flag. The list loads only for an authenticated user with access, but isLoading is
        /// cleared in every case. StateHasChanged is needed because finishing OnAfterRenderAsync
        /// does not re-render the component by itself.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender || initialized) return;
            initialized = true;
            await ApiClient.InitializeAsync();
            if (ApiClient.IsAuthenticated && HasAccess)
                await LoadAsync();
            isLoading = false;
            StateHasChanged();
        }

        /// <summary>
        /// A null result leaves the current entries untouched. Otherwise each entry is copied with
        /// Clone, so table edits change only these copies and not the objects the client returned.
        /// </summary>
        private async Task LoadAsync()
        {
            IReadOnlyList<SidebarMenuEntry>? loaded = await ApiClient.GetSidebarMenuAsync();
            if (loaded is not null)
                entries = loaded.Select(Clone).ToList();
        }

        /// <summary>
        /// Clears the status message and both filters but keeps the search text, then reloads.
        /// Because this runs as an event callback, Blazor renders once while the request is
        /// pending, showing the loading notice, and again when it finishes.
        /// </summary>
        private async Task ReloadAsync()
        {
            isLoading = true;
            message = null;
            selectedComponentId = string.Empty;
            selectedModuleId = string.Empty;
            await LoadAsync();
            isLoading = false;
        }

        /// <summary>
        /// Appends a top-level entry whose id is custom- followed by the 32 hex digits of a new
        /// Guid. It also sets the search to the entry's name and clears the filters, so the new row
        /// is visible. With no parent and no children, the entry shows as a Form until something is
        /// nested under it. Nothing is stored until SaveAsync.
        /// </summary>
        private void AddMenuItem()
        {
            entries.Add(new SidebarMenuEntry
            {
                Id = $"custom-{Guid.NewGuid():N}",
                MenuName = "New Item",
                ParentMenuId = null,
                Icon = "bi-window",
                SortOrder = 0
            });
            // Any earlier unsaved entries still named New Item also match this search and stay
            // listed.
            searchText = "New Item";
            selectedComponentId = string.Empty;
            selectedModuleId = string.Empty;
            message = "New Item added. It is shown in the list now. Complete its values and save changes.";
            saveSucceeded = true;
        }

        /// <summary>
        /// Stops at the first Validate message, before any network call. isSaving disables Reload
        /// and Save while the call is pending. The client's boolean result becomes saveSucceeded,
        /// which also picks the message style. The whole entries list is sent, not only the
        /// filtered rows.
        /// </summary>
        private async Task SaveAsync()
        {
            string? error = Validate();
            if (error is not null) { saveSucceeded = false; message = error; return; }
            isSaving = true;
            message = null;
            saveSucceeded = await ApiClient.SaveSidebarMenuAsync(entries);
            message = saveSucceeded ? "Sidebar menu saved and refreshed." : "The sidebar menu could not be saved.";
            isSaving = false;
        }

        /// <summary>
        /// Collects all descendants first so the confirmation can count them. Example: a component
        /// with two modules, each holding three forms, reports 8 child items. Cancelling the
        /// browser confirm leaves the list unchanged. The removal stays local until the user saves.
        /// </summary>
        private async Task DeleteAsync(SidebarMenuEntry entry)
        {
            HashSet<string> descendants = DescendantIds(entry.Id);
            string childSummary = descendants.Count == 0 ? string.Empty : $" and its {descendants.Count} child item(s)";
            bool confirmed = await JS.InvokeAsync<bool>("confirm", $"Delete '{entry.MenuName}'{childSummary} from the sidebar?");
            if (!confirmed) return;
            // Removes the entry and its whole subtree, so no row is left pointing at a missing
            // parent, which Validate would reject.
            entries.RemoveAll(item => item.Id.Equals(entry.Id, StringComparison.OrdinalIgnoreCase) || descendants.Contains(item.Id));
            saveSucceeded = true;
            message = $"{entry.MenuName} removed. Save changes to make the deletion permanent.";
        }

        /// <summary>
        /// Returns the first failing rule as a message for the user, or null when the list is
        /// valid. The checks run in an order later steps rely on: non-blank ids and names, ids
        /// unique ignoring case, no entry as its own parent, every parent present, and finally no
        /// cycles.
        /// </summary>
        private string? Validate()
        {
            // Passing this check also guarantees that every Id is non-null for the Equals calls
            // below.
            if (entries.Any(entry => string.IsNullOrWhiteSpace(entry.Id) || string.IsNullOrWhiteSpace(entry.MenuName)))
                return "Name is required for every row.";
            if (entries.GroupBy(entry => entry.Id, StringComparer.OrdinalIgnoreCase).Any(group => group.Count() > 1))
                return "Every menu item must have a unique identifier.";
            if (entries.Any(entry => entry.Id.Equals(entry.ParentMenuId, StringComparison.OrdinalIgnoreCase)))
                return "A menu item cannot be its own parent.";
            // Without this check, the parent lookup in the cycle walk below would throw when a
            // parent is missing.
            if (entries.Any(entry => !string.IsNullOrWhiteSpace(entry.ParentMenuId) && entries.All(parent => !parent.Id.Equals(entry.ParentMenuId, StringComparison.OrdinalIgnoreCase))))
                return "Every selected parent menu must exist.";

            // Walks up from each entry, recording every id it passes; reaching an id a second time
            // means a loop. Example: A has parent B and B has parent A. Starting at A, the walk
            // records A, moves to B, records B, moves back to A, and fails to add A again. A walk
            // ends at any entry without a parent.
            foreach (SidebarMenuEntry entry in entries)
            {
                var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                SidebarMenuEntry current = entry;
                while (!string.IsNullOrWhiteSpace(current.ParentMenuId))
                {
                    if (!visited.Add(current.Id)) return $"The parent selection for '{entry.MenuName}' creates a cycle.";
                    current = entries.First(parent => parent.Id.Equals(current.ParentMenuId, StringComparison.OrdinalIgnoreCase));
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every entry except the current one and its descendants, ordered by name. Any
        /// type of entry can be chosen, including a Form.
        /// </summary>
        private IReadOnlyList<SidebarMenuEntry> ParentOptions(SidebarMenuEntry current)
        {
            HashSet<string> excluded = DescendantIds(current.Id);
            excluded.Add(current.Id);
            return entries.Where(entry => !excluded.Contains(entry.Id)).OrderBy(entry => entry.MenuName).ToArray();
        }

        /// <summary>
        /// Breadth-first walk over ParentMenuId links that collects every id below the given id;
        /// the id itself is included only when it lies on a cycle. The result set also serves as
        /// the visited check, so a cycle in unsaved data cannot loop forever. Each step scans the
        /// whole list.
        /// </summary>
        private HashSet<string> DescendantIds(string id)
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var queue = new Queue<string>();
            queue.Enqueue(id);
            while (queue.Count > 0)
            {
                string parentId = queue.Dequeue();
                foreach (SidebarMenuEntry child in entries.Where(entry => entry.ParentMenuId?.Equals(parentId, StringComparison.OrdinalIgnoreCase) == true))
                {
                    if (result.Add(child.Id)) queue.Enqueue(child.Id);
                }
            }
            return result;
        }

        /// <summary>
        /// Name of the entry with that id, or empty when none matches, including for a null id. It
        /// is used only as a sort key.
        /// </summary>
        private string ParentName(string parentId) => entries.FirstOrDefault(entry => entry.Id.Equals(parentId, StringComparison.OrdinalIgnoreCase))?.MenuName ?? string.Empty;

        /// <summary>
        /// True for the ancestor itself or for any of its descendants. It recomputes the
        /// descendants on each call.
        /// </summary>
        private bool InFilterScope(SidebarMenuEntry entry, string ancestorId)
        {
            if (entry.Id.Equals(ancestorId, StringComparison.OrdinalIgnoreCase)) return true;
            return DescendantIds(ancestorId).Contains(entry.Id);
        }

        /// <summary>
        /// Keeps the selected module only if it is still listed in ModuleOptions for the new
        /// component. Choosing All components keeps any module, because ModuleOptions is then not
        /// narrowed.
        /// </summary>
        private void OnComponentFilterChanged()
        {
            if (string.IsNullOrWhiteSpace(selectedModuleId)) return;
            bool moduleBelongsToComponent = ModuleOptions.Any(module => module.Id.Equals(selectedModuleId, StringComparison.OrdinalIgnoreCase));
            if (!moduleBelongsToComponent)
                selectedModuleId = string.Empty;
        }

        /// <summary>
        /// Derives the type from the tree: a top-level entry with children is a Component, any
        /// other entry with children is a Module, and an entry without children is a Form. Example:
        /// a top-level entry with no children shows as Form, and a nested Form becomes a Module
        /// once something is placed under it.
        /// </summary>
        private string MenuType(SidebarMenuEntry entry)
        {
            bool hasChildren = entries.Any(child => child.ParentMenuId?.Equals(entry.Id, StringComparison.OrdinalIgnoreCase) == true);
            if (string.IsNullOrWhiteSpace(entry.ParentMenuId) && hasChildren) return "Component";
            return hasChildren ? "Module" : "Form";
        }

        /// <summary>
        /// Case-insensitive substring match on the name, the derived type, the route or the
        /// permission. A null route or permission counts as no match. Searching for 'form' lists
        /// every Form row.
        /// </summary>
        private bool Matches(SidebarMenuEntry entry, string search) =>
            entry.MenuName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
            MenuType(entry).Contains(search, StringComparison.OrdinalIgnoreCase) ||
            (entry.Route?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false) ||
            (entry.Permission?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false);

        /// <summary>
        /// Copies the nine listed fields into a new instance. Any field not listed here is not
        /// carried into the working list, and so is not sent on save.
        /// </summary>
        private static SidebarMenuEntry Clone(SidebarMenuEntry entry) => new()
        {
            Id = entry.Id,
            MenuName = entry.MenuName,
            ParentMenuId = entry.ParentMenuId,
            Route = entry.Route,
            Icon = entry.Icon,
            SortOrder = entry.SortOrder,
            Permission = entry.Permission,
            IsVisible = entry.IsVisible,
            IsActive = entry.IsActive
        };

        /// <summary>
        /// The event may be raised outside the render cycle, so InvokeAsync runs the reload and
        /// StateHasChanged on the renderer's context. The reload replaces entries and discards
        /// unsaved edits. The returned task is not awaited.
        /// </summary>
        private void OnSidebarMenuChanged()
        {
            InvokeAsync(async () => { await LoadAsync(); StateHasChanged(); });
        }

        /// <summary>
        /// Detaches the handler so the client stops calling into this component once it is gone.
        /// </summary>
        public void Dispose()
        {
            ApiClient.SidebarMenuChanged -= OnSidebarMenuChanged;
        }
    }
}
