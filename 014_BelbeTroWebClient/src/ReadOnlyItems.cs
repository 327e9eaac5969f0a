using System.Collections.ObjectModel;

namespace BelbeTro.Web.Client;

/// <summary>
/// A fixed list handed out as IReadOnlyList, so the static catalogs built from arrays cannot be
/// changed through a cast.
/// </summary>
public sealed class ReadOnlyItems<T>(IList<T> items) : ReadOnlyCollection<T>(items);
