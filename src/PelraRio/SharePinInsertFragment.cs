/*
 * Shows the PIN entry step and reports every edit of the PIN field to ShareNewActivity through
 * UpdateSharePin. That method keeps next enabled only for a five-character PIN.
 */
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    public class SharePinInsertFragment : BaseFragment
    {
        private TextView title;
        private TextView text;

        private TextInputLayout pin;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.frag_share_insert_pin, container, false);

            title = view.FindViewById<TextView>(Resource.Id.title);
            text = view.FindViewById<TextView>(Resource.Id.text);

            pin = view.FindViewById<TextInputLayout>(Resource.Id.share_pin);

            // Subscribed before Update runs, so the text set there also raises this handler.
            pin.EditText.AfterTextChanged += HandleTextChanged;

            Update();

            return view;
        }

        private void HandleTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            var activity = Activity as ShareNewActivity;
            if (activity != null)
            {
                activity.UpdateSharePin(pin.EditText.Text);
            }
        }

        /// <summary>
        /// Fills the field from ShareInfo.Pin, which HandleNextClick empties before this step, and
        /// reports it once so the next button matches the field.
        /// </summary>
        private void Update()
        {
            var activity = Activity as ShareNewActivity;
            pin.EditText.Text = activity.ShareInfo.Pin;
            activity.UpdateSharePin(pin.EditText.Text);
        }
    }
}
