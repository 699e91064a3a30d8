/*
 * Offers a firmware update, showing the version from the hosting DeviceUpdateActivity. Its button
 * moves the activity to the downloading step after a short pause.
 */
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    public class DeviceUpdateNewFragment : BaseFragment
    {
        private TextView title;
        private TextView versionNumber;
        private TextView versionName;
        private Button buttonDownload;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.device_update_new, container, false);
            title = view.FindViewById<TextView>(Resource.Id.title);
            versionName = view.FindViewById<TextView>(Resource.Id.version_name);
            versionNumber = view.FindViewById<TextView>(Resource.Id.version_number);
            buttonDownload = view.FindViewById<Button>(Resource.Id.btn_blue);

            SetupUI();

            return view;
        }

        public override async void OnResume()
        {
            base.OnResume();
        }

        private void SetupUI()
        {
            if (Activity is DeviceUpdateActivity activity)
            {
                // When the device already runs the offered version, the title and label switch to
                // reinstall wording; otherwise the layout's default texts stay.
                if (activity.DeviceVersion == activity.FirmwareUpdate.VersionNumber)
                {
                    title.SetText(Resource.String.device_update_new_reinstall_title);
                    versionName.SetText(Resource.String.device_update_new_reinstall_newer_version);
                }

                versionNumber.Text = activity.FirmwareUpdate.VersionNumber.ToString() ?? "";
            }

            buttonDownload.Click += HandleDownload;
        }

        private async void HandleDownload(object sender, System.EventArgs e)
        {
            if (Activity is DeviceUpdateActivity activity)
            {
                // The one-second wait runs before the step change; the activity reference was
                // taken before the wait.
                await Task.Delay(1000);
                activity.ShowDownloadingFragment();
            }
        }

    }
}
