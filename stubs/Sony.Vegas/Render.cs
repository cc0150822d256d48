// Stand-in of the host editor's API (namespace Sony.Vegas): renderers and templates; rendering hands on to ffmpeg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Sony.Vegas
{
    public enum RenderStatus { Complete, Canceled, Failed }

    public class RenderArgs
    {
        public Timecode Start { get; set; }
        public Timecode Length { get; set; }
        public string OutputFile { get; set; }
        public bool UseSelection { get; set; }
        public bool StretchToFill { get; set; }
        public RenderTemplate RenderTemplate { get; set; }
    }

    public class Renderers : HostList<Renderer>
    {
        internal Renderers()
        {
            // A fixed list of three renderers with fixed template names. The host lists the
            // renderers and templates installed and saved on the machine, so FindByName can give
            // null here for a name the host would find, and the other way round.
            Add(new Renderer("QuickTime 7", "-c:v mjpeg -q:v 3 -pix_fmt yuvj420p",
                new[] { "Presto 270p1 MJPEG", "Presto 320p1 MJPEG", "Presto 320p2 MJPEG" }));
            Add(new Renderer("MainConcept AVC/AAC", "-c:v libx264 -pix_fmt yuv420p",
                (from size in new[] { "640x480", "640x360", "1280x720" }
                 from rate in new[] { "29.97", "30" }
                 select "Presto MP4 " + size + "p" + rate).ToArray()));
            Add(new Renderer("MainConcept MPEG-2", "-c:v mpeg2video -q:v 3 -pix_fmt yuv420p",
                new[] { "Presto DVD NTSC 4:3 v10", "Presto DVD NTSC 16:9 v10", "Presto DVD PAL 4:3 v10", "Presto DVD PAL 16:9 v10" }));
        }

        public Renderer FindByName(string name) { return items.FirstOrDefault(r => r.Name == name); }
    }

    public class Renderer
    {
        internal Renderer(string name, string codec, string[] templates)
        {
            Name = name;
            Templates = new RenderTemplates();
            foreach (string t in templates)
                Templates.Add(new RenderTemplate(t, codec));
        }

        public string Name { get; private set; }
        public RenderTemplates Templates { get; private set; }
    }

    public class RenderTemplates : HostList<RenderTemplate>
    {
        internal RenderTemplates() { }

        public RenderTemplate FindByName(string name) { return items.FirstOrDefault(t => t.Name == name); }
    }

    /// <summary>
    /// Height and frame rate come from the name: "Presto 320p2 MJPEG" is 320 lines at 2 fps,
    /// "Presto MP4 640x360p29.97" 360 lines at 29.97 fps, DVD NTSC 480 lines at 29.97, PAL 576 at 25.
    /// </summary>
    public class RenderTemplate
    {
        readonly string m_codec;
        readonly int m_height;
        readonly string m_rate;

        internal RenderTemplate(string name, string codec)
        {
            Name = name;
            m_codec = codec;
            if (name.Contains("NTSC"))
            {
                m_height = 480;
                m_rate = "29.97";
            }
            else if (name.Contains("PAL"))
            {
                m_height = 576;
                m_rate = "25";
            }
            else
            {
                string[] hp = name.Split(' ')[name.Contains("MP4") ? 2 : 1].Split('x').Last().Split('p');
                m_height = int.Parse(hp[0], CultureInfo.InvariantCulture);
                m_rate = hp[1];
            }
        }

        public string Name { get; private set; }

        /// <summary>
        /// Renders the visible video track (the soloed one, else the top unmuted one) over
        /// [start, start + length): each event is cut from its media at its take offset, gaps
        /// are black, all scaled to the template's height (width by the project's aspect) and
        /// frame rate. Tracks are not composited; motion, pan-crop, masks and envelopes are not applied.
        /// </summary>
        internal RenderStatus Render(Project project, Timecode start, Timecode length, string outputFile)
        {
            double fps = m_rate == "29.97" ? 30000.0 / 1001.0 : double.Parse(m_rate, CultureInfo.InvariantCulture);
            string rate = m_rate == "29.97" ? "30000/1001" : m_rate;
            ProjectVideoProperties video = project.Video;
            int width = 2 * (int)Math.Round(m_height * video.Width * video.PixelAspectRatio / video.Height / 2);
            // Frame k shows the time start + k / fps: the first frame at or after t.
            Func<Timecode, long> frame = t => (long)Math.Ceiling((t - start).ToMilliseconds() * fps / 1000.0 - 1e-6);
            long total = frame(start + length);

            List<Track> video_tracks = project.Tracks.Where(t => t.IsVideo()).ToList();
            Track track = video_tracks.FirstOrDefault(t => t.Solo) ?? video_tracks.FirstOrDefault(t => !t.Mute);

            var inputs = new StringBuilder();
            var filters = new StringBuilder();
            int n = 0;
            long done = 0;
            Action<string, long> segment = (input, frames) =>
            {
                inputs.Append(input).Append(' ');
                filters.AppendFormat(CultureInfo.InvariantCulture,
                    "[{0}:v]fps={1}:round=up,scale={2}:{3},setsar=1,format=yuv420p,tpad=stop=-1:stop_mode=clone,trim=end_frame={4},setpts=PTS-STARTPTS[v{0}];",
                    n, rate, width, m_height, frames);
                n++;
                done += frames;
            };
            string black = string.Format(CultureInfo.InvariantCulture, "-f lavfi -i color=c=black:s={0}x{1}:r={2}", width, m_height, rate);
            if (track != null)
            {
                foreach (TrackEvent e in track.Events)
                {
                    long first = Math.Max(done, frame(e.Start)), last = Math.Min(total, frame(e.End));
                    if (e.ActiveTake == null || last <= first)
                        continue;
                    if (first > done)
                        segment(black, first - done);
                    Timecode seek = start + new Timecode(first * 1000.0 / fps) - e.Start + e.ActiveTake.Offset;
                    string ext = Path.GetExtension(e.ActiveTake.MediaPath).ToLowerInvariant();
                    bool still = ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".bmp";
                    segment(string.Format(CultureInfo.InvariantCulture, "{0} -i \"{1}\"",
                        still ? "-loop 1" : "-ss " + (Math.Max(0, seek.ToMilliseconds()) / 1000.0).ToString("F4", CultureInfo.InvariantCulture),
                        Tool.OsPath(e.ActiveTake.MediaPath)), last - first);
                }
            }
            if (done < total || n == 0)
                segment(black, Math.Max(1, total - done));
            for (int i = 0; i < n; i++)
                filters.Append("[v" + i + "]");
            filters.Append("concat=n=" + n + ":v=1:a=0[out]");
            string args = string.Format(CultureInfo.InvariantCulture, "-y -nostdin -loglevel error {0}-filter_complex \"{1}\" -map \"[out]\" -an {2} -r {3} \"{4}\"",
                inputs, filters, m_codec, rate, Tool.OsPath(outputFile));
            // The status rests only on the ffmpeg run returning and the output file existing
            // afterwards. This stub never gives Canceled, which the host returns when a render is
            // stopped before it ends.
            return Tool.Run("ffmpeg", args, false) != null && File.Exists(Tool.OsPath(outputFile)) ? RenderStatus.Complete : RenderStatus.Failed;
        }
    }
}
