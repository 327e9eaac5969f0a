using BelbeTro.Web.Client.Layout;
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

[Layout(typeof(PublicLayout))]
[Route("/not-found")]
public partial class PublicNotFound : ComponentBase
{
}
