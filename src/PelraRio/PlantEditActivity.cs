/*
 * Property screen for one plant with two rows, name and icon, each opening its own edit screen for
 * the same plant handle. OnResume reloads the plant before UpdateUI fills the rows, so a name or
 * icon changed on those screens shows on return.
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
    /// <summary>
    /// StateHidden keeps the soft keyboard closed when the screen opens.
    /// </summary>
    [Activity(Label = "PlantEditActivity",  ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateHidden)]
    public class PlantEditActivity : BaseActivity
    {
        string plantHandle;
        public PlantViewModel Plant { get; private set; }

        protected override int LayoutResource => Resource.Layout.activity_plant_edit;

        private ConstraintLayout nameButton;
        private ConstraintLayout iconButton;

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
            plantHandle = this.Intent.GetStringExtra(Constants.PlantHandle);
            this.Plant = new PlantViewModel();
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            nameButton = FindViewById<ConstraintLayout>(Resource.Id.button1);
            iconButton = FindViewById<ConstraintLayout>(Resource.Id.button2);

            UXSupport.SetVisible(nameButton, true, ViewStates.Gone);
            UXSupport.SetVisible(iconButton, true, ViewStates.Gone);

            // Each row tap starts its editor with only the plant handle; whatever it changes is
            // read back here on the next OnResume.
            nameButton.Click += (sender, e) =>
            {
                Intent intent = new Intent(this, typeof(PlantEditNameActivity));
                intent.PutExtra(Constants.PlantHandle, plantHandle);
                StartActivity(intent);
            };

            iconButton.Click += (sender, e) =>
            {
                Intent intent = new Intent(this, typeof(PlantEditIconActivity));
                intent.PutExtra(Constants.PlantHandle, plantHandle);
                StartActivity(intent);
            };
        }

        protected override async Task UpdateData(bool isCreate = false)
        {
            // Reloads the whole plant each time; UpdateUI reads Plant.Item without a null check,
            // so this load has to complete first, which OnResume ensures by awaiting it.
            await this.Plant.LoadPlantCommand.Execute(plantHandle);
        }

        protected override void UpdateUI(bool isResume)
        {
            base.UpdateUI(isResume);

            SetTitle(Plant.Item.UITitle);
            SetHeaderText1(Resource.String.property);
            SetHeaderText2(Resource.String.property_description);
            SetHeaderImage(Resource.Drawable.ImageProperty);
            Toolbar.SetNavigationIcon(Resource.Drawable.action_back);

            // Rows are filled by looking up the shared list-item views inside each
            // ConstraintLayout, so both rows need list_item_title in their layout.
            nameButton.FindViewById<TextView>(Resource.Id.list_item_title).Text = GetString(Resource.String.property_name);
            nameButton.FindViewById<TextView>(Resource.Id.list_item_action_text).Text = Plant.Item.UITitle;
            iconButton.FindViewById<TextView>(Resource.Id.list_item_title).Text = GetString(Resource.String.property_icons);
            // The drawable name is the plant's UIIcon plus _small, so "house" becomes
            // "house_small"; the tint is a fixed light colour, not a plant colour.
            iconButton.FindViewById<ImageView>(Resource.Id.list_item_icon).SetImageResource(UXSupport.GetDrawableResourceId(this, Plant.Item.UIIcon + "_small"));
            iconButton.FindViewById<ImageView>(Resource.Id.list_item_icon).SetColorFilter(UXSupport.GetColorResource(this, Resource.Color.tint_color_light));
        }
    }
}
