/*
 * Edits one technician's access policy on a plant and saves it. SetupData reads the plant handle
 * and the technician Id. Each resume reloads the plant's users, wraps the matching one in a
 * UIPlantUser and redraws. The policy row opens PolicySelectorDialog, which calls
 * AccessPolicyPickerHandler, and the date rows open MyDatePicker, which calls SetFromDate or
 * SetToDate. These handlers change only the in-memory tech and redraw. Only the Save button sends
 * the policy to the API and updates the plant, then closes the screen.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;
using Intents = PelraRio.Constants;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PermissionsEditActivity : BaseActivity
    {
        /// <summary>
        /// Reloaded for the plant on every resume; only the entry whose Id equals techId is used.
        /// </summary>
        UsersViewModel Techs;

        /// <summary>
        /// Replaced by UpdateData on each resume; dialog edits stay in this object until Save sends
        /// them.
        /// </summary>
        public UIPlantUser tech;
        public string plantHandle;
        /// <summary>
        /// Falls back to 0 when the intent carries no Id.
        /// </summary>
        public int techId;

        TextView policyTypeLabel;
        TextView policyTypeTitle;

        LinearLayout periodPolicy;
        TextView periodPolicyToLabel;
        TextView periodPolicyToTitle;
        TextView periodPolicyFromLabel;
        TextView periodPolicyFromTitle;

        Button buttonSave;

#region Activity Overrides
        protected override int LayoutResource => Resource.Layout.activity_permissions_edit;

        protected override async void OnResume()
        {
            base.OnResume();

            await UpdateData();
            UpdateUI(true);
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
#endregion

#region BaseActivity Overrides
        protected override void SetupData()
        {
            plantHandle = Intent.GetStringExtra(Intents.PlantHandle);
            techId = Intent.GetIntExtra(Intents.Id, 0);

            Techs = new UsersViewModel();
        }

        protected override void SetupUI()
        {
            base.SetupUI();
            Toolbar.SetNavigationIcon(Resource.Drawable.Return);

            var parentPolicyType = FindViewById<LinearLayout>(Resource.Id.PolicyType);
            policyTypeLabel = parentPolicyType.FindViewById<TextView>(Resource.Id.Title1);
            policyTypeTitle = parentPolicyType.FindViewById<TextView>(Resource.Id.Title2);
            parentPolicyType.Click += AccessPolicyType_Click;

            policyTypeLabel.Text = GetString(Resource.String.policy_menu);

            periodPolicy = FindViewById<LinearLayout>(Resource.Id.PeriodPolicy);

            var parentPeriodPolicyTo = periodPolicy.FindViewById<Android.Support.Constraints.ConstraintLayout>(Resource.Id.PeriodPolicyTo);
            periodPolicyToLabel = parentPeriodPolicyTo.FindViewById<TextView>(Resource.Id.Title1);
            periodPolicyToTitle = parentPeriodPolicyTo.FindViewById<TextView>(Resource.Id.Title2);
            periodPolicyToLabel.Text = GetString(Resource.String.policy_period_to);
            parentPeriodPolicyTo.Click += PeriodPolicyTo_Click;

            var parentPeriodPolicyFrom = periodPolicy.FindViewById<Android.Support.Constraints.ConstraintLayout>(Resource.Id.PeriodPolicyFrom);
            periodPolicyFromLabel = parentPeriodPolicyFrom.FindViewById<TextView>(Resource.Id.Title1);
            periodPolicyFromTitle = parentPeriodPolicyFrom.FindViewById<TextView>(Resource.Id.Title2);
            parentPeriodPolicyFrom.Click += PeriodPolicyFrom_Click;
            periodPolicyFromLabel.Text = GetString(Resource.String.policy_period_from);

            buttonSave = FindViewById<Button>(Resource.Id.ButtonSave);
            buttonSave.Click += ButtonSaveAction;
        }
#endregion

        private async void ButtonSaveAction(object sender, EventArgs e)
        {
            // Local start and end dates are sent as UTC; a missing date stays null.
            DateTime? accessFrom = tech.AccessFrom == null ? tech.AccessFrom : tech.AccessFrom.Value.ToUniversalTime();
            DateTime? accessTo = tech.AccessTo == null ? tech.AccessTo : tech.AccessTo.Value.ToUniversalTime();

            await App.Api.UpdatePlantUserPolicy(
                plantHandle,
                tech.PlantUser.Handle,
                tech.GetAccessPolicy(),
                accessFrom,
                accessTo);

            // After the policy call, the plant is reloaded from the local database and pushed
            // back. The screen closes only once both awaited calls have finished.
            var plant = await App.Database.LoadPlant(plantHandle);
            await App.Api.UpdatePlant(PlantUpdateInfo.CreateForYesly(plant, null));

            Finish();
        }

        private void AccessPolicyType_Click(object sender, EventArgs e)
        {
            // The dialog reports the chosen row through AccessPolicyPickerHandler on this
            // activity.
            new PolicySelectorDialog().Show(FragmentManager, "policy_selector");
        }

#region DataPicker
        void PeriodPolicyFrom_Click(object sender, EventArgs e)
        {
            var frag = new MyDatePicker();
            // With no start date yet, the picker opens on today.
            var from = tech.AccessFrom ?? DateTime.Today;

            frag.DatePickerDialog = new DatePickerDialog(
                this, 
                frag,
                from.Year,
                from.Month - 1,
                from.Day);

            // MinDate is in milliseconds since the Unix epoch; setting it to today greys out
            // earlier days in the picker.
            frag.DatePickerDialog.DatePicker.MinDate = (long) DateTime.Today.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
            frag.Show(FragmentManager, "from-date-picker");
        }

        void PeriodPolicyTo_Click(object sender, EventArgs e)
        {
            var frag = new MyDatePicker();
            // With no end date yet, the picker opens on tomorrow.
            var to = tech.AccessTo ?? DateTime.Today.AddDays(1);

            frag.DatePickerDialog = new DatePickerDialog(
                this, 
                frag,
                to.Year,
                to.Month - 1,
                to.Day);

            // The earliest end date is tomorrow, matching the check MyDatePicker makes on
            // selection.
            frag.DatePickerDialog.DatePicker.MinDate = (long) DateTime.Today.AddDays(1).Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
            frag.Show(FragmentManager, "to-date-picker");
        }
        #endregion

        protected override async Task UpdateData(bool isCreate = false)
        {
            // Users are reloaded before the lookup, so tech reflects the server state and drops
            // unsaved edits.
            await Techs.UpdateItems.Execute(plantHandle);

            tech = new UIPlantUser(
                Techs.Items.FirstOrDefault(x => x.Id == techId));
        }

        protected override void UpdateUI(bool isResume)
        {
            base.UpdateUI(isResume);

            SetTitle(Resource.String.users_manage_access_title, true);
            SetHeaderImage(Resource.Drawable.PermissionsHeader, Resource.Color.colorBlue);

            // Without a full name, the email moves to the first header line and the second line is
            // cleared.
            if (string.IsNullOrWhiteSpace(tech.Fullname))
            {
                SetHeaderText1(tech.Email);
                SetHeaderText2("");
            }
            else
            {
                SetHeaderText1(tech.Fullname);
                SetHeaderText2(tech.Email);
            }

            // The picker index selects a label from access_policies; index 2 overwrites it below.
            policyTypeTitle.Text = Resources.GetStringArray(Resource.Array.access_policies)[tech.GetPolicyForPicker()];

            // Index 2 shows a postponed text with the start date and hides the period rows. Index
            // 3 shows the from and to rows, with "not set" text for a missing date. Any other
            // index hides the period rows.
            switch (tech.GetPolicyForPicker())
            {
                default:
                    periodPolicy.Visibility = Android.Views.ViewStates.Gone;
                    break;
                case 2:
                    policyTypeTitle.Text = this.GetFormattedText(Resource.String.policy_when_arrives_posponed, tech.AccessFrom.Value.ToShortDateString());
                    periodPolicy.Visibility = Android.Views.ViewStates.Gone;
                    break;
                case 3:
                    periodPolicy.Visibility = Android.Views.ViewStates.Visible;
                    periodPolicyFromTitle.Text = tech.AccessFrom?.ToShortDateString() ?? Resources.GetString(Resource.String.policy_period_not_set);
                    periodPolicyToTitle.Text = tech.AccessTo?.ToShortDateString() ?? Resources.GetString(Resource.String.policy_period_not_set);
                    break;
            }
        }

        public void AccessPolicyPickerHandler(object sender, DialogClickEventArgs e)
        {
            // e.Which is the index of the tapped row in the access_policies array.
            tech.SetPolicyFromPicker(e.Which);

            UpdateUI(false);
        }

        /// <summary>
        /// Takes a 1-based month. If the new start is on or after the current end, or no end is set
        /// (the date is then compared with itself), the end becomes the last second of the next
        /// day. For example, a start on day 10 sets the end to day 11 at 23:59:59.
        /// </summary>
        internal void SetFromDate(int year, int month, int dayOfMonth)
        {
            var calendar = new DateTime(year, month, dayOfMonth);

            if (calendar.CompareTo(tech.AccessTo ?? calendar) >= 0)
            {
                tech.SetAccessTo(calendar.AddDays(2).AddSeconds(-1));
            }

            tech.SetAccessFrom(calendar);

            UpdateUI(false);
        }

        internal void SetToDate(int year, int month, int dayOfMonth)
        {
            var calendar = new DateTime(year, month, dayOfMonth);

            // If the new end is on or before the start, or no start is set, the start moves to the
            // day before. The end is always stored as the last second of the chosen day, e.g. day
            // 20 becomes 23:59:59 on day 20.
            if (calendar.CompareTo(tech.AccessFrom ?? calendar) <= 0)
            {
                tech.SetAccessFrom(calendar.AddDays(-1));
            }

            tech.SetAccessTo(calendar.AddDays(1).AddSeconds(-1));

            UpdateUI(false);
        }
    }
}
