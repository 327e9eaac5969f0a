/*
 * Reads one outbox row's JSON payload, refuses any channel but Email, builds the message with
 * CreateMailMessage, then sends it either into a pickup folder or to an SMTP host, never both.
 * Options are read on each call, so changed settings apply to the next message.
 */
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.Json;
using BelbeTro.Shared.Contracts.Messaging;
using BelbeTro.Shared.Infrastructure.Messaging;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace BelbeTro.Notifications;

/// <summary>
/// Sends the NotificationRequestedEvent rows of the outbox as e-mail through SmtpClient. Only the
/// Email channel has a sender; any other channel throws, so the dispatcher retries and in the end
/// marks the row Failed.
/// </summary>
public sealed class EmailNotificationHandler(IOptions<EmailNotificationOptions> options, IHostEnvironment environment) : IOutboxMessageHandler
{
    public string EventType => nameof(NotificationRequestedEvent);

    public async Task HandleAsync(OutboxMessageRow message, CancellationToken cancellationToken)
    {
        // A payload of JSON null gives null and throws here; malformed JSON throws from
        // Deserialize itself.
        var notification = JsonSerializer.Deserialize<NotificationRequestedEvent>(message.PayloadJson)
            ?? throw new InvalidOperationException($"Outbox event {message.EventId} has no payload.");
        // The match ignores case, so "email" also passes.
        if (!string.Equals(notification.Channel, "Email", StringComparison.OrdinalIgnoreCase))
        {
            throw new NotSupportedException($"No sender exists for notification channel '{notification.Channel}'.");
        }

        var settings = options.Value;
        using var mail = CreateMailMessage(notification, settings.FromAddress);
        using var client = new SmtpClient();
        if (!string.IsNullOrWhiteSpace(settings.PickupDirectory))
        {
            // Path.Combine keeps an absolute PickupDirectory as it is; a relative one sits under
            // the content root.
            var directory = Path.Combine(environment.ContentRootPath, settings.PickupDirectory);
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(directory);
            client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
            client.PickupDirectoryLocation = directory;
        }
        else
        {
            // Port falls back to 25 when unset.
            client.Host = settings.Host ?? throw new InvalidOperationException($"{EmailNotificationOptions.SectionName} sets neither PickupDirectory nor Host.");
            client.Port = settings.Port;
            client.EnableSsl = settings.EnableSsl;
            // Without a UserName no credentials are sent; Password may be null.
            if (!string.IsNullOrWhiteSpace(settings.UserName))
            {
                client.Credentials = new NetworkCredential(settings.UserName, settings.Password);
            }
        }

        await client.SendMailAsync(mail, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Recipient is the To address; CcRecipients, when given, is a comma-separated list. The body
    /// is plain text.
    /// </summary>
    public static MailMessage CreateMailMessage(NotificationRequestedEvent notification, string fromAddress)
    {
        var mail = new MailMessage(fromAddress, notification.Recipient, notification.Subject, notification.Body)
        {
            IsBodyHtml = false,
            SubjectEncoding = Encoding.UTF8,
            BodyEncoding = Encoding.UTF8,
        };
        if (!string.IsNullOrWhiteSpace(notification.CcRecipients))
        {
            // The collection's Add splits the comma-separated list into separate addresses; a
            // malformed address throws here.
            mail.CC.Add(notification.CcRecipients);
        }

        return mail;
    }
}
