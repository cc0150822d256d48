/*
 * Holds a start and an end Timecode and tests single points and other intervals against them as
 * half-open ranges.
 */
using Sony.Vegas;

namespace Presto
{
    /// <summary>
    /// The half-open interval [Start, End).
    /// </summary>
    public class TimeInterval
    {
        public Timecode Start { get; private set; }
        public Timecode End { get; private set; }
        public Timecode Length { get { return End - Start; } }

        public TimeInterval(Timecode start, Timecode end)
        {
            Start = start;
            End = end;
        }

        public bool WithinInterval(Timecode t)
        {
            return t >= Start && t < End;
        }

        public bool Overlaps(TimeInterval other)
        {
            // Intervals that only touch do not overlap. For [0,5) and [5,10), the test 5 < 5 is
            // false.
            return Start < other.End && other.Start < End;
        }
    }
}
