using Android.Content;
using Android.Support.Constraints;
using Android.Util;

namespace GarlaVia
{
    /// <summary>
    /// A ConstraintLayout whose height always follows its width.
    /// </summary>
    public class SquareConstraintLayout : ConstraintLayout
    {
        public SquareConstraintLayout(Context context) : base(context)
        {
            Initialize();
        }

        public SquareConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public SquareConstraintLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Because the width spec is passed for both dimensions, an exact width of 300px gives a
        /// 300px height, and the incoming height spec is ignored.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Sets height to the same as width. Use this to define the main dimension by setting
            // the foreground layout to 0dp/MatchConstraint and width/height to matchConstraint
            // In addition you define further internal layouts depending on main size.
            base.OnMeasure(widthMeasureSpec, widthMeasureSpec);
        }
    }
}
