// Stand-in for Android.Widget.ProgressBar and SeekBar (Mono.Android): progress, max and the seek bar's touch events.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class ProgressBar : View
    {
        int max = 100, progress;

        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public int Max
        {
            get => max;
            set
            {
                max = Math.Max(0, value);
                ChangeProgress(progress, false);
            }
        }

        public int Progress
        {
            get => progress;
            set => ChangeProgress(value, false);
        }

        /// <summary>
        /// animate is ignored here, while Android can animate the bar toward the new value; in
        /// both, Progress takes the new value at once.
        /// </summary>
        public void SetProgress(int progress, bool animate) => ChangeProgress(progress, false);

        internal void ChangeProgress(int value, bool fromUser)
        {
            value = Math.Clamp(value, 0, max);
            if (value != progress)
            {
                progress = value;
                OnProgressRefresh(fromUser);
            }
        }

        internal virtual void OnProgressRefresh(bool fromUser)
        {
        }

        internal override void ReadAttributes(XmlAttributeSet a)
        {
            base.ReadAttributes(a);
            Max = int.TryParse(a["max"], out var m) ? m : 100;
            Progress = int.TryParse(a["progress"], out var p) ? p : 0;
        }

        internal override void DescribeState(List<string> parts) => parts.Add($"{Progress}/{Max}");
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }

        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar)
            {
                SeekBar = seekBar;
            }

            public SeekBar SeekBar { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar)
            {
                SeekBar = seekBar;
            }

            public SeekBar SeekBar { get; }
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        internal override void OnProgressRefresh(bool fromUser) => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));

        // Stand-in only, for the phone program: the user drags the thumb to value.
        public bool UserSeek(int value)
        {
            if (!IsShown || !Enabled)
            {
                return false;
            }
            StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            ChangeProgress(value, true);
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
            return true;
        }
    }
}
