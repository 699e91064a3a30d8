/*
 * Email registration screen. Three fields are checked on every text change, and the create button
 * is on only when email and password are non-blank and the confirmation matches. Tapping create
 * sends a new profile with the email, plus the password, to App.Api.Register behind a busy
 * overlay. On success it shows a toast with the returned email and moves to the main screen. On
 * failure it hides the overlay and marks the email field if the user already exists.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden)]
	public class RegisterEmailActivity : BaseActivity
	{
        Button buttonCreate;
        TextInputLayout textInputEmail;
        TextInputLayout textInputPassword;
        TextInputLayout textInputConfirmPassword;

        protected override int LayoutResource => Resource.Layout.activity_register_email;

        /// <summary>
        /// The toolbar's home arrow closes this screen instead of navigating up.
        /// </summary>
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
            SetTitle(Resource.String.register_title, true);

            buttonCreate = FindViewById<Button>(Resource.Id.buttonCreate);

            textInputEmail = FindViewById<TextInputLayout>(Resource.Id.textInputEmail);
            textInputPassword = FindViewById<TextInputLayout>(Resource.Id.textInputPassword);
            textInputConfirmPassword = FindViewById<TextInputLayout>(Resource.Id.textInputConfirmPassword);

            // Each edit in any of the three fields re-runs the same check, so the button state
            // follows the latest text.
            textInputEmail.EditText.AfterTextChanged += CheckFields;
            textInputPassword.EditText.AfterTextChanged += CheckFields;
            textInputConfirmPassword.EditText.AfterTextChanged += CheckFields;

            buttonCreate.Click += HandleCreateClick;
            // Starts disabled because all fields are empty at first.
            buttonCreate.Enabled = false;
        }

        void CheckFields(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            // Password and confirmation must match exactly. For example, "abc" and "abc " differ,
            // and two blank passwords match but still fail the non-blank test.
            var fieldsFilled = !String.IsNullOrWhiteSpace(textInputEmail.EditText.Text) && !String.IsNullOrWhiteSpace(textInputPassword.EditText.Text) && textInputPassword.EditText.Text == textInputConfirmPassword.EditText.Text;
            buttonCreate.Enabled = fieldsFilled;
        }

		/// <summary>
		/// The fields are read at tap time. The overlay stays up when success leads to navigation
		/// and is hidden on every failure.
		/// </summary>
		async void HandleCreateClick(object sender, System.EventArgs e)
        {
            var email = textInputEmail.EditText.Text;
            var password = textInputPassword.EditText.Text;

            ShowBusyOverlay();

            var user = new UserProfile { Email = email };
            var res = await App.Api.Register(user, password);

            if (res.IsOk)
            {
                var okMsg = this.Resources.GetString(Resource.String.registration_completed);
                Toast.MakeText(this, string.Format(okMsg, res.Data.Email), ToastLength.Long).Show();

                BaseActivity.NavigateToMain(this);
            }
            else
            {
                // Only this error code gets a message on a field. Other failures just hide the
                // overlay.
                if (res.ErrorCode == "USER-ALREADY-EXISTS")
                {
                    textInputEmail.Error = Resources.GetString(Resource.String.register_user_already_exist);
                }
                HideBusyOverlay();
            }
        }
	}
}
