/*
 * Error screen shared by a failed firmware download and a failed install. IsDownload chooses the
 * texts and which step the retry button restarts in the hosting DeviceUpdateActivity.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    public class DeviceUpdateErrorFragment : BaseFragment
    {
        private TextView title;
        private TextView subtitle;
        private Button buttonRetry;
        /// <summary>
        /// Must be set before the view is created, because SetupUI reads it from OnCreateView and
        /// it is not reapplied afterwards.
        /// </summary>
        public bool IsDownload { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.device_update_error, container, false);
            title = view.FindViewById<TextView>(Resource.Id.title);
            subtitle = view.FindViewById<TextView>(Resource.Id.subtitle);
            buttonRetry = view.FindViewById<Button>(Resource.Id.btn_red);

            SetupUI();

            return view;
        }

        private void SetupUI()
        {
            title.SetText(IsDownload ? Resource.String.device_update_error_download_title : Resource.String.device_update_error_update_title);
            subtitle.SetText(IsDownload ? Resource.String.device_update_error_download_text : Resource.String.device_update_error_update_text);

            buttonRetry.Click += ButtonRetryHandler;
        }

        /// <summary>
        /// Retry restarts the step that failed: downloading when IsDownload is true, updating
        /// otherwise.
        /// </summary>
        private void ButtonRetryHandler(object sender, System.EventArgs e)
        {
            if (Activity is DeviceUpdateActivity activity)
            {
                if (IsDownload)
                {
                    activity.ShowDownloadingFragment();
                }
                else
                {
                    activity.ShowUpdatingFragment();
                }
            }
        }
    }
}
