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

        private string title, text, ok, cancel;

        public static OkCancelDialogFragment Create(Context context, int icon, int title, int text, int ok)
        {
            return Create(context.GetString(title), context.GetString(text), context.GetString(ok), context.GetString(Resource.String.dialog_button_cancel));
        }

        public static OkCancelDialogFragment Create(string title, string text, string ok, string cancel)
        {
            return new OkCancelDialogFragment { title = title, text = text, ok = ok, cancel = cancel };
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetMessage(text)
                .SetPositiveButton(ok, (sender, e) => (Activity as IOkCancel)?.Ok())
                .SetNegativeButton(cancel, (sender, e) => (Activity as IOkCancel)?.Cancel())
                .Create();
        }
    }
}
