/*
 * Registration screen offering Google, Facebook or email sign-up, plus a way to sign in instead.
 * The social buttons show a busy overlay and ask App.Platform to start the provider flow, passing
 * HandleGoogleToken or HandleFacebookToken to receive the token. The callback returned from each
 * call is stored, and OnActivityResult or the IFacebookCallback methods later invoke it. The token
 * handlers call the API and pass the result to CheckSocialRegisterResult, which shows a toast,
 * navigates to the main screen on success and hides the busy overlay. Back handling depends on
 * whether the launching intent asked for a toolbar.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;
using Newtonsoft.Json;
using System;
using Xamarin.Facebook;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", WindowSoftInputMode = SoftInput.AdjustPan | SoftInput.StateHidden, ScreenOrientation = ScreenOrientation.Portrait)]
    public class RegisterActivity : BaseActivity, IFacebookCallback
    {
        /// <summary>
        /// Request code passed to FinishActivity on exit, which closes any activity this one
        /// started with that code.
        /// </summary>
        const int RequestUserExit = 1002;
        /// <summary>
        /// Read from the launching intent, defaulting to false; it decides both whether the toolbar
        /// is shown and how back presses behave.
        /// </summary>
        bool showToolbar;

        /// <summary>
        /// Returned by App.Platform when the Google flow starts and invoked with the result intent;
        /// it is cleared after each Google result so a stale callback is not reused.
        /// </summary>
        Action<object> platformServiceGoogleSigninCallback;
        /// <summary>
        /// Receives every non-Google activity result as a (requestCode, resultCode, data) tuple. It
        /// also receives the Facebook outcomes: null on cancel, the exception on error and the
        /// result object on success. It is never cleared.
        /// </summary>
        Action<object> platformServiceFacebookSigninCallback;

        protected override int LayoutResource
        {
            get { return Resource.Layout.activity_register; }
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            SetTitle(Resource.String.create_your_profile_title, false);

            showToolbar = Intent.GetBooleanExtra(Constants.CommonShowToolbar, false);
            if (showToolbar)
            {
                Toolbar.SetNavigationIcon(Resource.Drawable.icon_arrow_back_black_24dp);
                ToolbarText.SetText(Resource.String.create_your_profile_title);
            }
            else
            {
                UXSupport.SetVisible(Toolbar, false);
            }

            FindViewById<Button>(Resource.Id.buttonGoogle).Click += HandleGoogleClick;
            FindViewById<Button>(Resource.Id.buttonFacebook).Click += HandleFacebookClick;
            FindViewById<Button>(Resource.Id.buttonEmail).Click += HandleEmailClick;
            FindViewById<Button>(Resource.Id.buttonSignin).Click += HandleSigninClick;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // Up navigates explicitly to the main screen rather than to whatever activity lies
                // beneath this one.
                BaseActivity.NavigateToMain(this);
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }


        public override void OnBackPressed()
        {
            if (showToolbar)
            {
                base.OnBackPressed();
                return;
            }

            // Without a toolbar, a single back press does not leave; only a repeated press, as
            // judged by IsDoubleBackPressed, sets result Ok and exits.
            if (IsDoubleBackPressed(Resource.String.tap_again_to_exit, 5000))
            {
                SetResult(Result.Ok);
                FinishActivity(RequestUserExit);
                base.OnBackPressed();
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // The Google result is matched by request code; every other request code is forwarded
            // to the Facebook callback.
            if (requestCode == PlatformService.GOOGLE_SIGNIN_REQUEST) //GoogleService RC_SIGN_IN
            {
                if (resultCode == Result.Ok)
                {
                    platformServiceGoogleSigninCallback?.Invoke(data);
                }
                else
                {
                    // A cancelled or failed Google sign-in never reaches HandleGoogleToken, so the
                    // busy overlay must be hidden here.
                    HideBusyOverlay();
                }

                platformServiceGoogleSigninCallback = null;
            }
            else
            {
                platformServiceFacebookSigninCallback?.Invoke(new Tuple<int, int, Intent>(requestCode, (int)resultCode, data));
            }
        }

        void IFacebookCallback.OnCancel()
        {
            platformServiceFacebookSigninCallback?.Invoke(null);
        }

        void IFacebookCallback.OnError(FacebookException error)
        {
            platformServiceFacebookSigninCallback?.Invoke(error);
        }

        void IFacebookCallback.OnSuccess(Java.Lang.Object obj)
        {
            platformServiceFacebookSigninCallback?.Invoke(obj);
        }

        async void HandleGoogleClick(object sender, EventArgs e)
        {
            ShowBusyOverlay();

            platformServiceGoogleSigninCallback = await App.Platform.GetGoogleIdentityToken(this, HandleGoogleToken);
        }

        async void HandleGoogleToken(string identityToken)
        {
            // A null token yields a null result, which CheckSocialRegisterResult reports as a
            // failed registration.
            var apiResult = identityToken == null ? null : await App.Api.TryGoogleSignin(identityToken);
            CheckSocialRegisterResult(apiResult);
        }

        async void HandleFacebookClick(object sender, EventArgs e)
        {
            ShowBusyOverlay();

            platformServiceFacebookSigninCallback = await App.Platform.GetFacebookIdentityToken(this, HandleFacebookToken);
        }

        async void HandleFacebookToken(string authToken)
        {
            // Unlike the Google path, a null Facebook token hides the overlay with no failure
            // toast.
            if (authToken != null)
            {
                CheckSocialRegisterResult(await App.Api.TryFacebookSignin(authToken));
            }
            else
            {
                HideBusyOverlay();
            }
        }

        void CheckSocialRegisterResult(ApiResult<UserProfile> res)
        {
            if (res != null && res.IsOk)
            {
                var template = Resources.GetString(Resource.String.toast_user_registered_ok);
                // The toast text is the string resource formatted with the registered user's
                // email.
                Android.Widget.Toast.MakeText(this, string.Format(template, res.Data.Email), ToastLength.Long).Show();

                BaseActivity.NavigateToMain(this);
            }
            else
            {
                Android.Widget.Toast.MakeText(this, Resource.String.toast_user_registered_failed, ToastLength.Long).Show();
            }

            // Runs on both outcomes, so the overlay shown by the button handlers is cleared even
            // after success has already navigated to the main screen.
            HideBusyOverlay();
        }

        void HandleEmailClick(object sender, EventArgs e)
        {
            StartActivity(typeof(RegisterEmailActivity));
        }

        void HandleSigninClick(object sender, EventArgs e)
        {
            StartActivity(typeof(SignInActivity));
        }
    }
}
