// Stand-in for the state, events and children of Android.Views.View and ViewGroup (Mono.Android).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public interface IViewParent
    {
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = int.MinValue
    }

    public partial class View
    {
        public const int NoId = -1;

        public virtual int Id { get; set; } = NoId;
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public float Alpha { get; set; } = 1f;
        public float Rotation { get; set; }
        public IViewParent Parent { get; internal set; }
        internal int LayoutGravity { get; set; }
        public Resources Resources => Context.Resources;
        public bool IsFocused { get; private set; }
        public virtual Drawable Background { get; set; }
        public ColorStateList BackgroundTintList { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        // Shown when it and every parent are visible.
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || (Parent as View)?.IsShown != false);

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public event EventHandler<TouchEventArgs> Touch;

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public virtual bool PerformClick()
        {
            if (Click == null)
            {
                return false;
            }
            Click(this, EventArgs.Empty);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            if (LongClick == null)
            {
                return false;
            }
            var e = new LongClickEventArgs(true);
            LongClick(this, e);
            return e.Handled;
        }

        // Stand-in only, for the phone program: a finger's tap and long press reach only a shown, enabled view.
        public bool UserTap() => IsShown && Enabled && (Touch == null ? PerformClick() : Touched());

        private bool Touched()
        {
            var e = new TouchEventArgs(true);
            Touch(this, e);
            return e.Handled || PerformClick();
        }

        public bool UserLongTap() => IsShown && Enabled && PerformLongClick();

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal virtual View FindViewTraversal(int id) => id == Id ? this : null;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Drawable.FromResource(resid);

        public void SetPadding(int left, int top, int right, int bottom)
        {
            (PaddingLeft, PaddingTop, PaddingRight, PaddingBottom) = (left, top, right, bottom);
        }

        /// <summary>
        /// Focus is only set, never taken from the view that had it, and focusability is not
        /// checked, unlike Android, which moves focus to a single focusable view.
        /// </summary>
        public bool RequestFocus()
        {
            if (!IsShown || !Enabled)
            {
                return false;
            }
            IsFocused = true;
            return true;
        }

        /// <summary>
        /// This is always null here, unlike Android, which gives the window's token once the view
        /// is attached.
        /// </summary>
        public Android.OS.IBinder WindowToken => null;

        // There is no layout pass here: views keep their state, not their size.
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        public static class MeasureSpec
        {
            public static int GetSize(int measureSpec) => measureSpec & 0x3fffffff;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ~0x3fffffff);
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
        }

        // Applies the attributes of its layout element (stand-in: each view type reads its own).
        internal virtual void ReadAttributes(XmlAttributeSet a)
        {
            var id = AppResources.Reference(a["id"]);
            if (id != null)
            {
                Id = id.Value;
            }
            var visibility = a["visibility"];
            if (visibility != null)
            {
                Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            }
            Enabled = a["enabled"] != "false";
            foreach (var g in (a["layout_gravity"] ?? "").Split('|'))
            {
                // Only start, left, end and right are read, and any other value such as center or
                // top adds 0, unlike Android, which parses every Gravity flag.
                LayoutGravity |= g == "start" ? 0x800003 : g == "left" ? 3 : g == "end" ? 0x800005 : g == "right" ? 5 : 0;
            }
            var background = AppResources.Reference(a["background"]);
            if (background != null)
            {
                SetBackgroundResource(background.Value);
            }
        }

        // Resolves an attribute's text: a literal or @string/x.
        internal string ResolveText(string value)
        {
            var id = AppResources.Reference(value);
            return id != null ? Context.Resources.GetString(id.Value) : value;
        }

        // Stand-in only, for the phone program: the view's id name (Resource.Id), null when it has none.
        public string IdName => Id == NoId ? null : AppResources.Name("Id", Id);

        // Stand-in only: one line "id Type "text" gone disabled ..." describing the view.
        public string Describe()
        {
            var parts = new List<string> { IdName ?? "-", GetType().Name };
            DescribeState(parts);
            if (Visibility != ViewStates.Visible)
            {
                parts.Add(Visibility.ToString().ToLowerInvariant());
            }
            if (!Enabled)
            {
                parts.Add("disabled");
            }
            return string.Join(" ", parts);
        }

        internal virtual void DescribeState(List<string> parts)
        {
        }

        // Stand-in only: the view and all its descendants, depth first.
        public virtual IEnumerable<View> Tree()
        {
            yield return this;
        }
    }

    public partial class ViewGroup : IViewParent
    {
        readonly List<View> children = new List<View>();

        public int ChildCount => children.Count;

        public bool ClipToPadding { get; private set; } = true;

        public void SetClipToPadding(bool clipToPadding) => ClipToPadding = clipToPadding;

        // Stand-in only: the children in order.
        public IReadOnlyList<View> Children => children;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            children.Insert(index < 0 ? children.Count : index, child);
            child.Parent = this;
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
            {
                view.Parent = null;
            }
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in children.ToList())
            {
                RemoveView(child);
            }
        }

        internal override View FindViewTraversal(int id) => base.FindViewTraversal(id) ?? children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);

        public override IEnumerable<View> Tree() => base.Tree().Concat(children.ToList().SelectMany(c => c.Tree()));
    }
}
