/*
 * Collects the recipient's given name, last name and email for the share wizard. On every change
 * each field writes its text into the ShareInfo of the host ShareNewActivity and then calls
 * FormsCompiled. That method enables next only when both names are filled and the email is valid.
 * Update fills the fields from ShareInfo again when the fragment is rebuilt, such as after going
 * back.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Android.Text;
using GarlaVia;

namespace PelraRio
{
    public class ShareUserFragment : BaseFragment
    {
        private TextView title;
        private TextView text;

        private TextInputLayout name;
        private TextInputLayout lastName;
        private TextInputLayout email;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.frag_share_user, container, false);

            title = view.FindViewById<TextView>(Resource.Id.title);
            text = view.FindViewById<TextView>(Resource.Id.text);

            name = view.FindViewById<TextInputLayout>(Resource.Id.share_name);
            lastName = view.FindViewById<TextInputLayout>(Resource.Id.share_last_name);
            email = view.FindViewById<TextInputLayout>(Resource.Id.share_email);

            // Handlers are added before Update, so filling the fields there raises them too and
            // writes the same values back.
            name.EditText.AfterTextChanged += HandleNameChanged;
            lastName.EditText.AfterTextChanged += HandleLastNameChanged;
            email.EditText.AfterTextChanged += HandleEmailChanged;

            Update();

            return view;
        }

        private void HandleNameChanged(object sender, EventArgs e)
        {
            // The null check skips the update when the fragment is not attached to a
            // ShareNewActivity.
            var activity = Activity as ShareNewActivity;
            if (activity != null)
            {
                activity.ShareInfo.RecipientGivenName = name.EditText.Text;
                activity.FormsCompiled();
            }
        }

        private void HandleLastNameChanged(object sender, EventArgs e)
        {
            var activity = Activity as ShareNewActivity;
            if (activity != null)
            {
                activity.ShareInfo.RecipientLastName = lastName.EditText.Text;
                activity.FormsCompiled();
            }
        }

        private void HandleEmailChanged(object sender, EventArgs e)
        {
            var activity = Activity as ShareNewActivity;
            if (activity != null)
            {
                activity.ShareInfo.RecipientEmail = email.EditText.Text;
                activity.FormsCompiled();
            }
        }

        private void Update()
        {
            var activity = Activity as ShareNewActivity;
            if (activity != null)
            {
                name.EditText.Text = activity.ShareInfo.RecipientGivenName;
                lastName.EditText.Text = activity.ShareInfo.RecipientLastName;
                email.EditText.Text = activity.ShareInfo.RecipientEmail;

                // Checks the form again so next matches the restored values; with all three fields
                // filled, next stays enabled on return.
                activity.FormsCompiled();
            }
        }
    }
}
