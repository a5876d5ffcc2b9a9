/*
 * Show takes a status text and returns an IDisposable handle.
 */
namespace Haulier.Services.Interface
{
	public interface ILoadingService
	{
		Task<IDisposable> Show(string status = "");
	}
}
