/*
 * Hosts a multi-step flow for adding a user to a plant, starting with a user-details fragment that
 * writes into the shared PlantUser field. FormsCompiled enables or disables the Next button, and
 * the fragment calls it after every edit. Step numbers run from StepUser to StepSend, and nextStep
 * records the step that Next leads to.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
	[Activity(Label = "PermissionsNewActivity")]
	public class PermissionsNewActivity : BaseActivity
	{
		public PlantUser PlantUser;

		private Button prev;
		private Button next;
		private ProgressBar progressBar;
		private int nextStep;

		const int StepUser = 0;
		const int StepPolicy = 1;
		const int StepAskPin = 2;
		const int StepInsertPin = 3;
		const int StepSummary = 4;
		const int StepSend = 5;

		protected override int LayoutResource
		{
			get { return Resource.Layout.activity_permissions_new; }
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

		protected override void SetupUI()
		{
			base.SetupUI();

			SetTitle(Resource.String.permission_title, true);
			this.Toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_back_white_24dp);

			progressBar = FindViewById<ProgressBar>(Resource.Id.progressBarTop);

			prev = FindViewById<Button>(Resource.Id.button_prev);
			prev.Click += HandlePrevClick;
			// Hidden on the first step; Invisible keeps its place in the layout so the Next button
			// does not shift.
			prev.Visibility = ViewStates.Invisible;

			next = FindViewById<Button>(Resource.Id.button_next);
			next.Click += HandleNextClick;

			SetProgressWithAPICheck(5, true);

			ReplaceFragment(Resource.Id.fragment_place_holder, new PermissionsUserFragment());
		}

		protected override void SetupData()
		{
			base.SetupData();
			PlantUser = new PlantUser();
			// The user step is shown first, so the step after it is the policy step.
			nextStep = StepPolicy;
		}

		public void ExecutePinSkip()
		{
		}

		public void UpdateSharePin(string insertedPin)
		{
		}

		public void FormsCompiled()
		{
			// Next is enabled only when both names are filled in and IsEmailValid accepts the
			// email; otherwise it is disabled and its text is greyed.
			if (PlantUser.FirstName != "" && PlantUser.LastName != "" && IsEmailValid(PlantUser.Email))
			{
				enableButton(next);
			}
			else
			{
				disableButton(next);
			}
		}

		void HandlePrevClick(object sender, EventArgs e)
		{
		}

		private async void HandleNextClick(object sender, EventArgs e)
		{
		}

		private void enableButton(Button button)
		{
			button.Enabled = true;
			button.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.medium_blue)));
		}


		private void disableButton(Button button)
		{
			button.Enabled = false;
			button.SetTextColor(new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.blue_grey_400)));
		}

		private void SetProgressWithAPICheck(int num, bool animate)
		{
			// SetProgress with an animate flag exists only from API 24 (N). Older devices set
			// Progress directly and skip the animation, so the initial value 5 appears at once.
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.N)
			{
				progressBar.SetProgress(num, animate);
			}
			else
			{
				progressBar.Progress = num;
			}
		}

		private async System.Threading.Tasks.Task SendPlant()
		{
		}
	}
}
