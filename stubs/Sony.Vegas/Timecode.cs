// Stand-in of the host editor's API (namespace Sony.Vegas): Timecode, a time on the timeline.
using System;
using System.Globalization;

namespace Sony.Vegas
{
    /// <summary>
    /// A time kept in units of 100 ns, so equal times compare equal. Frames are counted at the
    /// open project's frame rate.
    /// </summary>
    public class Timecode : IComparable
    {
        readonly long m_ticks;

        public Timecode(double milliseconds)
        {
            m_ticks = (long)Math.Round(milliseconds * 10000.0);
        }

        public static Timecode FromMilliseconds(double milliseconds) { return new Timecode(milliseconds); }
        public static Timecode FromNanos(long nanos) { return new Timecode(nanos / 1e6); }
        public static Timecode FromFrames(long frames) { return new Timecode(frames * 1000.0 / FrameRate); }

        public double ToMilliseconds() { return m_ticks / 10000.0; }

        /// <summary>Whole frames; a time a hair short of a frame boundary still counts that frame.</summary>
        public long FrameCount
        {
            get { return (long)Math.Floor(ToMilliseconds() * FrameRate / 1000.0 + 1e-4); }
        }

        static double FrameRate
        {
            get
            {
                Vegas v = Vegas.Current;
                return (v != null && v.Project != null && v.Project.Video.FrameRate > 0) ? v.Project.Video.FrameRate : 29.97;
            }
        }

        public static Timecode operator +(Timecode a, Timecode b) { return new Timecode((a.m_ticks + b.m_ticks) / 10000.0); }
        public static Timecode operator -(Timecode a, Timecode b) { return new Timecode((a.m_ticks - b.m_ticks) / 10000.0); }
        public static bool operator <(Timecode a, Timecode b) { return a.m_ticks < b.m_ticks; }
        public static bool operator >(Timecode a, Timecode b) { return a.m_ticks > b.m_ticks; }
        public static bool operator <=(Timecode a, Timecode b) { return a.m_ticks <= b.m_ticks; }
        public static bool operator >=(Timecode a, Timecode b) { return a.m_ticks >= b.m_ticks; }
        public static bool operator ==(Timecode a, Timecode b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(Timecode a, Timecode b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            Timecode t = obj as Timecode;
            return !ReferenceEquals(t, null) && t.m_ticks == m_ticks;
        }

        public override int GetHashCode() { return m_ticks.GetHashCode(); }

        public int CompareTo(object obj) { return m_ticks.CompareTo(((Timecode)obj).m_ticks); }

        /// <summary>hh:mm:ss.fff, e.g. 00:01:02.500.</summary>
        public override string ToString()
        {
            TimeSpan t = TimeSpan.FromTicks(Math.Abs(m_ticks));
            return (m_ticks < 0 ? "-" : "") + string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}.{3:000}",
                (int)t.TotalHours, t.Minutes, t.Seconds, t.Milliseconds);
        }
    }
}
