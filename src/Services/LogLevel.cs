/*
 * Log severity levels from Debug to Critical, numbered 0 to 4 in declaration order.
 */
namespace Haulier.Services;

public enum LogLevel
{
    Debug,
    Info,
    Warning,
    Error,
    Critical
}
