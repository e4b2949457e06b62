using System;

namespace AlbeRel.ScrubbedTitleScreen
{
    internal sealed class CycleTimer
    {
        private float _elapsed;
        private float _interval;

        // Time only advances while the title is active. Returning to it recentres
        // the interval instead of appearing as one long frame advance, and manual
        // movement provides its own complete reading before the next automatic
        // step. Extremely large or invalid input is clamped so it cannot overflow.
        internal bool Tick(float seconds, float interval, bool active, bool manual = false)
        {
            // A new interval, a manual step or an invalid interval restarts the count. Example:
            // changing 10 s to 5 s starts counting from 0 again.
            if (interval != _interval || manual || !(interval > 0f) || float.IsInfinity(interval))
            {
                _elapsed = 0f;
                _interval = interval;
            }
            if (!active || manual || !(interval > 0f) || float.IsInfinity(interval) ||
                !(seconds > 0f) || float.IsInfinity(seconds)) return false;
            // Capped at one interval, so a long stall fires at most once. Example: a 30 s frame
            // with a 10 s interval adds 10.
            _elapsed += Math.Min(seconds, interval);
            if (_elapsed < interval) return false;
            _elapsed = 0f;
            return true;
        }
    }
}
