/*
 * Contract for getting a token, logging in and checking stored credentials.
 */
namespace Haulier.Services.Interface
{
	public interface IRefreshTokenService
	{
		Task<String> GetToken ();
		Task<Boolean> Login (string username, string password);
		Task<(bool, string, string)> HasCredentials();
	}
}
