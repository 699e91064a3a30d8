/*
 * Lets the user request a password reset link by email. SetupUI wires up the email field, the send
 * button and the buttons of an overlay shown after sending. The send button stays disabled until
 * the email field holds text. Sending hides the keyboard and shows a busy overlay while the API
 * call is awaited, then reveals the email-sent overlay. From that overlay, OK closes the screen
 * and Retry hides the overlay to return to the form.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using GarlaVia;
using Android.Text;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ForgotPasswordActivity : BaseActivity
    {
        TextInputLayout textInputEmail;
        Button buttonSend;

        protected override int LayoutResource
        {
            get { return Resource.Layout.activity_forgot_password; }
        }

        /// <summary>
        /// Overlay shown once the reset request has completed; it is looked up in SetupUI, so it is
        /// null until that has run.
        /// </summary>
        protected View EmailSentOverlay { get; private set; }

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

            Toolbar.SetNavigationIcon(Resource.Drawable.ic_open_in_new_black_24dp);
            SetTitle(Resource.String.forgot_password_screen_title, true);

            EmailSentOverlay = FindViewById(Resource.Id.emailSentOverlay);

            textInputEmail = FindViewById<TextInputLayout>(Resource.Id.textinputEmail);
            textInputEmail.EditText.AfterTextChanged += TextChangedHandler;

            buttonSend = FindViewById<Button>(Resource.Id.buttonSend);
            buttonSend.Click += HandleSendClick;
            // Starts disabled because AfterTextChanged only fires on edits, so an untouched empty
            // field would otherwise still allow sending.
            buttonSend.Enabled = false;
            FindViewById<Button>(Resource.Id.buttonOk).Click += HandleOkClick;
            FindViewById<Button>(Resource.Id.buttonRetry).Click += HandleRetryClick;
        }

        void TextChangedHandler(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            var editText = sender as EditText;
            if (editText != null)
            {
                // Any non-empty text enables sending and no email format is checked here, so a
                // single character such as "a" is accepted.
                if (editText.Text.Length > 0)
                {
                    buttonSend.Enabled = true;
                    return;
                }
                buttonSend.Enabled = false;
            }
        }

        async void HandleSendClick(object sender, EventArgs e)
        {
            UXSupport.HideKeyboard(this, textInputEmail);
            ShowBusyOverlay();
            var email = textInputEmail.EditText.Text;
            // The call's result is not inspected; the sent overlay appears whenever the await
            // completes.
            await App.Api.SendPasswordResetLink(email);
            HideBusyOverlay();

            ShowEmailSentOverlay();
        }

        void HandleOkClick(object sender, EventArgs e)
        {
            Finish();
        }

        void HandleRetryClick(object sender, EventArgs e)
        {
            // Only the overlay is hidden; the email field keeps its text, so the send button stays
            // enabled for another attempt.
            HideEmailSentOverlay();
        }

        public virtual void ShowEmailSentOverlay()
        {
            EmailSentOverlay.Visibility = ViewStates.Visible;
        }

        public virtual void HideEmailSentOverlay()
        {
            EmailSentOverlay.Visibility = ViewStates.Gone;
        }
    }
}
