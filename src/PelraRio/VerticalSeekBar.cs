using Android;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Android.Views;
using System;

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
            var width = (360 * (int)Context.Resources.DisplayMetrics.DensityDpi) / 160;
            var myWidth = Math.Max(Android.Views.View.MeasureSpec.GetSize(widthMeasureSpec), width);

            base.OnMeasure(heightMeasureSpec, widthMeasureSpec);
        }
    }
}
