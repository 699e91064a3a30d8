// Stand-in for Android.Support.Design.Widget (design support library): NavigationView, FloatingActionButton, TextInputLayout, TabLayout.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    // The drawer's menu (app:menu) under its header (app:headerLayout).
    public class NavigationView : FrameLayout
    {
        readonly Menu menu;

        public NavigationView(Context context) : this(context, null)
        {
        }

        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            menu = new Menu(item =>
            {
                var e = new NavigationItemSelectedEventArgs(true, item);
                NavigationItemSelected?.Invoke(this, e);
                return NavigationItemSelected != null && e.Handled;
            });
        }

        public IMenu Menu => menu;

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
            {
                Handled = handled;
                MenuItem = menuItem;
            }

            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public void InflateMenu(int resId) => menu.Inflate(Context, resId);

        public View InflateHeaderView(int res)
        {
            var header = LayoutInflater.From(Context).Inflate(res, this, false);
            AddView(header);
            return header;
        }

        internal override void ReadAttributes(XmlAttributeSet a)
        {
            base.ReadAttributes(a);
            var header = AppResources.Reference(a.GetAttributeValue(null, "headerLayout"));
            if (header != null)
            {
                InflateHeaderView(header.Value);
            }
            var menuRes = AppResources.Reference(a.GetAttributeValue(null, "menu"));
            if (menuRes != null)
            {
                InflateMenu(menuRes.Value);
            }
        }

        internal override void DescribeState(List<string> parts) => parts.Add("menu: " + string.Join(", ", menu.Items));
    }

    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context)
        {
        }

        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    // Wraps one EditText and shows its hint and error.
    public class TextInputLayout : LinearLayout
    {
        string error;

        public TextInputLayout(Context context) : base(context)
        {
        }

        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public EditText EditText { get; private set; }

        public bool ErrorEnabled { get; set; }

        // Setting an error enables the error line.
        public string Error
        {
            get => ErrorEnabled ? error : null;
            set
            {
                error = value;
                ErrorEnabled |= !string.IsNullOrEmpty(value);
            }
        }

        // Stand-in only: typing goes to its EditText.
        public bool UserType(string text) => EditText?.UserType(text) == true;

        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            // Only the first EditText is taken; a later one is added as a child but ignored here,
            // unlike the design library, where adding a second EditText to a TextInputLayout
            // throws.
            if (child is EditText edit && EditText == null)
            {
                EditText = edit;
            }
        }

        // Its EditText's text and hint, then its error.
        internal override void DescribeState(List<string> parts)
        {
            EditText?.DescribeState(parts);
            if (!string.IsNullOrEmpty(Error))
            {
                parts.Add("error=\"" + Error + "\"");
            }
        }
    }

    // The page dots under a ViewPager.
    public class TabLayout : FrameLayout
    {
        ViewPager pager;

        public TabLayout(Context context) : base(context)
        {
        }

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int TabCount => pager?.Adapter?.Count ?? 0;

        public int SelectedTabPosition => pager?.CurrentItem ?? -1;

        public void SetupWithViewPager(ViewPager viewPager) => pager = viewPager;

        internal override void DescribeState(List<string> parts) => parts.Add($"tab {SelectedTabPosition + 1}/{TabCount}");
    }
}
