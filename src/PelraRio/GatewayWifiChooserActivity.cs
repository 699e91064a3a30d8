/*
 * Dialog that lets the user pick a Wi-Fi network name from a list passed in the intent and returns
 * it to the caller. SetupUI cleans the list and binds it to a RecyclerView through UIWifiAdapter,
 * whose WifiViewHolder reports cell taps by position. The adapter's ItemClick then hands the
 * chosen name to ExecuteWifiSelected, which sets an OK result carrying the SSID and closes. Cancel
 * closes without setting a result, so the caller gets Android's default canceled result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", Theme = "@android:style/Theme.Dialog")]
    public class GatewayWifiChooserActivity : Activity
    {
        private RecyclerView list;
        private LinearLayoutManager listManager;
        private UIWifiAdapter listAdapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.activity_gateway_wifi_chooser);
            SetupUI();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected void SetupUI()
        {
            // Sorts, drops null or blank names and removes duplicates; Distinct keeps the sorted
            // order, so b, blank, a, b becomes a, b.
            var wifiList = Intent.GetStringArrayListExtra(Constants.WifiList)
                .OrderBy(x => x)
                .Where(x => !String.IsNullOrWhiteSpace(x))
                .Distinct()
                .ToArray();
            
            FindViewById<TextView>(Resource.Id.textview_label).SetText(Resource.String.bg_wifichooser_heading);

            listManager = new LinearLayoutManager(this);
            listAdapter = new UIWifiAdapter(wifiList);
            listAdapter.ItemClick += (sender, e) => ExecuteWifiSelected(e.Item);

            FindViewById<Button>(Resource.Id.button_cancel).Click += ButtonCancelHandler;

            list = FindViewById<RecyclerView>(Resource.Id.list_wifi_ssids);
            list.HasFixedSize = false;
            list.SetLayoutManager(listManager);
            list.SetAdapter(listAdapter);
        }

        private void ButtonCancelHandler(object sender, EventArgs e)
        {
            Finish();
        }

        public void ExecuteWifiSelected(string ssid)
        {
            // Only a name quoted at both ends is unquoted, so Home wrapped in quote marks becomes
            // Home; Trim removes every leading and trailing quote character, not just one.
            if (ssid.StartsWith("\"", StringComparison.InvariantCultureIgnoreCase) &&
                ssid.EndsWith("\"", StringComparison.InvariantCultureIgnoreCase))
            {
                ssid = ssid.Trim('"');
            }
            var res = new Android.Content.Intent();
            res.PutExtra(Constants.WifiSsid, ssid);
            SetResult(Android.App.Result.Ok, res);
            Finish();
        }
    }

    public class UIWifiAdapter : BaseRecycleViewAdapter<string>
    {
        /// <summary>
        /// The cleaned array from SetupUI, read by position.
        /// </summary>
        private IList<string> dataset;
        public override int ItemCount => dataset.Count;

        public UIWifiAdapter(IList<string> dataset)
        {
            this.dataset = dataset;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Passes the base adapter's OnClick so a tap reports its position.
            return new WifiViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cell_wifi, parent, false), OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = dataset[position];
            var vh = holder as WifiViewHolder;
            vh?.Update(item);
        }

        public override String GetItem(Int32 position)
        {
            return dataset[position];
        }
    }

    public class WifiViewHolder : RecyclerView.ViewHolder
    {
        private TextView title;
        private TextView text;

        public WifiViewHolder(View itemView, Action<int> onClick) : base(itemView)
        {
            // Setup click event on the whole cell (as we are displaying a list of items)
            itemView.Clickable = true;
            // AdapterPosition is negative (NO_POSITION) while the item is being removed or not yet
            // laid out, so such taps are ignored.
            itemView.Click += (sender, e) => { if (AdapterPosition >= 0) onClick(AdapterPosition); };

            this.title = itemView.FindViewById<TextView>(Resource.Id.textview_title);
            this.text = itemView.FindViewById<TextView>(Resource.Id.textview_text);
            
            // Hide stuff we don't need
            UXSupport.SetVisible(this.text, false, ViewStates.Gone);
        }

        public void Update(string item)
        {
            this.title.Text = item;
        }
    }
}
