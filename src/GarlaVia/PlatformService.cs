/*
 * Supplies Android-specific services to shared code: application name and build, the SQLite
 * database location, logging, string lookup, client identification, and sign-in and sign-out with
 * Google and Facebook. Each sign-in method starts an external activity and returns a delegate. The
 * caller later passes the activity result to that delegate, which delivers the token to the token
 * callback. Logout builds a Google API client, signs out once it connects and completes its task
 * from the connection callbacks.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.Bluetooth;
using Android.Content;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Preferences;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Util;
using SQLite;
using Xamarin.Facebook.Login;
using Xamarin.Essentials;
using System.IO;
using Android.Content.PM;
using Android.Bluetooth.LE;
using Android.OS;
using Android.Runtime;

namespace GarlaVia
{
    public class PlatformService : IPlatformService, IPlatform
    {
        public const int GOOGLE_SIGNIN_REQUEST = 2001;

        private readonly Context context;
        private readonly string applicationName;

        public PlatformService(Context applicationContext, string applicationName, bool resetDatabase)
        {
            context = applicationContext;
            this.applicationName = applicationName;
        }

        public string Name => PlatformNames.PlatformAndroid;

        /// <summary>
        /// Joins the application name and platform name with a slash. The result also serves as the
        /// log tag in Debug and Error.
        /// </summary>
        public string ApplicationName => applicationName + "/" + Name;

        /// <summary>
        /// Reads VersionCode from this package's info, requested with no flags.
        /// </summary>
        public int ApplicationBuild => context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;

        public IApiService Api => ServiceLocator.Instance.Get<IApiService>();

        /// <summary>
        /// Places finder.db in the app's private files directory, taken from Application.Context
        /// rather than the stored context.
        /// </summary>
        public string DatabasePath => Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "finder.db");

        public SQLiteAsyncConnection CreateDatabaseConnection()
        {
            // The second argument tells SQLite-net to store DateTime values as ticks.
            return new SQLiteAsyncConnection(DatabasePath, true);
        }

        public Task<Action<object>> GetGoogleIdentityToken(object context, Action<string> tokenCallback)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (tokenCallback == null)
                throw new ArgumentNullException("tokenCallback");

            var activity = (AppCompatActivity)context;

            // Asks for email, profile and an ID token issued for the OAuth client id provided by
            // the API service.
            var options = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                .RequestEmail()
                .RequestProfile()
                .RequestIdToken(Api.GoogleOAuthClientId)
                .Build();

            var apiClient = new GoogleApiClient.Builder(activity)
                .AddApi(Auth.GOOGLE_SIGN_IN_API, options)
                .AddOnConnectionFailedListener(GoogleConnectionFailedHandler)
                .Build();

            var intent = Auth.GoogleSignInApi.GetSignInIntent(apiClient);
            // The result arrives in the activity's OnActivityResult under GOOGLE_SIGNIN_REQUEST;
            // the caller passes that Intent to the returned delegate.
            activity.StartActivityForResult(intent, GOOGLE_SIGNIN_REQUEST);

            return Task.FromResult<Action<object>>((obj) =>
            {
                var data = obj as Intent;
                var result = Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
                string idToken = null;
                // On failure or cancellation, the callback receives null.
                if (result.IsSuccess)
                {
                    idToken = result.SignInAccount.IdToken;
                }
                tokenCallback.Invoke(idToken);
            });
        }

        private void GoogleConnectionFailedHandler(ConnectionResult result)
        {
        }

        public Task<Action<object>> GetFacebookIdentityToken(object context, Action<string> tokenCallback)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (tokenCallback == null)
                throw new ArgumentNullException("tokenCallback");

            // The context must be both an IFacebookCallback and an AppCompatActivity; the Facebook
            // SDK reports the login outcome to that callback.
            var facebookCallback = (Xamarin.Facebook.IFacebookCallback)context;
            var activity = (AppCompatActivity)context;
            var callbackManager = Xamarin.Facebook.CallbackManagerFactory.Create();

            LoginManager.Instance.RegisterCallback(callbackManager, facebookCallback);
            LoginManager.Instance.LogInWithReadPermissions(activity, Api.FacebookOAuthScopes);

            // The delegate is meant to be called twice. First it gets a (requestCode, resultCode,
            // Intent) tuple, which is forwarded to the callback manager so the SDK can report to
            // the activity. Then it gets the LoginResult, whose token, or null, goes to
            // tokenCallback.
            return Task.FromResult<Action<object>>((obj) =>
            {
                var tuple = obj as Tuple<int, int, Intent>;
                if (tuple != null)
                {
                    callbackManager.OnActivityResult(tuple.Item1, tuple.Item2, tuple.Item3);
                }
                else
                {
                    var loginResult = obj as LoginResult;
                    tokenCallback.Invoke(loginResult?.AccessToken?.Token);
                }
            });
        }

        public Task Logout(object context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            var activity = (AppCompatActivity)context;

            var options = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                .Build();

            // The task completes after sign-out or on a connection failure. Both give the same
            // null result, so callers cannot tell them apart.
            var tsc = new TaskCompletionSource<object>();
            // Declared before it is built so that the connection lambda can refer to the client
            // being created.
            GoogleApiClient googleApiClient = null;
            googleApiClient = new GoogleApiClient.Builder(activity)
                .AddApi(Auth.GOOGLE_SIGN_IN_API, options)
                .AddConnectionCallbacks(async () =>
                {
                    await Auth.GoogleSignInApi.SignOut(googleApiClient);
                    googleApiClient.Disconnect();
                    tsc.SetResult(null);
                })
                .AddOnConnectionFailedListener(result => tsc.SetResult(null))
                .Build();
            googleApiClient.Reconnect();
            return tsc.Task;
        }

        // LOGGING

        public void Debug(string format, params object[] args)
        {
            Log.Debug(ApplicationName, format, args);
        }

        /// <summary>
        /// Logs the formatted message, then the full exception text as a separate entry.
        /// </summary>
        public void Error(Exception exception, string format, params object[] args)
        {
            Log.Error(ApplicationName, format, args);
            if (exception != null)
            {
                Log.Error(ApplicationName, exception.ToString());
            }
        }

        public string GetLocalizedStringName(string resourceName)
        {
            return resourceName;
        }

        public string GetLocalizedString(string name)
        {
            // Looks up a string resource by name and returns null when none exists, through the
            // default of GetStringResource.
            return context.GetStringResource(name);
        }

        public string GetClientId()
        {
            // Returns a new random GUID on every call, so the value differs from call to call.
            return Guid.NewGuid().ToString();
        }

        public string GetClientModel()
        {
            // Produces text of the form manufacturer/model (device name).
            return Xamarin.Essentials.DeviceInfo.Manufacturer + "/" + Xamarin.Essentials.DeviceInfo.Model + " (" + Xamarin.Essentials.DeviceInfo.Name + ")";
        }
    }
}
