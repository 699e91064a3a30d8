/*
 * Shows the signed-in user's name and email from App.Configuration and offers profile deletion
 * through a confirmation dialog. The name row is hidden when no name is configured, leaving only
 * the email row. Tapping the profile header opens an OK/Cancel dialog with the delete wording.
 */
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    public class ProfileFragment : BaseFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_callback_listview, container, false);

            ViewGroup nameLayout = view.FindViewById<ViewGroup>(Resource.Id.nameLayout);
            ViewGroup emailLayout = view.FindViewById<ViewGroup>(Resource.Id.emailLayout);
            View profileLayout = view.FindViewById<ViewGroup>(Resource.Id.profileLayout);
            profileLayout.FindViewById<TextView>(Resource.Id.title).SetText(Resource.String.profile_header);

            // Trim removes the joining space when a part is missing: a given name "X" with no last
            // name gives "X " and then "X"; both empty give "".
            string fullName = (App.Configuration.UserGivenName + " " + App.Configuration.UserLastName).Trim();
            if (fullName == "")
            {
                UXSupport.SetVisible(nameLayout, false, ViewStates.Gone);
                emailLayout.FindViewById<TextView>(Resource.Id.text).Text = App.Configuration.UserEmail;
                emailLayout.FindViewById<TextView>(Resource.Id.title).SetText(Resource.String.profile_email_title);
            }
            else
            {
                nameLayout.FindViewById<TextView>(Resource.Id.text).Text = fullName;
                nameLayout.FindViewById<TextView>(Resource.Id.title).SetText(Resource.String.profile_title);
                emailLayout.FindViewById<TextView>(Resource.Id.text).Text = App.Configuration.UserEmail;
                emailLayout.FindViewById<TextView>(Resource.Id.title).SetText(Resource.String.profile_email_title);
            }

            profileLayout.Clickable = true;
            profileLayout.Click += (sender, e) =>
            {
                var dialog = OkCancelDialogFragment.Create(Context, 0, Resource.String.delete_profile_question_title, Resource.String.delete_profile_question_text, Resource.String.delete_action);
                // This handler only shows the dialog; it deletes nothing itself.
                dialog.Show(FragmentManager, "DIALOG");
            };

            return view;
        }
    }
}
