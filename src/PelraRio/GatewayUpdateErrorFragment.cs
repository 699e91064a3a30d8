/*
 * Shows an error for either a failed gateway download or a failed update, chosen by IsDownload.
 * Its retry button sends the host GatewayUpdateActivity back to the matching downloading or
 * updating fragment.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
	public class GatewayUpdateErrorFragment : BaseFragment
	{
		private TextView title;
		private TextView subtitle;
		private Button buttonRetry;

		/// <summary>
		/// Must be set before the view is created, because SetupUI reads it once inside
		/// OnCreateView to pick the texts; the retry handler reads it again on each click.
		/// </summary>
		public bool IsDownload { get; set; }

		/// <summary>
		/// To be used by the system.
		/// </summary>
		/// <returns>Result</returns>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.fragment_gateway_update_error, container, false);
			title = view.FindViewById<TextView>(Resource.Id.title);
			subtitle = view.FindViewById<TextView>(Resource.Id.subtitle);
			buttonRetry = view.FindViewById<Button>(Resource.Id.buttonRetry);

			SetupUI();
			return view;
		}

		private void SetupUI()
		{
			title.SetText(IsDownload ? Resource.String.gateway_update_downloaderr_title : Resource.String.gateway_update_updateerr_title);
			subtitle.SetText(IsDownload ? Resource.String.gateway_update_downloaderr_subtitle : Resource.String.gateway_update_updateerr_subtitle);

			buttonRetry.Click += ButtonRetryHandler;
		}

		private void ButtonRetryHandler(object sender, EventArgs e)
		{
			GatewayUpdateActivity activity = Activity as GatewayUpdateActivity;
			if (activity != null)
			{
				// True retries the download and false retries the update; if any other activity
				// hosts the fragment, the button does nothing.
				if (IsDownload)
				{
					activity.ShowDownloadingFragment();
				}
				else
				{
					activity.ShowUpdatingFragment();
				}
			}
		}
	}
}
