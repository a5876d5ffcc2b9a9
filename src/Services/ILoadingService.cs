/*
 * Declares one awaitable Show call that yields an IDisposable handle for the caller.
 */
namespace Haulier.Services;

public interface ILoadingService
{
    Task<IDisposable> Show();
}
