/*
 * Shows the wizard step that asks whether the share gets a PIN. The skip button tells the hosting
 * ShareNewActivity to drop the PIN and jump straight to the summary. Moving on with the activity's
 * own next button leads to PIN entry instead.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    public class ShareAskPinFragment : BaseFragment
    {
        private TextView title;
        private TextView text;

        private ImageView icon;
        private Button buttonSkip;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.frag_share_ask_pin, container, false);

            title = view.FindViewById<TextView>(Resource.Id.title);
            text = view.FindViewById<TextView>(Resource.Id.text);

            icon = view.FindViewById<ImageView>(Resource.Id.icon);
            buttonSkip = view.FindViewById<Button>(Resource.Id.button_skip);
            buttonSkip.Click += HandleButtonSkip;

            return view;
        }

        /// <summary>
        /// The cast assumes the host is a ShareNewActivity; under any other host the cast gives
        /// null and the call throws.
        /// </summary>
        private void HandleButtonSkip(object sender, EventArgs e)
        {
            (Activity as ShareNewActivity).ExecutePinSkip();
        }
    }
}
