/*
 * Shows the first-name, last-name and email form of the permissions flow. Each field edit copies
 * its text into the host PermissionsNewActivity's PlantUser and calls FormsCompiled, so the Next
 * button tracks the form. If the host is any other activity, the handlers do nothing.
 */
using Android.OS;
using System;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace PelraRio
{
	public class PermissionsUserFragment : GarlaVia.BaseFragment
	{
		private TextView title;
		private TextView text;
		private TextInputLayout name;
		private TextInputLayout lastName;
		private TextInputLayout email;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.fragment_permissions_user, container, false);

			title = view.FindViewById<TextView>(Resource.Id.title);
			text = view.FindViewById<TextView>(Resource.Id.text);

			name = view.FindViewById<TextInputLayout>(Resource.Id.name);
			lastName = view.FindViewById<TextInputLayout>(Resource.Id.last_name);
			email = view.FindViewById<TextInputLayout>(Resource.Id.email);

			name.EditText.AfterTextChanged += HandleNameChanged;
			lastName.EditText.AfterTextChanged += HandleLastNameChanged;
			email.EditText.AfterTextChanged += HandleEmailChanged;

			// Refills the fields from PlantUser so a recreated view keeps what was typed. It runs
			// after the handlers are attached, so setting each field's text also fires its handler
			// and writes the same value back.
			Update();

			return view;
		}

		private void HandleNameChanged(object sender, EventArgs e)
		{
			// Activity is null while the fragment is detached, and the pattern check then fails,
			// so that edit is dropped.
			if (this.Activity is PermissionsNewActivity activity)
			{
				activity.PlantUser.FirstName = name.EditText.Text;
				activity.FormsCompiled();
			}
		}

		private void HandleLastNameChanged(object sender, EventArgs e)
		{
			if (this.Activity is PermissionsNewActivity activity)
			{
				activity.PlantUser.LastName = lastName.EditText.Text;
				activity.FormsCompiled();
			}
		}

		private void HandleEmailChanged(object sender, EventArgs e)
		{
			if (this.Activity is PermissionsNewActivity activity)
			{
				activity.PlantUser.Email = email.EditText.Text;
				activity.FormsCompiled();
			}
		}

		private void Update()
		{
			if (this.Activity is PermissionsNewActivity activity)
			{
				name.EditText.Text = activity.PlantUser.FirstName;
				lastName.EditText.Text = activity.PlantUser.LastName;
				email.EditText.Text = activity.PlantUser.Email;

				activity.FormsCompiled();
			}
		}
	}
}
