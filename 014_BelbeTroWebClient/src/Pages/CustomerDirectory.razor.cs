/*
 * Renders an administration page for listing, filtering, creating, editing and deleting customer
 * records, and builds its markup by hand with a RenderTreeBuilder. After the first render the page
 * initializes the API client and loads the directory, but only if the session is signed in and
 * passes the SuperAdmin role check. Row buttons and the editor dialog share one set of form
 * fields. Those fields are filled by EditCustomer or cleared by NewCustomer, and SaveCustomerAsync
 * sends them to the API. Save and delete both reload the whole directory afterwards and report the
 * outcome through a single banner message.
 */
using BelbeTro.Web.Client.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

[Route("/settings/sale-packages/customers")]
public class CustomerDirectory : ComponentBase
{
    /// <summary>
    /// Holds the last loaded directory. It stays null before loading, when access is denied, or
    /// when the API returns null, and a null value selects the migration error section.
    /// </summary>
    private CustomerDirectoryResponse? directory;
    /// <summary>
    /// busy disables the Save and Delete buttons while an API call is pending, and succeeded picks
    /// the success or error style for the banner message.
    /// </summary>
    private bool busy, succeeded;
    private bool showCustomerEditor;
    /// <summary>
    /// logoBase64 and logoContentType hold a newly picked logo. Both stay null unless ReadLogoAsync
    /// accepted a file since the form was last reset or loaded.
    /// </summary>
    private string? message, logoBase64, logoContentType;
    /// <summary>
    /// A null value means the editor creates a new customer, and a value means it edits that
    /// customer. The same value chooses the dialog title and which list row gets the selected
    /// class.
    /// </summary>
    private long? customerId;
    /// <summary>
    /// Starts true so a signed-in user with access sees the loading section until
    /// OnAfterRenderAsync finishes. OnAfterRenderAsync clears it whether or not a load ran.
    /// </summary>
    private bool loading = true;
    /// <summary>
    /// The editor fields start as empty strings rather than null. This lets BindConverter and the
    /// save request always receive a value, and NewCustomer resets them to the same state.
    /// </summary>
    private string customerCode = "";
    private string schoolName = "";
    private string schoolAddress = "";
    private string contactName = "";
    private string contactEmail = "";
    private string contactPhone = "";
    private string otherInfo = "";
    private string customerFilter = "";

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Passes the session roles, which may be null when there is no session, and the single role
    /// name to RoleAccessMatrix. Both the render branches and the initial load depend on the
    /// result.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin");

    /// <summary>
    /// Matches case-insensitively against school name, customer code or contact name, and treats a
    /// missing contact name as empty. For example, the filter "ridge" keeps a school named
    /// "Oakridge School". A blank or whitespace filter keeps every customer, and a null directory
    /// yields an empty sequence.
    /// </summary>
    private IEnumerable<SaleCustomerResponse> FilteredCustomers => directory?.Customers
        .Where(item => string.IsNullOrWhiteSpace(customerFilter) ||
            item.SchoolName.Contains(customerFilter, StringComparison.OrdinalIgnoreCase) ||
            item.CustomerCode.Contains(customerFilter, StringComparison.OrdinalIgnoreCase) ||
            (item.ContactName ?? string.Empty).Contains(customerFilter, StringComparison.OrdinalIgnoreCase)) ?? Array.Empty<SaleCustomerResponse>();

    /// <summary>
    /// Sequence numbers are fixed per call site, and the renderer uses them to diff successive
    /// renders. Rows inside the loop reuse the same numbers on each pass, which is how repeated
    /// content is expected to be built.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Customer Directory")));
        builder.CloseComponent();

        builder.OpenElement(3, "main");
        builder.AddAttribute(4, "class", "license-page");
        builder.AddMarkupContent(5, "<header class=\"license-head\"><div><span>Administration / Licensing</span><h1>Customer Directory</h1><p>Create, edit, delete and filter customer identities independently. Customers are not tied to any package here.</p></div></header>");
        // The branches are checked in order. The sign-in check comes first, then role access, then
        // loading, and then a missing directory, so only one state message or the full workspace
        // is shown.
        if (!ApiClient.IsAuthenticated)
        {
            builder.AddMarkupContent(6, "<section class=\"license-state\">Sign in to manage customer identities.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(7, "<section class=\"license-state\">Customer Directory is restricted to SuperAdmin.</section>");
        }
        else if (loading)
        {
            builder.AddMarkupContent(8, "<section class=\"license-state\">Loading customer directory...</section>");
        }
        else if (directory is null)
        {
            builder.AddMarkupContent(9, "<section class=\"license-state error\">The customer directory could not be loaded. Apply the Sale Package Management database migration and retry.</section>");
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "license-message " + (succeeded ? "success" : "error"));
                builder.AddAttribute(12, "role", "status");
                builder.AddContent(13, message);
                builder.CloseElement();
            }

            builder.OpenElement(14, "section");
            builder.AddAttribute(15, "class", "license-summary");
            builder.OpenElement(16, "div");
            builder.OpenElement(17, "strong");
            // Shows the total number of loaded customers, not the filtered count.
            builder.AddContent(18, directory.Customers.Count);
            builder.CloseElement();
            builder.AddMarkupContent(19, "<span>Customers</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "section");
            builder.AddAttribute(21, "class", "license-workspace");
            builder.OpenElement(22, "article");
            builder.AddAttribute(23, "class", "license-panel customer-register");

            builder.OpenElement(24, "header");
            builder.AddMarkupContent(25, "<div><span>Customer register</span><h2>Existing customers</h2></div>");
            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "class", "primary");
            builder.AddAttribute(28, "type", "button");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCustomerEditor));
            builder.AddMarkupContent(30, "<i class=\"bi bi-plus-lg\"></i> Add customer");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "customer-filter");
            builder.OpenElement(33, "label");
            builder.AddContent(34, "Filter customers");
            builder.OpenElement(35, "input");
            builder.AddAttribute(36, "type", "search");
            builder.AddAttribute(37, "placeholder", "Search customer or school");
            builder.AddAttribute(38, "value", BindConverter.FormatValue(customerFilter));
            // Uses oninput so the list refilters on every keystroke. The editor fields below use
            // onchange, which updates only when the field's value is committed.
            builder.AddAttribute(39, "oninput", EventCallback.Factory.CreateBinder(this, value => customerFilter = value ?? "", customerFilter));
            // Tells the renderer that this event updates the value attribute, so a re-render does
            // not overwrite what the user is typing.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "customer-list");
            foreach (var item in FilteredCustomers)
            {
                builder.OpenElement(42, "div");
                // A null suffix leaves only the base class. Only the row whose id equals
                // customerId is highlighted.
                builder.AddAttribute(43, "class", "customer-row " + (customerId == item.CustomerId ? "selected" : null));
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "meta");
                builder.OpenElement(46, "strong");
                builder.AddContent(47, item.SchoolName);
                builder.CloseElement();
                builder.OpenElement(48, "small");
                builder.AddContent(49, item.CustomerCode);
                builder.AddMarkupContent(50, " · ");
                builder.AddContent(51, item.ContactName);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "actions");
                builder.OpenElement(54, "button");
                builder.AddAttribute(55, "type", "button");
                builder.AddAttribute(56, "class", "secondary");
                // The lambda captures the current loop item, so each Edit button loads its own row
                // into the form.
                builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditCustomer(item)));
                builder.AddContent(58, "Edit");
                builder.CloseElement();
                builder.OpenElement(59, "button");
                builder.AddAttribute(60, "type", "button");
                builder.AddAttribute(61, "class", "danger");
                // The handler is disabled while busy. The confirm prompt in DeleteCustomerAsync
                // runs before any API call.
                builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCustomerAsync(item.CustomerId)));
                builder.AddAttribute(63, "disabled", busy);
                builder.AddContent(64, "Delete");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // The dialog sits outside the main element and is emitted on every render. Whether it is
        // visible depends only on showCustomerEditor.
        builder.OpenComponent<RecordEditorDialog>(65);
        builder.AddComponentParameter(66, "Visible", showCustomerEditor);
        builder.AddComponentParameter(67, "Title", customerId.HasValue ? "Edit customer" : "Create customer identity");
        builder.AddComponentParameter(68, "Size", "lg");
        // Closing the dialog goes through CloseCustomerEditor, which also clears the form.
        builder.AddComponentParameter(69, "OnClose", EventCallback.Factory.Create(this, CloseCustomerEditor));
        builder.AddAttribute(70, "ChildContent", (RenderFragment)(editor =>
        {
            editor.OpenElement(71, "article");
            editor.AddAttribute(72, "class", "license-panel customer-panel");
            editor.OpenElement(73, "div");
            editor.AddAttribute(74, "class", "form-grid");

            editor.OpenElement(75, "label");
            editor.AddContent(76, "Customer code");
            editor.OpenElement(77, "input");
            editor.AddAttribute(78, "placeholder", "Customer / school code");
            editor.AddAttribute(79, "value", BindConverter.FormatValue(customerCode));
            editor.AddAttribute(80, "onchange", EventCallback.Factory.CreateBinder(this, value => customerCode = value ?? "", customerCode));
            editor.SetUpdatesAttributeName("value");
            editor.CloseElement();
            editor.CloseElement();

            editor.OpenElement(81, "label");
            editor.AddContent(82, "School name");
            editor.OpenElement(83, "input");
            editor.AddAttribute(84, "placeholder", "Official school name");
            editor.AddAttribute(85, "value", BindConverter.FormatValue(schoolName));
            editor.AddAttribute(86, "onchange", EventCallback.Factory.CreateBinder(this, value => schoolName = value ?? "", schoolName));
            editor.SetUpdatesAttributeName("value");
            editor.CloseElement();
            editor.CloseElement();

            editor.OpenElement(87, "label");
            editor.AddAttribute(88, "class", "wide");
            editor.AddContent(89, "Address");
            editor.OpenElement(90, "textarea");
            editor.AddAttribute(91, "rows", "3");
            editor.AddAttribute(92, "placeholder", "Address printed on forms and reports");
            editor.AddAttribute(93, "value", BindConverter.FormatValue(schoolAddress));
            editor.AddAttribute(94, "onchange", EventCallback.Factory.CreateBinder(this, value => schoolAddress = value ?? "", schoolAddress));
            editor.SetUpdatesAttributeName("value");
            editor.CloseElement();
            editor.CloseElement();

            editor.OpenElement(95, "label");
            editor.AddContent(96, "Contact name");
            editor.OpenElement(97, "input");
            editor.AddAttribute(98, "value", BindConverter.FormatValue(contactName));
            editor.AddAttribute(99, "onchange", EventCallback.Factory.CreateBinder(this, value => contactName = value ?? "", contactName));
            editor.SetUpdatesAttributeName("value");
            editor.CloseElement();
            editor.CloseElement();

            editor.OpenElement(100, "label");
            editor.AddContent(101, "Contact email");
            editor.OpenElement(102, "input");
            editor.AddAttribute(103, "type", "email");
            editor.AddAttribute(104, "value", BindConverter.FormatValue(contactEmail));
            editor.AddAttribute(105, "onchange", EventCallback.Factory.CreateBinder(this, value => contactEmail = value ?? "", contactEmail));
            editor.SetUpdatesAttributeName("value");
            editor.CloseElement();
            editor.CloseElement();

            editor.OpenElement(106, "label");
            editor.AddContent(107, "Contact phone");
            editor.OpenElement(108, "input");
            editor.AddAttribute(109, "type", "tel");
            editor.AddAttribute(110, "placeholder", "+92 300 0000000");
            editor.AddAttribute(111, "value", BindConverter.FormatValue(contactPhone));
            editor.AddAttribute(112, "onchange", EventCallback.Factory.CreateBinder(this, value => contactPhone = value ?? "", contactPhone));
            editor.SetUpdatesAttributeName("value");
            editor.CloseElement();
            editor.CloseElement();

            editor.OpenElement(113, "label");
            editor.AddAttribute(114, "class", "wide");
            editor.AddContent(115, "Other info");
            editor.OpenElement(116, "textarea");
            editor.AddAttribute(117, "rows", "2");
            editor.AddAttribute(118, "placeholder", "Notes, terms, branch, or operational details");
            editor.AddAttribute(119, "value", BindConverter.FormatValue(otherInfo));
            editor.AddAttribute(120, "onchange", EventCallback.Factory.CreateBinder(this, value => otherInfo = value ?? "", otherInfo));
            editor.SetUpdatesAttributeName("value");
            editor.CloseElement();
            editor.CloseElement();

            editor.OpenElement(121, "label");
            editor.AddAttribute(122, "class", "wide logo-upload");
            editor.AddContent(123, "School logo");
            editor.OpenComponent<InputFile>(124);
            // The accept list only filters the browser's file picker. The size limit is enforced
            // in ReadLogoAsync.
            editor.AddComponentParameter(125, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, ReadLogoAsync));
            editor.AddComponentParameter(126, "accept", "image/png,image/jpeg,image/webp");
            editor.CloseComponent();
            editor.AddMarkupContent(127, "<small>PNG, JPEG, or WebP; maximum 2 MB.</small>");
            editor.CloseElement();

            editor.CloseElement();

            editor.OpenElement(128, "footer");
            editor.OpenElement(129, "button");
            editor.AddAttribute(130, "type", "button");
            editor.AddAttribute(131, "class", "primary");
            editor.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveCustomerAsync));
            editor.AddAttribute(133, "disabled", busy);
            editor.AddMarkupContent(134, "<i class=\"bi bi-building-check\"></i> Save customer");
            editor.CloseElement();
            editor.CloseElement();

            editor.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs its body only once, after the first render. OnAfterRenderAsync does not re-render by
    /// itself, so StateHasChanged is called to replace the loading section with the result.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        await ApiClient.InitializeAsync();
        // Without a signed-in session and the SuperAdmin role, nothing is loaded. The directory
        // stays null and the earlier render branches show the matching message.
        if (ApiClient.IsAuthenticated && HasAccess) await LoadAsync();
        loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Stores whatever the API returns, including null. RefreshAsync performs the same call after
    /// changes.
    /// </summary>
    private async Task LoadAsync() => directory = await ApiClient.GetCustomerDirectoryAsync();

    /// <summary>
    /// Resets the form to create mode. The id, every text field and both logo fields are cleared,
    /// but the visibility and banner message are left unchanged.
    /// </summary>
    private void NewCustomer()
    {
        customerId = null;
        customerCode = schoolName = schoolAddress = contactName = contactEmail = contactPhone = otherInfo = "";
        logoBase64 = logoContentType = null;
    }

    /// <summary>
    /// Clears the form before showing the dialog, so Add never shows values from an earlier edit.
    /// </summary>
    private void OpenCustomerEditor()
    {
        NewCustomer();
        showCustomerEditor = true;
    }

    private void CloseCustomerEditor()
    {
        showCustomerEditor = false;
        NewCustomer();
    }

    /// <summary>
    /// Copies the row into the form and maps nullable contact fields to empty strings. The logo
    /// fields are cleared, so saving without a new pick sends null logo data.
    /// </summary>
    private void EditCustomer(SaleCustomerResponse item)
    {
        customerId = item.CustomerId;
        customerCode = item.CustomerCode;
        schoolName = item.SchoolName;
        schoolAddress = item.SchoolAddress;
        contactName = item.ContactName ?? "";
        contactEmail = item.ContactEmail ?? "";
        contactPhone = item.ContactPhone ?? "";
        otherInfo = item.OtherInfo ?? "";
        logoBase64 = logoContentType = null;
        showCustomerEditor = true;
    }

    /// <summary>
    /// Rejects files over 2,000,000 bytes with a banner message and keeps any logo already chosen.
    /// OpenReadStream gets the same limit because its own default cap is lower. For example, a
    /// 1,500,000-byte file becomes a 2,000,000-character base64 string.
    /// </summary>
    private async Task ReadLogoAsync(InputFileChangeEventArgs args)
    {
        var file = args.File;
        if (file.Size > 2_000_000) { Show(false, "School logo must not exceed 2 MB."); return; }
        await using var stream = file.OpenReadStream(2_000_000);
        using var memory = new MemoryStream();
        await stream.CopyToAsync(memory);
        logoBase64 = Convert.ToBase64String(memory.ToArray());
        logoContentType = file.ContentType;
    }

    /// <summary>
    /// Sets busy before the await. The event handler re-renders while the task is pending, which
    /// disables the buttons during the request.
    /// </summary>
    private async Task SaveCustomerAsync()
    {
        busy = true;
        var result = await ApiClient.SaveSaleCustomerAsync(new(customerId, customerCode, schoolName, schoolAddress,
            contactName, contactEmail, contactPhone, otherInfo, logoBase64, logoContentType));
        busy = false;
        // A null CustomerId in the result is treated as failure. The dialog and form stay open so
        // the user can correct them.
        if (result.CustomerId is null) { Show(false, result.ErrorMessage ?? "Customer could not be saved."); return; }
        // Keeps the saved id and leaves the dialog without calling CloseCustomerEditor. The form
        // keeps its values, and the saved row is shown as selected after the refresh.
        customerId = result.CustomerId;
        Show(true, "Customer identity saved.");
        showCustomerEditor = false;
        await RefreshAsync();
    }

    /// <summary>
    /// Asks through the browser's confirm dialog, and a cancel returns before anything changes.
    /// </summary>
    private async Task DeleteCustomerAsync(long id)
    {
        if (!await JS.InvokeAsync<bool>("confirm", "Delete this customer? This cannot be undone.")) return;
        busy = true;
        var result = await ApiClient.DeleteSaleCustomerAsync(id);
        busy = false;
        Show(result.Success, result.Success ? "Customer deleted." : result.ErrorMessage ?? "Customer could not be deleted.");
        // The form is cleared only when the deleted customer is the one loaded in it. The list is
        // reloaded even after a failed delete.
        if (result.Success && customerId == id) NewCustomer();
        await RefreshAsync();
    }

    private async Task RefreshAsync() => directory = await ApiClient.GetCustomerDirectoryAsync();

    /// <summary>
    /// Only one message is kept at a time, and each call replaces the text and style of the
    /// previous one.
    /// </summary>
    private void Show(bool success, string text)
    {
        succeeded = success;
        message = text;
    }
}
