/*
 * Shows the screen after a firmware download succeeds, with fixed title and subtitle texts. Its
 * button asks the hosting DeviceUpdateActivity to move on to the updating step.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    public class DeviceUpdateDownloadOkFragment : BaseFragment
    {
        private Button buttonUpdate;
        private TextView title;
        private TextView subtitle;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.device_update_done, container, false);
            title = view.FindViewById<TextView>(Resource.Id.title);
            subtitle = view.FindViewById<TextView>(Resource.Id.subtitle);
            buttonUpdate = view.FindViewById<Button>(Resource.Id.btn_blue);

            SetupUI();

            return view;
        }

        private void SetupUI()
        {
            title.Text = Resources.GetString(Resource.String.device_update_done_title);
            subtitle.Text = Resources.GetString(Resource.String.device_update_done_text);

            buttonUpdate.Click += HandleUpdate;
        }

        private void HandleUpdate(object sender, System.EventArgs e)
        {
            // If the fragment is hosted by any other activity, the click does nothing.
            if (Activity is DeviceUpdateActivity activity)
            {
                activity.ShowUpdatingFragment();
            }
        }
    }
}
