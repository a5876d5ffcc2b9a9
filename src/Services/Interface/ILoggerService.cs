/*
 * Logging contract: info and error messages, plus the log file's location.
 */
namespace Haulier.Services.Interface
{
	public interface ILoggerService
	{
		void Info(string message);
		void Error(string message);
		string? GetLogFilePath();
	}
}
