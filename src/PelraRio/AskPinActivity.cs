/*
 * Collects a five-digit PIN on a numeric keypad and returns it to the calling activity. SetupUI
 * wires the ten digit buttons to HandleNumberClick, which writes into the pin array and masks the
 * matching field, while the cancel button steps back one position; both use pinIndex as the next
 * free slot. The OK button returns only once every slot is filled, putting the joined digits into
 * the result intent under Constants.Pin and finishing with Result.Ok. Leaving by the toolbar's
 * close icon finishes without setting a result, which Android reports to the caller as cancelled.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using GarlaVia;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AskPinActivity : BaseActivity
    {
        protected override int LayoutResource => Resource.Layout.activity_ask_pin;

        private Button button0;
        private Button button1;
        private Button button2;
        private Button button3;
        private Button button4;
        private Button button5;
        private Button button6;
        private Button button7;
        private Button button8;
        private Button button9;
        private ImageButton buttonOk;
        private ImageButton buttonCancel;
        private TextView[] pinFields;
        /// <summary>
        /// Index of the next slot to fill, from 0 (nothing entered) to pinFields.Length (all
        /// filled); every handler keeps it inside that range.
        /// </summary>
        private int pinIndex = 0;
        /// <summary>
        /// Raw digits, one string per slot, sized in SetupUI to match pinFields.
        /// </summary>
        private string[] pin;

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void SetupUI()
        {
            base.SetupUI();

            Toolbar.SetNavigationIcon(Resource.Drawable.ic_close);
            // The caller passes a name in the Constants.ActivityTitle extra, and it is formatted
            // into the title string.
            string title = UXSupport.GetFormattedText(this, Resource.String.ask_pin_title, Intent.GetStringExtra(Constants.ActivityTitle));
            SetTitle(title, true);

            button0 = FindViewById<Button>(Resource.Id.n0);
            button0.Click += (sender, e) => { HandleNumberClick(0); };
            button1 = FindViewById<Button>(Resource.Id.n1);
            button1.Click += (sender, e) => { HandleNumberClick(1); };
            button2 = FindViewById<Button>(Resource.Id.n2);
            button2.Click += (sender, e) => { HandleNumberClick(2); };
            button3 = FindViewById<Button>(Resource.Id.n3);
            button3.Click += (sender, e) => { HandleNumberClick(3); };
            button4 = FindViewById<Button>(Resource.Id.n4);
            button4.Click += (sender, e) => { HandleNumberClick(4); };
            button5 = FindViewById<Button>(Resource.Id.n5);
            button5.Click += (sender, e) => { HandleNumberClick(5); };
            button6 = FindViewById<Button>(Resource.Id.n6);
            button6.Click += (sender, e) => { HandleNumberClick(6); };
            button7 = FindViewById<Button>(Resource.Id.n7);
            button7.Click += (sender, e) => { HandleNumberClick(7); };
            button8 = FindViewById<Button>(Resource.Id.n8);
            button8.Click += (sender, e) => { HandleNumberClick(8); };
            button9 = FindViewById<Button>(Resource.Id.n9);
            button9.Click += (sender, e) => { HandleNumberClick(9); };
            buttonOk = FindViewById<ImageButton>(Resource.Id.okButton);
            buttonOk.Click += HandleButtonOkClick;
            buttonCancel = FindViewById<ImageButton>(Resource.Id.cancelButton);
            buttonCancel.Click += HandleButtonCancelClick;

            pinFields = new TextView[]{
                    FindViewById<TextView>(Resource.Id.digits_0),
                    FindViewById<TextView>(Resource.Id.digits_1),
                    FindViewById<TextView>(Resource.Id.digits_2),
                    FindViewById<TextView>(Resource.Id.digits_3),
                    FindViewById<TextView>(Resource.Id.digits_4),
            };

            // Allocated after pinFields so its length follows the number of display fields; adding
            // a field to that array lengthens the PIN.
            pin = new string[pinFields.Length];
        }

        private void HandleNumberClick(int number)
        {
            // Presses after the last slot is filled are ignored, so extra digits never overwrite
            // the PIN.
            if (pinIndex >= 0 && pinIndex < pinFields.Length)
            {
                pin[pinIndex] = number.ToString();
                // The field shows a filled circle rather than the digit, so the entry stays
                // masked.
                pinFields[pinIndex].Text = "\u25CF";
                pinIndex++;
            }
        }

        private void HandleButtonCancelClick(object sender, EventArgs e)
        {
            // Works as a backspace: with 3 digits entered, pinIndex drops to 2 and field 2 is
            // blanked. The old digit stays in pin, but it is overwritten before OK can accept,
            // because OK needs pinIndex back at the full length.
            if (pinIndex > 0 && pinIndex <= pinFields.Length)
            {
                pinIndex--;
                pinFields[pinIndex].Text = "";
            }
        }

        private void HandleButtonOkClick(object sender, EventArgs e)
        {
            // For example, digits 1,2,3,4,5 give pinIndex 5 and the extra "12345"; with fewer
            // digits the button does nothing.
            if (pinIndex == pinFields.Length)
            {
                Intent intent = new Intent();
                intent.PutExtra(Constants.Pin, string.Join("", pin));
                SetResult(Result.Ok, intent);
                Finish();
            }
        }
    }
}
