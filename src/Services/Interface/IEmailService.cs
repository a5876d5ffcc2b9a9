/*
 * Contract for emailing a load by id and sending messages with optional recipient and file lists.
 */
namespace Haulier.Services.Interface
{
	public interface IEmailService
	{
		Task<(bool, string)> EmailLoad(int id);
		Task SendEmail(string subject, string body, string[]? recipients = null, string[]? files = null);
	}
}
