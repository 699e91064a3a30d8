// Stand-in for the sign-in account chooser: offers the account in YESLY_GOOGLE_ACCOUNT / YESLY_FACEBOOK_ACCOUNT; a tap returns "<provider>:<email>:<name>".
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Accounts
{
    public class ChooseAccountActivity : Activity
    {
        internal const string ExtraProvider = "provider";
        internal const string ExtraEmail = "authAccount";
        internal const string ExtraName = "name";
        internal const string ExtraToken = "token";

        internal static Intent Create(Context context, string provider) =>
            new Intent(context, typeof(ChooseAccountActivity)).PutExtra(ExtraProvider, provider);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var provider = Intent.GetStringExtra(ExtraProvider);
            // Offers at most one account, read from an environment variable, where Android's
            // chooser lists the accounts the phone holds.
            var account = Environment.GetEnvironmentVariable(provider == "google" ? "YESLY_GOOGLE_ACCOUNT" : "YESLY_FACEBOOK_ACCOUNT")?.Trim();
            var builder = new AlertDialog.Builder(this)
                .SetTitle(provider == "google" ? "Choose an account" : "Log in with Facebook")
                .SetNegativeButton("Cancel", (s, e) => Answer(Result.Canceled, null));
            if (string.IsNullOrEmpty(account))
            {
                builder.SetMessage("No account on this phone");
            }
            else
            {
                int cut = account.IndexOfAny(new[] { ' ', ':' });
                var email = cut < 0 ? account : account.Substring(0, cut);
                var name = cut < 0 ? email.Split('@')[0] : account.Substring(cut + 1).Trim();
                // The token is plain provider:email:name text, not one issued by a sign-in
                // service.
                builder.SetPositiveButton($"{name} ({email})", (s, e) => Answer(Result.Ok, new Intent()
                        .PutExtra(ExtraEmail, email).PutExtra(ExtraName, name).PutExtra(ExtraToken, $"{provider}:{email}:{name}")));
            }
            builder.Show().CancelEvent += (s, e) => Answer(Result.Canceled, null);
        }

        void Answer(Result result, Intent data)
        {
            SetResult(result, data);
            Finish();
        }
    }
}
