// Stand-in for Android.Widget.ImageView and ImageButton (Mono.Android): the image and tint they show.
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Drawable Drawable { get; private set; }

        /// <summary>
        /// Only stored; Android's setter also tints the current drawable.
        /// </summary>
        public ColorStateList ImageTintList { get; set; }

        public Color? ColorFilter { get; private set; }

        public void SetImageResource(int resId) => Drawable = resId == 0 ? null : Drawable.FromResource(resId);

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;

        /// <summary>
        /// Stores only the color; Android wraps it in a filter applied with SRC_ATOP mode.
        /// </summary>
        public void SetColorFilter(Color color) => ColorFilter = color;

        internal override void ReadAttributes(XmlAttributeSet a)
        {
            base.ReadAttributes(a);
            var src = AppResources.Reference(a["src"]);
            if (src != null)
            {
                SetImageResource(src.Value);
            }
        }

        internal override void DescribeState(List<string> parts)
        {
            var name = Drawable == null ? null : AppResources.Name("Drawable", Drawable.ResourceId) ?? AppResources.Name("Mipmap", Drawable.ResourceId);
            if (name != null)
            {
                parts.Add("image=" + name);
            }
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
