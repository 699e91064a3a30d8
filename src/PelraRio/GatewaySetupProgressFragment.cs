/*
 * Shows gateway setup progress as three stages (Wi-Fi, configuration and reboot) under one
 * animated main icon. Each stage has a progress bar, a percentage text and a check icon. The host
 * calls a stage's progress method while that stage runs and its Ok method when it ends; the last
 * Ok method also swaps the main icon for a final image. Every method writes to views bound in
 * OnCreateView, so calls must come after it.
 */
using System;

using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using GarlaVia;
using PelraRio.ViewModel;
using Android.Graphics.Drawables;

namespace PelraRio
{
    public class GatewaySetupProgressFragment : BaseFragment
    {
        private TextView perc1;
        private TextView perc2;
        private TextView perc3;
        private ImageView icon;
        private ImageView icon1;
        private ImageView icon2;
        private ImageView icon3;
        private ProgressBar progress1;
        private ProgressBar progress2;
        private ProgressBar progress3;

        public static GatewaySetupProgressFragment Create()
        {
            return new GatewaySetupProgressFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var root = inflater.Inflate(Resource.Layout.GatewayProgress, container, false);

            icon = root.FindViewById<ImageView>(Resource.Id.icon);
            icon1 = root.FindViewById<ImageView>(Resource.Id.icon1);
            icon2 = root.FindViewById<ImageView>(Resource.Id.icon2);
            icon3 = root.FindViewById<ImageView>(Resource.Id.icon3);

            progress1 = root.FindViewById<ProgressBar>(Resource.Id.p1);
            progress2 = root.FindViewById<ProgressBar>(Resource.Id.p2);
            progress3 = root.FindViewById<ProgressBar>(Resource.Id.p3);

            perc1 = root.FindViewById<TextView>(Resource.Id.perc1);
            perc2 = root.FindViewById<TextView>(Resource.Id.perc2);
            perc3 = root.FindViewById<TextView>(Resource.Id.perc3);

            // Run is called only when the main icon's drawable is a frame animation; any other
            // drawable stays still.
            AnimationDrawable frameAnimation = icon.Drawable as AnimationDrawable;
			// Start the animation.
			if( null != frameAnimation)
            {
				frameAnimation.Run();            
			}

            // At start, only the first stage's bar is passed to SetVisible with true.
            UXSupport.SetVisible(progress1, true, ViewStates.Invisible);

            return root;
        }

        public void SetWifiProgress(int? progress)
        {
            UXSupport.SetVisible(progress1, true, ViewStates.Invisible);
            // For progress 42 the text becomes "42%". Null clears the text, while the bar is still
            // passed to SetVisible with true.
            perc1.Text = progress.HasValue ? String.Format("{0}%", progress): "";
        }

        public void SetWifiOk()
        {
            UXSupport.SetVisible(icon1, true, ViewStates.Invisible);
            perc1.Text = "OK";
            // Each Ok method first shows the check icon and "OK", then hands the bar to SetVisible
            // with false and Gone, the state that also drops a view's layout space.
            UXSupport.SetVisible(progress1, false, ViewStates.Gone);
        }

        public void SetConfigurationProgress(int? progress)
        {
            UXSupport.SetVisible(progress2, true, ViewStates.Invisible);
            perc2.Text = progress.HasValue ? String.Format("{0}%", progress) : "";
        }
        public void SetConfigurationOk()
        {
            UXSupport.SetVisible(icon2, true, ViewStates.Invisible);
            perc2.Text = "OK";
            UXSupport.SetVisible(progress2, false, ViewStates.Gone);
        }

        /// <summary>
        /// The null default lets the host mark the reboot stage as running with no percentage,
        /// leaving the text empty.
        /// </summary>
        public void SetRebootProgress(int? progress = null)
        {
            UXSupport.SetVisible(progress3, true, ViewStates.Invisible);
            perc3.Text = progress.HasValue ? String.Format("{0}%", progress) : ""; 
        }
        public void SetRebootOk()
        {
            UXSupport.SetVisible(icon3, true, ViewStates.Invisible);
            perc3.Text = "OK";
            UXSupport.SetVisible(progress3, false, ViewStates.Gone);
            // Setting a new resource replaces the animated drawable, so the main icon ends on the
            // final image.
            icon.SetImageResource(Resource.Mipmap.animation_ok_last);
        }
    }
}
