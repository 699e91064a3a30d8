// Stand-in for Android.App's Dialog, AlertDialog (+Builder), DatePickerDialog and the framework Fragment/DialogFragment/FragmentManager (Mono.Android).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    // Stand-in only: a button of a shown dialog (or an entry of its item list) that the phone can press.
    public sealed class DialogButton
    {
        private readonly Action press;

        internal DialogButton(string text, int which, Action press)
        {
            Text = text;
            Which = which;
            this.press = press;
        }

        public string Text { get; }

        // DialogButtonType for buttons, the index for list items.
        public int Which { get; }

        public void Press() => AndroidHost.Run(press);

        public override string ToString() => Text;
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// The theme id is ignored in this stub, whereas Android applies it to the dialog's window.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context)
        {
        }

        public Context Context { get; }

        // Stand-in only: what the dialog shows.
        public string Title { get; private set; }

        public string Message { get; protected set; }

        public View ContentView { get; private set; }

        public List<DialogButton> Buttons { get; } = new List<DialogButton>();

        public bool IsShowing { get; private set; }

        internal bool Cancelable { get; private set; } = true;

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public void SetTitle(int titleId) => SetTitle(Context.GetString(titleId));

        public void SetTitle(string title) => Title = title;

        public void SetContentView(View view) => ContentView = view;

        public void SetCancelable(bool flag) => Cancelable = flag;

        public virtual void Show()
        {
            if (!IsShowing)
            {
                IsShowing = true;
                AndroidHost.ShowDialog(this, true);
                AndroidHost.Log("dialog " + this);
            }
        }

        public void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                AndroidHost.ShowDialog(this, false);
                DismissEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        public override string ToString() => string.Join(" | ", new[] { Title, Message }.Where(t => t != null).Concat(Buttons.Select(b => "[" + b.Text + "]")));
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message) => Message = message;

        // Buttons and items close the dialog after their handler, as Android's do.
        internal void AddButton(string text, int which, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons.RemoveAll(b => b.Which == which && which < 0);
            Buttons.Add(new DialogButton(text, which, () =>
            {
                handler?.Invoke(this, new DialogClickEventArgs(which));
                Dismiss();
            }));
        }

        public class Builder : Java.Lang.Object
        {
            private readonly List<Action<AlertDialog>> steps = new List<Action<AlertDialog>>();

            public Builder(Context context)
            {
                Context = context;
            }

            /// <summary>
            /// The theme id is ignored here as well, whereas Android's builder uses it for the
            /// dialog it creates.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context)
            {
            }

            public Context Context { get; }

            private Builder Step(Action<AlertDialog> step)
            {
                steps.Add(step);
                return this;
            }

            public Builder SetTitle(int titleId) => SetTitle(Context.GetString(titleId));

            public Builder SetTitle(string title) => Step(d => d.SetTitle(title));

            public Builder SetMessage(int messageId) => SetMessage(Context.GetString(messageId));

            public Builder SetMessage(string message) => Step(d => d.SetMessage(message));

            public Builder SetCancelable(bool cancelable) => Step(d => d.SetCancelable(cancelable));

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Context.GetString(textId), handler);

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.AddButton(text, (int)DialogButtonType.Positive, handler));

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Context.GetString(textId), handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.AddButton(text, (int)DialogButtonType.Negative, handler));

            public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler) => SetItems(Context.Resources.GetStringArray(itemsId), handler);

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => Step(d =>
            {
                for (var i = 0; i < items.Length; i++)
                {
                    d.AddButton(items[i], i, handler);
                }
            });

            protected virtual AlertDialog NewDialog() => new AlertDialog(Context);

            public AlertDialog Create()
            {
                var dialog = NewDialog();
                steps.ForEach(s => s(dialog));
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        public interface IOnDateSetListener
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }

        // month is 0-based, as in Java.
        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
        {
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, month, dayOfMonth);
            SetContentView(DatePicker);
            AddButton(context.GetString(Android.Resource.String.Cancel), (int)DialogButtonType.Negative, null);
            AddButton(context.GetString(Android.Resource.String.Ok), (int)DialogButtonType.Positive, (s, e) => listener?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
        }

        public DatePicker DatePicker { get; }
    }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }

        public Context Context => Activity;

        public FragmentManager FragmentManager { get; internal set; }

        public string Tag { get; internal set; }
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public void Show(FragmentManager manager, string tag) => UiLoop.Main.Enqueue(() =>
        {
            Activity = manager.Activity;
            FragmentManager = manager;
            Tag = tag;
            Dialog = OnCreateDialog(null);
            Dialog.Show();
        });

        /// <summary>
        /// Only closes the dialog, whereas Android's DialogFragment.dismiss also removes the
        /// fragment from its FragmentManager.
        /// </summary>
        public void Dismiss() => Dialog?.Dismiss();
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly Activity Activity;

        internal FragmentManager(Activity activity)
        {
            Activity = activity;
        }
    }
}
