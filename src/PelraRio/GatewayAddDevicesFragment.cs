/*
 * Lists the gateway's devices and toggles the assignment of whichever device is tapped. The
 * adapter and the click handler both use the view model held by the hosting GatewaySetupActivity,
 * so the fragment only works inside that activity. After each assign or unassign command finishes,
 * the activity is told through DeviceAssigned, with true for an assign and false for an unassign.
 */
using Android.OS;
using Android.Views;
using Android.Support.V7.Widget;
using GarlaVia;

namespace PelraRio
{
	public class GatewayAddDevicesFragment : BaseFragment
	{
		private RecyclerView list;
		private LinearLayoutManager listManager;
		private UIGatewayDevicesAdapter listAdapter;

		/// <summary>
		/// Read from the host activity on every access; the cast throws if the fragment is attached
		/// to any other activity.
		/// </summary>
		private GatewayViewModel GatewayDevices
		{
			get { return ((GatewaySetupActivity)Activity).GatewayDevices; }
		}

		/// <summary>
		/// To be used by the system.
		/// </summary>
		/// <returns>Result</returns>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.fragment_gateway_add_devices, container, false);
			listManager = new LinearLayoutManager(Activity);
			listAdapter = new UIGatewayDevicesAdapter(Activity, GatewayDevices);
			listAdapter.ItemClick += (sender, e) => HandleItemClick(e.Item);

			list = view.FindViewById<RecyclerView>(Resource.Id.list);
			list.HasFixedSize = false;
			list.SetLayoutManager(listManager);
			list.SetAdapter(listAdapter);
			return view;
		}

		public async void HandleItemClick(GatewayRemoteItem item)
		{
			// NotAssigned and RequiresAddAllChannels both lead to an assign, Assigned leads to an
			// unassign, and any other value is ignored.
			if (item.Assigned == (int)GatewayRemoteItem.Assignment.NotAssigned
				|| item.Assigned == (int)GatewayRemoteItem.Assignment.RequiresAddAllChannels)
			{
				await GatewayDevices.AssignDeviceToGateway.Execute(item);
				((GatewaySetupActivity)Activity).DeviceAssigned(item, true);
			}
			else if (item.Assigned == (int)GatewayRemoteItem.Assignment.Assigned)
			{
				await GatewayDevices.UnassignDeviceToGateway.Execute(item);
				((GatewaySetupActivity)Activity).DeviceAssigned(item, false);
			}
		}
	}
}
