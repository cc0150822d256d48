// Stand-in of the host editor's API (namespace Sony.Vegas): tracks, events, takes, fades and transition plug-ins.
using System;
using System.Collections;

namespace Sony.Vegas
{
    /// <summary>
    /// The host's CompositeMode enum has more modes than these two. Here a new video track starts
    /// at Add, the first value, and the render in this stub applies no compositing at all.
    /// </summary>
    public enum CompositeMode { Add, Multiply }

    public abstract class Track
    {
        internal int m_index;
        internal Project m_project;

        protected Track(int index, string name)
        {
            m_index = index;
            Name = name;
            CustomData = new CustomDataContainer();
            Envelopes = new Envelopes();
            Events = new HostList<TrackEvent>
            {
                key = e => e.Start,
                changed = () => { if (m_project != null) m_project.Raise(v => v.OnTrackEventCountChanged()); }
            };
        }

        public string Name { get; private set; }
        public Project Project { get { return m_project; } }
        public int Index { get { return m_project != null ? m_project.Tracks.items.IndexOf(this) : m_index; } }
        public int DisplayIndex { get { return Index + 1; } }
        public bool Mute { get; set; }
        public bool Solo { get; set; }
        public bool Selected { get; set; }
        public HostList<TrackEvent> Events { get; private set; }
        public CustomDataContainer CustomData { get; private set; }
        public Envelopes Envelopes { get; private set; }

        public bool IsVideo() { return this is VideoTrack; }
        public bool IsAudio() { return this is AudioTrack; }
    }

    public class VideoTrack : Track
    {
        public VideoTrack(int index, string name) : base(index, name)
        {
            TrackMotion = new TrackMotion();
            ParentTrackMotion = new TrackMotion();
        }

        public TrackMotion TrackMotion { get; private set; }
        public TrackMotion ParentTrackMotion { get; private set; }
        public CompositeMode CompositeMode { get; set; }
        public int CompositeNestingLevel { get; set; }

        public VideoEvent AddVideoEvent(Timecode start, Timecode length)
        {
            var e = new VideoEvent(this, start, length);
            Events.Add(e);
            return e;
        }
    }

    public class AudioTrack : Track
    {
        public AudioTrack(int index, string name) : base(index, name) { }

        public AudioEvent AddAudioEvent(Timecode start, Timecode length)
        {
            var e = new AudioEvent(this, start, length);
            Events.Add(e);
            return e;
        }
    }

    public abstract class TrackEvent
    {
        Timecode m_start;

        internal TrackEvent(Track track, Timecode start, Timecode length)
        {
            Track = track;
            m_start = start;
            Length = length;
            CustomData = new CustomDataContainer();
            FadeIn = new Fade();
            FadeOut = new Fade();
            PlaybackRate = 1.0;
        }

        public Track Track { get; private set; }

        /// <summary>Moving the start keeps the length; the track's events stay sorted by start.</summary>
        public Timecode Start
        {
            get { return m_start; }
            set { m_start = value; Track.Events.Sort(); }
        }

        public Timecode Length { get; set; }
        public Timecode End { get { return Start + Length; } set { Length = value - Start; } }
        public double PlaybackRate { get; private set; }
        public Take ActiveTake { get; private set; }
        public Fade FadeIn { get; private set; }
        public Fade FadeOut { get; private set; }
        public CustomDataContainer CustomData { get; private set; }

        public bool IsVideo() { return this is VideoEvent; }

        /// <summary>The new take becomes the active one; a video take sets the keyframe at 0 to the whole frame.</summary>
        public Take AddTake(MediaStream stream)
        {
            // Only the newest take is kept: each call replaces ActiveTake and drops the one
            // before. The host instead adds the new take to the event's Takes collection alongside
            // the earlier ones.
            ActiveTake = new Take(stream);
            VideoStream vs = stream as VideoStream;
            VideoEvent ve = this as VideoEvent;
            if (vs != null && ve != null && ve.VideoMotion.Keyframes.Count > 0)
                ve.VideoMotion.Keyframes[0].Bounds = new VideoMotionBounds(0, 0, vs.Width, 0, vs.Width, vs.Height, 0, vs.Height);
            return ActiveTake;
        }
    }

    public class VideoEvent : TrackEvent
    {
        internal VideoEvent(Track track, Timecode start, Timecode length) : base(track, start, length)
        {
            VideoMotion = new VideoMotion();
        }

        public VideoMotion VideoMotion { get; private set; }
    }

    public class AudioEvent : TrackEvent
    {
        internal AudioEvent(Track track, Timecode start, Timecode length) : base(track, start, length) { }
    }

    public class Take
    {
        internal Take(MediaStream stream)
        {
            MediaStream = stream;
            Offset = new Timecode(0);
        }

        public MediaStream MediaStream { get; private set; }
        public Media Media { get { return MediaStream.m_media; } }
        public string MediaPath { get { return Media.FilePath; } }
        /// <summary>Where in the media the event starts.</summary>
        public Timecode Offset { get; set; }
    }

    public class Fade
    {
        internal Fade() { Length = new Timecode(0); }

        public Effect Transition { get; set; }
        public Timecode Length { get; set; }
    }

    public class TrackEventGroup : HostList<TrackEvent> { }

    public class Effect
    {
        public Effect(PlugInNode plugIn) { PlugIn = plugIn; }

        public PlugInNode PlugIn { get; private set; }
        public EffectPreset CurrentPreset { get; set; }
    }

    public class EffectPreset
    {
        internal EffectPreset(string name) { Name = name; }

        public string Name { get; private set; }
    }

    /// <summary>A plug-in with its presets, or a container of further nodes.</summary>
    public class PlugInNode : IEnumerable
    {
        readonly PlugInNode[] m_children;

        internal PlugInNode(string name, PlugInNode[] children, params string[] presets)
        {
            Name = name;
            m_children = children;
            Presets = new HostList<EffectPreset>();
            foreach (string p in presets)
                Presets.Add(new EffectPreset(p));
        }

        public string Name { get; private set; }
        public bool IsContainer { get { return m_children.Length > 0; } }
        public HostList<EffectPreset> Presets { get; private set; }

        public IEnumerator GetEnumerator() { return m_children.GetEnumerator(); }
    }
}
