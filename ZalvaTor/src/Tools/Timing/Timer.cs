/*
 * Keeps one float of seconds that moves toward a target each frame. StartCountDown and
 * StartCountUp both go through StartCounting, which stores the start value, the target, the
 * direction and the callback, and then enables the component. Update then steps the value by the
 * frame time until the target is met or passed. TimeStamp reads the value at any point.
 */
using UnityEngine;
using ZalvaTor.Core;

namespace ZalvaTor.Tools.Timing {
    /// <summary>
    /// Counts down to 0 or up to a limit while Enabled, then stops and calls back once.
    /// </summary>
    public class Timer : CoreComponent {
        public delegate void TimeReachedHandler();

        private float seconds;
        private float limit;
        private bool countingDown;
        private TimeReachedHandler onTimeReached;

        public TimeStamp TimeStamp {
            get { return new TimeStamp(seconds); }
        }

        public void StartCountDown(float seconds, TimeReachedHandler onTimeReached) {
            StartCounting(seconds, 0f, true, onTimeReached);
        }

        public void StartCountUp(float limit, TimeReachedHandler onTimeReached) {
            StartCounting(0f, limit, false, onTimeReached);
        }

        private void StartCounting(float seconds, float limit, bool countingDown, TimeReachedHandler onTimeReached) {
            this.seconds = seconds;
            this.limit = limit;
            this.countingDown = countingDown;
            this.onTimeReached = onTimeReached;
            Enabled = true;
        }

        public override void Update() {
            seconds += countingDown ? -Time.deltaTime : Time.deltaTime;

            bool reached = countingDown ? seconds <= limit : seconds >= limit;
            if(!reached) {
                return;
            }

            // Snapping to the limit hides the overshoot: a countdown at 0.3 s with a 0.5 s frame
            // would otherwise read -0.2 s. Enabled is cleared before the callback runs, so the
            // callback may start the timer again.
            seconds = limit;
            Enabled = false;
            if(onTimeReached != null) {
                onTimeReached();
            }
        }
    }
}
