/*
 * Opens the platform mail composer with the fields filled in. EmailLoad reads a stored load and
 * builds a body with one line per delivery in drop order: drop number, delivery IDs, site postcode
 * and status. It returns false with a message when the load is not found.
 */
using Haulier.Database.Models;
using Haulier.Services.Interface;
using Microsoft.Maui.ApplicationModel.Communication;

namespace Haulier.Services;

public class EmailService(Interface.IDatabaseService database) : IEmailService
{
    public async Task SendEmail(string subject, string body, string[]? recipients = null, string[]? files = null)
    {
        await Email.Default.ComposeAsync(new EmailMessage
        {
            Subject = subject,
            Body = body,
            To = recipients?.ToList() ?? [],
            Attachments = files?.Select(file => new EmailAttachment(file)).ToList() ?? []
        });
    }

    public async Task<(bool, string)> EmailLoad(int id)
    {
        var load = database.Get<Load>(id);
        if (load == null)
        {
            return (false, "Load not found");
        }

        var body = string.Join(Environment.NewLine, load.Deliveries.OrderBy(d => d.SortedIndex)
            .Select(d => $"{d.SortedIndex} {d.DeliveryIDsList} {d.SitePostCode}: {d.DeliveryStatus}"));
        await SendEmail($"Load {load.Title}", body);
        return (true, "Email created");
    }
}
