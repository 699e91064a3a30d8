/*
 * Property screen for one room with three rows, name, icon and colour, each opening its own
 * editor. It reads both the room and plant handles from the launching Intent and passes both to
 * every editor. OnResume reloads the room before UpdateUI fills the rows, so edits made on those
 * screens appear on return.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Support.Constraints;
using Android.Support.Design.Widget;
using GarlaVia;
using GarlaVia.Model;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace PelraRio
{
    [Activity(Label = "RoomEditActivity")]
    public class RoomEditActivity : BaseActivity
    {
        public RoomViewModel Room { get; private set; }
        string roomHandle;
        string plantHandle;

        /// <summary>
        /// Reuses the plant edit layout, which also holds the third button row used here for the
        /// colour.
        /// </summary>
        protected override int LayoutResource => Resource.Layout.activity_plant_edit;

        private ConstraintLayout nameButton;
        private ConstraintLayout iconButton;
        private ConstraintLayout colorButton;

        protected override async void OnResume()
        {
            base.OnResume();

            await UpdateData();
            UpdateUI(false);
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
            // plantHandle loads nothing on this screen; it is only passed on to the editors.
            roomHandle = this.Intent.GetStringExtra(Constants.RoomHandle);
            plantHandle = this.Intent.GetStringExtra(Constants.PlantHandle);
            this.Room = new RoomViewModel();
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            Toolbar.SetNavigationIcon(Resource.Drawable.action_back);

            nameButton = FindViewById<ConstraintLayout>(Resource.Id.button1);
            iconButton = FindViewById<ConstraintLayout>(Resource.Id.button2);
            colorButton = FindViewById<ConstraintLayout>(Resource.Id.button3);

            UXSupport.SetVisible(nameButton, true, ViewStates.Gone);
            UXSupport.SetVisible(iconButton, true, ViewStates.Gone);
            UXSupport.SetVisible(colorButton, true, ViewStates.Gone);

            // Each row starts its editor with the same pair of handles; the result shows after the
            // next OnResume reload.
            nameButton.Click += (sender, e) =>
            {
                Intent intent = new Intent(this, typeof(RoomEditNameActivity));
                intent.PutExtra(Constants.PlantHandle, plantHandle);
                intent.PutExtra(Constants.RoomHandle, roomHandle);
                StartActivity(intent);
            };

            iconButton.Click += (sender, e) =>
            {
                Intent intent = new Intent(this, typeof(RoomEditIconActivity));
                intent.PutExtra(Constants.PlantHandle, plantHandle);
                intent.PutExtra(Constants.RoomHandle, roomHandle);
                StartActivity(intent);
            };

            colorButton.Click += (sender, e) =>
            {
                Intent intent = new Intent(this, typeof(RoomEditColorActivity));
                intent.PutExtra(Constants.PlantHandle, plantHandle);
                intent.PutExtra(Constants.RoomHandle, roomHandle);
                StartActivity(intent);
            };
        }

        protected override async Task UpdateData(bool isCreate = false)
        {
            // Only the room is loaded; UpdateUI reads Room.Item without a null check, so this has
            // to finish first, which OnResume ensures by awaiting it.
            await Room.LoadRoomData.Execute(roomHandle);
        }

        protected override void UpdateUI(bool isResume)
        {
            base.UpdateUI(isResume);

            SetTitle(Room.Item.UITitle);

            SetHeaderImage(Resource.Drawable.ImageProperty);
            SetHeaderText1(Resource.String.property);
            SetHeaderText2(Resource.String.room_description);

            // Row texts go into the shared list-item views inside each button, and the name row
            // shows the current room title as its value.
            nameButton.FindViewById<TextView>(Resource.Id.list_item_title).Text = GetString(Resource.String.room_name);
            nameButton.FindViewById<TextView>(Resource.Id.list_item_action_text).Text = Room.Item.UITitle;
            iconButton.FindViewById<TextView>(Resource.Id.list_item_title).Text = GetString(Resource.String.room_icons);
            // The icon row shows the room's icon name plus _small, so "bed" gives "bed_small",
            // tinted with the room's own colour.
            iconButton.FindViewById<ImageView>(Resource.Id.list_item_icon).SetImageResource(UXSupport.GetDrawableResourceId(this, Room.Item.UIIcon + "_small"));
            iconButton.FindViewById<ImageView>(Resource.Id.list_item_icon).SetColorFilter(UXSupport.GetColorResource(this, Room.Item.UIColor, Resource.Color.tint_color_light));
            colorButton.FindViewById<TextView>(Resource.Id.list_item_title).Text = GetString(Resource.String.room_colors);
            // The colour row shows its value by tinting its color_icon view with the room's
            // UIColor.
            colorButton.FindViewById<ImageView>(Resource.Id.color_icon).SetColorFilter(UXSupport.GetColorResource(this, Room.Item.UIColor, Resource.Color.tint_color_light));
        }
    }

}
