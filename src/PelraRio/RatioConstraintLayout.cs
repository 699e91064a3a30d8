/*
 * Constraint layout whose height follows its width: the measured width minus a horizontal padding,
 * divided by a ratio, both read from XML attributes.
 */
using Android.Support.Constraints;
using Android.Content;
using Android.Util;
using Android.Views;

namespace PelraRio
{
    public class RatioConstraintLayout : ConstraintLayout
    {
        /// <summary>
        /// Width-to-height ratio; stays 1 when the attribute is missing, giving a square after
        /// padding.
        /// </summary>
        private float ratio = 1f;
        /// <summary>
        /// Pixels subtracted from the width before dividing, taken from the horizontalPadding
        /// dimension attribute.
        /// </summary>
        private float horizontalPadding;

        public RatioConstraintLayout(Context context) : base(context)
        {
            Initialize(context, null);
        }

        public RatioConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context, attrs);
        }

        public RatioConstraintLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context, attrs);
        }

        private void Initialize(Context context, IAttributeSet attrs)
        {
            if (attrs != null)
            {
                var attributes = context.ObtainStyledAttributes(attrs, Resource.Styleable.RatioConstraintLayout);
                for (var i = 0; i < attributes.IndexCount; i++)
                {
                    var attr = attributes.GetIndex(i);
                    if (attr == Resource.Styleable.RatioConstraintLayout_horizontalPadding)
                    {
                        horizontalPadding = attributes.GetDimensionPixelSize(i, 0);
                    }
                    else if (attr == Resource.Styleable.RatioConstraintLayout_ratio)
                    {
                        ratio = attributes.GetFloat(i, 1f);
                    }
                }
                // The styled attribute array has to be recycled once it has been read.
                attributes.Recycle();
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Only the height size is replaced and its mode is kept. For example, width 1080,
            // padding 80 and ratio 2 give (1080 − 80) / 2 = 500 px, cast down to int.
            heightMeasureSpec = View.MeasureSpec.MakeMeasureSpec((int)((View.MeasureSpec.GetSize(widthMeasureSpec) - horizontalPadding) / ratio), View.MeasureSpec.GetMode(heightMeasureSpec));
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }
    }
}
