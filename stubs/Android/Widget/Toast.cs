// Stand-in for Android.Widget.Toast (Mono.Android): a shown toast goes to AndroidHost.Toasts and the log.
using Android.App;
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(string text, ToastLength duration)
        {
            Text = text;
            Duration = duration;
        }

        public string Text { get; private set; }

        public ToastLength Duration { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId), duration);

        public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration) => new Toast(text?.ToString(), duration);

        public void SetText(string text) => Text = text;

        /// <summary>
        /// Unlike Android, which shows the text on screen for Duration, this only records and logs
        /// it.
        /// </summary>
        public void Show()
        {
            AndroidHost.AddToast(Text);
            AndroidHost.Log("toast " + Text);
        }
    }
}
