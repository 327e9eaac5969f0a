/*
 * Reloads the broadcast list, keeps the current or query-string selection when it still exists,
 * and re-renders.
 */
namespace BelbeTro.Web.Client.Pages;

public partial class CommunicationWorkspace
{
    private async Task LoadAsync()
    {
        broadcasts = await ApiClient.GetBroadcastsAsync();
        long? selectedId = selectedBroadcast?.BroadcastId ?? QueryLong("id");
        selectedBroadcast = selectedId.HasValue ? broadcasts.FirstOrDefault(item => item.BroadcastId == selectedId.Value) : null;
        // When no id was known or that id is gone from the fresh list, the first incomplete
        // broadcast is selected.
        selectedBroadcast ??= IncompleteBroadcasts.FirstOrDefault();
        StateHasChanged();
    }
}
