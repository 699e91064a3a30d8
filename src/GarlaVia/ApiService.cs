/*
 * Acts as the app's client for a remote home-automation backend: signing users in and out,
 * checking app versions, syncing plants, sharing and handing them over, registering gateways,
 * managing plant users and fetching firmware. Every call goes through one static HttpClient and
 * returns an ApiResult, and exceptions thrown while sending or reading are reported as
 * NetworkError. User state is kept only in the Configuration reached through a getter delegate. A
 * successful sign-in or registration writes the mobile token there, and the token-based calls
 * append it to their query strings, so they expect a sign-in (or a stored token) first. Plant data
 * is read from the local database and serialized into requests, and server replies are applied
 * back to the database through the PlantUpdaterV2, PlantSharedUpdater and PlantUsersUpdater
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GarlaVia.Model;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Security;

namespace GarlaVia
{
    /// <summary>
    /// Keeps no user data in its own fields; everything user-specific is read from and written to
    /// the Configuration supplied by the getter, and the HTTP client is static and shared by all
    /// instances.
    /// </summary>
    public class ApiService : IApiService
    {
        /// <summary>
        /// Read once, when the type is first used: a set environment variable replaces the default,
        /// and later changes to it are ignored. Because each call builds its address as new
        /// Uri(base, "/_api/..."), the leading slash replaces any path in the base, so only the
        /// scheme, host and port of these values take effect.
        /// </summary>
        public static readonly Uri AppsBase = new Uri(Environment.GetEnvironmentVariable("YESLY_APPS_BASE") ?? "https://apps.iot.zentavik.com/");
        public static readonly Uri AuthBase = new Uri(Environment.GetEnvironmentVariable("YESLY_AUTH_BASE") ?? "https://accounts.iot.zentavik.com/");
        /// <summary>
        /// A bare host name rather than a Uri, exposed for other code; no method in this class
        /// reads it.
        /// </summary>
        public static readonly string MqttBase = Environment.GetEnvironmentVariable("YESLY_MQTT_BASE") ?? "mqtt.iot.zentavik.com";

        /// <summary>
        /// One client instance serves every request this class makes, whichever ApiService instance
        /// makes it.
        /// </summary>
        private static HttpClient _client = new HttpClient();

        /// <summary>
        /// Dependencies are kept as delegates, so each property below invokes its delegate on every
        /// access and sees whatever instance the delegate returns at that moment.
        /// </summary>
        private readonly Func<IPlatformService> getPlatformService;
        private readonly Func<CommonDatabase> getDatabase;
        private readonly Func<Configuration> getConfiguration;
        private readonly Func<Configuration, Task> updateConfiguration;

        /// <summary>
        /// Rejects any null delegate at construction with ArgumentNullException; none of them is
        /// invoked here, so the platform, database and configuration need not exist yet.
        /// </summary>
        public ApiService(Func<IPlatformService> platformServiceGetter, Func<CommonDatabase> databaseGetter, Func<Configuration> configurationGetter, Func<Configuration, Task> configurationUpdater)
        {
            this.getPlatformService = platformServiceGetter ?? throw new ArgumentNullException(nameof(platformServiceGetter));
            this.getDatabase = databaseGetter ?? throw new ArgumentNullException(nameof(databaseGetter));
            this.getConfiguration = configurationGetter ?? throw new ArgumentNullException(nameof(configurationGetter));
            this.updateConfiguration = configurationUpdater ?? throw new ArgumentNullException(nameof(configurationUpdater));
        }

        public string GoogleOAuthClientId => "YOUR_GOOGLE_OAUTH_CLIENT_ID";

        /// <summary>
        /// Returns a new two-element array on each access, so a caller that changes it does not
        /// affect later reads.
        /// </summary>
        public string[] FacebookOAuthScopes => new string[] { "public_profile", "email" };

        /// <summary>
        /// Twelve two-letter codes, matched exactly and case-sensitively by SetFallbackLanguage; a
        /// new array is built on every access.
        /// </summary>
        public string[] ConfiguredLanguages => new string[] {
            "en", "cz", "it", "fr", "de", "es", "pt", "ro", "pl", "hu", "nl", "ru"
        };

        public IPlatformService PlatformService => getPlatformService();

        public Configuration Configuration => getConfiguration();

        public CommonDatabase Database => getDatabase();

        /// <summary>
        /// Stays null until SetFallbackLanguage is called; the request builders use it only when
        /// Configuration.UserLanguage is null.
        /// </summary>
        public string FallbackLanguage { get; private set; }

        /// <summary>
        /// Reduces a locale to its first two characters in lower case and keeps it only if it is
        /// configured. For example "DE-at" gives "de", which is listed; "ja-JP" gives "ja", which
        /// is not, so "en" is used; null, "" or "e" go straight to "en".
        /// </summary>
        public void SetFallbackLanguage(string language)
        {
            if (language == null || language.Length < 2)
                language = "en";
            else
                language = language.Substring(0, 2).ToLowerInvariant();

            // SingleOrDefault would throw on duplicate matches, but the list holds no duplicates,
            // so the result is either the matching code or null, and null is replaced by "en".
            this.FallbackLanguage = ConfiguredLanguages.SingleOrDefault(x => x == language) ?? "en";
        }

        /// <summary>
        /// Eight language codes get their own page; any other value, including "en", "cz", "nl",
        /// "ru" and a null UserLanguage, gets the default worldwide page.
        /// </summary>
        public string GetNewsUrl()
        {
            switch (this.Configuration.UserLanguage)
            {
                case "it":
                    return "https://www.zentavik.com/it/italy/reports";
                case "de":
                    return "https://www.zentavik.com/de/germany/reports";
                case "es":
                    return "https://www.zentavik.com/es/worldwide/reports";
                case "fr":
                    return "https://www.zentavik.com/fr/france/reports";
                case "pt":
                    return "https://www.zentavik.com/pt-br/portugal/reports";
                case "ro":
                    return "https://www.zentavik.com/ro/romania/reports";
                case "pl":
                    return "https://www.zentavik.com/pl/poland/reports";
                case "hu":
                    return "https://www.zentavik.com/hu/hungary/reports";
                default:
                    return "https://www.zentavik.com/en/worldwide/reports";
            }
        }

        public string GetProductsUrl()
        {
            // Inserts UserLanguage unchecked, so any code is used as it stands, and a null
            // language becomes an empty segment, giving a double slash in the path.
            return $"https://www.zentavik.com/{this.Configuration.UserLanguage}/mobile/families";
        }

        /// <summary>
        /// Same mapping as GetNewsUrl: eight codes have their own page and every other value, null
        /// included, takes the default.
        /// </summary>
        public string GetPrivacyPolicyUrl()
        {
            switch (this.Configuration.UserLanguage)
            {
                case "it":
                    return "https://www.zentavik.com/it/worldwide/privacy_policy";
                case "de":
                    return "https://www.zentavik.com/de/worldwide/datenschutz-bestimmungen";
                case "es":
                    return "https://www.zentavik.com/es/worldwide/política-de-privacidad";
                case "fr":
                    return "https://www.zentavik.com/fr/worldwide/politique-de-confidentialité";
                case "pt":
                    return "https://www.zentavik.com/pt-br/worldwide/política-de-privacidade";
                case "ro":
                    return "https://www.zentavik.com/ro/romania/politica-de-confidentialitate";
                case "pl":
                    return "https://www.zentavik.com/pl/poland/polityka-prywatności";
                case "hu":
                    return "https://www.zentavik.com/hu/hungary/adatvédelmi-irányelvek";
                default:
                    return "https://www.zentavik.com/en/worldwide/privacy_policy";
            }
        }

        #region Helpers

        /// <summary>
        /// Every request in this class goes through this method, so they all share the one static
        /// client and its settings.
        /// </summary>
        private static HttpClient GetHttpClient()
        {
            return _client;
        }

        /// <summary>
        /// Return a new API request with populated with some metadata.
        /// </summary>
        public T CreateRequest<T>(IPlatformService platform) where T : IApiRequest, new()
        {
            // The new() constraint lets the request be built here; only the client application
            // name and build are filled in, and each caller sets the endpoint-specific fields
            // afterwards.
            var request = new T();
            request.ClientApplication = platform.ApplicationName;
            request.ClientBuild = platform.ApplicationBuild;
            return request;
        }

        /// <summary>
        /// Generate a random salt.
        /// </summary>
        public byte[] GenerateSalt()
        {
            // Sixteen random bytes from BouncyCastle's SecureRandom; after EncodeData
            // base64-encodes them they become a 24-character string.
            byte[] buffer = new byte[16];
            new Org.BouncyCastle.Security.SecureRandom().NextBytes(buffer);
            return buffer;
        }

        /// <summary>
        /// The result of the encoding process.
        /// </summary>
        public struct EncodeResult
        {
            /// <summary>
            /// Both fields are base64 text: Salt is the salt passed to EncodeData and Data is the
            /// ciphertext.
            /// </summary>
            public string Salt;
            public string Data;
        }

        /// <summary>
        /// Encode data using a given secret and salt.
        /// </summary>
        public EncodeResult EncodeData(string data, string secret, byte[] salt)
        {
            // All three inputs are required, and each null is rejected before any crypto work
            // begins.
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (secret == null)
                throw new ArgumentNullException(nameof(secret));
            if (salt == null)
                throw new ArgumentNullException(nameof(salt));

            // Text is turned into UTF-8 bytes, so the ciphertext length depends on the byte count,
            // not the character count.
            var bytes = Encoding.UTF8.GetBytes(data);

            // PBKDF1 -> SHA1 -> AES-128
            var parameters = this.GenerateParameters(secret, salt);
            // AES in CBC mode wrapped in a padded buffer; this BouncyCastle class pads with PKCS7
            // by default, so any input length is accepted.
            var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new AesEngine()));
            // The first argument, true, selects encryption; the parameters carry the key derived
            // from the secret and salt.
            cipher.Init(true, parameters);
            // GetOutputSize gives an upper bound for the output, so the buffer can be longer than
            // the ciphertext actually written.
            var cipherText = new byte[cipher.GetOutputSize(bytes.Length)];
            var len = cipher.ProcessBytes(bytes, cipherText, 0);
            // len counts the bytes ProcessBytes wrote and outlen the bytes DoFinal adds after
            // padding, so len + outlen is the exact ciphertext length. With PKCS7 a 20-byte input
            // gives 32 bytes, and a 16-byte input also gives 32, because a full padding block is
            // added.
            var outlen = cipher.DoFinal(cipherText, len);

            // Only the first len + outlen bytes are encoded, so any unused tail of the buffer is
            // never sent.
            return new EncodeResult {
                Salt = Convert.ToBase64String(salt),
                Data = Convert.ToBase64String(cipherText, 0, len + outlen),
            };
        }

        /// <summary>
        /// Generate cipher parameters.
        /// </summary>
        private Org.BouncyCastle.Crypto.ICipherParameters GenerateParameters(string secret, byte[] salt)
        {
            // PBKDF1 -> SHA1 -> AES-128
            var password = PbeParametersGenerator.Pkcs5PasswordToBytes(secret.ToCharArray());
            // Derives the key with PKCS#5 scheme 1 over SHA-1, using 20 iterations. Asking for 128
            // bits takes 16 of SHA-1's 20 output bytes, and the result serves as the AES-128 key
            // in EncodeData.
            var generator = new Pkcs5S1ParametersGenerator(new Sha1Digest());
            generator.Init(password, salt, 20);
            return generator.GenerateDerivedParameters(128);
        }

        #endregion

        #region Plant Data

        /// <summary>
        /// Encode plant data.
        /// </summary>
        private async Task<string> EncodePlantData(string plantHandle)
        {
            // Queries keys, devices, device buttons, virtual buttons and scenarios one after
            // another for the plant, then writes them as compact JSON. UpdatePlant, SharePlant and
            // HandoverPlant all send this string.
            var data = new ApiPlantData
            {
                Keys = (await this.Database.ListKeysByPlant(plantHandle)).ToArray(),
                Devices = (await this.Database.ListDevicesByPlant(plantHandle)).ToArray(),
                DeviceButtons = (await this.Database.ListDeviceButtonsByPlant(plantHandle)).ToArray(),
                VirtualButtons = (await this.Database.ListVirtualButtonsByPlant(plantHandle)).ToArray(),
                Scenarios = (await this.Database.ListScenariosByPlant(plantHandle)).ToArray(),
            };

            return JsonConvert.SerializeObject(data, Formatting.None);
        }

        /// <summary>
        /// Decode plant data.
        /// </summary>
        private Task<ApiPlantData> DecodePlantData(string data)
        {
            // Newtonsoft runs synchronously here, and the result is wrapped in a finished task so
            // the method matches the async signature of its encode counterpart.
            var model = JsonConvert.DeserializeObject<ApiPlantData>(data);
            return Task.FromResult(model);
        }

        /// <summary>
        /// Encode plant's home settings.
        /// </summary>
        private async Task<string> EncodeHomeSettings(string plantHandle)
        {
            // Collects the plant settings and the room, room-remote and remote lists for export;
            // UpdatePlant sends the result only when the application-name check passes.
            var settings = await this.Database.LoadPlantSettings(plantHandle);
            var rooms = await this.Database.ListRoomsForExport(plantHandle, null);
            var roomRemotes = await this.Database.ListRoomRemotesForExport(plantHandle, null);
            var remotes = await this.Database.ListRemotesForExport(plantHandle, null);

            var model = new ApiPlantSettings
            {
                Settings = settings,
                Rooms = rooms.ToArray(),
                Remotes = remotes.ToArray(),
                RoomRemotes = roomRemotes.ToArray(),
            };

            return JsonConvert.SerializeObject(model, Formatting.None);
        }

        /// <summary>
        /// Decode plant's home settings.
        /// </summary>
        private Task<ApiPlantSettings> DecodeHomeSettings(string data)
        {
            // Deserializes synchronously and returns an already-completed task, the same as
            // DecodePlantData.
            var model = JsonConvert.DeserializeObject<ApiPlantSettings>(data);
            return Task.FromResult(model);
        }

        #endregion

        #region Authentication

        /// <summary>
        /// The null-conditional makes this null when the configuration getter returns null, not
        /// just when no token is stored.
        /// </summary>
        public string AccessToken => this.Configuration?.MobileToken;

        /// <summary>
        /// Only checks that a token is stored; it does not ask the server whether the token is
        /// still valid.
        /// </summary>
        public bool IsLoggedIn => this.AccessToken != null;

        /// <summary>
        /// Builds a new profile from the stored configuration on each read, or returns null when no
        /// token is stored. The Id taken here is what the sharing methods pass to
        /// PlantSharedUpdater.
        /// </summary>
        public UserProfile LoggedUserProfile
        {
            get {
                if (!this.IsLoggedIn)
                    return null;

                return new UserProfile {
                    Id = this.Configuration.UserId,
                    GivenName = this.Configuration.UserGivenName,
                    LastName = this.Configuration.UserLastName,
                    Email = this.Configuration.UserEmail,
                    SharingCode = this.Configuration.UserSharingCode,
                };
            }
        }

        /// <summary>
        /// TryGoogleSignin, TryPasswordSignin, TryAppleSignin and Register all follow the same
        /// pattern: build an anonymous body with the language, market ids and push tokens, post it
        /// to the auth base, parse the reply only on a success status, and persist the profile only
        /// when the reply is OK.
        /// </summary>
        public async Task<ApiResult<UserProfile>> TryFacebookSignin(string identityToken)
        {
            if (identityToken == null)
                throw new ArgumentNullException(nameof(identityToken));

            ApiResponse<UserProfile> res = null;
            // The language falls back to FallbackLanguage when the user has none; if
            // SetFallbackLanguage was never called, both can be null.
            var req = new {
                identityToken = identityToken,
                language = this.Configuration.UserLanguage ?? this.FallbackLanguage,
                marketIds = this.Configuration.UserMarketIds,
                gcmToken = this.Configuration.GcmToken,
                apnToken = this.Configuration.ApnToken,
                clientApplication = "com.zentavik.YESLY",
            };

            try
            {
                var postJson = await GetHttpClient().PostJsonAsync(new Uri(AuthBase, "/_api/v1/auth/facebook"), req);
                // On a non-success status res stays null, and that null is what is later passed to
                // ApiResult.FromResponse.
                if (postJson.IsSuccessStatusCode)
                    res = await postJson.ReceiveJsonAsync<ApiResponse<UserProfile>>();

            }
            catch (Exception e)
            {
                // Any exception from sending the request or reading the reply is reported as
                // NetworkError, and the configuration is left as it was.
                return ApiResult.Failure<UserProfile>(ApiErrors.NetworkError, e);
            }

            // Only an OK reply changes stored state; UpdateConfiguration reads res.Data, so an OK
            // reply is expected to carry the user profile and its mobile token.
            if (res != null && res.IsOk)
                await this.UpdateConfiguration(res.Data);

            return ApiResult.FromResponse(res);
        }

        /// <summary>
        /// Works the same way as TryFacebookSignin; only the endpoint differs.
        /// </summary>
        public async Task<ApiResult<UserProfile>> TryGoogleSignin(string identityToken)
        {
            if (identityToken == null)
                throw new ArgumentNullException(nameof(identityToken));

            ApiResponse<UserProfile> res = null;
            var req = new {
                identityToken = identityToken,
                language = this.Configuration.UserLanguage ?? this.FallbackLanguage,
                marketIds = this.Configuration.UserMarketIds,
                gcmToken = this.Configuration.GcmToken,
                apnToken = this.Configuration.ApnToken,
                clientApplication = "com.zentavik.YESLY",
            };

            try
            {
                var postJson = await GetHttpClient().PostJsonAsync(new Uri(AuthBase, "/_api/v1/auth/google"), req);
                if (postJson.IsSuccessStatusCode)
                    res = await postJson.ReceiveJsonAsync<ApiResponse<UserProfile>>();

            }
            catch (Exception e)
            {
                return ApiResult.Failure<UserProfile>(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
                await this.UpdateConfiguration(res.Data);

            return ApiResult.FromResponse(res);
        }

        /// <summary>
        /// Username and password are required; impersonateUsername is not checked and is sent as
        /// given, null included.
        /// </summary>
        public async Task<ApiResult<UserProfile>> TryPasswordSignin(string username, string password, string impersonateUsername)
        {
            if (username == null)
                throw new ArgumentNullException(nameof(username));
            if (password == null)
                throw new ArgumentNullException(nameof(password));

            ApiResponse<UserProfile> res = null;
            var req = new {
                username = username, 
                password = password, 
                impersonateUsername = impersonateUsername,
                language = this.Configuration.UserLanguage ?? this.FallbackLanguage,
                marketIds = this.Configuration.UserMarketIds,
                gcmToken = this.Configuration.GcmToken,
                apnToken = this.Configuration.ApnToken,
                clientApplication = "com.zentavik.YESLY"
            };

            try
            {
                var postJson = await GetHttpClient().PostJsonAsync(new Uri(AuthBase, "/_api/v1/auth/mobile/signin"), req);
                if (postJson.IsSuccessStatusCode)
                    res = await postJson.ReceiveJsonAsync<ApiResponse<UserProfile>>();

            }
            catch (Exception e)
            {
                return ApiResult.Failure<UserProfile>(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
                await this.UpdateConfiguration(res.Data);

            return ApiResult.FromResponse(res);
        }

        /// <summary>
        /// Only the identity token is required; the given and last names may be null and are sent
        /// as they are.
        /// </summary>
        public async Task<ApiResult<UserProfile>> TryAppleSignin(string givenName, string lastName, string identityToken)
        {
            if (identityToken == null)
                throw new ArgumentNullException(nameof(identityToken));
            
            ApiResponse<UserProfile> res = null;
            var req = new {
                givenName = givenName,
                lastName = lastName,
                identityToken = identityToken,
                language = this.Configuration.UserLanguage ?? this.FallbackLanguage,
                marketIds = this.Configuration.UserMarketIds,
                gcmToken = this.Configuration.GcmToken,
                apnToken = this.Configuration.ApnToken,
                clientApplication = "com.zentavik.YESLY",
            };

            try
            {
                var postJson = await GetHttpClient().PostJsonAsync(new Uri(AuthBase, "/_api/v1/auth/apple"), req);
                if (postJson.IsSuccessStatusCode)
                    res = await postJson.ReceiveJsonAsync<ApiResponse<UserProfile>>();

            }
            catch (Exception e)
            {
                return ApiResult.Failure<UserProfile>(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
                await this.UpdateConfiguration(res.Data);

            return ApiResult.FromResponse(res);
        }

        /// <summary>
        /// The profile's email is sent both as the username and as the email, so the account's
        /// login name is the email address.
        /// </summary>
        public async Task<ApiResult<UserProfile>> Register(UserProfile profile, string password)
        {
            if (profile == null)
                throw new ArgumentNullException(nameof(profile));
            if (password == null)
                throw new ArgumentNullException(nameof(password));

            ApiResponse<UserProfile> res = null;
            var req = new {
                language = this.Configuration.UserLanguage ?? this.FallbackLanguage,
                username = profile.Email,
                password = password,
                email = profile.Email,
                givenName = profile.GivenName,
                lastName = profile.LastName,
                marketIds = this.Configuration.UserMarketIds,
                gcmToken = this.Configuration.GcmToken,
                apnToken = this.Configuration.ApnToken,
                clientApplication = "com.zentavik.YESLY",
            };

            try
            {
                // Registration answers with the same profile shape as sign-in, so on success the
                // new account is signed in straight away through UpdateConfiguration.
                var postJson = await GetHttpClient().PostJsonAsync(new Uri(AuthBase, "/_api/v1/auth/mobile/register"), req);
                if (postJson.IsSuccessStatusCode)
                    res = await postJson.ReceiveJsonAsync<ApiResponse<UserProfile>>();

            }
            catch (Exception e)
            {
                return ApiResult.Failure<UserProfile>(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
                await this.UpdateConfiguration(res.Data);

            return ApiResult.FromResponse(res);
        }

        /// <summary>
        /// Asks the apps backend to register this client and hand back user certificates. It relies
        /// on a token already stored by a sign-in, because the token is sent in the query string.
        /// </summary>
        public async Task<ApiResult> GenerateUserPfx()
        {
            // The token is concatenated as it is; when no one is signed in, the query ends with an
            // empty token value.
            var uri = new Uri(AppsBase, "/_api/v1.2/clients/register?token=" + this.AccessToken);
            var request = this.CreateRequest<ClientRegisterRequest>(this.PlatformService);
            request.ClientId = this.Configuration.ClientId;
            request.ClientModel = this.Configuration.ClientModel;
            ApiResponse<ClientRegisterResponse> res = null;

            try
            {
                var jsonRequest = await GetHttpClient().PostJsonAsync(uri, request);
                if (jsonRequest.IsSuccessStatusCode)
                    res = await jsonRequest.ReceiveJsonAsync<ApiResponse<ClientRegisterResponse>>();
                else
                    res = ApiResponse.Error<ClientRegisterResponse>(jsonRequest, null);
            }
            catch (Exception e)
            {
                // An exception returns before the stored certificates are touched, so any earlier
                // ones remain.
                return ApiResult.Failure(ApiErrors.NetworkError, e);
            }

            // Stop if some errors occurred.
            if (res != null && res.IsOk)
            {
                // Stores the client certificate bundle and the CA certificate from the reply and
                // saves the configuration.
                await this.UpdateConfigurationCertificates(res.Data);
                return ApiResult.Success();
            }

            // Every non-OK outcome, including a server error response, is reported as NetworkError
            // and leaves the stored certificates unchanged.
            return ApiResult.Failure(ApiErrors.NetworkError, null);
        }

        /// <summary>
        /// Makes no network call: it only clears local state and always reports success.
        /// </summary>
        public async Task<ApiResult<object>> Logout()
        {
            // We cannot rely only on token, because user might change and no internet connection is available.
            await this.UpdateConfigurationMobileToken(null);
            // This is a second, separate save; after both saves IsLoggedIn is false and the
            // certificate fields are null.
            await this.UpdateConfigurationCertificates(null);
            return ApiResult.FromResponse(ApiResponse.Ok<object>(true));
        }

        /// <summary>
        /// Asks the auth server to email a reset link to the given username or address; nothing is
        /// validated locally, so null is sent as it is.
        /// </summary>
        public async Task<ApiResult<object>> SendPasswordResetLink(string usernameOrEmail)
        {
            var req = new {
                username = usernameOrEmail,
                language = this.Configuration.UserLanguage ?? this.FallbackLanguage,
                clientApplication = "com.zentavik.YESLY",
            };

            try
            {
                var postJson = await GetHttpClient().PostJsonAsync(new Uri(AuthBase, "/_api/v1/auth/password/send-update-email"), req);
                // The reply body is read and then discarded; it does not affect the result.
                if (postJson.IsSuccessStatusCode)
                    await postJson.ReceiveJsonAsync<ApiResponse<object>>();

            }
            catch (Exception e)
            {
                return ApiResult.Failure<object>(ApiErrors.NetworkError, e);
            }

            // Success is returned whenever no exception was thrown, whatever the status code or
            // the reply body.
            return ApiResult.Success<object>(true);
        }

        /// <summary>
        /// Copies the returned profile and mobile token onto the object from the configuration
        /// getter, stamps the local time, and hands that same object to the updater delegate to
        /// persist it. A null user would throw at the first assignment.
        /// </summary>
        private async Task UpdateConfiguration(UserProfile user)
        {
            this.Configuration.UserId = user.Id;
            this.Configuration.UserHandle = user.Handle;
            this.Configuration.UserGivenName = user.GivenName;
            this.Configuration.UserLastName = user.LastName;
            this.Configuration.UserEmail = user.Email;
            this.Configuration.UserSharingCode = user.SharingCode;
            this.Configuration.MobileToken = user.MobileToken;
            this.Configuration.LastUpdate = DateTime.Now;
            await this.updateConfiguration(this.Configuration);
        }

        /// <summary>
        /// Writes only the token and timestamp; the rest of the stored profile stays as it was, so
        /// LoggedUserProfile returns null only because IsLoggedIn is false.
        /// </summary>
        private async Task UpdateConfigurationMobileToken(string token)
        {
            this.Configuration.MobileToken = token;
            this.Configuration.LastUpdate = DateTime.Now;
            await this.updateConfiguration(this.Configuration);
        }

        /// <summary>
        /// A null response clears both certificate fields; Logout relies on this.
        /// </summary>
        private async Task UpdateConfigurationCertificates(ClientRegisterResponse res)
        {
            this.Configuration.UserPfx = res?.UserPfx;
            this.Configuration.CACertificate = res?.CACertificate;
            this.Configuration.LastUpdate = DateTime.Now;
            await this.updateConfiguration(this.Configuration);
        }

        #endregion

        #region Version Management

        /// <summary>
        /// Do a version check against new updates available.
        /// </summary>
        public async Task<ApiResult<List<VersionManagement>>> VersionCheck(string applicationName, int? buildNumber)
        {
            // buildNumber is nullable only in its type: null is rejected the same way as a missing
            // application name.
            if (applicationName == null)
                throw new ArgumentNullException(nameof(applicationName));
            if (buildNumber == null)
                throw new ArgumentNullException(nameof(buildNumber));

            ApiResponse<List<VersionManagement>> res = null;

            try
            {
                // The name and build are interpolated into the query without escaping; no token is
                // sent, so this works before sign-in.
                var getJson = await GetHttpClient().GetAsync(new Uri(AppsBase, $"/_api/v1/version_management?app={applicationName}&build={buildNumber}"));
                if (getJson.IsSuccessStatusCode)
                    res = await getJson.ReceiveJsonAsync<ApiResponse<List<VersionManagement>>>();
                else
                    res = ApiResponse.Error<List<VersionManagement>>(getJson, null);
            }
            catch (Exception e)
            {
                return ApiResult.Failure<List<VersionManagement>>(ApiErrors.NetworkError, e);
            }

            // Unlike the plant methods, the response is passed on as it is, error responses
            // included, so the server's own error reaches the caller.
            return ApiResult.FromResponse(res);
        }

        #endregion

        #region Plant Services

        /// <summary>
        /// Check for plant updates.
        /// </summary>
        public async Task<ApiResult<PlantsCheckResponse>> CheckPlantUpdates()
        {
            // Reports every locally stored plant's version to the server, then applies the
            // server's answer to the database: it first updates the status of the listed plants
            // and then fully updates each plant that is active and newer on the server.
            var uri = new Uri(AppsBase, "/_api/v1.2/plants/check?token=" + this.AccessToken);
            ApiResponse<PlantsCheckResponse> res;
            ApiPlantVersion[] plantsVersions;

            try
            {
                // Get list of plants and send their versions to the server.
                var plants = await this.Database.ListPlants(this.Configuration.UserId);
                // This snapshot is kept outside the try so that, after the reply, each server
                // plant can be compared with the version the client held before syncing.
                plantsVersions = plants.Select(x => new ApiPlantVersion {
                    Handle = x.Handle,
                    Version = x.Version,
                    HomeSettingsVersion = x.HomeSettingsVersion,
                    SyncHomeSettings = x.SyncHomeSettings
                }).ToArray();

                var request = this.CreateRequest<PlantsCheckRequest>(this.PlatformService);
                request.ClientId = this.Configuration.ClientId;
                request.ClientModel = this.Configuration.ClientModel;
                request.Plants = plantsVersions;

                var jsonRequest = await GetHttpClient().PostJsonAsync(uri, request);
                if (jsonRequest.IsSuccessStatusCode)
                    res = await jsonRequest.ReceiveJsonAsync<ApiResponse<PlantsCheckResponse>>();
                else
                    res = ApiResponse.Error<PlantsCheckResponse>(jsonRequest, null);
            }
            catch (Exception e)
            {
                // GetLeftPart(UriPartial.Path) drops the query string, so the token is not written
                // to the log.
                Console.WriteLine("[API] Error while calling {0}:\n{1}", uri.GetLeftPart(UriPartial.Path), e);
                return ApiResult.Failure<PlantsCheckResponse>(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
            {
                // The updater is created only for an OK reply; a reply without plants still counts
                // as success but changes nothing locally.
                var updater = new PlantUpdaterV2(this.PlatformService, this.Database);
                if (res.Data.Plants != null)
                {
                    // All listed plants get their status updated first, even those the loop below
                    // skips because they are not newer or not active.
                    await updater.UpdatePlantsStatus(this.Configuration.UserId, res.Data.Plants);

                    foreach (var plant in res.Data.Plants)
                    {
                        // The version number allows the server to discard a plant version update
                        // request if there is an older version (where older means lower).
                        bool wasOutdated = plantsVersions.All(x => x.Handle != plant.Handle || x.Version < plant.Version);
                        // wasOutdated holds when no local plant has this handle or the local
                        // version is lower. With a local version 3, a server version 4 updates the
                        // plant, 3 skips it, and a plant not stored locally is always updated if
                        // active.
                        if (wasOutdated && plant.Status == PlantStatus.Active)
                            await updater.Update(plant, this.Configuration.UserId, this.Configuration.ClientId, plant.Data, plant.HomeSettings);
                    }
                }

                return ApiResult.FromResponse(res);
            }
            
            // Every non-OK reply, including a server error response, is reported as NetworkError.
            return ApiResult.Failure<PlantsCheckResponse>(ApiErrors.NetworkError, null);
        }

        /// <summary>
        /// Update plant' sharing or status.
        /// </summary>
        public async Task<ApiResult<PlantUpdateResponse>> UpdatePlant(PlantUpdateInfo info)
        {
            // Pushes a locally held plant to the server with its full device data, plus its home
            // settings when the application check passes, then stores the server's version of the
            // plant.
            if (info == null)
                throw new ArgumentNullException(nameof(info));
            if (info.PlantHandle == null)
                throw new ArgumentNullException(nameof(info.PlantHandle));

            // A plant missing from the local database is a programming error and is thrown as an
            // exception, not returned as an ApiResult failure.
            var plant = await this.Database.LoadPlant(info.PlantHandle);
            if (plant == null)
                throw new InvalidOperationException("Internal error: plant does not exists: " + info.PlantHandle);

            var uri = new Uri(AppsBase, "/_api/v1.2/plants/update?token=" + this.AccessToken);
            var req = this.CreateRequest<PlantUpdateRequest>(this.PlatformService);
            req.ClientId = this.Configuration.ClientId;
            req.Handle = plant.Handle;
            req.Version = plant.Version;
            req.Name = info.PlantName;
            req.ShowInHome = info.ShowInHome;
            req.IsOwner = info.IsOwner;

            // The stored status is kept unless the caller supplies a new one; for example a null
            // PlantStatus leaves it unchanged.
            req.Status = info.PlantStatus ?? plant.Status;

            // The data is encoded from the current database contents, so local changes made before
            // this call are included.
            req.Data = await this.EncodePlantData(plant.Handle);

            // The user home settings (rooms and automations) are encoded only for YESLY.
            if (ApplicationNames.IsYesly(this.PlatformService.ApplicationName))
            {
                // When the check fails these three fields are never set, so the request carries no
                // home settings at all.
                req.SyncHomeSettings = plant.SyncHomeSettings;
                req.HomeSettingsVersion = plant.HomeSettingsVersion;
                req.HomeSettings = await this.EncodeHomeSettings(plant.Handle);
            }

            ApiResponse<PlantUpdateResponse> res;
            try
            {
                var jsonRequest = await GetHttpClient().PostJsonAsync(uri, req);
                if (jsonRequest.IsSuccessStatusCode)
                    res = await jsonRequest.ReceiveJsonAsync<ApiResponse<PlantUpdateResponse>>();
                else
                    res = ApiResponse.Error<PlantUpdateResponse>(jsonRequest, null);
            }
            catch (Exception e)
            {
                Console.WriteLine("[API] Error while calling {0}:\n{1}", uri.GetLeftPart(UriPartial.Path), e);
                return ApiResult.Failure<PlantUpdateResponse>(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
            {
                var updater = new PlantUpdaterV2(this.PlatformService, this.Database);
                // A null Data still returns success without local changes; when Data is present,
                // its Plant and that plant's Data are read directly.
                if (res.Data != null)
                {
                    await updater.Update(res.Data.Plant, this.Configuration.UserId, this.Configuration.ClientId, res.Data.Plant.Data, res.Data.Plant.HomeSettings);
                }

                return ApiResult.FromResponse(res);
            }
            
            return ApiResult.Failure<PlantUpdateResponse>(ApiErrors.NetworkError, null);
        }

        /// <summary>
        /// Check plants shared with the current user.
        /// </summary>
        public async Task<ApiResult> CheckIncomingPlantSharedUpdates()
        {
            // Fetches the shares other users have made to the signed-in user and hands them to
            // PlantSharedUpdater. LoggedUserProfile.Id is read after the reply, so a signed-in
            // user is required.
            ApiResponse<PlantsSharedCheckResponse> res = null;
            var uri = new Uri(AppsBase, "/_api/v1.2/plants/shared-by-recipient?token=" + this.AccessToken);
            
            // Get shared to me, we do not have to include the version because this is always updated
            // in client app when actions are performed by users on plant shared.
            try
            {
                var getJson = await GetHttpClient().GetAsync(uri);
                if (getJson.IsSuccessStatusCode)
                    res = await getJson.ReceiveJsonAsync<ApiResponse<PlantsSharedCheckResponse>>();
                else
                    res = ApiResponse.Error<PlantsSharedCheckResponse>(getJson, null);
            }
            catch (Exception e)
            {
                return ApiResult.Failure(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
            {
                var updater = new PlantSharedUpdater(this.Database);
                // The signed-in user's id and the full list from the server go to the updater,
                // which applies them to the database.
                await updater.UpdateShared(this.LoggedUserProfile.Id, res.Data.PlantsShared);
                return ApiResult.Success();
            }

            return ApiResult.Failure<PlantsSharedCheckResponse>(ApiErrors.NetworkError, null);
        }

        /// <summary>
        /// Check shares of a plant sent by the current user.
        /// </summary>
        public async Task<ApiResult> CheckOutgoingPlantSharedUpdates(string plantHandle)
        {
            // Lists the shares the signed-in user has sent for one plant; plantHandle goes into
            // the path as it is, without escaping.
            ApiResponse<PlantsSharedCheckResponse> res = null;
            var uri = new Uri(AppsBase, "/_api/v1.2/plants/" + plantHandle + "/shared-by-sender?token=" + this.AccessToken);

            // Get shared by me, we do not have to include the version because this is always updated
            // in client app when actions are performed by users on plant shared.
            try
            {
                var getJson = await GetHttpClient().GetAsync(uri);
                if (getJson.IsSuccessStatusCode)
                    res = await getJson.ReceiveJsonAsync<ApiResponse<PlantsSharedCheckResponse>>();
                else
                    res = ApiResponse.Error<PlantsSharedCheckResponse>(getJson, null);
            }
            catch (Exception e)
            {
                return ApiResult.Failure(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
            {
                var updater = new PlantSharedUpdater(this.Database);
                // Uses the same updater and user id as the incoming check, so both directions are
                // stored the same way.
                await updater.UpdateShared(this.LoggedUserProfile.Id, res.Data.PlantsShared);
                return ApiResult.Success();
            }
                    
            return ApiResult.Failure<PlantsSharedCheckResponse>(ApiErrors.NetworkError, null);
        }

        /// <summary>
        /// Accept to participate to the share.
        /// </summary>
        public async Task<ApiResult<int>> AcceptPlantShared(PlantShared plantShared, string pin)
        {
            // Accepts a share using the caller's PIN; on success it returns the key index the
            // server assigned to this client.
            var uri = new Uri(AppsBase, $"/_api/v1.2/plants/{plantShared.PlantHandle}/shared/{plantShared.Handle}/accept?token=" + this.AccessToken);
            var request = this.CreateRequest<PlantSharedAcceptRequest>(this.PlatformService);
            request.ClientId = this.Configuration.ClientId;
            request.ClientModel = this.Configuration.ClientModel;
            request.Pin = pin;

            ApiResponse<PlantSharedAcceptResponse> res = null;
            try
            {
                var jsonRequest = await GetHttpClient().PostJsonAsync(uri, request);
                if (jsonRequest.IsSuccessStatusCode)
                    res = await jsonRequest.ReceiveJsonAsync<ApiResponse<PlantSharedAcceptResponse>>();
                else
                    res = ApiResponse.Error<PlantSharedAcceptResponse>(jsonRequest, null);
            }
            catch (Exception e)
            {
                return ApiResult.Failure<int>(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
            {
                // The plant may not be stored locally yet; in that case the version reset is
                // skipped and the key index is still returned.
                var plant = await this.Database.LoadPlant(plantShared.PlantHandle);
                if (plant != null)
                {
                    // Set the version to 1 so the next API call will trigger a fake plant update and task execution.
                    plant.Version = 1;
                    // Because CheckPlantUpdates reports this stored version, any server version
                    // above 1 makes wasOutdated true there, so the next check sends back the full
                    // plant.
                    await this.Database.UpdatePlant(plant);
                }

                // Only the key index is returned to the caller; the rest of the accept response is
                // dropped.
                return ApiResult.FromResponse(ApiResponse.Ok<int>(res.Data.ClientKeyIndex));
            }

            return ApiResult.Failure<int>(ApiErrors.NetworkError, null);
        }

        /// <summary>
        /// Reject to participate to the share.
        /// </summary>
        public async Task<ApiResult> RejectPlantShared(PlantShared plantShared)
        {
            // Sends the same request type as the accept call, but without a PIN.
            var uri = new Uri(AppsBase, $"/_api/v1.2/plants/{plantShared.PlantHandle}/shared/{plantShared.Handle}/reject?token=" + this.AccessToken);
            var request = this.CreateRequest<PlantSharedAcceptRequest>(this.PlatformService);
            request.ClientId = this.Configuration.ClientId;
            request.ClientModel = this.Configuration.ClientModel;
            
            ApiResponse res = null;
            try
            {
                var jsonRequest = await GetHttpClient().PostJsonAsync(uri, request);
                if (jsonRequest.IsSuccessStatusCode)
                    res = await jsonRequest.ReceiveJsonAsync<ApiResponse>();
                else
                    res = ApiResponse.Error<ApiResponse>(jsonRequest, null);
            }
            catch (Exception e)
            {
                return ApiResult.Failure(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
            {
                // The local share is marked Rejected only after the server confirms; on failure
                // the local record is left as it was.
                await Database.UpdatePlantShared(plantShared, PlantSharedStatus.Rejected);
                return ApiResult.Success();
            }
            
            // Unlike the other methods, the failure here carries the server's result code instead
            // of NetworkError.
            return ApiResult.Failure(res.ResultCode, null);
        }

        /// <summary>
        /// Share the current plant and all its devices and virtual buttons to invited users.
        /// </summary>
        public async Task<ApiResult> SharePlant(PlantShareInfo info)
        {
            // Shares a plant: the plant data is encrypted with the PIN and a new random salt,
            // access to individual devices is limited when handles are given, and the share the
            // server creates is stored locally.
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            ApiResponse<PlantShareResponse> res = null;
            var uri = new Uri(AppsBase, $"/_api/v1.2/plants/share?token=" + this.AccessToken);
            var req = this.CreateRequest<PlantShareRequest>(this.PlatformService);
            req.PlantHandle = info.PlantHandle;

            // Populate request with available shared details.
            req.CopyFrom(info);
            
            // The full plant data is encoded, whatever subset of devices the share grants access
            // to.
            var encodedData = await this.EncodePlantData(info.PlantHandle);
            // A default five-character secret is used when there is no PIN, so EncodeData always
            // receives a non-null secret.
            var pin = info.HasPin ? info.Pin : "00000";
            var encodedResult = this.EncodeData(encodedData, pin, this.GenerateSalt());

            // PinHash receives the base64 ciphertext of the plant data, not a hash of the PIN;
            // PinSalt receives the base64 salt needed to derive the same key again.
            req.PinHash = encodedResult.Data;
            req.PinSalt = encodedResult.Salt;

            // Without device handles AccessData is left unset, and the virtual-button handles are
            // then ignored too.
            if (info.DevicesHandles != null)
                req.AccessData = AccessData.SerializeFromHandles(info.DevicesHandles, info.VirtualButtonsHandles);

            try
            {
                var jsonRequest = await GetHttpClient().PostJsonAsync(uri, req);
                if (jsonRequest.IsSuccessStatusCode)
                    res = await jsonRequest.ReceiveJsonAsync<ApiResponse<PlantShareResponse>>();
                else
                    res = ApiResponse.Error<PlantShareResponse>(jsonRequest, null);
            }
            catch (Exception e)
            {
                return ApiResult.Failure<int>(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
            {
                var updater = new PlantSharedUpdater(this.Database);
                // The single returned share is wrapped in an array so it goes through the same
                // updater as the bulk checks.
                await updater.UpdateShared(this.LoggedUserProfile.Id, new[] { res.Data.PlantShared });
                return ApiResult.Success();
            }

            return ApiResult.Failure<int>(ApiErrors.NetworkError, null);
        }

        /// <summary>
        /// Set the handover of the plant to a given user.
        /// </summary>
        public async Task<ApiResult> HandoverPlant(PlantShareInfo info)
        {
            // Builds the same encrypted payload as SharePlant, but for a handover request, and
            // stores the share the server returns.
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            var plant = await this.Database.LoadPlant(info.PlantHandle);
            if (plant == null)
                throw new InvalidOperationException("Internal error: plant does not exists: " + info.PlantHandle);

            // Makes sure the stored plant has a salt, saving a new one if it has none, before
            // anything is sent; the payload below still uses a new salt from GenerateSalt.
            await this.EnsurePlantHasSalt(plant);

            var uri = new Uri(AppsBase, $"/_api/v1.2/plants/handovers?token=" + this.AccessToken);
            var req = this.CreateRequest<PlantHandoverRequest>(this.PlatformService);
            req.PlantHandle = plant.Handle;
            
            // Populate request with available shared details.
            req.CopyFrom(info);
            
            // Encodes the data by the handle from info, the same handle that was used to load the
            // plant above.
            var encodedData = await this.EncodePlantData(info.PlantHandle);
            var pin = info.HasPin ? info.Pin : "00000";
            var encodedResult = this.EncodeData(encodedData, pin, this.GenerateSalt());

            req.PinHash = encodedResult.Data;
            req.PinSalt = encodedResult.Salt;

            ApiResponse<PlantHandoverResponse> res = null;
            try
            {
                var jsonRequest = await GetHttpClient().PostJsonAsync(uri, req);
                if (jsonRequest.IsSuccessStatusCode)
                    res = await jsonRequest.ReceiveJsonAsync<ApiResponse<PlantHandoverResponse>>();
                else
                    res = ApiResponse.Error<PlantHandoverResponse>(jsonRequest, null);
            }
            catch (Exception e)
            {
                return ApiResult.Failure<int>(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
            {
                var updater = new PlantSharedUpdater(this.Database);
                // The handover is stored locally as a share record for the signed-in user, the
                // same way as SharePlant.
                await updater.UpdateShared(this.LoggedUserProfile.Id, new[] { res.Data.PlantShared });
                return ApiResult.Success();
            }

            return ApiResult.Failure<int>(ApiErrors.NetworkError, null);
        }

        /// <summary>
        /// Delete a plant and all its dependent components.
        /// </summary>
        public async Task<ApiResult> DeletePlant(string plantHandle)
        {
            return ApiResult.Success();
        }

        #endregion

        #region Gateway Services

        /// <summary>
        /// Ensure a plant has a salt, and create and save a new one if missing.
        /// </summary>
        private async Task<Plant> EnsurePlantHasSalt(Plant plant)
        {
            // Sets a new random 16-byte salt only when none is stored and saves the plant right
            // away; an existing salt is never replaced, so repeated calls keep the same value.
            if (plant.Salt == null)
            {
                plant.Salt = new byte[16];
                (new SecureRandom()).NextBytes(plant.Salt);
                await this.Database.UpdatePlant(plant);
            }
            
            return plant;
        }

        /// <summary>
        /// Register YESLY gateway data with backend and return the configuration.
        /// </summary>
        public async Task<ApiResult<GatewayConfigurationData>> RegisterGateway(Plant plant, string gatewayAddress, string gatewayName, GatewayFlags flags)
        {
            // Registers a gateway for a plant. The returned certificates, key and ids are copied
            // into a configuration object for the caller, and nothing is written to the database
            // here.
            var uri = new Uri(AppsBase, "/_api/v1.2/gateways/register?token=" + this.AccessToken);
            var request = this.CreateRequest<GatewayRegisterRequest>(this.PlatformService);
            request.PlantHandle = plant.Handle;
            request.GatewayAddress = gatewayAddress;
            request.Flags = flags;

            ApiResponse<GatewayRegisterResponse> res = null;
            try
            {
                var jsonRequest = await GetHttpClient().PostJsonAsync(uri, request);
                if (jsonRequest.IsSuccessStatusCode)
                    res = await jsonRequest.ReceiveJsonAsync<ApiResponse<GatewayRegisterResponse>>();
                else
                    res = ApiResponse.Error<GatewayRegisterResponse>(jsonRequest, null);
            }
            catch (Exception e)
            {
                return ApiResult.Failure<GatewayConfigurationData>(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
            {
                var config =  new GatewayConfigurationData {
                    PlantHandle = plant.Handle,
                    GatewayId = res.Data.GatewayId.Split(':')[0],
                    GatewayHandle = res.Data.GatewayHandle,
                    GatewayCrt = res.Data.GatewayCrt,
                    GatewayKey = res.Data.GatewayKey,
                    ServerCertificate = res.Data.ServerCertificate,
                    CACertificate = res.Data.CACertificate,
                    ClientKeyIndex = res.Data.ClientKeyIndex
                };

                return ApiResult.Success(config);
            }

            // Any non-OK reply, including a server error response, is reported as TooManyClients;
            // only exceptions become NetworkError.
            return ApiResult.Failure<GatewayConfigurationData>(ApiErrors.TooManyClients, null);
        }

        /// <summary>
        /// Get the currently registered gateway information.
        /// </summary>
        public async Task<ApiResult<GatewayData>> GetGatewayInfo(string gatewayHandle)
        {
            // gatewayHandle goes into the path without escaping, and the response is returned as
            // it is, error responses included.
            var uri = new Uri(AppsBase, $"/_api/v1.2/gateways/{gatewayHandle}?token=" + this.AccessToken);
            ApiResponse<GatewayData> res = null;

            try
            {
                var jsonRequest = await GetHttpClient().GetAsync(uri);
                if (jsonRequest.IsSuccessStatusCode)
                    res = await jsonRequest.ReceiveJsonAsync<ApiResponse<GatewayData>>();
                else
                    res = ApiResponse.Error<GatewayData>(jsonRequest, null);
            }
            catch (Exception e)
            {
                return ApiResult.Failure<GatewayData>(ApiErrors.NetworkError, e);
            }

            return ApiResult.FromResponse(res);
        }
        
        #endregion

        #region Users

        /// <summary>
        /// Update plant users.
        /// </summary>
        public async Task<ApiResult<PlantUsersResponse>> CheckPlantUsersUpdate(string plantHandle)
        {
            // Replaces the locally stored plant users with the list the server returns for this
            // plant.
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));

            ApiResponse<PlantUsersResponse> res;
            try
            {
                var getJson = await GetHttpClient().GetAsync(new Uri(AppsBase, $"/_api/v1.2/plants/{plantHandle}/users?token=" + this.AccessToken));
                if (getJson.IsSuccessStatusCode)
                    res = await getJson.ReceiveJsonAsync<ApiResponse<PlantUsersResponse>>();
                else
                    res = ApiResponse.Error<PlantUsersResponse>(getJson, null);
            }
            catch (Exception e)
            {
                return ApiResult.Failure<PlantUsersResponse>(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
            {
                if (res.Data.Users != null)
                {
                    // The stored users are cleared only when the server returns a user list, so a
                    // reply without Users leaves them untouched. The removal takes no plant
                    // handle, and then each returned user is added back one at a time for this
                    // plant.
                    await this.Database.RemovePlantUsers();

                    PlantUsersUpdater updater = new PlantUsersUpdater(this.Database);
                    foreach (var user in res.Data.Users)
                    {
                        await updater.Update(user, plantHandle);
                    }
                }

                return ApiResult.FromResponse(res);
            }

            return ApiResult.Failure<PlantUsersResponse>(ApiErrors.NetworkError, null);
        }

        /// <summary>
        /// Update plant user's policy.
        /// </summary>
        public async Task<ApiResult> UpdatePlantUserPolicy(string plantHandle, string userHandle, string accessPolicy, DateTime? accessFrom, DateTime? accessTo)
        {
            // Both the plant and the user must already be stored locally, or an exception is
            // thrown before anything is sent.
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            if (userHandle == null)
                throw new ArgumentNullException(nameof(userHandle));

            var plant = await this.Database.LoadPlant(plantHandle);
            if (plant == null)
                throw new InvalidOperationException("Internal error: plant does not exists: " + plantHandle);
            
            var user = await this.Database.LoadPlantUser(userHandle, plantHandle);
            if (user == null)
                throw new InvalidOperationException("Internal error: user does not exists: " + userHandle);

            var uri = new Uri(AppsBase, $"/_api/v1.2/plants/{plantHandle}/users/{userHandle}?token=" + this.AccessToken);
            var request = this.CreateRequest<PlantUserUpdateRequest>(this.PlatformService);
            request.UserHandle = userHandle;
            request.PlantHandle = plantHandle;
            request.AccessPolicy = accessPolicy;
            request.AccessTo = accessTo;
            // The access window is sent exactly as given; null bounds are passed through without a
            // default.
            request.AccessFrom = accessFrom;

            ApiResponse<PlantUserUpdateResponse> res = null;

            try
            {
                var postJson = await GetHttpClient().PostJsonAsync(uri, request);
                if (postJson.IsSuccessStatusCode)
                    res = await postJson.ReceiveJsonAsync<ApiResponse<PlantUserUpdateResponse>>();
                else
                    res = ApiResponse.Error<PlantUserUpdateResponse>(postJson, null);
            }
            catch (Exception e)
            {
                return ApiResult.Failure<PlantUserUpdateRequest>(ApiErrors.NetworkError, e);
            }

            // Success changes nothing locally; the response is returned to the caller as it is.
            if (res != null && res.IsOk)
            {
                return ApiResult.FromResponse(res);
            }
            
            return ApiResult.Failure<PlantUpdateRequest>(ApiErrors.NetworkError, null);
        }
        #endregion

        #region Plants

        /// <summary>
        /// Set the plant role to show or hide the plant In YesLy system.
        /// </summary>
        public async Task<ApiResult> UpdatePlantRoles(string plantHandle, bool showInHome, bool isOwner)
        {
            // Sends only the handle, version, name and the two role flags; no device data or home
            // settings are encoded, unlike UpdatePlant.
            if (plantHandle == null)
                throw new ArgumentNullException(nameof(plantHandle));
            
            var plant = await this.Database.LoadPlant(plantHandle);
            if (plant == null)
                throw new InvalidOperationException("Internal error: plant does not exists: " + plantHandle);

            var uri = new Uri(AppsBase, "/_api/v1.2/plants/update?token=" + this.AccessToken);
            var request = this.CreateRequest<PlantUpdateRequest>(this.PlatformService);
            request.Handle = plant.Handle;
            // The stored version lets the server tell whether this client's copy is current.
            request.Version = plant.Version;
            request.Name = plant.Name;
            request.ShowInHome = showInHome;
            request.IsOwner = isOwner;

            ApiResponse<PlantUpdateResponse> res = null;

            try
            {
                var jsonRequest = await GetHttpClient().PostJsonAsync(uri, request);
                if (jsonRequest.IsSuccessStatusCode)
                    res = await jsonRequest.ReceiveJsonAsync<ApiResponse<PlantUpdateResponse>>();
                else
                    res = ApiResponse.Error<PlantUpdateResponse>(jsonRequest, null);
            }
            catch (Exception e)
            {
                return ApiResult.Failure<PlantUpdateRequest>(ApiErrors.NetworkError, e);
            }

            if (res != null && res.IsOk)
            {
                // Update local data only if some changes occured on the server, 
                // otherwise we might have a more recent version of some settings.
                if (res.Data.Plant.Version > plant.Version)
                {
                    // The plant is overwritten only when the server's version is strictly higher:
                    // with a local version 5, a reply of 5 leaves it alone and 6 applies it.
                    var updater = new PlantUpdaterV2(this.PlatformService, this.Database);
                    await updater.Update(res.Data.Plant, this.Configuration.UserId, this.Configuration.ClientId, res.Data.Plant.Data, res.Data.Plant.HomeSettings);
                }

                return ApiResult.FromResponse(res);
            }
            
            return ApiResult.Failure<PlantUpdateRequest>(ApiErrors.NetworkError, null);
        }
        #endregion

        #region Firmware Updates

        /// <summary>
        /// Check available firmware updates.
        /// </summary>
        public async Task<ApiResult<FirmwareUpdateData>> CheckFirmwareUpdate(string model, string handle, int currentVersionNumber)
        {
            // Sends no token, so the firmware check does not need a sign-in; model, handle and
            // version go into the query without escaping.
            var uri = new Uri(AppsBase, $"/_api/v1.2/firmware?m={model}&h={handle}&v={currentVersionNumber}");
            ApiResponse<FirmwareUpdateData> res = null;

            try
            {
                var jsonRequest = await GetHttpClient().GetAsync(uri);
                if (jsonRequest.IsSuccessStatusCode)
                    res = await jsonRequest.ReceiveJsonAsync<ApiResponse<FirmwareUpdateData>>();
                else
                    res = ApiResponse.Error<FirmwareUpdateData>(jsonRequest, null);
            }
            catch (Exception e)
            {
                return ApiResult.Failure<FirmwareUpdateData>(ApiErrors.NetworkError, e);
            }

            return ApiResult.FromResponse(res);
        }

        /// <summary>
        /// Download available firmware updates as binary data.
        /// </summary>
        public async Task<ApiResult<byte[]>> DownloadFirmwareUpdate(string url)
        {
            // The URL is used as given; since the shared client has no base address, it must be
            // absolute, and a relative one fails with an exception that is reported as
            // NetworkError.
            byte[] bin = null;
            try
            {
                bin = await GetHttpClient().GetByteArrayAsync(url);
            }
            catch (Exception e)
            {
                return ApiResult.Failure<byte[]>(ApiErrors.NetworkError, e);
            }

            // The whole file is held in memory and returned in one array.
            return ApiResult.Success(bin);
        }

        #endregion

        #region Gateway Models

        /// <summary>
        /// Implements IApiRequest so CreateRequest can build it and fill the client name and build;
        /// the JsonProperty names set the keys used on the wire.
        /// </summary>
        public class GatewayRegisterRequest : IApiRequest
        {
            [JsonProperty("clientApplication")]
            public string ClientApplication { get; set; }

            [JsonProperty("clientBuild")]
            public int ClientBuild { get; set; }

            [JsonProperty("plantHandle")]
            public string PlantHandle { get; set; }

            [JsonProperty("gatewayAddress")]
            public string GatewayAddress { get; set; }

            [JsonProperty("flags")]
            public GatewayFlags Flags { get; set; }
        }

        /// <summary>
        /// Returned by the gateway registration; RegisterGateway copies these fields into
        /// GatewayConfigurationData, cutting GatewayId at its first colon.
        /// </summary>
        public class GatewayRegisterResponse
        {
            [JsonProperty("caCertificate")]
            public string CACertificate { get; set; }

            [JsonProperty("serverCertificate")]
            public string ServerCertificate { get; set; }

            [JsonProperty("gatewayId")]
            public string GatewayId { get; set; }

            [JsonProperty("gatewayHandle")]
            public string GatewayHandle { get; set; }

            [JsonProperty("gatewayCrt")]
            public string GatewayCrt { get; set; }

            [JsonProperty("gatewayKey")]
            public string GatewayKey { get; set; }

            /// <summary>
            /// Passed on unchanged as the ClientKeyIndex of the gateway configuration.
            /// </summary>
            [JsonProperty("clientKeyIndex")]
            public int ClientKeyIndex { get; set; }
        }

        #endregion
    }
}
