/*
 * Holds client-side progress for the implementer tour: whether the tour is running, and a
 * case-insensitive set of finished track keys stored trimmed, with blank keys ignored. Begin,
 * MarkTrackComplete and SyncCompletedTracks all switch the tour on, and only Clear switches it
 * off.
 */
namespace BelbeTro.Web.Client;

public sealed class TrialImplementerTourState
{
    private readonly HashSet<string> completedTrackKeys = new(StringComparer.OrdinalIgnoreCase);

    public bool IsActive { get; private set; }

    public string PickerRoute => "/trial-implementer";

    public IReadOnlyCollection<string> CompletedTrackKeys => completedTrackKeys;

    /// <summary>
    /// True when every role in TrialDemoAccounts.ImplementerRoles has its TrackKey in the set, and
    /// also true when there are no roles.
    /// </summary>
    public bool AllTracksComplete => TrialDemoAccounts.ImplementerRoles.All(role => completedTrackKeys.Contains(role.TrackKey));

    public void Begin()
    {
        IsActive = true;
    }

    public void MarkTrackComplete(string trackKey)
    {
        if (!string.IsNullOrWhiteSpace(trackKey))
            completedTrackKeys.Add(trackKey.Trim());

        IsActive = true;
    }

    /// <summary>
    /// Replaces the whole set instead of adding to it, so keys absent from the input are dropped.
    /// </summary>
    public void SyncCompletedTracks(IEnumerable<string> trackKeys)
    {
        completedTrackKeys.Clear();
        foreach (var trackKey in trackKeys)
        {
            if (!string.IsNullOrWhiteSpace(trackKey))
                completedTrackKeys.Add(trackKey.Trim());
        }

        IsActive = true;
    }

    public bool IsTrackComplete(string trackKey) =>
        !string.IsNullOrWhiteSpace(trackKey) && completedTrackKeys.Contains(trackKey);

    public void Clear()
    {
        IsActive = false;
        completedTrackKeys.Clear();
    }
}
