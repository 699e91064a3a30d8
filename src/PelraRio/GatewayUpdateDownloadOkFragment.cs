/*
 * Screen shown once a gateway update download has finished, with a title, a subtitle and an update
 * button that asks the host GatewayUpdateActivity to move on to its updating fragment.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
	public class GatewayUpdateDownloadOkFragment : BaseFragment
	{
		private Button buttonUpdate;
		private TextView title;
		private TextView subtitle;

		/// <summary>
		/// To be used by the system.
		/// </summary>
		/// <returns>Result</returns>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.fragment_gateway_update_download_ok, container, false);
			title = view.FindViewById<TextView>(Resource.Id.title);
			subtitle = view.FindViewById<TextView>(Resource.Id.subtitle);
			buttonUpdate = view.FindViewById<Button>(Resource.Id.buttonUpdate);

			// Called only after all three views are found, because SetupUI writes to them.
			SetupUI();
			return view;
		}

		private void SetupUI()
		{
			title.Text = Resources.GetString(Resource.String.gateway_update_download_title);
			subtitle.Text = Resources.GetString(Resource.String.gateway_update_download_subtitle);

			buttonUpdate.Click += HandleUpdate;
		}

		private void HandleUpdate(object sender, EventArgs e)
		{
			// If any other activity hosts the fragment, the click does nothing.
			GatewayUpdateActivity activity = Activity as GatewayUpdateActivity;
			if (activity != null)
			{
				activity.ShowUpdatingFragment();
			}
		}
	}
}
