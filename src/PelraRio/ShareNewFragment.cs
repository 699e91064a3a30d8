/*
 * Offers two ways to start a new plant share, sharing the whole plant or picking devices, and
 * passes the choice to the host ShareListActivity. OnCreate keeps the host reference, and
 * OnCreateView fills the two option rows with a title, subtitle and icon and wires their clicks.
 */
using Android.OS;
using Android.Support.Constraints;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    public class ShareNewFragment : BaseFragment
    {
        private ShareListActivity activity;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Both click handlers call into this reference, so the fragment must be hosted by a
            // ShareListActivity; otherwise the reference is null.
            activity = Activity as ShareListActivity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_share_new_callback, container, false);

            ConstraintLayout itemShareEntirePlant = view.FindViewById<ConstraintLayout>(Resource.Id.shareEntirePlantItem);
            // Declared as View although looked up as ConstraintLayout; only View members are used
            // on it.
            View itemSelectDevices = view.FindViewById<ConstraintLayout>(Resource.Id.selectDevicesItem);
            itemShareEntirePlant.FindViewById<TextView>(Resource.Id.title).SetText(Resource.String.share_plant_title);
            itemShareEntirePlant.FindViewById<TextView>(Resource.Id.subtitle).SetText(Resource.String.share_plant_text);
            itemShareEntirePlant.FindViewById<ImageView>(Resource.Id.icon).SetImageResource(Resource.Drawable.ic_plantview);
            itemShareEntirePlant.Click += ItemShareEntirePlantHandler;

            itemSelectDevices.FindViewById<TextView>(Resource.Id.title).SetText(Resource.String.share_devices_title);
            itemSelectDevices.FindViewById<TextView>(Resource.Id.subtitle).SetText(Resource.String.share_devices_text);
            itemSelectDevices.FindViewById<ImageView>(Resource.Id.icon).SetImageResource(Resource.Drawable.ic_settingsview);
            itemSelectDevices.Click += ItemChooseDevicesToShareHandler;

            return view;
        }

        private void ItemChooseDevicesToShareHandler(object sender, System.EventArgs e)
        {
            // false means the user picks devices; the entire-plant handler passes true.
            activity.StartShareNewActivity(false);
        }

        private void ItemShareEntirePlantHandler(object sender, System.EventArgs e)
        {
            activity.StartShareNewActivity(true);
        }
    }
}
