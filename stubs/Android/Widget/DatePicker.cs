// Stand-in for Android.Widget.DatePicker (Mono.Android): a date kept within MinDate (months 0-based, as in Java).
using System;
using Android.Content;
using Android.Util;

namespace Android.Widget
{
    public class DatePicker : FrameLayout
    {
        DateTime date = DateTime.Today;
        long minDate = long.MinValue;

        public DatePicker(Context context) : base(context)
        {
        }

        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int Year => date.Year;
        public int Month => date.Month - 1;
        public int DayOfMonth => date.Day;

        public DateTime DateTime => date;

        // Milliseconds since 1970-01-01; an earlier date moves up to it.
        public long MinDate
        {
            get => minDate;
            set
            {
                minDate = value;
                UpdateDate(Year, Month, DayOfMonth);
            }
        }

        // Stand-in only, for the phone program: the user picks a day (days before MinDate cannot be picked).
        public bool UserPick(DateTime day)
        {
            var before = date;
            UpdateDate(day.Year, day.Month - 1, day.Day);
            date = date == day.Date ? date : before;
            return date == day.Date;
        }

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            date = new DateTime(year, month + 1, dayOfMonth);
            var min = minDate == long.MinValue ? DateTime.MinValue : new DateTime(1970, 1, 1).AddMilliseconds(minDate).Date;
            if (date < min)
            {
                date = min;
            }
        }
    }
}
