/*
 * Routes /purchase and /purchase/{View}; View is null on the bare route.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

[Route("/purchase")]
[Route("/purchase/{View}")]
public partial class PurchaseManagement : ComponentBase
{
    [Parameter] public string? View { get; set; }
}
