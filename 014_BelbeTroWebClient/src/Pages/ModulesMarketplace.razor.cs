/*
 * Lets a user pick modules from a catalog, get a price for the selection from the API, and start
 * checkout. On init the catalog loads, then a quote is requested. Each toggle requests a new
 * quote, and the keys the quote resolves are merged back into the selection. Checkout sends that
 * selection plus the contact fields, and on success leaves the app for the returned URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using BelbeTro.Web.Client.Layout;

namespace BelbeTro.Web.Client.Pages;

public partial class ModulesMarketplace : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Case-insensitive set seeded with the two base keys. ToggleModule never removes them, so
    /// every quote and checkout request includes them.
    /// </summary>
    private readonly HashSet<string> selectedKeys = new(StringComparer.OrdinalIgnoreCase) { "CORE", "MASTER_DATA" };
    private MarketplaceCatalogResponse? catalog;
    private MarketplaceQuoteResponse? quote;
    private bool loading = true;
    private bool showCheckout;
    private bool checkingOut;
    private string? statusMessage;
    private string? checkoutError;

    private string schoolName = string.Empty;
    private string contactName = string.Empty;
    private string email = string.Empty;
    private string phone = string.Empty;
    private string deliveryMode = "Local";

    protected override async Task OnInitializedAsync()
    {
        catalog = await ApiClient.GetMarketplaceCatalogAsync();
        loading = false;
        await RefreshQuoteAsync();
    }

    private async Task ToggleModule(string key, bool on)
    {
        // Unchecking either base key leaves the set unchanged, but a quote is still requested.
        if (on)
            selectedKeys.Add(key);
        else if (!key.Equals("CORE", StringComparison.OrdinalIgnoreCase) && !key.Equals("MASTER_DATA", StringComparison.OrdinalIgnoreCase))
            selectedKeys.Remove(key);
        await RefreshQuoteAsync();
    }

    private async Task RefreshQuoteAsync()
    {
        statusMessage = null;
        var (result, error) = await ApiClient.QuoteMarketplaceAsync(new MarketplaceQuoteRequest(selectedKeys.ToArray()));
        if (result is not null)
        {
            quote = result;
            // The selection only grows here, and nothing in this class removes resolved keys
            // later.
            foreach (var key in result.ResolvedComponentKeys)
                selectedKeys.Add(key);
        }
        else
        {
            // On failure the previous quote is cleared, so no earlier price remains beside the
            // error.
            quote = null;
            statusMessage = error ?? "Could not calculate quote.";
        }
    }

    private void OpenCheckout()
    {
        checkoutError = null;
        showCheckout = true;
    }

    private void CloseCheckout() => showCheckout = false;

    private async Task StartCheckoutAsync()
    {
        checkoutError = null;
        checkingOut = true;
        try
        {
            var (result, error) = await ApiClient.CreateMarketplaceCheckoutAsync(new CreateMarketplaceCheckoutRequest(
                selectedKeys.ToArray(),
                schoolName,
                contactName,
                email,
                phone,
                deliveryMode));
            // A result whose URL is empty or blank counts as a failure, the same as a null result.
            if (result is null || string.IsNullOrWhiteSpace(result.CheckoutUrl))
            {
                checkoutError = error ?? "Checkout failed. Confirm Stripe is configured on the API.";
                return;
            }
            // forceLoad makes the browser do a full navigation instead of client-side routing.
            Navigation.NavigateTo(result.CheckoutUrl, forceLoad: true);
        }
        catch (Exception ex)
        {
            checkoutError = ex.Message;
        }
        finally
        {
            // Runs on every path, including the early return and exceptions, so the busy flag is
            // always reset.
            checkingOut = false;
        }
    }
}
