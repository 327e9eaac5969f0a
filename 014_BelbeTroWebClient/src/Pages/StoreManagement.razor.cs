/*
 * Routes /store and /store/{View}; View is null on the bare route.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

[Route("/store")]
[Route("/store/{View}")]
public partial class StoreManagement : ComponentBase
{
    [Parameter] public string? View { get; set; }
}
