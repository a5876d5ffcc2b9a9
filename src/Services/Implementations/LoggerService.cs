/*
 * Appends timestamped lines tagged with their level to haulier.log in the app data folder. Every
 * instance shares that one file.
 */
using Haulier.Services.Interface;

namespace Haulier.Services;

public class LoggerService : ILoggerService
{
    private static readonly object _lock = new();

    public void Info(string message) => Write(LogLevel.Info, message);

    public void Error(string message) => Write(LogLevel.Error, message);

    public string? GetLogFilePath() => Path.Combine(FileSystem.AppDataDirectory, "haulier.log");

    private void Write(LogLevel level, string message)
    {
        // The static lock serializes writes across all instances, so lines from parallel calls do
        // not interleave.
        lock (_lock)
        {
            File.AppendAllText(GetLogFilePath()!, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}{Environment.NewLine}");
        }
    }
}
