/*
 * Shows one of four gateway setup failure screens, picked by an integer state kept in the fragment
 * arguments. Create stores the state under a fixed key. OnCreateView binds the title, text and
 * icon views, reads the state back and calls the matching setup method, which sets a title, an
 * intro text and the error icon. The setup methods write to the bound views, so they work only
 * after OnCreateView has run.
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

namespace PelraRio
{
    public class GatewayErrorFragment : BaseFragment
    {
        private const string ArgState = "state";
        private TextView title;
        private TextView text;
        private ImageView icon;

        /// <summary>
        /// Keeping the state in Arguments rather than in a field lets it come back when the
        /// framework recreates the fragment from its saved arguments.
        /// </summary>
        public static GatewayErrorFragment Create(int state)
        {
            var fragment = new GatewayErrorFragment
            {
                Arguments = new Bundle()
            };
            fragment.Arguments.PutInt(ArgState, state);

            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var root = inflater.Inflate(Resource.Layout.GatewayError, container, false);

            // The title and the body use two ids that differ only in letter case.
            title = root.FindViewById<TextView>(Resource.Id.Text);
            icon = root.FindViewById<ImageView>(Resource.Id.icon);
            text = root.FindViewById<TextView>(Resource.Id.text);

            switch (Arguments.GetInt(ArgState))
            {
                case GatewaySetupActivity.StepErrorSsid:
                    SetupUISsidError();
                    break;
                case GatewaySetupActivity.StepErrorWifi:
                    SetupUIWifiError();
                    break;
                case GatewaySetupActivity.StepErrorServer:
                    SetupUIServerError();
                    break;
                case GatewaySetupActivity.StepErrorConfiguration:
                    SetupUIConfigurationError();
                    break;
                // An unknown state leaves the layout's own title, text and icon in place.
                default:
                    break;
            }

            return root;
        }

        public void SetupUISsidError()
        {
            title.SetText(Resource.String.SetupSSIDErrorTitle);
            text.SetText(Resource.String.SetupSSIDErrorIntro);
            icon.SetImageResource(Resource.Mipmap.config_error);
        }

        public void SetupUIWifiError()
        {
            // The Wi-Fi title is formatted with the host's WifiSsid, so it is set only when the
            // host is a GatewaySetupActivity. Any other host keeps the layout's title, while the
            // text and icon still change.
            GatewaySetupActivity activity = Activity as GatewaySetupActivity;
            if (null != activity)
            {
                title.Text = UXSupport.GetFormattedText(activity, Resource.String.SetupWIFIErrorTitle, activity.WifiSsid);
            }
            text.SetText(Resource.String.SetupWIFIErrorIntro);
            icon.SetImageResource(Resource.Mipmap.config_error);
        }

        public void SetupUIServerError()
        {
            title.SetText(Resource.String.SetupServerErrorTitle);
            text.SetText(Resource.String.SetupServerErrorIntro);
            icon.SetImageResource(Resource.Mipmap.config_error);
        }

        public void SetupUIConfigurationError()
        {
            title.SetText(Resource.String.SetupMCUErrorTitle);
            text.SetText(Resource.String.SetupMCUErrorIntro);
            icon.SetImageResource(Resource.Mipmap.config_error);
        }
    }
}
