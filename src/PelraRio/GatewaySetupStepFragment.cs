/*
 * Shows a status screen for gateway setup. Create stores the requested state in the fragment's
 * arguments, and OnCreateView reads that state back to fill the title, text and icon. Only
 * StepConnecting is handled; any other state leaves the layout as inflated.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using GarlaVia;
using System;

namespace PelraRio
{
    public class GatewaySetupStepFragment : BaseFragment
    {
        const string ArgState = "state";

        public const int StepConnecting = 1;

        private TextView title;
        private TextView text;
        private ImageView icon;

        public static GatewaySetupStepFragment Create(int state)
        {
            var f = new GatewaySetupStepFragment();

            // Keeping the state in Arguments instead of a field lets it survive when Android
            // recreates the fragment.
            f.Arguments = new Bundle();

            f.Arguments.PutInt(ArgState, state);

            return f;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = inflater.Inflate(Resource.Layout.fragment_gateway_setup_step, container, attachToRoot: false);

            title = v.FindViewById<TextView>(Resource.Id.main_title);
            icon = v.FindViewById<ImageView>(Resource.Id.main_icon);
            text = v.FindViewById<TextView>(Resource.Id.main_text);

            // A missing argument reads as 0, which matches no case.
            switch (Arguments.GetInt(ArgState))
            {
                case StepConnecting:
                    SetupUIConnectingToGateway();
                    break;
            }

            return v;
        }

        private void SetupUIConnectingToGateway()
        {
            title.SetText(Resource.String.GatewaySetupConnectingMessage);
            text.SetText(Resource.String.GatewaySetupConnectingSubMessage);

            icon.SetImageResource(Resource.Drawable.gateway_waiting);

            // The icon animates only when the drawable is an AnimationDrawable; any other image is
            // shown still.
            var anim = icon.Drawable as Android.Graphics.Drawables.AnimationDrawable;
            if (anim != null)
            {
                anim.Start();
            }
        }
    }
}
