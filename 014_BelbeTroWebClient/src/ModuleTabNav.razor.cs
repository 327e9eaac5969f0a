/*
 * Holds one tab's link, label and icon, with exact matching on by default.
 */
namespace BelbeTro.Web.Client;

public sealed record ModuleTabItem(string Href, string Label, string Icon, bool Exact = true);
