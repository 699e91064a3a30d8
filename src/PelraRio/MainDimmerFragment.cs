/*
 * Sliders page for the remote that MainActivity currently has in focus. On resume it positions the
 * SeekBar from the remote's UIValue1 and shows the formatted value, and when the user releases the
 * thumb it displays the new value and sends it to the remote through MainActivity. The touch
 * handler is attached on resume and removed on pause, so it is attached at most once while the
 * fragment is visible.
 */
using Android.Views;
using Android.OS;
using Android.Widget;
using GarlaVia;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace PelraRio
{
    public class MainDimmerFragment : BaseFragment
    {
        private SeekBar dimmer;

        /// <summary>
        /// Assumes the hosting activity is a MainActivity; it is null while the fragment is
        /// detached.
        /// </summary>
        public IUIRemote ViewModel => Activity != null ? ((MainActivity)Activity).FocusedRemote : null;

        public override void OnResume()
        {
            base.OnResume();
            dimmer.StopTrackingTouch += HandleStopTrackingTouch;

            // A missing remote or a UIValue1 that is not an integer leaves the slider where it was
            // and the value text unchanged.
            if (ViewModel != null && int.TryParse(ViewModel.UIValue1, out int pos))
            {
                dimmer.Progress = pos;

                if (Activity is MainActivity activity && activity.FocusedRemote != null)
                {
                    var text = string.Format(Activity.GetText(Resource.String.remote_value), dimmer.Progress);
                    activity.RemoteSetValueText(activity.FocusedRemote, text);
                }
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            dimmer.StopTrackingTouch -= HandleStopTrackingTouch;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.DimmerFrag, container, false);
            dimmer = view.FindViewById<SeekBar>(Resource.Id.progress_vertical);
            return view;
        }

        /// <summary>
        /// The remote is commanded only when the thumb is released, not for every intermediate
        /// progress change.
        /// </summary>
        private async void HandleStopTrackingTouch(object sender, SeekBar.StopTrackingTouchEventArgs e)
        {
            if (Activity is MainActivity activity && activity.FocusedRemote != null)
            {
                var text = string.Format(Activity.GetText(Resource.String.remote_value), dimmer.Progress);
                activity.RemoteSetValueText(activity.FocusedRemote, text);

                // hier wird der command gegeben
                await activity.RemoteSetValue(activity.FocusedRemote, dimmer.Progress);

            }


        }
    }
}
