/*
 * Spaces grid cells evenly by giving each column a share of the gap on each side, so that columns
 * keep equal widths. Every row after the first gets spacing above it.
 */
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;

namespace GarlaVia
{
    public class GridSpacingItemDecoration : RecyclerView.ItemDecoration
    {
        private readonly int spanCount;
        private readonly int spacing;

        public GridSpacingItemDecoration(int spanCount, int spacing)
        {
            this.spanCount = spanCount;
            this.spacing = spacing;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            var position = parent.GetChildAdapterPosition(view);
            var column = position % spanCount;

            // For example, with spanCount 3 and spacing 30, the left/right offsets are 0/20, 10/10
            // and 20/0. Each inner gap is 30, and the outer edges get none.
            outRect.Left = column * spacing / spanCount;
            outRect.Right = spacing - (column + 1) * spacing / spanCount;
            outRect.Top = position >= spanCount ? spacing : 0;
        }
    }
}
