/*
 * Obtains and caches OAuth access tokens through a password grant, using credentials kept in
 * SecureStorage. Login checks a username and password against the token endpoint and stores them
 * on success. HasCredentials reports whether credentials are stored. GetToken returns the cached
 * access token until it expires, then requests a new one with the stored credentials. The token is
 * held only in memory, so each new instance starts without one.
 */
using Haulier.Services.Interface;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Haulier.Services;

public class RefreshTokenService : Interface.IRefreshTokenService
{
    //Token
    MSToken? Token;

    //Services
    private readonly Interface.ISettingsService settings;
    private readonly ILoggerService logger;

    public RefreshTokenService(Interface.ISettingsService settings, ILoggerService logger)
    {
        this.settings = settings;
        this.logger = logger;
    }

    async Task<MSToken?> DownloadRefreshToken()
    {
        // Returns null without an internet connection instead of attempting the request.
        if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
            return null;

        logger.Info("Token: Generating new");

        using HttpClient client = new()
        {
            BaseAddress = new Uri(settings.WorkingURL),
            Timeout = TimeSpan.FromSeconds(90),
        };

        // These are the credentials saved by Login. Values missing from SecureStorage come back
        // null and are serialized as JSON nulls.
        string? username = await SecureStorage.GetAsync("username");
        string? password = await SecureStorage.GetAsync("password");

        HttpContent content = new StringContent(JsonSerializer.Serialize(new
            {
                grant_type = "password",
                username,
                password,
                scope = "views_retrieve node_retrieve node_update node_create file_create file_retrieve"

            }));
        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

        byte[] toBytes = Encoding.UTF8.GetBytes("CLIENT_ID:CLIENT_SECRET");
        // The client is identified by HTTP Basic authentication over the base64 of the fixed
        // client string, while the user is identified in the request body.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(toBytes));

        HttpResponseMessage result = await client.PostAsync("oauth2/token", content);

        // Only a 200 response counts as success. Any other status returns null and leaves the
        // previously cached token in place.
        if (result.StatusCode != System.Net.HttpStatusCode.OK)
            return null;

        string str = await result.Content.ReadAsStringAsync();

        // Deserialization throws if access_token, expires_in or refresh_token is missing, because
        // those members are required.
        Token = JsonSerializer.Deserialize<MSToken>(str);

        Token?.SetExpires();

        return Token;
    }

    public async Task<string> GetToken()
    {
        MSToken? token = Token;

        if (token != null && !token.Expired)
            return token.AccessToken;

        // When the download fails, this returns an empty string rather than null.
        MSToken? newToken = await DownloadRefreshToken();

        return newToken?.AccessToken ?? string.Empty;
    }

    public async Task<bool> Login(string username, string password)
    {
        using HttpClient client = new()
        {
            BaseAddress = new Uri(settings.WorkingURL),
            Timeout = TimeSpan.FromSeconds(90),
        };

        HttpContent content = new StringContent(JsonSerializer.Serialize(new
        {
            grant_type = "password",
            username,
            password,
            scope = "views_retrieve node_retrieve node_update node_create file_create file_retrieve"

        }));
        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

        byte[] toBytes = Encoding.UTF8.GetBytes("CLIENT_ID:CLIENT_SECRET");
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(toBytes));

        HttpResponseMessage result = await client.PostAsync("oauth2/token", content);
        logger.Info($"Https result: {result} \n Status Code: {result.StatusCode}");
        // Unlike the token download, any 2xx status counts as success here. The token in this
        // response is not cached, so the first GetToken call afterwards still downloads one.
        if (result.IsSuccessStatusCode)
        {
            await SecureStorage.SetAsync("username", username);
            await SecureStorage.SetAsync("password", password);

            // The login username is also stored as the haulage company setting.
            settings.HaulageCompany = username;
            return true;
        }

        return false;
    }

    public async Task<(bool, string, string)> HasCredentials()
    {
        string username = await SecureStorage.GetAsync("username");
        string password = await SecureStorage.GetAsync("password");

        // The first value is true only when both credentials are non-empty. The raw values are
        // returned alongside it and may be null when nothing is stored.
        return (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password), username, password);
    }

    private sealed class MSToken
    {
        [JsonPropertyName("access_token")]
        public required string AccessToken { get; set; }

        [JsonPropertyName("expires_in")]
        public required int ExpiresIn { get; set; }

        [JsonPropertyName("token_type")]
        public string? TokenType { get; set; }

        [JsonPropertyName("scope")]
        public string? Scope { get; set; }

        [JsonPropertyName("refresh_token")]
        public required string RefreshToken { get; set; }

        [JsonIgnore]
        private DateTime Expires;

        /// <summary>
        /// Expiry is computed locally from the time the token is received. For example, an
        /// expires_in of 3600 makes the token expire one hour from now, after which GetToken
        /// fetches a new one.
        /// </summary>
        public void SetExpires() => Expires = DateTime.Now.AddSeconds(ExpiresIn);
        public bool Expired => DateTime.Now > Expires;
    }


}
