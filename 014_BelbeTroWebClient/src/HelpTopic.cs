namespace BelbeTro.Web.Client;

/// <summary>
/// One page of contextual help, as ContextualHelpCatalog builds it and ContextualHelpDrawer shows it.
/// </summary>
public sealed record HelpTopic(
    string Module,
    string Title,
    string Purpose,
    IReadOnlyList<string> Steps,
    IReadOnlyList<HelpField> Fields,
    IReadOnlyList<HelpLink> Related,
    IReadOnlyList<string> Tips);

/// <summary>
/// A field on the page: its control type, direction ("Input", "Output", "Input and output"), how to
/// use it, its rules and what it changes.
/// </summary>
public sealed record HelpField(
    string Name,
    string Control,
    string Direction,
    string Usage,
    string Rules,
    string Effect);

public sealed record HelpLink(
    string Label,
    string Route,
    string Purpose);
