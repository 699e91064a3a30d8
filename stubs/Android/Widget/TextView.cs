// Stand-in for Android.Widget.TextView, EditText, Button and the compound buttons (Mono.Android): text, watchers, checked state.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public enum BufferType
        {
            Normal,
            Spannable,
            Editable
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        // Setting the text tells the watchers, as Android does.
        public string Text
        {
            get => text;
            set
            {
                value ??= "";
                var old = text;
                text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, old.Length, value.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(value)));
                OnTextSet();
            }
        }

        internal virtual void OnTextSet()
        {
        }

        public void SetText(int resid) => Text = Context.Resources.GetString(resid);

        /// <summary>
        /// type is ignored; Android would keep the text in a buffer of that kind, though the shown
        /// text is the same.
        /// </summary>
        public void SetText(int resid, BufferType type) => SetText(resid);

        public string Hint { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// Starts as fixed black; on Android the default comes from the theme's text appearance.
        /// </summary>
        public int CurrentTextColor { get; private set; } = Color.Black;

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public IMovementMethod MovementMethod { get; set; }

        Drawable[] compoundDrawables = new Drawable[4];

        public Drawable[] GetCompoundDrawables() => (Drawable[])compoundDrawables.Clone();

        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
            compoundDrawables = new[] { left, top, right, bottom }.Select(id => id == 0 ? null : Drawable.FromResource(id)).ToArray();
        }

        internal override void ReadAttributes(XmlAttributeSet a)
        {
            base.ReadAttributes(a);
            Text = ResolveText(a["text"]);
            Hint = ResolveText(a["hint"]);
        }

        internal override void DescribeState(List<string> parts)
        {
            parts.Add("\"" + Text + "\"");
            if (Text.Length == 0 && !string.IsNullOrEmpty(Hint))
            {
                parts.Add("hint=\"" + Hint + "\"");
            }
            if (Error != null)
            {
                parts.Add("error=\"" + Error + "\"");
            }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int SelectionStart { get; private set; }

        public void SetSelection(int index)
        {
            if (index < 0 || index > Text.Length)
            {
                // Throws .NET's IndexOutOfRangeException, whereas under Mono.Android the Java
                // failure surfaces as Java.Lang.IndexOutOfBoundsException, so a catch for that
                // type will not see this one.
                throw new IndexOutOfRangeException($"setSelection({index}) out of bounds (length {Text.Length})");
            }
            SelectionStart = index;
        }

        internal override void OnTextSet() => SelectionStart = Math.Min(SelectionStart, Text.Length);

        // Stand-in only, for the phone program: the user types text into the shown, enabled field (replacing what was there).
        public bool UserType(string text)
        {
            if (!IsShown || !Enabled)
            {
                return false;
            }
            RequestFocus();
            Text = text;
            SelectionStart = Text.Length;
            return true;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public abstract class CompoundButton : Button
    {
        bool isChecked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public void Toggle() => Checked = !Checked;

        // A tap toggles, then runs the click handlers.
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        internal override void ReadAttributes(XmlAttributeSet a)
        {
            base.ReadAttributes(a);
            Checked = a["checked"] == "true";
        }

        internal override void DescribeState(List<string> parts)
        {
            base.DescribeState(parts);
            parts.Add(Checked ? "checked" : "unchecked");
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
