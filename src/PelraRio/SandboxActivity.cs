/*
 * Bare activity that shows the home_sandbox layout and runs the base UI setup when it is created.
 */
using Android.App;
using Android.Content.PM;
using Android.Support.V7.App;
using Android.OS;
using GarlaVia;

namespace PelraRio
{
    /// <summary>
    /// SingleInstance launch mode gives the activity a task of its own, and the screen stays in
    /// portrait.
    /// </summary>
    [Activity(
        Label = "@string/app_name",
        MainLauncher = false,
        LaunchMode = LaunchMode.SingleInstance,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class SandboxActivity : BaseActivity
    {
        protected override int LayoutResource { get; } = Resource.Layout.home_sandbox;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetupUI();
        }

        protected override void SetupUI()
        {
            base.SetupUI();
        }
    }
}
