/*
 * Builds a two-button confirmation dialog. Its title, message and button labels travel in the
 * arguments Bundle, which Android restores when it recreates the fragment. The buttons cast the
 * hosting activity to IOkCancel at click time, so the result goes to whichever activity hosts the
 * dialog then. An activity that doesn't implement the interface gets no call.
 */
using Android.App;
using Android.Content;
using Android.OS;
using PelraRio;

namespace GarlaVia
{
    public class OkCancelDialogFragment : Android.Support.V4.App.DialogFragment
    {
        public interface IOkCancel
        {
            void Ok();
            void Cancel();
        }

        public static OkCancelDialogFragment Create(Context context, int icon, int title, int text, int ok)
        {
            // The cancel label always comes from the dialog_button_cancel resource.
            return Create(context.GetString(title), context.GetString(text), context.GetString(ok), context.GetString(Resource.String.dialog_button_cancel));
        }

        public static OkCancelDialogFragment Create(string title, string text, string ok, string cancel)
        {
            // The texts go in the arguments, which Android gives back to the fragment it recreates
            var fragment = new OkCancelDialogFragment { Arguments = new Bundle() };
            fragment.Arguments.PutString("title", title);
            fragment.Arguments.PutString("text", text);
            fragment.Arguments.PutString("ok", ok);
            fragment.Arguments.PutString("cancel", cancel);
            return fragment;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new AlertDialog.Builder(Activity)
                .SetTitle(Arguments.GetString("title"))
                .SetMessage(Arguments.GetString("text"))
                .SetPositiveButton(Arguments.GetString("ok"), (sender, e) => (Activity as IOkCancel)?.Ok())
                .SetNegativeButton(Arguments.GetString("cancel"), (sender, e) => (Activity as IOkCancel)?.Cancel())
                .Create();
        }
    }
}
