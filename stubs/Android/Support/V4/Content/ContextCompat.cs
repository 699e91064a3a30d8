// Stand-in for Android.Support.V4.Content.ContextCompat (support library).
using Android.Content;
using Android.Content.PM;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// A null permission is passed on here; the support library throws
        /// IllegalArgumentException.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);

        // The colour resource as an ARGB int.
        public static int GetColor(Context context, int id) => context.Resources.GetColorValue(id);
    }
}
