/*
 * Starts the WebAssembly client: it mounts App and the head outlet, registers client services with
 * the configured API base or the site's own address, then runs.
 */
using BelbeTro.Web.Client;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

var apiBaseUrl = builder.Configuration["ApiBaseUrl"] ?? builder.HostEnvironment.BaseAddress;
builder.Services.AddBelbeTroClient(new RuntimeConfiguration(apiBaseUrl));

await builder.Build().RunAsync();
