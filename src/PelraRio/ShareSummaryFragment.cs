/*
 * Shows the review page before sending. It is filled once in OnCreateView from the ShareInfo and
 * Model of the host ShareNewActivity: the plant name, which devices are shared, the recipient and
 * the PIN choice.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    public class ShareSummaryFragment : BaseFragment
    {
        private TextView plant;
        private TextView devices;
        private TextView user;
        private TextView pin;

        private ShareNewActivity act;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Captured in OnCreate, which runs before OnCreateView, so Update can use it.
            act = Activity as ShareNewActivity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.frag_share_summary, container, false);

            plant = view.FindViewById<TextView>(Resource.Id.summary_plant);
            devices = view.FindViewById<TextView>(Resource.Id.summary_devices);
            user = view.FindViewById<TextView>(Resource.Id.summary_user);
            pin = view.FindViewById<TextView>(Resource.Id.summary_pin);

            Update();

            return view;
        }

        private void Update()
        {
            var info = act.ShareInfo;
            plant.Text = UXSupport.GetFormattedText(act, Resource.String.share_new_home, info.PlantName);
            // A whole-plant share shows a fixed all-devices text; otherwise the number of selected
            // remotes is formatted in, so 3 selected rows show 3.
            if (act.isEntirePlant)
            {
                devices.SetText(Resource.String.share_new_call_all_devices);
            }
            else
                devices.Text = UXSupport.GetFormattedText(act, Resource.String.share_new_call_devices, act.Model.GetSelectedRemoteItems().Count);

            // Joined as given name, a space, last name, " - " and the email.
            user.Text = info.RecipientGivenName + " " + info.RecipientLastName + " - " + info.RecipientEmail;
            // On the way here a skip sets HasPin false and PIN entry sets it true; without a PIN a
            // fixed message replaces the PIN text.
            if (info.HasPin)
            {
                pin.Text = UXSupport.GetFormattedText(act, Resource.String.share_new_with_pin, info.Pin);
            }
            else
            {
                pin.Text = GetString(Resource.String.share_new_call_without_pin);
            }
        }
    }
}
