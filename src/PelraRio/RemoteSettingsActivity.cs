/*
 * Settings screen for one remote, opened with its remote handle and, optionally, a room handle and
 * a user role. Each resume loads the remote and builds the menu from it, and it loads the room
 * only when a room handle was given. The header then takes its color from that room or, if there
 * is none, from the "roomColor" intent extra. After confirmation, the delete item removes the
 * remote from the room and then pushes the active plant to the server.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V7.Widget;
using Android.Views;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio
{
	[Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
	public class RemoteSettingsActivity : BaseActivity, OkCancelDialogFragment.IOkCancel
    {
		private RecyclerView list;
		private LinearLayoutManager listManager;
		private UIListItemAdapter listAdapter;
		private RoomDetailsViewModel room;
		private RemoteViewModel remote;
		private RemoteSettingsViewModel settings;
		private string roomHandle;
		private string remoteHandle;
		private string userRole;

		protected override int LayoutResource { get { return Resource.Layout.activity_remote_settings; } }

		protected override async void OnResume()
		{
			base.OnResume();

			await UpdateData();
			UpdateUI(isResume: true);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Android.Resource.Id.Home)
			{
				Finish();
				return true;
			}

			return base.OnOptionsItemSelected(item);
		}

		protected override void SetupData()
		{
			roomHandle = Intent.GetStringExtra(Constants.RoomHandle);
			remoteHandle = Intent.GetStringExtra(Constants.RemoteHandle);
			userRole = Intent.GetStringExtra(Constants.UserRole);
			remote = new RemoteViewModel();
			room = new RoomDetailsViewModel();

			// The two flags are whether a room handle was supplied and whether the role differs
			// from "USER"; a missing role counts as different, so it gives true.
			settings = new RemoteSettingsViewModel(roomHandle != null, userRole != "USER");
		}

		protected override void SetupUI()
		{
			base.SetupUI();

			Toolbar.SetNavigationIcon(Resource.Drawable.back_button);
			SetTitle(Resource.String.remote_settings_navigation_title);

			listManager = new LinearLayoutManager(this);
			listAdapter = new UIListItemAdapter(this, settings);
			listAdapter.ItemClick += (sender, e) => ExecuteMenuAction(e.Item);

			list = FindViewById<RecyclerView>(Resource.Id.list);
			list.HasFixedSize = false;
			list.SetLayoutManager(listManager);
			list.SetAdapter(listAdapter);
		}

		protected override async Task UpdateData(bool isCreate = false)
		{
			await remote.Load.Execute(remoteHandle);
			await settings.UpdateItemsForRemote.Execute(remote.Item.Remote);
			// Without a room handle the room is never loaded, which is why the color lookups use
			// room.UIRoom?.
			if (roomHandle != null)
			{
				await room.LoadRoomAndRemotesCommand.Execute(roomHandle);
			}
		}

		protected override void UpdateUI(bool isResume = false)
		{
			base.UpdateUI(isResume);

			SetHeaderColor(UXSupport.GetColorResourceId(this, room.UIRoom?.UIColor ?? Intent.GetStringExtra("roomColor")));
			// Shutters always use the shutter drawable, while other remotes resolve their first
			// icon name with "_medium_fill" added.
			if (remote.Item.IsShutter())
			{
				SetHeaderImage(Resource.Drawable.shutter);
			}
			else
			{
				SetHeaderImage(UXSupport.GetDrawableResourceId(this, remote.Item.UIIcon1 + "_medium_fill"));
			}
			// Both titles appear only for a two-channel remote that is not a shutter; for example,
			// a two-channel shutter shows just UITitle1 and hides the second line.
			if (remote.Item.UIChannelsCount == 2 && !remote.Item.IsShutter())
			{
				SetHeaderText1(remote.Item.UITitle1);
				SetHeaderText2(remote.Item.UITitle2);
			}
			else
			{
				SetHeaderText1(remote.Item.UITitle1);
				HideHeaderText2();
			}
		}

		public void ExecuteMenuAction(IUIListItem menuItem)
		{
			Intent intent = null;

			switch (menuItem.Id)
			{
				case "action-appearance":
					intent = new Intent(Application, typeof(RemoteEditActivity));
					intent.PutExtra(Constants.RemoteHandle, remoteHandle);
					// Forwards the same color source the header uses: the loaded room's color, or
					// else the incoming extra.
					intent.PutExtra("roomColor", room.UIRoom?.UIColor ?? Intent.GetStringExtra("roomColor"));
					StartActivity(intent);
					break;
				case "action-update":
					intent = new Intent(Application, typeof(DeviceUpdateActivity));
					intent.PutExtra(Constants.DeviceHandle, remote.Item.Remote.DeviceHandle);
					StartActivity(intent);
					break;
				case "action-delete":
					var msg = UXSupport.GetFormattedText(this, Resource.String.dialog_remote_remove_from_room_message, room.UIRoom.UITitle);
					OkCancelDialogFragment.Create("", msg, GetString(Resource.String.dialog_button_remove), GetString(Resource.String.dialog_button_cancel)).Show(SupportFragmentManager, "DIALOG");
					return;
			}
        }

        /// <summary>
        /// Each step is awaited in turn: the remote is removed from the room, then the active plant
        /// is uploaded, then the screen closes.
        /// </summary>
        public async void Ok()
        {
			// The room handle is read again from the intent, which is the same source as
			// roomHandle.
			var roomRemote = new RoomRemote { RoomHandle = Intent.GetStringExtra(Constants.RoomHandle), RemoteHandle = remoteHandle };
			await room.RemoveRemoteFromRoomCommand.Execute(roomRemote);
            var plant = await App.PlantStore.GetActivePlant();
            await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(plant));
            Finish();
        }

        public void Cancel()
        {
        }
    }
}
