/*
 * Declares getting a token, logging in with a username and password, and a credentials check.
 */
using System.Threading.Tasks;

namespace Haulier.Services;

public interface IRefreshTokenService
{
    Task<string> GetToken();
    Task<bool> Login(string username, string password);
    Task<(bool success, string username, string password)> HasCredentials();
}
