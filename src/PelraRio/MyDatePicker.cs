/*
 * Hosts a prebuilt DatePickerDialog as a fragment and sends the picked date to
 * PermissionsEditActivity. The fragment's tag decides whether the date is a start or an end date.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;

namespace PelraRio
{
    public class MyDatePicker : DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // The caller assigns this dialog before Show; the fragment itself never builds one.
            return DatePickerDialog;
        }

        public DatePickerDialog DatePickerDialog { get; internal set; }

        public void OnDateSet(DatePicker view, int year, int month, int dayOfMonth)
        {
            // Dates are ignored when the host is any other activity.
            var parentActivity = Activity as PermissionsEditActivity;

            if (parentActivity != null)
            {
                switch (Tag)
                {
                    case "from-date-picker":
                        // A start date before today is rejected with a toast instead of being
                        // applied.
                        if (view.DateTime.CompareTo(System.DateTime.Today) < 0)
                        {
                            Toast.MakeText(parentActivity, Resource.String.select_day_error, ToastLength.Long).Show();
                        }
                        else
                        {
                            // The picker's month is zero-based, so 1 is added for the activity,
                            // e.g. month 0 becomes 1 (January).
                            parentActivity.SetFromDate(year, month + 1, dayOfMonth);
                        }
                        break;
                    case "to-date-picker":
                        // An end date must be tomorrow or later; today or earlier is rejected.
                        if (view.DateTime.CompareTo(System.DateTime.Today.AddDays(1)) < 0)
                        {
                            Toast.MakeText(parentActivity, Resource.String.select_day_error, ToastLength.Long).Show();
                        }
                        else
                        {
                            parentActivity.SetToDate(year, month + 1, dayOfMonth);
                        }
                        break;
                }
            }
        }
    }
}
