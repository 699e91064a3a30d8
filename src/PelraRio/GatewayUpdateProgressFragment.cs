/*
 * Runs one download or apply step and shows its progress. On its first resume it calls the
 * activity's DownloadFirmware or UpdateFirmware with ProgressUpdate as the callback, then moves to
 * the download-OK, up-to-date check or error page depending on the result. Downloading shows a
 * percentage and a bar; applying hides them and plays a pulse animation, as the activity ignores
 * progress messages while the gateway reboots.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace PelraRio
{
    public class GatewayUpdateProgressFragment : GarlaVia.BaseFragment
    {
        private TextView progressPercentage;
        private TextView title;
        private TextView subtitle;
        private ProgressBar progressBar;
        private View progressContainer;
        private ImageView pulseImage;
        /// <summary>
        /// Keeps a later resume, for example after returning from another screen, from starting the
        /// operation again.
        /// </summary>
        private bool isStarted;

        /// <summary>
        /// Set by the activity before the fragment is shown.
        /// </summary>
        public bool IsDownload { get; set; } = true;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var itemView = inflater.Inflate(Resource.Layout.fragment_gateway_update_progress, container, false);
            this.title = itemView.FindViewById<TextView>(Resource.Id.textview_title);
            this.subtitle = itemView.FindViewById<TextView>(Resource.Id.dialog_subtitle);
            this.progressPercentage = itemView.FindViewById<TextView>(Resource.Id.progress_percentage);
            this.progressBar = itemView.FindViewById<ProgressBar>(Resource.Id.progress_bar);
            this.progressContainer = itemView.FindViewById<View>(Resource.Id.progress_container);
            this.pulseImage = itemView.FindViewById<ImageView>(Resource.Id.pulse_image);
            return itemView;
        }

        public override void OnPause()
        {
            base.OnPause();
            // Stops the pulse animation while paused; it is not restarted on resume because
            // isStarted skips the setup.
            this.pulseImage.ClearAnimation();
        }

        public override async void OnResume()
        {
            base.OnResume();

            var activity = Activity as GatewayUpdateActivity;
            if (activity != null && !this.isStarted)
            {
                this.isStarted = true;
                if (this.IsDownload)
                {
                    SetupUIDownloading();
                    if (await activity.DownloadFirmware(ProgressUpdate))
                        activity.ShowDownloadOkFragment();
                    else
                        activity.ShowErrorFragment(this.IsDownload);
                }
                else
                {
                    SetupUIUpdating();
                    if (await activity.UpdateFirmware(ProgressUpdate))
                        activity.ShowUpdateCheckFragment(false, true);
                    else
                        activity.ShowErrorFragment(this.IsDownload);
                }
            }
        }

        private void SetupUIDownloading()
        {
            this.title.Text = base.Resources.GetString(Resource.String.gateway_update_progress_downloading_title);
            this.subtitle.Text = base.Resources.GetString(Resource.String.gateway_update_progress_downloading);
            GarlaVia.UXSupport.SetVisible(progressContainer, true, ViewStates.Invisible);
            GarlaVia.UXSupport.SetVisible(pulseImage, false, ViewStates.Gone);
            pulseImage.ClearAnimation();
        }

        private void SetupUIUpdating()
        {
            this.title.Text = base.Resources.GetString(Resource.String.gateway_update_progress_updating_title);
            this.subtitle.Text = base.Resources.GetString(Resource.String.gateway_update_progress_updating);
            GarlaVia.UXSupport.SetVisible(progressContainer, false, ViewStates.Gone);
            GarlaVia.UXSupport.SetVisible(pulseImage, true, ViewStates.Invisible);
            if (pulseImage.Drawable is Android.Graphics.Drawables.AnimationDrawable animation)
                animation.Run();
        }

        /// <summary>
        /// Called from the activity's MQTT handler; values come from one payload byte, so they
        /// range from 0 to 255.
        /// </summary>
        private void ProgressUpdate(int percentage)
        {
            if (CanUpdateUi)
            {
                this.progressPercentage.Text = $"{percentage}%";
                this.progressBar.Progress = percentage;
            }
        }
    }
}
