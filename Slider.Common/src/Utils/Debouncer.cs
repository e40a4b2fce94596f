/*
 * Runs an action once after a quiet period, because each Invoke restarts a one-shot timer. With a
 * 300 ms delay, calls at 0, 100 and 200 ms run the action once, at about 500 ms.
 */
using System;
using System.Timers;

namespace Slider.Common.Utils
{
    public class Debouncer : IDisposable
    {
        private readonly Timer _timer;

        public Debouncer(TimeSpan debounceTime, Action action)
        {
            _timer = new Timer(debounceTime.TotalMilliseconds)
                { AutoReset = false };
            // The action runs on a thread-pool thread, not on the caller's thread.
            _timer.Elapsed += (sender, e) => action.Invoke();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }

        public void Invoke()
        {
            _timer.Stop();
            _timer.Start();
        }
    }
}
