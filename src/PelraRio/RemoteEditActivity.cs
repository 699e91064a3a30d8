/*
 * Shows name and icon rows for one remote, with a second set for its second channel, and opens the
 * name or icon editor for the chosen channel. The remote handle is read once in SetupData and is
 * reused by the four click handlers and by every reload. OnResume runs again when an editor
 * closes, so the remote is reloaded and the new name or icon appears. UpdateUI hides the first
 * icon row for shutters and shows the channel-2 block only for two-channel remotes that are not
 * shutters.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Constraints;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;
using Plugin.CurrentActivity;
using Extras = PelraRio.Constants;

namespace PelraRio
{
    [Activity(Label="RemoteEditActivity", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
    public class RemoteEditActivity : BaseActivity
    {
        /// <summary>
        /// Item is filled by the Load command, and UpdateUI dereferences it, so it runs only after
        /// UpdateData completes.
        /// </summary>
        RemoteViewModel Remote;
        string remoteHandle;
        ConstraintLayout name1Button;
        ConstraintLayout name2Button;
        ConstraintLayout icon1Button;
        ConstraintLayout icon2Button; 
        LinearLayout channel2Wrapper;
      
        protected override int LayoutResource
        {
            get
            {
                return Resource.Layout.remote_edit_activity;
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // UpdateUI reads Remote.Item, so it must wait for the load.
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
            // The handle is stored in a field because the click lambdas in SetupUI and UpdateData
            // both read it later.
            remoteHandle = Intent.GetStringExtra(Extras.RemoteHandle);
            Remote = new RemoteViewModel();
        }

        protected override void SetupUI()
        {
            base.SetupUI();
            Toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_left);
            name1Button = FindViewById<ConstraintLayout>(Resource.Id.edit_name_1_button);
            name2Button = FindViewById<ConstraintLayout>(Resource.Id.edit_name_2_button);
            icon1Button = FindViewById<ConstraintLayout>(Resource.Id.edit_icon_1_button);
            icon2Button = FindViewById<ConstraintLayout>(Resource.Id.edit_icon_2_button);
            channel2Wrapper = FindViewById<LinearLayout>(Resource.Id.channel2Wrapper);

            // Each editor gets the same remote handle. RemoteChannel2 false selects channel 1 and
            // true selects channel 2, and the icon buttons follow the same pattern.
            name1Button.Click += (sender, e) => {
                var intent = new Intent(this, typeof(RemoteEditNameActivity));
                intent.PutExtra(Extras.RemoteHandle, remoteHandle);
                intent.PutExtra(Extras.RemoteChannel2, false);
                StartActivity(intent);
            };
            name2Button.Click += (sender, e) => {
                var intent = new Intent(this, typeof(RemoteEditNameActivity));
                intent.PutExtra(Extras.RemoteHandle, remoteHandle);
                intent.PutExtra(Extras.RemoteChannel2, true);
                StartActivity(intent);
            };
            icon1Button.Click += (sender, e) => {
                var intent = new Intent(this, typeof(RemoteEditIconActivity));
                intent.PutExtra(Extras.RemoteHandle, remoteHandle);
                intent.PutExtra(Extras.RemoteChannel2, false);
                StartActivity(intent);
            };
            icon2Button.Click += (sender, e) => {
                var intent = new Intent(this, typeof(RemoteEditIconActivity));
                intent.PutExtra(Extras.RemoteHandle, remoteHandle);
                intent.PutExtra(Extras.RemoteChannel2, true);
                StartActivity(intent);
            };
        }

        protected override async System.Threading.Tasks.Task UpdateData(bool isCreate = false)
        {
            await Remote.Load.Execute(remoteHandle);
           
        }

        protected override void UpdateUI(bool isResume)
        {
            base.UpdateUI(isResume);
            SetTitle(Remote.Item.UITitle1);
            SetHeaderText1(Resource.String.edit_button_remote);
            SetHeaderText2(Resource.String.face_rename_subtitle);
            SetHeaderImage(Resource.Drawable.ic_edit_remote);
            // Gone removes the icon row from the layout for shutters, while the first name row
            // stays visible.
            UXSupport.SetVisible(icon1Button, !Remote.Item.IsShutter(0), ViewStates.Gone);
            UXSupport.SetVisible(channel2Wrapper, Remote.Item.UIChannelsCount == 2 && !Remote.Item.IsShutter(0), ViewStates.Gone);

            // This is the same condition as the channel-2 visibility above. The labels are
            // numbered "1" and "2" only in this case; one-channel remotes pass "" so their labels
            // carry no number.
            if (Remote.Item.UIChannelsCount == 2 && !Remote.Item.IsShutter(0))
            {
                name2Button.FindViewById<TextView>(Resource.Id.title).Text = GetNameTitle("2");
                name2Button.FindViewById<TextView>(Resource.Id.action_value).Text = Remote.Item.UITitle2;
                icon2Button.FindViewById<TextView>(Resource.Id.title).Text = GetIconTitle("2");
                // The drawable name is UIIcon2 plus "_small", and the tint uses the intent's
                // "roomColor" extra with colorPrimary also supplied.
                icon2Button.FindViewById<ImageView>(Resource.Id.icon).SetImageResource(UXSupport.GetDrawableResourceId(this, Remote.Item.UIIcon2 + "_small"));
                icon2Button.FindViewById<ImageView>(Resource.Id.icon).SetColorFilter(UXSupport.GetColorResource(this, this.Intent.GetStringExtra("roomColor"), Resource.Color.colorPrimary));
                name1Button.FindViewById<TextView>(Resource.Id.title).Text = GetNameTitle("1");
                icon1Button.FindViewById<TextView>(Resource.Id.title).Text = GetIconTitle("1");
            }
            else
            {
                name1Button.FindViewById<TextView>(Resource.Id.title).Text = GetNameTitle("");
                icon1Button.FindViewById<TextView>(Resource.Id.title).Text = GetIconTitle("");
            }
            // The channel-1 name and icon are set in both branches. For shutters the icon is set
            // even though its row is hidden.
            name1Button.FindViewById<TextView>(Resource.Id.action_value).Text = Remote.Item.UITitle1;
            icon1Button.FindViewById<ImageView>(Resource.Id.icon).SetImageResource(UXSupport.GetDrawableResourceId(this, Remote.Item.UIIcon1 + "_small"));
            icon1Button.FindViewById<ImageView>(Resource.Id.icon).SetColorFilter(UXSupport.GetColorResource(this, this.Intent.GetStringExtra("roomColor"), Resource.Color.colorPrimary));
        }

        private string GetNameTitle(string param)
        {
            // The parameter goes in an object array, so it is used as the single format argument
            // of the string resource.
            return UXSupport.GetFormattedText(this, Resource.String.edit_face_name_with_param, new object[1] { param });
        }

        private string GetIconTitle(string param)
        {
            return UXSupport.GetFormattedText(this, Resource.String.edit_face_icon_with_param, new object[1] { param });
        }
    }
}
