using System;

namespace ZalvaTor.Tools.Timing {
    /// <summary>
    /// A time in seconds, shown as minutes and whole seconds, for example 125.7 as "02:05".
    /// </summary>
    public struct TimeStamp : IComparable<TimeStamp> {
        public float Seconds { get; private set; }

        public TimeStamp(float seconds) : this() {
            Seconds = seconds;
        }

        public int CompareTo(TimeStamp other) {
            return Seconds.CompareTo(other.Seconds);
        }

        public override string ToString() {
            int wholeSeconds = (int)Seconds;
            return string.Format("{0:00}:{1:00}", wholeSeconds / 60, wholeSeconds % 60);
        }
    }
}
