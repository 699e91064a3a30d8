/*
 * One progress screen for three update steps, chosen by IsDownload and then IsReboot. If both are
 * true, download wins. On resume, download and install await the hosting DeviceUpdateActivity's
 * operation with ProgressUpdate as callback, then switch to the success or error screen. The
 * reboot step only shows the pulsing image and never leaves this screen by itself.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using GarlaVia;
using System;

namespace PelraRio
{
    public class DeviceUpdateProgressFragment : BaseFragment
    {
        private TextView progressPercentage;
        private TextView title;
        private TextView subtitle;
        private ProgressBar progressBar;
        private View progressContainer;
        private ImageView pulseImage;

        /// <summary>
        /// Both flags are read in OnResume and must be set before the fragment resumes.
        /// </summary>
        public bool IsDownload { get; set; }
        public bool IsReboot { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.device_update_progress, container, false);
            title = view.FindViewById<TextView>(Resource.Id.title);
            subtitle = view.FindViewById<TextView>(Resource.Id.subtitle);
            progressPercentage = view.FindViewById<TextView>(Resource.Id.percentage);
            progressBar = view.FindViewById<ProgressBar>(Resource.Id.prog_bar);
            progressContainer = view.FindViewById<View>(Resource.Id.progressContainer);
            pulseImage = view.FindViewById<ImageView>(Resource.Id.pulse);

            return view;
        }

        public override void OnPause()
        {
            base.OnPause();
            // The animation is stopped while paused; OnResume starts it again through
            // SetupUIReboot.
            pulseImage.ClearAnimation();
        }

        /// <summary>
        /// Each resume runs the chosen step again, so coming back to this screen restarts a
        /// download or install.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();

            if (Activity is DeviceUpdateActivity activity)
            {
                if (IsDownload)
                {
                    SetupUIDownloading();

                    if (await activity.DownloadFirmware(ProgressUpdate))
                    {
                        activity.ShowDownloadOkFragment();
                    }
                    else
                    {
                        // IsDownload is true here, so the error screen's retry restarts the
                        // download.
                        activity.ShowErrorFragment(IsDownload);
                    }
                }
                else if (IsReboot)
                {
                    SetupUIReboot();
                }
                else
                {
                    SetupUIUpdating();

                    if (await activity.UpdateFirmware(ProgressUpdate))
                    {
                        activity.ShowRebootFragment();
                    }
                    else
                    {
                        // IsDownload is false here, so the error screen's retry restarts the
                        // install.
                        activity.ShowErrorFragment(IsDownload);
                    }
                }
            }
        }

        private void SetupUIDownloading()
        {
            title.Text = Resources.GetString(Resource.String.device_update_progress_download_title);
            subtitle.Text = Resources.GetString(Resource.String.device_update_progress_download_subtitle);

            UXSupport.SetVisible(progressContainer, true, ViewStates.Invisible);
            UXSupport.SetVisible(pulseImage, false, ViewStates.Gone);

            pulseImage.ClearAnimation();
        }

        private void SetupUIUpdating()
        {
            title.Text = Resources.GetString(Resource.String.device_update_progress_update_title);
            subtitle.Text = Resources.GetString(Resource.String.device_update_progress_update_subtitle);

            UXSupport.SetVisible(progressContainer, true, ViewStates.Invisible);
            UXSupport.SetVisible(pulseImage, false, ViewStates.Gone);

            pulseImage.ClearAnimation();
        }


        private void SetupUIReboot()
        {
            title.Text = Resources.GetString(Resource.String.device_update_progress_reboot_title);
            subtitle.Text = Resources.GetString(Resource.String.device_update_progress_reboot_subtitle);

            UXSupport.SetVisible(progressContainer, false, ViewStates.Gone);
            UXSupport.SetVisible(pulseImage, true, ViewStates.Invisible);

            // The pulse only animates when the image's drawable is an AnimationDrawable; any other
            // drawable stays still.
            if (pulseImage.Drawable is Android.Graphics.Drawables.AnimationDrawable animation)
            {
                animation.Run();
            }
        }

        private void ProgressUpdate(int percentage)
        {
            // Updates that arrive while CanUpdateUi is false are dropped; for example 42 shows
            // "42%" and sets the bar to 42.
            if (CanUpdateUi)
            {
                progressPercentage.Text = string.Format("{0}%", percentage);
                progressBar.Progress = percentage;
            }

        }
    }
}
