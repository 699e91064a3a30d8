// Stand-in for Google sign-in (Xamarin.GooglePlayServices.Auth/Base): the sign-in intent opens ChooseAccountActivity, whose answer is the GoogleSignInResult.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Accounts;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;

namespace Android.Gms.Common
{
    public sealed class ConnectionResult : Java.Lang.Object
    {
    }
}

namespace Android.Gms.Common.Apis
{
    public sealed class Api : Java.Lang.Object
    {
    }

    public sealed class Statuses : Java.Lang.Object
    {
        internal Statuses(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; }
    }

    public sealed class GoogleApiClient : Java.Lang.Object
    {
        readonly List<Action> connected = new List<Action>();

        GoogleApiClient(Context context)
        {
            Context = context;
        }

        internal Context Context { get; }

        // Connects (nothing fails here) and tells the connection callbacks on the main thread.
        public void Reconnect()
        {
            foreach (var onConnected in connected)
                new Handler(Looper.MainLooper).Post(onConnected);
        }

        public void Disconnect()
        {
        }

        public sealed class Builder : Java.Lang.Object
        {
            readonly GoogleApiClient client;

            public Builder(Context context)
            {
                client = new GoogleApiClient(context);
            }

            public Builder AddApi(Api api, GoogleSignInOptions options) => this;

            /// <summary>
            /// The failure listener is dropped, so it is never called.
            /// </summary>
            public Builder AddOnConnectionFailedListener(Action<ConnectionResult> onConnectionFailed) => this;

            public Builder AddConnectionCallbacks(Action onConnected)
            {
                client.connected.Add(onConnected);
                return this;
            }

            public GoogleApiClient Build() => client;
        }
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public sealed class GoogleSignInOptions : Java.Lang.Object
    {
        public static readonly GoogleSignInOptions DefaultSignIn = new GoogleSignInOptions();

        // Email, profile and the ID token always come with the chooser's account.
        public sealed class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The options passed and requested are ignored, so every built options object is
            /// alike.
            /// </summary>
            public Builder(GoogleSignInOptions options)
            {
            }

            public Builder RequestEmail() => this;

            public Builder RequestProfile() => this;

            public Builder RequestIdToken(string serverClientId) => this;

            public GoogleSignInOptions Build() => new GoogleSignInOptions();
        }
    }

    public sealed class GoogleSignInAccount : Java.Lang.Object
    {
        internal GoogleSignInAccount(string email, string displayName, string idToken)
        {
            Email = email;
            DisplayName = displayName;
            IdToken = idToken;
        }

        public string Email { get; }

        public string DisplayName { get; }

        public string IdToken { get; }
    }

    public sealed class GoogleSignInResult : Java.Lang.Object
    {
        internal GoogleSignInResult(GoogleSignInAccount account)
        {
            SignInAccount = account;
        }

        public bool IsSuccess => SignInAccount != null;

        public GoogleSignInAccount SignInAccount { get; }
    }
}

namespace Android.Gms.Auth.Api
{
    public interface IGoogleSignInApi
    {
        Intent GetSignInIntent(GoogleApiClient client);

        GoogleSignInResult GetSignInResultFromIntent(Intent data);

        Task<Statuses> SignOut(GoogleApiClient client);
    }

    public static class Auth
    {
        public static readonly Common.Apis.Api GOOGLE_SIGN_IN_API = new Common.Apis.Api();

        public static readonly IGoogleSignInApi GoogleSignInApi = new SignInApi();

        sealed class SignInApi : IGoogleSignInApi
        {
            public Intent GetSignInIntent(GoogleApiClient client) => ChooseAccountActivity.Create(client.Context, "google");

            public GoogleSignInResult GetSignInResultFromIntent(Intent data)
            {
                var token = data?.GetStringExtra(ChooseAccountActivity.ExtraToken);
                // The ID token is the chooser's plain provider:email:name text, not a signed token
                // from Google.
                return new GoogleSignInResult(token == null ? null : new GoogleSignInAccount(
                    data.GetStringExtra(ChooseAccountActivity.ExtraEmail), data.GetStringExtra(ChooseAccountActivity.ExtraName), token));
            }

            // The chooser asks every time, so signing out leaves nothing to forget.
            public Task<Statuses> SignOut(GoogleApiClient client) => Task.FromResult(new Statuses(true));
        }
    }
}
