// Stand-in of the host editor's API (namespace Sony.Vegas): the media pool, media probed with ffprobe, and their streams.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace Sony.Vegas
{
    public class MediaPool : HostList<Media>
    {
        internal MediaPool(Project project)
        {
            changed = () => project.Raise(v => v.OnMediaPoolChanged());
        }

        public Media Find(string path)
        {
            string full = Path.GetFullPath(path);
            return items.FirstOrDefault(m => m.FilePath == full);
        }

        /// <summary>The media already in the pool, or the file probed and added (taken back if the undo block it was added in is cancelled).</summary>
        public Media AddMedia(string path)
        {
            Media m = Find(path);
            if (m == null)
            {
                Add(m = new Media(Path.GetFullPath(path)));
                UndoBlock.Imported(this, m);
            }
            return m;
        }

        public void Remove(string path)
        {
            Media m = Find(path);
            if (m != null)
                Remove(m);
        }
    }

    public class Media
    {
        internal readonly MediaStream[] m_streams;

        /// <summary>Probes the file with ffprobe. A still image is one video stream of 5 s.</summary>
        internal Media(string path)
        {
            FilePath = path;
            CustomData = new CustomDataContainer();
            Markers = new HostList<MediaMarker> { key = m => m.Position };
            string ext = Path.GetExtension(path).ToLowerInvariant();
            bool still = ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".bmp";
            // This stub gets stream facts by running ffprobe, found by name, and throws
            // IOException when ffprobe fails. The host editor reads media through its own
            // importers instead.
            string xml = Tool.Run("ffprobe", "-v error -of xml -show_entries format=duration:stream=codec_type,width,height,r_frame_rate,sample_aspect_ratio,duration \""
                                  + Tool.OsPath(path) + "\"", true);
            if (xml == null)
                throw new IOException("Unable to read media file: " + path);
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement format = (XmlElement)doc.SelectSingleNode("//format");
            m_streams = doc.SelectNodes("//streams/stream").Cast<XmlElement>()
                .Where(s => s.GetAttribute("codec_type") == "video" || s.GetAttribute("codec_type") == "audio")
                .Select(s =>
                {
                    double seconds = still ? 5 : Ratio(s.GetAttribute("duration"), '/');
                    if (seconds == 0 && format != null)
                        seconds = Ratio(format.GetAttribute("duration"), '/');
                    Timecode length = new Timecode(seconds * 1000.0);
                    if (s.GetAttribute("codec_type") == "audio")
                        return (MediaStream)new AudioStream(this, length);
                    double par = Ratio(s.GetAttribute("sample_aspect_ratio"), ':');
                    return new VideoStream(this, length, int.Parse(s.GetAttribute("width"), CultureInfo.InvariantCulture),
                        int.Parse(s.GetAttribute("height"), CultureInfo.InvariantCulture), Ratio(s.GetAttribute("r_frame_rate"), '/'), par > 0 ? par : 1.0);
                }).ToArray();
        }

        /// <summary>"30000/1001", "4:3" or "12.5"; 0 for what is missing or not a number.</summary>
        static double Ratio(string text, char separator)
        {
            string[] parts = text.Split(separator);
            double a, b = 1;
            if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out a)
                || (parts.Length > 1 && !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out b)) || b == 0)
                return 0;
            return a / b;
        }

        public string FilePath { get; private set; }
        public CustomDataContainer CustomData { get; private set; }
        public HostList<MediaMarker> Markers { get; private set; }

        public bool IsSubclip() { return this is Subclip; }

        public VideoStream GetVideoStreamByIndex(int index) { return m_streams.OfType<VideoStream>().ElementAtOrDefault(index); }
        public AudioStream GetAudioStreamByIndex(int index) { return m_streams.OfType<AudioStream>().ElementAtOrDefault(index); }
    }

    /// <summary>A part of a media file (the stand-in makes none).</summary>
    public class Subclip : Media
    {
        internal Subclip(string path) : base(path) { }

        public Timecode Start { get; private set; }
    }

    public class MediaMarker
    {
        public MediaMarker(Timecode position, string label)
        {
            Position = position;
            Label = label;
        }

        public string Label { get; private set; }
        public Timecode Position { get; private set; }
    }

    public abstract class MediaStream
    {
        internal readonly Media m_media;

        internal MediaStream(Media media, Timecode length)
        {
            m_media = media;
            Length = length;
        }

        public Timecode Length { get; private set; }
    }

    public class VideoStream : MediaStream
    {
        internal VideoStream(Media media, Timecode length, int width, int height, double frameRate, double pixelAspect)
            : base(media, length)
        {
            Width = width;
            Height = height;
            FrameRate = frameRate;
            PixelAspectRatio = pixelAspect;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public double FrameRate { get; private set; }
        public double PixelAspectRatio { get; private set; }
    }

    public class AudioStream : MediaStream
    {
        internal AudioStream(Media media, Timecode length) : base(media, length) { }
    }

    static class Tool
    {
        /// <summary>Paths may come in Windows form; the tools get them with '/'.</summary>
        internal static string OsPath(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        /// <summary>Runs a tool; returns its standard output (or error) text, or null when it fails.</summary>
        internal static string Run(string exe, string args, bool output)
        {
            var psi = new ProcessStartInfo(exe, args)
            {
                UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = output, RedirectStandardError = !output
            };
            using (Process p = Process.Start(psi))
            {
                string text = output ? p.StandardOutput.ReadToEnd() : p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    Console.Error.WriteLine(exe + " " + args + "\n" + text);
                    return null;
                }
                return text;
            }
        }
    }
}
