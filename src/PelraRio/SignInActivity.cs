/*
 * Sign-in screen offering email and password, Google and Facebook login, and a link to password
 * recovery. Password sign-in goes straight to App.Api. Each social flow starts through
 * App.Platform, which gets HandleGoogleToken or HandleFacebookToken and returns a callback. This
 * activity stores that callback and later calls it from OnActivityResult or from the Facebook
 * callback methods. Every flow shows the busy overlay when it starts, and failure and cancellation
 * paths hide it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using GarlaVia;
using System;
using Xamarin.Facebook;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden)]
    public class SignInActivity : BaseActivity, IFacebookCallback
    {
        /// <summary>
        /// Set only after a Google tap's platform call returns. Until then the null-conditional
        /// calls skip it.
        /// </summary>
        Action<object> platformServiceGoogleSigninCallback;
        /// <summary>
        /// Receives, as object, either a result tuple from OnActivityResult or the null, exception
        /// or result object from the Facebook callbacks.
        /// </summary>
        Action<object> platformServiceFacebookSigninCallback;

        Button buttonSignIn;
        TextInputLayout textInputEmail;
        TextInputLayout textInputPassword;
        
        protected override int LayoutResource => Resource.Layout.activity_sign_in;

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            Toolbar.SetNavigationIcon(Resource.Drawable.arrow_left3);
            SetTitle(Resource.String.sign_in, true);

            textInputEmail = FindViewById<TextInputLayout>(Resource.Id.textInputEmail);
            // Both fields share one handler, so every edit re-checks both.
            textInputEmail.EditText.AfterTextChanged += CheckFields;
            textInputPassword = FindViewById<TextInputLayout>(Resource.Id.textInputPassword);
            textInputPassword.EditText.AfterTextChanged += CheckFields;

            buttonSignIn = FindViewById<Button>(Resource.Id.buttonSignIn);
            buttonSignIn.Click += HandleSignInClick;
            // Starts disabled because both fields are empty at first.
            buttonSignIn.Enabled = false;

            var buttonGoogle = FindViewById<Button>(Resource.Id.buttonGoogle);
            buttonGoogle.Click += HandleGoogleClick;

            var buttonFacebook = FindViewById<Button>(Resource.Id.buttonFacebook);
            buttonFacebook.Click += HandleFacebookClick;

            var buttonForgotPassword = FindViewById<Button>(Resource.Id.buttonForgotPassword);
            buttonForgotPassword.Click += HandleForgotPasswordClick;
        }

        void CheckFields(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            // Both fields need some non-whitespace text. For example, a password of only spaces
            // keeps the button off.
            var fieldsFilled = !String.IsNullOrWhiteSpace(textInputEmail.EditText.Text) && !String.IsNullOrWhiteSpace(textInputPassword.EditText.Text);
            buttonSignIn.Enabled = fieldsFilled;
        }

        /// <summary>
        /// Canceled ends any flow with a toast and hides the overlay before the request code is
        /// checked. The Google request code passes the Intent to the stored Google callback. Any
        /// other request code is treated as Facebook.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Check if authentication was cancelled
            if (resultCode == Result.Canceled)
            {
                Toast.MakeText(this, Resource.String.sign_in_cancelled, ToastLength.Long).Show();
                HideBusyOverlay();
                return;
            }
            
            // Forward to proper platform service
            if (requestCode == PlatformService.GOOGLE_SIGNIN_REQUEST)
            {
                // A result code other than Ok or Canceled only hides the overlay, with no toast.
                if (resultCode == Result.Ok)
                    platformServiceGoogleSigninCallback?.Invoke(data);
                else
                    HideBusyOverlay();
            }
            else
            {
                // Always forward results when using External Authentication, as the callback is set on this side
                var parameters = Tuple.Create(requestCode, (int)resultCode, data);
                platformServiceFacebookSigninCallback?.Invoke(parameters);
            }
        }

        # region Facebook handler

        /// <summary>
        /// A cancelled Facebook login reaches the stored callback as null.
        /// </summary>
        void IFacebookCallback.OnCancel()
        {
            platformServiceFacebookSigninCallback?.Invoke(null);
        }

        /// <summary>
        /// Forwards the exception object itself to the stored callback.
        /// </summary>
        void IFacebookCallback.OnError(FacebookException error)
        {
            platformServiceFacebookSigninCallback?.Invoke(error);
        }

        /// <summary>
        /// Forwards the login result object unchanged.
        /// </summary>
        void IFacebookCallback.OnSuccess(Java.Lang.Object obj)
        {
            platformServiceFacebookSigninCallback?.Invoke(obj);
        }

        #endregion

        /// <summary>
        /// The awaited value is the callback that OnActivityResult later calls with the returned
        /// Intent.
        /// </summary>
        async void HandleGoogleClick(object sender, System.EventArgs e)
        {
            ShowBusyOverlay();

            platformServiceGoogleSigninCallback = await App.Platform.GetGoogleIdentityToken(this, HandleGoogleToken);
        }

        async void HandleGoogleToken(string identityToken)
        {
            // A null token skips the API call and passes null on, which CheckSocialRegisterResult
            // reports as a cancelled sign-in.
            ApiResult<GarlaVia.Model.UserProfile> res = identityToken != null ? await App.Api.TryGoogleSignin(identityToken) : null;

            CheckSocialRegisterResult(res);
        }

        async void HandleFacebookClick(object sender, System.EventArgs e)
        {
            ShowBusyOverlay();

            platformServiceFacebookSigninCallback = await App.Platform.GetFacebookIdentityToken(this, HandleFacebookToken);
        }

        /// <summary>
        /// Unlike the Google path, a null token hides the overlay without a toast.
        /// </summary>
        async void HandleFacebookToken(string authToken)
        {
            if (authToken != null)
            {
                var res = await App.Api.TryFacebookSignin(authToken);
                CheckSocialRegisterResult(res);
            }
            else
            {
                HideBusyOverlay();
            }
        }

        /// <summary>
        /// Success shows the returned email in a toast and starts navigation to the main screen. A
        /// null or failed result gets the cancelled toast. The overlay is hidden in both cases,
        /// after navigation has started.
        /// </summary>
        void CheckSocialRegisterResult(ApiResult<GarlaVia.Model.UserProfile> res)
        {
            if (res != null && res.IsOk)
            {
                var okMsg = this.Resources.GetString(Resource.String.signed_in_message);
                Toast.MakeText(this, string.Format(okMsg, res.Data.Email), ToastLength.Long).Show();

                BaseActivity.NavigateToMain(this);
            }
            else
            {
                Toast.MakeText(this, Resource.String.sign_in_cancelled, ToastLength.Long).Show();
            }

            HideBusyOverlay();
        }

        /// <summary>
        /// Sends the typed email and password, with a null mobile token, behind the busy overlay.
        /// </summary>
        async void HandleSignInClick(object sender, System.EventArgs e)
        {
            var email = textInputEmail.EditText.Text;
            var password = textInputPassword.EditText.Text;
            string mobileToken = null;

            ShowBusyOverlay();

            var res = await App.Api.TryPasswordSignin(email, password, mobileToken);

            if (res.IsOk)
            {
                ShowToast(Resource.String.signed_in_message, res.Data.Email);
                BaseActivity.NavigateToMain(this);
            }
            else
            {
                // UNAUTHORIZED marks the password field. Every failure shows the register_failed
                // toast and hides the overlay.
                if (res.ErrorCode == "UNAUTHORIZED")
                {
                    textInputPassword.Error = Resources.GetString(Resource.String.msg_invalid_email_or_password);
                }
                ShowToast(Resource.String.register_failed);
                HideBusyOverlay();
            }
        }

        /// <summary>
        /// Opens the password recovery screen on top of this one without finishing it.
        /// </summary>
        void HandleForgotPasswordClick(object sender, EventArgs e)
        {
            this.StartActivity(typeof(ForgotPasswordActivity));
        }    
    }
}
