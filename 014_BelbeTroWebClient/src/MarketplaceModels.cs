namespace BelbeTro.Web.Client;

/// <summary>
/// Prices use decimal so cent amounts stay exact, unlike double.
/// </summary>
public sealed record MarketplaceModulePriceResponse(
    string ComponentKey,
    string ComponentName,
    string Description,
    string Category,
    bool IsCore,
    bool IsBillable,
    int SortOrder,
    decimal MonthlyPriceUsd,
    IReadOnlyCollection<string> RequiredComponentKeys);

public sealed record MarketplaceCatalogResponse(
    decimal DefaultMonthlyPriceUsd,
    string CurrencyNote,
    IReadOnlyCollection<MarketplaceModulePriceResponse> Modules);

public sealed record MarketplaceQuoteRequest(IReadOnlyCollection<string> ComponentKeys);

public sealed record MarketplaceQuoteLine(
    string ComponentKey,
    string ComponentName,
    decimal MonthlyPriceUsd,
    bool IsBillable,
    bool AutoAdded);

/// <summary>
/// Record equality compares these collections by reference, so two quotes with identical lines
/// still compare unequal.
/// </summary>
public sealed record MarketplaceQuoteResponse(
    IReadOnlyCollection<string> ResolvedComponentKeys,
    IReadOnlyCollection<MarketplaceQuoteLine> Lines,
    int BillableModuleCount,
    decimal TotalMonthlyUsd);
