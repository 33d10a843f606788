// Stand-in: storyboards that animate nothing but keep their timing, raising Completed once
// BeginTime + Duration of their longest animation have run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Markup;

namespace System.Windows.Media.Animation
{
    public enum ClockState { Active, Filling, Stopped }

    public class Timeline : DependencyObject
    {
        public TimeSpan? BeginTime { get; set; } = TimeSpan.Zero;
        public Duration Duration { get; set; }
    }

    public class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
    }

    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        private Timer _timer;
        private ClockState _state = ClockState.Stopped;

        public IList<Timeline> Children { get; } = new List<Timeline>();

        public event EventHandler Completed;

        public void Begin()
        {
            Stop();
            _state = ClockState.Active;
            // A child whose Duration was never set counts as zero here, while Silverlight gives an
            // animation with no set duration one second.
            var length = Children.Select(c => (c.BeginTime ?? TimeSpan.Zero) + c.Duration.TimeSpan).DefaultIfEmpty(TimeSpan.Zero).Max();
            Timer timer = null;
            timer = new Timer(_ => Dispatcher.BeginInvoke(() =>
            {
                if (_timer != timer)
                    return;
                _state = ClockState.Filling;
                if (Completed != null)
                    Completed(this, EventArgs.Empty);
            }), null, length, Timeout.InfiniteTimeSpan);
            _timer = timer;
        }

        public void Stop()
        {
            if (_timer != null)
                _timer.Dispose();
            _timer = null;
            _state = ClockState.Stopped;
        }

        public ClockState GetCurrentState()
        {
            return _state;
        }
    }
}
