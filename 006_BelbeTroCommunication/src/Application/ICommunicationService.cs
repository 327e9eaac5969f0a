namespace BelbeTro.Communication.Application;

/// <summary>
/// The communication module's whole service surface: engagement, noticeboard, broadcast, group and
/// homework members from IEngagementClient plus the leave members from ILeaveClient.
/// </summary>
public interface ICommunicationService : IEngagementClient, ILeaveClient
{
}
