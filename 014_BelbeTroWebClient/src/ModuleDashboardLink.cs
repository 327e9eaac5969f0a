/*
 * Defines an immutable positional record of seven strings and two integers.
 */
namespace BelbeTro.Web.Client;

/// <summary>
/// Being a record, instances with equal field values compare as equal.
/// </summary>
public sealed record ModuleDashboardLink(
    string Component,
    string ComponentIcon,
    int ComponentSortOrder,
    string Title,
    string Description,
    string Route,
    string Icon,
    string Accent,
    int SortOrder);
