/*
 * Success page shown at the end of gateway setup: it inflates its layout, then sets the success
 * title and a check icon.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    public class GatewaySetupCompletedFragment : BaseFragment
    {
        private TextView title;
        private TextView text;
        private ImageView icon;

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var itemView = inflater.Inflate(Resource.Layout.fragment_gateway_setup_ok, container, false);
            this.title = itemView.FindViewById<TextView>(Resource.Id.textview_title);
            this.icon = itemView.FindViewById<ImageView>(Resource.Id.dialog_icon);
            this.text = itemView.FindViewById<TextView>(Resource.Id.textview_text);
            // Called after the views are found, since SetupUI writes to them.
            SetupUI();
            return itemView;
        }

        private void SetupUI()
        {
            title.SetText(Resource.String.gateway_setup_success_title);
            icon.SetImageResource(Resource.Drawable.ic_check_circle_48x);
        }
    }
}
