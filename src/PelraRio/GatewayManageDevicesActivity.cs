/*
 * Lets the user assign devices to one gateway or unassign them, and tells the caller whether
 * anything changed. SetupData builds a GatewayViewModel from the plant and gateway handles in the
 * starting intent. SetupUI passes that same instance to UIGatewayDevicesAdapter, so it relies on
 * SetupData having already created it. Each resume reloads the gateway, its devices and the plant,
 * then clears the edit flag and redraws. A tap on a device row toggles its assignment. Leaving
 * through Home or Back returns Result.Ok only if a toggle happened since the last reload.
 */
using System.Threading.Tasks;
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;

using GarlaVia;
using GarlaVia.Model;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Intents = PelraRio.Constants;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
    public class GatewayManageDevicesActivity : BaseActivity
    {
        /// <summary>
        /// Shared with the adapter, which reads its Items list and redraws whenever the view model
        /// raises ModelChanged.
        /// </summary>
        private GatewayViewModel gatewayViewModel;

        // The UI list of gateways
        private RecyclerView list;
        private LinearLayoutManager listManager;
        private UIGatewayDevicesAdapter listAdapter;

        private string gatewayHandle;

        private Plant plant;

        /// <summary>
        /// Set by any handled row tap and cleared by UpdateData on every resume; decides whether
        /// Home and Back report Result.Ok.
        /// </summary>
        private bool userHasEdited = false;

        protected override int LayoutResource => Resource.Layout.activity_gateway_manage_devices;

        protected override async void OnResume()
        {
            base.OnResume();

            // Awaited before UpdateUI so the empty state, title and assigned count read freshly
            // loaded data.
            await UpdateData();

            UpdateUI(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // Without an edit no result is set, so the caller receives Android's default
                // cancelled result.
                if (userHasEdited)
                    SetResult(Result.Ok);
                Finish();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // SetResult has to come before base.OnBackPressed, which finishes the activity and
            // delivers the result.
            if (userHasEdited)
                SetResult(Result.Ok);
            base.OnBackPressed();
        }

        protected override void SetupUI()
        {
            base.SetupUI();
            SetTitle(Resource.String.gateway_management_title);
            Toolbar.SetNavigationIcon(Resource.Drawable.Close);

            SetHeaderImage(Resource.Drawable.GatwayIcon, null);
            SetHeaderText1(Resource.String.gateway_assign_info);

            listManager = new LinearLayoutManager(this);
            listAdapter = new UIGatewayDevicesAdapter(this, gatewayViewModel);
            // Row taps are forwarded with the tapped GatewayRemoteItem.
            listAdapter.ItemClick += (sender, e) =>
            {
                HandleItemClick(e.Item);
            };

            list = FindViewById<RecyclerView>(Resource.Id.List);
            // The row count follows the loaded device list, so the list is not told its size is
            // fixed.
            list.HasFixedSize = false;
            list.SetLayoutManager(listManager);
            list.SetAdapter(listAdapter);

        }

        /// <summary>
        /// Rows that are not assigned, or are assigned to another gateway, get assigned here, and
        /// assigned rows get unassigned. Any other non-null row, such as a header, skips both
        /// commands but still triggers a redraw and sets userHasEdited. A null item does nothing.
        /// </summary>
        public async void HandleItemClick(GatewayRemoteItem item)
        {
            if (item != null)
            {
                if (item.Assigned == GatewayRemoteItem.AssignmentState.AssignedToOtherGateway ||
                    item.Assigned == GatewayRemoteItem.AssignmentState.NotAssigned)
                {
                    await gatewayViewModel.AssignDeviceToGateway.Execute(item);
                    // Runs after the command finishes, so the duplicate warning comes after the
                    // assignment change.
                    CheckIfSameDevice(item);
                }
                else if (item.Assigned == GatewayRemoteItem.AssignmentState.Assigned)
                {
                    await gatewayViewModel.UnassignDeviceToGateway.Execute(item);
                    CheckIfSameDevice(item);
                }
                // Refreshes only the empty state, title and header count; the rows redraw through
                // the adapter's ModelChanged handler.
                UpdateUI(false);
                userHasEdited = true;
            }
        }

        /// <summary>
        /// Only device rows are checked. It looks for another entry with the same DeviceHandle but
        /// a different Handle, i.e. one device listed under two remotes. For example, remotes A and
        /// B sharing device D produce a toast naming A and B; only the first match is named.
        /// </summary>
        private void CheckIfSameDevice(GatewayRemoteItem item)
        {
            if (item.ItemType == UIListItemType.Remote)
            {
                // The null-conditional on x.Remote lets header rows, which carry no remote, pass
                // through without a match.
                GatewayRemoteItem dupItem = gatewayViewModel.Items.FirstOrDefault(x => (x.Remote?.DeviceHandle == item.Remote.DeviceHandle) && (x.Remote?.Handle != item.Remote.Handle));
                if (dupItem != null)
                {
                    this.ShowToast(Resource.String.gateway_device_added_already_part_of_msg, item.Remote.Name1, dupItem.Remote.Name1);
                }
            }
        }

        protected override void SetupData()
        {
            var plantHandle = Intent.GetStringExtra(Intents.PlantHandle);
            // Kept in a field only for the view model; UpdateData reads the plant handle from the
            // intent again.
            gatewayHandle = Intent.GetStringExtra(Intents.GatewayHandle);

            gatewayViewModel = new GatewayViewModel(gatewayHandle, plantHandle);
        }

        /// <summary>
        /// Runs three awaited loads in order: gateway, devices, then plant. It then resets
        /// userHasEdited so each resume starts with no pending edits.
        /// </summary>
        protected override async Task UpdateData(bool isCreate = false)
        {
            await gatewayViewModel.LoadGateway.Execute(null);
            await gatewayViewModel.LoadDevicesCommand.Execute();

            plant = await App.PlantStore.GetPlant(Intent.GetStringExtra(Intents.PlantHandle));
            userHasEdited = false;
        }

        protected override void UpdateUI(bool isResume)
        {
            base.UpdateUI(isResume);

            // With no devices, an empty-state panel is shown instead of relying on the list alone.
            if (gatewayViewModel.DevicesCount == 0)
            {
                SetEmptyStateTitle(Resource.String.gateway_no_devices_title);
                SetEmptyStateText(Resource.String.gateway_no_devices_detail);
                SetEmptyStateIcon(Resource.Drawable.NoConnection);
                SetEmptyStateVisibility(true);
 
            }
            else
            {
                SetEmptyStateVisibility(false);
            }

            // The gateway's own title replaces the fixed title that SetupUI sets.
            SetTitle(gatewayViewModel.UIGateway.UITitle);
            SetHeaderText2(this.GetFormattedText(Resource.String.gateway_num_active_devices_assigned_to_gateway, gatewayViewModel.AssignedDevicesCount));
        }
    }
}
