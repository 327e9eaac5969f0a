/*
 * Renders an admin editor for each module's monthly USD price, shown only after sign-in and only
 * to holders of the SuperAdmin role. OnInitializedAsync initializes the API client, loads the
 * pricing workspace only for an authorized user, and then clears the loading flag. BuildRenderTree
 * uses that shared state to pick either one state message or the editor. Each server price is
 * copied into a mutable EditablePrice row that the input bindings edit in place. SaveAsync sends
 * every row back and, on success, rebuilds both workspace and rows from the server's reply.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

[Route("/settings/marketplace-pricing")]
public class MarketplacePricing : ComponentBase
{
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Starts true so that any render before OnInitializedAsync finishes shows the loading message.
    /// It is cleared whether or not a load was attempted.
    /// </summary>
    private bool loading = true;
    /// <summary>
    /// True while a save is in flight. It disables the Save button so saves cannot overlap, and
    /// SaveAsync's finally block resets it even when the API call throws.
    /// </summary>
    private bool busy;
    /// <summary>
    /// Chooses the success or error style for message, and only matters while message is non-blank.
    /// </summary>
    private bool succeeded;
    private string? message;
    /// <summary>
    /// Stays null when the user lacks access or the fetch returned nothing, and a null value
    /// selects the "could not be loaded" state.
    /// </summary>
    private MarketplacePricingWorkspaceResponse? workspace;
    /// <summary>
    /// Editable copies of workspace.Prices. The summary's billable count and the save request are
    /// both computed from these rows, not from workspace.
    /// </summary>
    private List<EditablePrice> rows = [];

    /// <summary>
    /// Passes null roles when there is no session, and RoleAccessMatrix decides the outcome for
    /// that case.
    /// </summary>
    private bool HasAccess =>
        RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["SuperAdmin"]);

    /// <summary>
    /// The sequence arguments are fixed literals so Blazor's diff can match each element to its
    /// counterpart across renders. The rows loop reuses the same numbers, 43 to 75, for every row.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Marketplace Pricing")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "license-page");
        builder.AddMarkupContent(6, "<header class=\"license-head\"><div><span>Administration / Licensing</span>\n            <h1>Marketplace module pricing</h1>\n            <p>Set monthly USD prices for campus-suite.example module subscriptions. CORE and MASTER_DATA stay free.</p></div></header>");

        // The checks run in this order, so an unauthenticated user sees the sign-in prompt even
        // while loading is still true.
        if (!ApiClient.IsAuthenticated)
        {
            builder.AddMarkupContent(7, "<section class=\"license-state\">Sign in to manage marketplace pricing.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(8, "<section class=\"license-state\">Marketplace pricing is restricted to SuperAdmin.</section>");
        }
        else if (loading)
        {
            builder.AddMarkupContent(9, "<section class=\"license-state\">Loading module prices...</section>");
        }
        else if (workspace is null)
        {
            builder.AddMarkupContent(10, "<section class=\"license-state error\">Pricing could not be loaded. Apply <code>Apply-Marketplace-Module-Pricing.sql</code> and retry.</section>");
        }
        else
        {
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
            builder.AddContent(19, "$");
            // Formatted with N2 under the current culture, so a default of 12.5 shows as 12.50
            // with culture-specific separators.
            builder.AddContent(20, workspace.DefaultMonthlyPriceUsd.ToString("N2"));
            builder.CloseElement();
            builder.AddMarkupContent(21, "<span>Default / month</span>");
            builder.CloseElement();
            builder.AddMarkupContent(22, "\n            ");
            builder.OpenElement(23, "div");
            builder.OpenElement(24, "strong");
            // Counted from the live rows, so ticking a Billable box changes this figure on the
            // next render, before anything is saved.
            builder.AddContent(25, rows.Count(r => r.IsBillable));
            builder.CloseElement();
            builder.AddMarkupContent(26, "<span>Billable modules</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "section");
            builder.AddAttribute(28, "class", "license-workspace");
            builder.OpenElement(29, "article");
            builder.AddAttribute(30, "class", "license-panel package-panel");
            builder.AddAttribute(31, "style", "grid-column:1/-1;");
            builder.OpenElement(32, "header");
            builder.AddMarkupContent(33, "<div><span>USD / module / month</span><h2>Edit prices</h2></div>\n                    ");
            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "class", "primary");
            builder.AddAttribute(36, "type", "button");
            builder.AddAttribute(37, "disabled", busy);
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            builder.AddMarkupContent(39, "<i class=\"bi bi-floppy\"></i> Save prices");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(40, "\n                ");

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "component-list");
            foreach (var row in rows)
            {
                // CORE and MASTER_DATA rows render with disabled inputs, but they are still sent
                // in the save request with their loaded values.
                var locked = row.ComponentKey is "CORE" or "MASTER_DATA";

                builder.OpenElement(43, "label");
                // Locked rows get the class "component-row " with a trailing space, because
                // concatenating null adds nothing.
                builder.AddAttribute(44, "class", "component-row " + (locked ? null : "selected"));
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", "component-icon");
                builder.OpenElement(47, "i");
                builder.AddAttribute(48, "class", "bi " + (locked ? "bi-lock-fill" : "bi-currency-dollar"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(49, "\n                            ");

                builder.OpenElement(50, "span");
                builder.AddAttribute(51, "class", "component-copy");
                builder.OpenElement(52, "strong");
                builder.AddContent(53, row.ComponentName);
                builder.CloseElement();
                builder.AddMarkupContent(54, "\n                                ");
                builder.OpenElement(55, "small");
                builder.OpenElement(56, "code");
                builder.AddContent(57, row.ComponentKey);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(58, "\n                            ");

                builder.OpenElement(59, "input");
                builder.AddAttribute(60, "type", "number");
                builder.AddAttribute(61, "min", "0");
                builder.AddAttribute(62, "step", "0.01");
                builder.AddAttribute(63, "style", "width:7rem;");
                builder.AddAttribute(64, "disabled", locked);
                // Invariant culture on both formatting and parsing keeps a dot as the decimal
                // separator, which a number input expects. For example, 9.5 renders as "9.5"
                // whatever the user's culture is.
                builder.AddAttribute(65, "value", BindConverter.FormatValue(row.MonthlyPriceUsd, CultureInfo.InvariantCulture));
                // Fires on each keystroke and writes the parsed decimal straight into the row
                // object. Edits therefore live only in rows until SaveAsync sends them.
                builder.AddAttribute(66, "oninput", EventCallback.Factory.CreateBinder(
                    this,
                    (decimal value) => row.MonthlyPriceUsd = value,
                    row.MonthlyPriceUsd,
                    CultureInfo.InvariantCulture));
                // Tells the renderer that this handler updates the element's value attribute, so
                // the diff keeps the displayed text in step with row.MonthlyPriceUsd after each
                // input event.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(67, "\n                            ");

                builder.OpenElement(68, "label");
                builder.AddAttribute(69, "style", "display:flex;align-items:center;gap:.35rem;margin:0;");
                builder.OpenElement(70, "input");
                builder.AddAttribute(71, "type", "checkbox");
                builder.AddAttribute(72, "checked", row.IsBillable);
                builder.AddAttribute(73, "disabled", locked);
                builder.AddAttribute(74, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
                {
                    // Any e.Value that is not a boolean unticks the row.
                    row.IsBillable = e.Value is bool isChecked && isChecked;
                }));
                builder.CloseElement();
                builder.AddMarkupContent(75, "\n                                Billable\n                            ");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The client is initialized before IsAuthenticated and the session roles behind HasAccess
        // are read.
        await ApiClient.InitializeAsync();
        if (ApiClient.IsAuthenticated && HasAccess)
        {
            await LoadAsync();
        }

        // Cleared for every user, including those who never reach LoadAsync, so the next render
        // falls through to the sign-in message, the access message or the editor.
        loading = false;
    }

    private async Task LoadAsync()
    {
        // A null response leaves workspace null and, through the ?? fallback, leaves rows as an
        // empty list.
        workspace = await ApiClient.GetMarketplacePricingAsync();
        rows = workspace?.Prices.Select(p => new EditablePrice(
            p.ComponentKey,
            p.ComponentName,
            p.MonthlyPriceUsd,
            p.IsBillable)).ToList() ?? [];
    }

    private async Task SaveAsync()
    {
        busy = true;
        message = null;
        try
        {
            // Every row is sent, locked ones included, carrying its current in-place edits.
            var request = new UpdateMarketplacePricingRequest(rows.Select(r =>
                new MarketplacePriceUpdateItem(r.ComponentKey, r.MonthlyPriceUsd, r.IsBillable)).ToArray());
            var (result, error) = await ApiClient.SaveMarketplacePricingAsync(request);
            // A null result means the save failed. The API's error text is shown when present,
            // otherwise "Save failed.", and rows keep the unsaved edits so the user can retry.
            if (result is null)
            {
                succeeded = false;
                message = error ?? "Save failed.";
                return;
            }

            // Rows are rebuilt from the server's reply rather than kept, so the values the server
            // returns replace the local edits.
            workspace = result;
            rows = result.Prices.Select(p => new EditablePrice(
                p.ComponentKey,
                p.ComponentName,
                p.MonthlyPriceUsd,
                p.IsBillable)).ToList();
            succeeded = true;
            message = "Marketplace pricing saved.";
        }
        finally
        {
            // If the API call throws, the exception propagates, but busy is still reset so the
            // button is enabled again.
            busy = false;
        }
    }

    /// <summary>
    /// A mutable copy of one server price row. The key and name are fixed, while the price and
    /// billable flag are edited in place by the input bindings.
    /// </summary>
    private sealed class EditablePrice(
        string componentKey,
        string componentName,
        decimal monthlyPriceUsd,
        bool isBillable)
    {
        public string ComponentKey { get; } = componentKey;
        public string ComponentName { get; } = componentName;
        public decimal MonthlyPriceUsd { get; set; } = monthlyPriceUsd;
        public bool IsBillable { get; set; } = isBillable;
    }
}
