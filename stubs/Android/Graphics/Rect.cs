// Stand-in for Android.Graphics.Rect (Mono.Android).
namespace Android.Graphics
{
    /// <summary>
    /// Only the four edges and Set are here; Android's Rect also has width, height, contains and
    /// intersect methods.
    /// </summary>
    public sealed class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;

        public void Set(int left, int top, int right, int bottom)
        {
            (Left, Top, Right, Bottom) = (left, top, right, bottom);
        }
    }
}
