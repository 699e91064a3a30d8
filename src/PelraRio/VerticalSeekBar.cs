/*
 * SeekBar drawn vertically: every constructor, including the ones used for XML inflation, rotates
 * the view by 270 degrees. OnMeasure passes the width and height specs to the base in swapped
 * order, so the bar is measured with the axes exchanged.
 */
using Android;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Android.Views;

namespace PelraRio
{
    public class VerticalSeekBar : SeekBar
    {
        public VerticalSeekBar(Context context) : base(context)
        {
            Initialize();
        }

        public VerticalSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public VerticalSeekBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
            Rotation = 270;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The swapped arguments make the base treat the available height as the bar's length.
            base.OnMeasure(heightMeasureSpec, widthMeasureSpec);
        }
    }
}
