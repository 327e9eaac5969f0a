namespace BelbeTro.Notifications;

/// <summary>
/// Settings of the e-mail sender (section Notifications:Email). When PickupDirectory is set, each
/// message is written there as an .eml file (a relative path is taken from the content root);
/// otherwise it goes to the SMTP server at Host and Port.
/// </summary>
public sealed class EmailNotificationOptions
{
    public const string SectionName = "Notifications:Email";

    public string FromAddress { get; set; } = string.Empty;
    public string? PickupDirectory { get; set; }
    public string? Host { get; set; }
    public int Port { get; set; } = 25;
    public bool EnableSsl { get; set; }
    public string? UserName { get; set; }
    public string? Password { get; set; }
}
