// Stand-in for the Facebook SDK (Xamarin.Facebook, .Login): login opens ChooseAccountActivity; its answer reaches the IFacebookCallback via the callback manager.
using System;
using System.Collections.Generic;
using Android.Accounts;
using Android.App;
using Android.Content;
using Xamarin.Facebook.Login;

namespace Xamarin.Facebook
{
    public interface IFacebookCallback
    {
        void OnCancel();

        void OnError(FacebookException error);

        void OnSuccess(Java.Lang.Object result);
    }

    public class FacebookException : Exception
    {
        public FacebookException(string message) : base(message)
        {
        }
    }

    public sealed class AccessToken : Java.Lang.Object
    {
        internal AccessToken(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();
    }

    // Hands each activity result to the callback registered for its request code.
    sealed class CallbackManager : ICallbackManager
    {
        internal readonly Dictionary<int, Func<int, Intent, bool>> Callbacks = new Dictionary<int, Func<int, Intent, bool>>();

        public bool OnActivityResult(int requestCode, int resultCode, Intent data) =>
            Callbacks.TryGetValue(requestCode, out var callback) && callback(resultCode, data);
    }
}

namespace Xamarin.Facebook.Login
{
    public sealed class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken accessToken)
        {
            AccessToken = accessToken;
        }

        public AccessToken AccessToken { get; }
    }

    public sealed class LoginManager : Java.Lang.Object
    {
        // The SDK's login request code (CallbackManagerImpl.RequestCodeOffset.Login).
        const int LoginRequestCode = 0xface;

        LoginManager()
        {
        }

        public static LoginManager Instance { get; } = new LoginManager();

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
        {
            ((CallbackManager)callbackManager).Callbacks[LoginRequestCode] = (resultCode, data) =>
            {
                var token = data?.GetStringExtra(ChooseAccountActivity.ExtraToken);
                if (resultCode == (int)Result.Ok && token != null)
                    callback.OnSuccess(new LoginResult(new AccessToken(token)));
                else if (resultCode == (int)Result.Canceled)
                    callback.OnCancel();
                else
                    callback.OnError(new FacebookException("Login failed"));
                return true;
            };
        }

        /// <summary>
        /// The permissions argument is ignored, and the chooser's answer is the only thing that
        /// decides the login.
        /// </summary>
        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions) =>
            activity.StartActivityForResult(ChooseAccountActivity.Create(activity, "facebook"), LoginRequestCode);
    }
}
