/*
 * Routes /shop and /shop/{View}; View is null on the bare route.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

[Route("/shop")]
[Route("/shop/{View}")]
public partial class ShopManagement : ComponentBase
{
    [Parameter] public string? View { get; set; }
}
