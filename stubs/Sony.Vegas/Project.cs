// Stand-in of the host editor's API (namespace Sony.Vegas): the project, its collections, custom data and project file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;

namespace Sony.Vegas
{
    /// <summary>
    /// A list kept sorted by key when one is given (equal keys stay in the order added). It is
    /// enumerated by index, so items may change while it is walked, as in the host.
    /// </summary>
    public class HostList<T> : IEnumerable<T>
    {
        internal readonly List<T> items = new List<T>();
        internal Func<T, Timecode> key;
        internal Action changed;

        public int Count { get { return items.Count; } }
        public T this[int index] { get { return items[index]; } }

        public virtual void Add(T item)
        {
            int i = items.Count;
            if (key != null)
                while (i > 0 && key(items[i - 1]) > key(item))
                    i--;
            items.Insert(i, item);
            if (changed != null) changed();
        }

        public virtual void Remove(T item)
        {
            items.Remove(item);
            if (changed != null) changed();
        }

        internal void Sort()
        {
            List<T> sorted = items.OrderBy(key).ToList();
            items.Clear();
            items.AddRange(sorted);
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < items.Count; i++)
                yield return items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Keyframes or envelope points, one per position: adding at a position that holds one replaces it. Clear leaves the one at 0.</summary>
    public class KeyframeList<T> : HostList<T> where T : class
    {
        public override void Add(T item)
        {
            int i = items.FindIndex(x => key(x) == key(item));
            if (i < 0)
                base.Add(item);
            else
                items[i] = item;
        }

        public void Clear()
        {
            int keep = (Count > 0 && key(items[0]).ToMilliseconds() == 0) ? 1 : 0;
            items.RemoveRange(keep, Count - keep);
        }

        public void RemoveAt(int index) { items.RemoveAt(index); }

        internal T Insert(Timecode t, Func<T> make)
        {
            T item = items.FirstOrDefault(x => key(x) == t);
            if (item == null)
                Add(item = make());
            return item;
        }
    }

    public class CustomDataContainer
    {
        internal readonly Dictionary<Guid, object> data = new Dictionary<Guid, object>();

        public object GetObject(Guid id)
        {
            object o;
            data.TryGetValue(id, out o);
            return o;
        }

        public void SetObject(Guid id, object o) { data[id] = o; }
        public byte[] GetBytes(Guid id) { return GetObject(id) as byte[]; }
        public void SetBytes(Guid id, byte[] bytes) { data[id] = bytes; }
        public void DeleteData(Guid id) { data.Remove(id); }

        internal void Save(XElement parent)
        {
            foreach (var kv in data)
            {
                var ms = new MemoryStream();
                new BinaryFormatter().Serialize(ms, kv.Value);
                parent.Add(new XElement("data", new XAttribute("id", kv.Key), Convert.ToBase64String(ms.ToArray())));
            }
        }

        internal void Load(XElement parent)
        {
            foreach (XElement d in parent.Elements("data"))
                data[new Guid((string)d.Attribute("id"))] = new BinaryFormatter().Deserialize(new MemoryStream(Convert.FromBase64String(d.Value)));
        }
    }

    public class ProjectVideoProperties
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public double PixelAspectRatio { get; set; }
        public double FrameRate { get; set; }
    }

    public class Marker
    {
        public Marker(Timecode position, string label)
        {
            Position = position;
            Label = label;
        }

        public string Label { get; private set; }
        public Timecode Position { get; private set; }
    }

    public class Region : Marker
    {
        public Region(Timecode position, Timecode length, string label) : base(position, label)
        {
            Length = length;
        }

        public Timecode Length { get; private set; }
        public Timecode End { get { return Position + Length; } }
    }

    /// <summary>Tracks in order: a track goes in at the index it was made with.</summary>
    public class Tracks : HostList<Track>
    {
        readonly Project m_project;

        internal Tracks(Project project) { m_project = project; }

        public override void Add(Track track)
        {
            items.Insert(Math.Max(0, Math.Min(track.m_index, Count)), track);
            track.m_project = m_project;
            changed();
        }

        public override void Remove(Track track)
        {
            track.m_index = track.Index;
            track.m_project = null;
            base.Remove(track);
        }
    }

    public class Project
    {
        internal Vegas m_vegas;

        internal Project(Vegas vegas)
        {
            m_vegas = vegas;
            // A new project here always starts at 1280x720, square pixels and 29.97 fps, whatever
            // the user's settings; in the host a new project takes these from the user's default
            // project properties.
            Video = new ProjectVideoProperties { Width = 1280, Height = 720, PixelAspectRatio = 1.0, FrameRate = 29.97 };
            CustomData = new CustomDataContainer();
            Tracks = new Tracks(this) { changed = () => Raise(v => v.OnTrackCountChanged()) };
            Markers = new HostList<Marker> { key = m => m.Position, changed = () => Raise(v => v.OnMarkersChanged()) };
            Regions = new HostList<Region> { key = m => m.Position, changed = () => Raise(v => v.OnMarkersChanged()) };
            MediaPool = new MediaPool(this);
            Groups = new HostList<TrackEventGroup>();
        }

        public bool IsUntitled { get { return FilePath == null; } }
        public string FilePath { get; internal set; }
        public Tracks Tracks { get; private set; }
        public HostList<Marker> Markers { get; private set; }
        public HostList<Region> Regions { get; private set; }
        public MediaPool MediaPool { get; private set; }
        public HostList<TrackEventGroup> Groups { get; private set; }
        public ProjectVideoProperties Video { get; private set; }
        public CustomDataContainer CustomData { get; private set; }

        internal void Raise(Action<Vegas> raise)
        {
            if (m_vegas != null)
                UndoBlock.Raise(raise, m_vegas);
        }

        static string Num(double d) { return d.ToString("R", CultureInfo.InvariantCulture); }
        static string Tc(Timecode t) { return Num(t.ToMilliseconds()); }
        static double Num(XElement e, string name) { return double.Parse((string)e.Attribute(name), CultureInfo.InvariantCulture); }
        static Timecode Tc(XElement e, string name) { return new Timecode(Num(e, name)); }

        /// <summary>
        /// The stand-in's own project file: video properties, media pool, tracks with their events
        /// and takes, markers, regions and custom data. Motion, envelopes and fades are not kept.
        /// </summary>
        internal void Save(string path)
        {
            var root = new XElement("project", new XAttribute("width", Video.Width), new XAttribute("height", Video.Height),
                new XAttribute("par", Num(Video.PixelAspectRatio)), new XAttribute("fps", Num(Video.FrameRate)));
            CustomData.Save(root);
            foreach (Media m in MediaPool)
            {
                var e = new XElement("media", new XAttribute("path", m.FilePath));
                m.CustomData.Save(e);
                root.Add(e);
            }
            foreach (Track t in Tracks)
            {
                var te = new XElement("track", new XAttribute("video", t.IsVideo()), new XAttribute("name", t.Name ?? ""),
                    new XAttribute("mute", t.Mute), new XAttribute("solo", t.Solo));
                t.CustomData.Save(te);
                foreach (TrackEvent ev in t.Events)
                {
                    var ee = new XElement("event", new XAttribute("start", Tc(ev.Start)), new XAttribute("length", Tc(ev.Length)));
                    if (ev.ActiveTake != null)
                        ee.Add(new XAttribute("media", ev.ActiveTake.MediaPath), new XAttribute("offset", Tc(ev.ActiveTake.Offset)));
                    ev.CustomData.Save(ee);
                    te.Add(ee);
                }
                root.Add(te);
            }
            foreach (Marker m in Markers)
                root.Add(new XElement("marker", new XAttribute("position", Tc(m.Position)), new XAttribute("label", m.Label)));
            foreach (Region r in Regions)
                root.Add(new XElement("region", new XAttribute("position", Tc(r.Position)), new XAttribute("length", Tc(r.Length)),
                    new XAttribute("label", r.Label)));
            root.Save(path);
            FilePath = path;
        }

        /// <summary>Reads a file written by Save; the project raises no host events while it loads.</summary>
        internal static Project Load(string path, Vegas vegas)
        {
            var p = new Project(null) { FilePath = path };
            XElement root = XElement.Load(path);
            p.Video.Width = (int)root.Attribute("width");
            p.Video.Height = (int)root.Attribute("height");
            p.Video.PixelAspectRatio = Num(root, "par");
            p.Video.FrameRate = Num(root, "fps");
            p.CustomData.Load(root);
            foreach (XElement e in root.Elements("media"))
                p.MediaPool.AddMedia((string)e.Attribute("path")).CustomData.Load(e);
            foreach (XElement te in root.Elements("track"))
            {
                bool video = (bool)te.Attribute("video");
                string name = (string)te.Attribute("name");
                Track t = video ? (Track)new VideoTrack(p.Tracks.Count, name) : new AudioTrack(p.Tracks.Count, name);
                p.Tracks.Add(t);
                t.Mute = (bool)te.Attribute("mute");
                t.Solo = (bool)te.Attribute("solo");
                t.CustomData.Load(te);
                foreach (XElement ee in te.Elements("event"))
                {
                    TrackEvent ev = video ? (TrackEvent)((VideoTrack)t).AddVideoEvent(Tc(ee, "start"), Tc(ee, "length"))
                                          : ((AudioTrack)t).AddAudioEvent(Tc(ee, "start"), Tc(ee, "length"));
                    if (ee.Attribute("media") != null)
                    {
                        Media m = p.MediaPool.AddMedia((string)ee.Attribute("media"));
                        ev.AddTake(video ? (MediaStream)m.GetVideoStreamByIndex(0) : m.GetAudioStreamByIndex(0)).Offset = Tc(ee, "offset");
                    }
                    ev.CustomData.Load(ee);
                }
            }
            foreach (XElement m in root.Elements("marker"))
                p.Markers.Add(new Marker(Tc(m, "position"), (string)m.Attribute("label")));
            foreach (XElement r in root.Elements("region"))
                p.Regions.Add(new Region(Tc(r, "position"), Tc(r, "length"), (string)r.Attribute("label")));
            p.m_vegas = vegas;
            return p;
        }
    }
}
