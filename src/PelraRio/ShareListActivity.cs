/*
 * Hosts the plant-sharing screens: a fragment listing the existing shares, and a new-share
 * fragment opened from the floating button. Both fragments are swapped into one container under
 * the same back-stack name, so back and up return to the list and show the button again before the
 * activity closes. A new share is made in ShareNewActivity, which is started for a result. A
 * successful result only sets popBackStack, and the next OnResume pops the new-share fragment
 * after reloading. Each resume also pushes pending outgoing share changes and reloads the plant
 * and its share list.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;
using Extras = PelraRio.Constants;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ShareListActivity : BaseActivity
    {
        public PlantSentListViewModel Shares { get; private set; }

        PlantViewModel plant;
        FloatingActionButton fab;
        /// <summary>
        /// Set in OnActivityResult and cleared in OnResume. This keeps the fragment pop out of
        /// OnActivityResult, which runs before the activity is resumed.
        /// </summary>
        bool popBackStack;

        string plantHandle;

        const string FragmentBackStack = "BACKSTACK";
        /// <summary>
        /// Request code for ShareNewActivity, matched in OnActivityResult.
        /// </summary>
        const int RequestShare = 1000;

        protected override int LayoutResource
        {
            get
            {
                return Resource.Layout.remote_sharing_activity;
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();
            await UpdateData();

            // The pop happens after UpdateData, so the list fragment reappears with the freshly
            // loaded shares.
            if (popBackStack)
            {
                popBackStack = false;
                SupportFragmentManager.PopBackStack();
                UXSupport.SetVisible(fab, true, Android.Views.ViewStates.Invisible);
            }

            UpdateUI(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // More than one entry means a fragment sits above the first list fragment. Any menu
            // item, not only Home, then pops back and shows the button again.
            if (SupportFragmentManager.BackStackEntryCount > 1)
            {
                SupportFragmentManager.PopBackStack();
                UXSupport.SetVisible(fab, true, Android.Views.ViewStates.Invisible);
                return false;
            }
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            if (SupportFragmentManager.BackStackEntryCount > 1)
            {
                SupportFragmentManager.PopBackStack();
                UXSupport.SetVisible(fab, true, Android.Views.ViewStates.Invisible);
                return;
            }
            // Calls Finish instead of the base handler, so back does not pop the first fragment
            // and leave the container empty.
            Finish();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Only a successful share closes the new-share fragment; a cancelled one leaves it
            // open.
            if (requestCode == RequestShare && resultCode == Result.Ok)
            {
                if (this.SupportFragmentManager.BackStackEntryCount > 1)
                {
                    popBackStack = true;
                }
            }
        }

        protected override void SetupUI()
        {
            base.SetupUI();
            fab = FindViewById<FloatingActionButton>(Resource.Id.fab);
            fab.Click += (sender, e) => {
                FabAction();
            };

            // The list fragment is added first, so it is the bottom entry that the back-stack
            // checks compare against.
            ReplaceFragment(Resource.Id.fragment, new ShareSentListFragment(), null, FragmentBackStack);
        }

        protected override void SetupData()
        {
            this.plant = new PlantViewModel();
            this.plantHandle = Intent.GetStringExtra(Extras.PlantHandle);
            Shares = new PlantSentListViewModel();
        }

        protected override async System.Threading.Tasks.Task UpdateData(bool isCreate = false)
        {
            // Try to update pending sharings changes
            await App.Api.CheckOutgoingPlantSharedUpdates(plantHandle);

            // Get the plant to populate UI header
            await plant.LoadPlantCommand.Execute(plantHandle);
            // Loaded after the plant, so the list and the header reflect the same sync.
            await Shares.UpdatePlantSentList.Execute(plantHandle);
        }

        protected override void UpdateUI(bool isResume)
        {
            SetTitle(this.plant.Item.UITitle);
            SetHeaderText1(Resource.String.remote_shared_header_title);
            SetHeaderText2(Resource.String.remote_share_with_family);
            SetHeaderImage(Resource.Drawable.ic_share);
            Toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_left);
        }

        /// <summary>
        /// Opens the new-share fragment and hides the button with Gone while it is shown.
        /// </summary>
        public void FabAction()
        {
            ReplaceFragment(Resource.Id.fragment, new ShareNewFragment(), null, FragmentBackStack);
            UXSupport.SetVisible(fab, false, Android.Views.ViewStates.Gone);
        }

        /// <summary>
        /// The bool extra tells ShareNewActivity whether to share the whole plant. The request code
        /// brings the result back to OnActivityResult.
        /// </summary>
        public void StartShareNewActivity(bool isEntirePlant)
        {
            var intent = new Intent(this, typeof(ShareNewActivity));
            intent.PutExtra(Extras.PlantHandle, plantHandle);
            intent.PutExtra("ENTIRE-PLANT-FLAG", isEntirePlant);
            StartActivityForResult(intent, RequestShare);
        }
    }
}
