/*
 * Tests the email notification handler. The first test maps a notification event to a plain-text
 * mail message. The others feed outbox rows through the handler, which writes mail to a pickup
 * folder under a temporary content root. A channel the handler cannot send on must be refused
 * before anything is written.
 */
using System.Text.Json;
using BelbeTro.Notifications;
using BelbeTro.Shared.Contracts.Messaging;
using BelbeTro.Shared.Infrastructure.Messaging;
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Options;

namespace BelbeTro.Notifications.Tests;

public sealed class EmailNotificationHandlerTests
{
    /// <summary>
    /// An email-channel event with one recipient, one CC address, subject, body, a source name and
    /// the number 42.
    /// </summary>
    private static readonly NotificationRequestedEvent Credentials = new(
        "Email", "owner@school.example", "office@school.example", "Your BelbeTros365 trial login credentials",
        "Hello Sam,\nYour trial is ready.", "Trial.Signup", 42);

    // The row as SqlOutboxWriter stores it: EventType is the event's class name, payload its JSON.
    private static OutboxMessageRow Row(NotificationRequestedEvent notification) => new()
    {
        OutboxMessageId = 1,
        EventId = Guid.NewGuid(),
        EventType = notification.GetType().Name,
        PayloadJson = JsonSerializer.Serialize(notification, notification.GetType()),
    };

    /// <summary>
    /// Each call gets its own new temporary root. The relative "pickup" directory resolves under
    /// it, so tests never see each other's files.
    /// </summary>
    private static (EmailNotificationHandler Handler, string Pickup) HandlerWithPickupFolder()
    {
        var root = Directory.CreateTempSubdirectory("belbetro-mail-").FullName;
        var options = new EmailNotificationOptions { FromAddress = "no-reply@school-portal.example", PickupDirectory = "pickup" };
        return (new EmailNotificationHandler(Options.Create(options), new HostingEnvironment { ContentRootPath = root }), Path.Combine(root, "pickup"));
    }

    [Fact]
    public void CreateMailMessage_MapsTheEventToAPlainTextMail()
    {
        // Static mapping, tested without any handler or folder.
        using var mail = EmailNotificationHandler.CreateMailMessage(Credentials, "no-reply@school-portal.example");

        Assert.Equal("no-reply@school-portal.example", mail.From!.Address);
        Assert.Equal("owner@school.example", Assert.Single(mail.To).Address);
        Assert.Equal("office@school.example", Assert.Single(mail.CC).Address);
        Assert.Equal(Credentials.Subject, mail.Subject);
        Assert.Equal(Credentials.Body, mail.Body);
        // Bodies are sent as plain text, so any markup in them is not rendered as HTML.
        Assert.False(mail.IsBodyHtml);
    }

    [Fact]
    public async Task HandleAsync_TakesTheOutboxRowAndDropsTheMailInThePickupFolder()
    {
        var (handler, pickup) = HandlerWithPickupFolder();
        // No CC, to show a null CC list is handled.
        var row = Row(Credentials with { CcRecipients = null });

        // The handler registers under the event's class name, which is the same value the outbox
        // row carries.
        Assert.Equal(row.EventType, handler.EventType);
        await handler.HandleAsync(row, CancellationToken.None);

        // Exactly one .eml file must be written for one row.
        var eml = await File.ReadAllTextAsync(Assert.Single(Directory.GetFiles(pickup, "*.eml")));
        Assert.Contains("To: owner@school.example", eml);
        Assert.Contains("From: no-reply@school-portal.example", eml);
    }

    [Fact]
    public async Task HandleAsync_RefusesAChannelWithNoSender()
    {
        var (handler, pickup) = HandlerWithPickupFolder();

        await Assert.ThrowsAsync<NotSupportedException>(() => handler.HandleAsync(Row(Credentials with { Channel = "Sms" }), CancellationToken.None));
        // The pickup folder is never created, so the channel is checked before any file work.
        Assert.False(Directory.Exists(pickup));
    }
}
