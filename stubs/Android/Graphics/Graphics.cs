// Stand-in for Android.Graphics (Color) and Android.Graphics.Drawables (Mono.Android).
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public int ToArgb() => argb;

        public static implicit operator int(Color color) => color.argb;

        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color White => new Color(unchecked((int)0xffffffff));

        public override string ToString() => "#" + argb.ToString("X8");
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        // The drawable resource it was read from (0 when made in code).
        public int ResourceId { get; internal set; }
        public Color? Tint { get; private set; }

        public void SetTint(int tintColor) => Tint = new Color(tintColor);

        // A drawable resource: an <animation-list> file makes an AnimationDrawable.
        internal static Drawable FromResource(int id)
        {
            var d = Android.Util.AppResources.Xml("drawable", "Drawable", id)?.Root?.Name.LocalName == "animation-list" ? new AnimationDrawable() : new Drawable();
            d.ResourceId = id;
            return d;
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    // Frames are not drawn: it only knows whether it runs.
    public class AnimationDrawable : Drawable, Java.Lang.IRunnable
    {
        public bool IsRunning { get; private set; }

        // Shows the next frame and goes on with the ones after, as Android's does.
        public void Run() => IsRunning = true;

        public void Start() => IsRunning = true;
        public void Stop() => IsRunning = false;
    }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable(Shapes.Shape shape)
        {
            Shape = shape;
        }

        public Shapes.Shape Shape { get; set; }
    }

    public class RippleDrawable : Drawable
    {
        public RippleDrawable(ColorStateList color, Drawable content, Drawable mask)
        {
            Content = content;
        }

        public Drawable Content { get; }
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
    }

    public class RectShape : Shape
    {
    }
}
