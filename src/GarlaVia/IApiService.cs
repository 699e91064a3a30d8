using System;
using System.Threading.Tasks;
using GarlaVia.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;

namespace GarlaVia
{
    /// <summary>
    /// Backend operations. Calls report their outcome through ApiResult.
    /// </summary>
    public interface IApiService
    {
        string GoogleOAuthClientId { get; }
        string[] FacebookOAuthScopes { get; }

        string GetNewsUrl();
        string GetProductsUrl();
        string GetPrivacyPolicyUrl();

        // this controls what language is sent to the server (in case the current culture language has not been translated, we send status scripts in another language)
        string FallbackLanguage { get; }
        /// <summary>
        /// Sets the value returned by FallbackLanguage.
        /// </summary>
        void SetFallbackLanguage(string language);

        // this is the access token for the backend in base64 encoded JWT format
        string AccessToken { get; }
        bool IsLoggedIn { get; }
        UserProfile LoggedUserProfile { get; }

        /// <summary>
        /// Each sign-in variant returns the user profile in its ApiResult.
        /// </summary>
        Task<ApiResult<UserProfile>> TryPasswordSignin(string username, string password, string impersonateUsername);
        Task<ApiResult<UserProfile>> TryGoogleSignin(string identityToken);
        Task<ApiResult<UserProfile>> TryFacebookSignin(string identityToken);
        Task<ApiResult<UserProfile>> TryAppleSignin(string givenName, string lastName, string identityToken);

        Task<ApiResult<object>> SendPasswordResetLink(string email);

        Task<ApiResult<UserProfile>> Register(UserProfile profile, string password);

        Task<ApiResult<object>> Logout();

        // this generates a PFX file for the logged on user
        Task<ApiResult> GenerateUserPfx();

        // Plants management
        Task<ApiResult> DeletePlant(string plantHandle);
        Task<ApiResult<PlantsCheckResponse>> CheckPlantUpdates();
        Task<ApiResult<PlantUpdateResponse>> UpdatePlant(PlantUpdateInfo info);

        // Plant share management
        Task<ApiResult> SharePlant(PlantShareInfo info);
        Task<ApiResult> HandoverPlant(PlantShareInfo info);
        Task<ApiResult> CheckIncomingPlantSharedUpdates();
        Task<ApiResult> CheckOutgoingPlantSharedUpdates(string plantHandle);
        Task<ApiResult> RejectPlantShared(PlantShared plantShared);
        /// <summary>
        /// Accepting a shared plant requires the pin that comes with the share.
        /// </summary>
        Task<ApiResult<int>> AcceptPlantShared(PlantShared plantShared, String pin);

        // Gateway management
        Task<ApiResult<GatewayConfigurationData>> RegisterGateway(Plant plant, string gatewayAddress, string gatewayName, GatewayFlags flags);
        Task<ApiResult<GatewayData>> GetGatewayInfo(string gatewayHandle);

        /// <summary>
        /// The model, the device handle and the installed version number are passed so the backend
        /// can decide whether an update applies.
        /// </summary>
        Task<ApiResult<FirmwareUpdateData>> CheckFirmwareUpdate(string model, string handle, int currentVersionNumber);
        /// <summary>
        /// Returns the firmware image as raw bytes.
        /// </summary>
        Task<ApiResult<byte[]>> DownloadFirmwareUpdate(string url);

        Task<ApiResult<List<VersionManagement>>> VersionCheck(string applicationName, int? buildNumber);
        

        Task<ApiResult<PlantUsersResponse>> CheckPlantUsersUpdate(string plantHandle);
        /// <summary>
        /// accessFrom and accessTo are nullable and are passed as given.
        /// </summary>
        Task<ApiResult> UpdatePlantUserPolicy(string plantHandle, string userHandle, string accessPolicy, DateTime? accessFrom, DateTime? accessTo);
    }
}
