/*
 * Shows the about screen: once the layout is inflated, one text view gets the installed package's
 * version name, then its version code in parentheses after "build:".
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
	public class AboutFragment : BaseFragment
	{
		TextView appVersion;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			View v = inflater.Inflate(Resource.Layout.About, container, false);

            appVersion = v.FindViewById<TextView>(Resource.Id.appversion);

			appVersion.Text = $"{Activity.PackageManager.GetPackageInfo(Activity.PackageName,0).VersionName} (build: {Activity.PackageManager.GetPackageInfo(Activity.PackageName,0).VersionCode})";

			return v;
		}
	}
}
