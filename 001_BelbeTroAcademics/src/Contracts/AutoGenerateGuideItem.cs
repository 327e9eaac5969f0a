/*
 * Immutable guide entry holding four strings: title, detail, route and link text.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record AutoGenerateGuideItem(
    string Title,
    string Detail,
    string Route,
    string LinkText);
