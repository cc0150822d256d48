// Stand-in of the host editor's API (namespace Sony.Vegas): envelopes, track motion and event pan-crop keyframes (kept, not rendered).
using System.Linq;

namespace Sony.Vegas
{
    public enum EnvelopeType { VideoPanCrop, Composite, Volume }

    public class Envelopes : HostList<Envelope>
    {
        internal Envelopes() { }

        public Envelope FindByType(EnvelopeType type) { return items.FirstOrDefault(e => e.Type == type); }
    }

    /// <summary>An envelope starts with one point at 0 (value 1), which Points.Clear() leaves.</summary>
    public class Envelope
    {
        public Envelope(EnvelopeType type)
        {
            Type = type;
            Points = new KeyframeList<EnvelopePoint> { key = p => p.X };
            Points.Add(new EnvelopePoint(new Timecode(0), 1));
        }

        public EnvelopeType Type { get; private set; }
        public KeyframeList<EnvelopePoint> Points { get; private set; }
    }

    public class EnvelopePoint
    {
        public EnvelopePoint(Timecode x, double y)
        {
            X = x;
            Y = y;
        }

        public Timecode X { get; private set; }
        public double Y { get; set; }
    }

    /// <summary>Motion and shadow keyframe lists start with a keyframe at 0, which Clear() leaves.</summary>
    public class TrackMotion
    {
        internal TrackMotion()
        {
            MotionKeyframes = new KeyframeList<TrackMotionKeyframe> { key = k => k.Position };
            ShadowKeyframes = new KeyframeList<TrackShadowKeyframe> { key = k => k.Position };
            ScaleFactors = new ScaleFactors();
            InsertMotionKeyframe(new Timecode(0));
            InsertShadowKeyframe(new Timecode(0));
        }

        public KeyframeList<TrackMotionKeyframe> MotionKeyframes { get; private set; }
        public KeyframeList<TrackShadowKeyframe> ShadowKeyframes { get; private set; }
        public ScaleFactors ScaleFactors { get; private set; }
        public bool ShadowEnabled { get; set; }

        /// <summary>The keyframe at that position, made if there is none.</summary>
        public TrackMotionKeyframe InsertMotionKeyframe(Timecode position)
        {
            return MotionKeyframes.Insert(position, () => new TrackMotionKeyframe(position));
        }

        public TrackShadowKeyframe InsertShadowKeyframe(Timecode position)
        {
            return ShadowKeyframes.Insert(position, () => new TrackShadowKeyframe(position));
        }
    }

    public class ScaleFactors
    {
        internal ScaleFactors() { Reset(); }

        public double X { get; private set; }

        public void Reset() { X = 1.0; }
    }

    public class TrackMotionKeyframe
    {
        internal TrackMotionKeyframe(Timecode position) { Position = position; }

        public Timecode Position { get; private set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double RotationZ { get; private set; }
        public double OrientationY { get; set; }
    }

    public class TrackShadowKeyframe
    {
        internal TrackShadowKeyframe(Timecode position) { Position = position; }

        public Timecode Position { get; private set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
    }

    public class VideoMotion
    {
        internal VideoMotion()
        {
            Keyframes = new VideoMotionKeyframes();
            Keyframes.Add(new VideoMotionKeyframe(new Timecode(0)));
        }

        public VideoMotionKeyframes Keyframes { get; private set; }
    }

    public class VideoMotionKeyframes : KeyframeList<VideoMotionKeyframe>
    {
        internal VideoMotionKeyframes() { key = k => k.Position; }
    }

    public class VideoMotionKeyframe
    {
        public VideoMotionKeyframe(Timecode position)
        {
            Position = position;
            Bounds = new VideoMotionBounds(0, 0, 0, 0, 0, 0, 0, 0);
        }

        public Timecode Position { get; private set; }
        public VideoMotionBounds Bounds { get; set; }
        public float Smoothness { get; set; }
    }

    /// <summary>The pan-crop rectangle, corners clockwise from the top left.</summary>
    public class VideoMotionBounds
    {
        public VideoMotionBounds(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4)
        {
            // This stub keeps only the first and third corners and drops x2, y2, x4 and y4. The
            // host's VideoMotionBounds also exposes the top-right and bottom-left corners.
            TopLeft = new VideoMotionVertex(x1, y1);
            BottomRight = new VideoMotionVertex(x3, y3);
        }

        public VideoMotionVertex TopLeft { get; private set; }
        public VideoMotionVertex BottomRight { get; private set; }
    }

    public class VideoMotionVertex
    {
        internal VideoMotionVertex(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; private set; }
        public float Y { get; private set; }
    }
}
