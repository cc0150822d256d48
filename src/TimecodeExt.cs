/*
 * Static helpers and extension methods for Timecode. They convert to and from seconds, and scale,
 * divide or take the absolute value by going through the millisecond value as a double.
 */
using System;
using Sony.Vegas;

namespace Presto
{
    /// <summary>
    /// Timecode arithmetic the host type does not offer, in milliseconds.
    /// </summary>
    public static class TimecodeExt
    {
        public static Timecode TimeZero
        {
            get { return new Timecode(0); }
        }

        public static Timecode FromSeconds(double seconds)
        {
            // Timecode is built from milliseconds, so 1.5 seconds becomes new Timecode(1500.0).
            return new Timecode(seconds * 1000.0);
        }

        public static double ToSeconds(this Timecode t)
        {
            return t.ToMilliseconds() / 1000.0;
        }

        public static double divide(this Timecode t, Timecode divisor)
        {
            // Gives a plain ratio of two durations: 3000 ms over 1000 ms gives 3.0. A zero divisor
            // gives infinity or NaN through double division.
            return t.ToMilliseconds() / divisor.ToMilliseconds();
        }

        public static Timecode divide(this Timecode t, double divisor)
        {
            return new Timecode(t.ToMilliseconds() / divisor);
        }

        public static Timecode multiply(this Timecode t, double factor)
        {
            return new Timecode(t.ToMilliseconds() * factor);
        }

        public static Timecode abs(this Timecode t)
        {
            return new Timecode(Math.Abs(t.ToMilliseconds()));
        }

        public static Timecode max(Timecode a, Timecode b)
        {
            // When the two values are equal, a is returned.
            return a >= b ? a : b;
        }
    }
}
