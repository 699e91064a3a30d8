// Stand-in for Android.Views.SoftInput, Android.Views.Animations and Android.Views.InputMethods (Mono.Android).
using System;
using Android.Views.Animations;

namespace Android.Views
{
    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateUnchanged = 1,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        StateAlwaysVisible = 5,
        AdjustResize = 0x10,
        AdjustPan = 0x20
    }

    public partial class View
    {
        public Animation Animation { get; private set; }

        /// <summary>
        /// The animation is only stored, so nothing moves and no animation listener fires, unlike
        /// Android.
        /// </summary>
        public void StartAnimation(Animation animation) => Animation = animation;

        public void ClearAnimation() => Animation = null;
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    // The soft keyboard: whether it is up (the phone program has none to show).
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsActive { get; private set; }

        public bool ShowSoftInput(View view, ShowFlags flags) => IsActive = view != null && view.IsFocused;

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            var wasActive = IsActive;
            IsActive = false;
            return wasActive;
        }
    }
}
