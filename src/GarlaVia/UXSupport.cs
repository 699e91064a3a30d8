/*
 * Extension helpers for Android views and contexts. They toggle visibility, look up resources by
 * name, format resource text with count-dependent variants, convert dp to pixels and show or hide
 * the soft keyboard. The name lookups return 0 for a null or unknown name. The Get...Resource
 * methods treat 0 as missing and use a default instead.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Views;
using Android.Views.InputMethods;
using PelraRio;
using System;

namespace GarlaVia
{
    public static class UXSupport
    {
        /// <summary>
        /// notVisibleState lets a caller choose Gone instead of the default Invisible.
        /// </summary>
        public static void SetVisible(this View view, bool isVisible, ViewStates notVisibleState = ViewStates.Invisible)
        {
            view.Visibility = isVisible ? ViewStates.Visible : notVisibleState;
        }

        public static int GetStringResourceId(this Context context, string resourceName)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // GetIdentifier also returns 0 when nothing matches, so an unknown name and a null
            // name give the same result.
            return resourceName != null ? context.Resources.GetIdentifier(resourceName, "string", context.PackageName) : 0;
        }

        public static int GetDrawableResourceId(this Context context, string resourceName)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            return resourceName != null ? context.Resources.GetIdentifier(resourceName, "drawable", context.PackageName) : 0;
        }

        public static int GetColorResourceId(this Context context, string resourceName)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            return resourceName != null ? context.Resources.GetIdentifier(resourceName, "color", context.PackageName) : 0;
        }

        public static string GetStringResource(this Context context, string resourceName, string defaultValue = null)
        {
            var resourceId = context.GetStringResourceId(resourceName);
            return resourceId > 0 ? context.Resources.GetString(resourceId) : defaultValue;
        }

        public static Color GetColorResource(this Context context, string resourceName, int defaultColorResource)
        {
            var resourceId = context.GetColorResourceId(resourceName);
            // If the name is not found, the color comes from defaultColorResource, which has to be
            // a valid color id or ContextCompat.GetColor throws.
            return resourceId > 0 ? new Color(ContextCompat.GetColor(context, resourceId)) : new Color(ContextCompat.GetColor(context, defaultColorResource));
        }

        public static Color GetColorResource(this Context context, int resourceId)
        {
            return new Color(ContextCompat.GetColor(context, resourceId));
        }

        public static string GetFormattedText(this Context context, int resourceId, params object[] args)
        {
            var format = context.Resources.GetString(resourceId);
            // With no arguments, the text is returned unformatted, so any braces in it stay
            // literal.
            return (args != null && args.Length > 0) ? string.Format(format, args) : format;
        }

        public static string GetFormattedText(this Context context, int resourceId, int count)
        {
            // Binds to the params overload with args holding only count, so both {0} and {1}
            // become the count.
            return GetFormattedText(context, resourceId, count, count);
        }

        public static string GetAccessoryName(this Context context, string type)
        {
            switch (type)
            {
                case "GATEWAY":
                    return context.Resources.GetString(Resource.String.accessory_gateway);
                case "GOOGLE-HOME":
                    return context.Resources.GetString(Resource.String.accessory_google_home);
                case "AMAZON-ALEXA":
                    return context.Resources.GetString(Resource.String.accessory_amazon_alexa);
                default:
                    // An unknown type returns this English literal rather than a localized
                    // resource.
                    return "Generic accessory";
            };
        }

        public static string GetFormattedText(this Context context, int resourceId, int count, params object[] args)
        {
            // The resource may be a plurals entry, chosen by count through GetQuantityString, or a
            // plain string. Either can hold several variants separated by '|'.
            var textOptions = (context.Resources.GetResourceTypeName(resourceId) == "plurals" ? context.Resources.GetQuantityString(resourceId, count) : context.Resources.GetString(resourceId)).Split('|');
            string format = textOptions[0];
            // With two variants, the first is used for a count of 1 or less and the second above
            // that. With three, they cover 0 or less, exactly 1, and more than 1; for example,
            // "none|one item|{0} items" with count 3 gives "3 items". With four or more, only the
            // first is used.
            if (textOptions.Length == 2 && count > 1)
            {
                format = textOptions[1];
            }
            if (textOptions.Length == 3)
            {
                if (count == 1)
                {
                    format = textOptions[1];
                }
                else if (count > 1)
                {
                    format = textOptions[2];
                }
            }
            if (args != null && args.Length > 0)
            {
                // count is placed first, so {0} is always the count and the caller's arguments
                // begin at {1}.
                var argsPlus = new object[args.Length + 1];
                argsPlus[0] = count;
                args.CopyTo(argsPlus, 1);
                return string.Format(format, argsPlus);
            }
            else
            {
                return string.Format(format, count);
            }
        }

        public static int GetPx(this Context context, int dp)
        {
            // Adding 0.5 before truncating rounds to the nearest pixel for non-negative input. For
            // example, 3 dp at density 2.625 gives 7.875 + 0.5, which is 8.
            return (int)((dp * context.Resources.DisplayMetrics.Density) + 0.5f);
        }

        public static void ShowKeyboard(this Activity activity, View edit)
        {
            if (edit != null)
            {
                // The view takes focus first so that the input method attaches to it. The Implicit
                // flag marks the request as not made explicitly by the user.
                edit.RequestFocus();

                var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
                inputMethodManager.ShowSoftInput(edit, ShowFlags.Implicit);
            }
        }

        public static void HideKeyboard(this Activity activity, View edit)
        {
            if (edit != null)
            {
                var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
                // Hides the keyboard through the view's window token; a null view does nothing.
                inputMethodManager.HideSoftInputFromWindow(edit.WindowToken, HideSoftInputFlags.None);
            }
        }
    }
}
