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

        private int icon;
        private string title, text, ok, cancel;

        public static OkCancelDialogFragment Create(Context context, int icon, int title, int text, int ok)
        {
            var dialog = Create(context.GetString(title), context.GetString(text), context.GetString(ok), context.GetString(Resource.String.dialog_button_cancel));
            dialog.icon = icon;
            return dialog;
        }

        public static OkCancelDialogFragment Create(string title, string text, string ok, string cancel)
        {
            return new OkCancelDialogFragment { title = title, text = text, ok = ok, cancel = cancel };
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var builder = new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetMessage(text)
                .SetPositiveButton(ok, (sender, e) => (Activity as IOkCancel)?.Ok())
                .SetNegativeButton(cancel, (sender, e) => (Activity as IOkCancel)?.Cancel());
            if (icon != 0)
            {
                builder.SetIcon(icon);
            }
            return builder.Create();
        }
    }
}
