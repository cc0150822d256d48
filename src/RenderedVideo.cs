/*
 * Produces, or reuses, a QuickTime render of one video track or single event on a fixed frame
 * grid, and maps frame indices to timeline and media times. The constructor rounds the start up to
 * the next multiple of the frame period and counts whole frames. It then searches the project's
 * Presto folder for an earlier file whose encoded name covers that range with the same hash and
 * type. Only when none fits does it solo the track and render. Failures are reported through the
 * host and leave RenderSuccess false. The index helpers depend on AbsoluteRenderStart,
 * MediaRenderStart and m_frame_index_offset as the constructor left them.
 */
using System;
using System.Collections.Generic;
using Sony.Vegas;
using System.Globalization;
using System.IO;

namespace Presto
{
    public class RenderedVideo
    {
        /// <summary>
        /// Shared by the names the constructor builds and parses and by the pattern DeleteTempFiles
        /// searches with.
        /// </summary>
        private const string m_video_prefix = "Presto_";
        private const string m_video_ext = ".mov";
        public enum RenderSelection { iPod320x240, YouTube640x360, YouTube1280x720, Custom };

        private Vegas m_vegas;
        public VideoEvent SourceVideoEvent { get; private set; }
        public string RenderedMediaPath { get; private set; }
        public Timecode RenderFramePeriod { get; private set; }
        public Timecode AbsoluteRenderStart { get; private set; }
        public Timecode MediaRenderStart { get; private set; }
        public Timecode RenderLength { get; private set; }
        public int Frames { get; private set; }
        public int FrameHeight { get; private set; }
        public bool RenderSuccess { get; private set; }
        /// <summary>
        /// Number of frames from the requested start to a reused file's first frame; zero for a
        /// fresh render. GetMediaFrameIndex subtracts it.
        /// </summary>
        private int m_frame_index_offset;

        /// <summary>
        /// render_frame_period spaces the output frames and, with frame_height, selects the
        /// template. track_type is written into the file name, so renders of different types never
        /// match each other. With a null video_event, the span runs from the first event's start to
        /// the last event's end, in Events order.
        /// </summary>
        public RenderedVideo(Vegas vegas, VideoTrack track, 
            int frame_height, Timecode render_frame_period, string track_type, VideoEvent video_event)
        {
            m_vegas = vegas;
            RenderSuccess = false;
            m_frame_index_offset = 0;
            if (track.Events.Count == 0)
            {
                m_vegas.ShowError("The specified track does not contain any video events");
                return;
            }

            Timecode content_start, content_duration;
            if (video_event == null)
            {
                content_start = track.Events[0].Start;
                content_duration = track.Events[track.Events.Count - 1].End - content_start;
            }
            else
            {
                if (video_event.PlaybackRate != 1.0)
                {
                    m_vegas.ShowError("Presto does not support playback rates other than 1.0");
                    return;
                }
                content_start = video_event.Start;
                content_duration = video_event.Length;
            }
            if (content_duration == TimecodeExt.TimeZero)
            {
                m_vegas.ShowError("Attempt to render length of zero");
                return;
            }
            
            RenderFramePeriod = render_frame_period;
            FrameHeight = frame_height;
            // Example with a 1 s period and content from 2.3 s lasting 5 s: the start rounds up to
            // 3 s, time_adj is 7.3 − 3 = 4.3 s, Frames truncates to 4 and RenderLength is 4 s, so
            // partial frames at both ends are dropped.
            AbsoluteRenderStart = TimecodeExt.multiply(render_frame_period, Math.Ceiling(TimecodeExt.divide(content_start, render_frame_period)));
            Timecode time_adj = (content_start + content_duration) - AbsoluteRenderStart;
            Frames = (int)TimecodeExt.divide(time_adj, render_frame_period);
            RenderLength = TimecodeExt.multiply(render_frame_period, Math.Max(0, Frames));
            // Content shorter than one frame period between two grid points holds no frame.
            if (Frames <= 0)
            {
                m_vegas.ShowError("Attempt to render length of zero");
                return;
            }
            if (video_event == null)
            {
                // For a whole track, no single event defines media time, so the timeline start is
                // used as is.
                MediaRenderStart = AbsoluteRenderStart;
            }
            else
            {
                MediaRenderStart = VegasUtil.MediaRelativeTime(AbsoluteRenderStart, video_event);
            }
            // Saved before the try so the finally restores this track's solo and mute, and the
            // other tracks' solo, on every exit, including the early returns.
            bool track_solo = track.Solo;
            bool track_mute = track.Mute;
            List<Track> soloed_tracks = new List<Track>();
            try
            {
                int hash;
                string first_video_media_path;
                if (video_event == null)
                {
                    hash = VideoTrackHash.FullTrackHash(track, render_frame_period, frame_height);
                    SourceVideoEvent = null;
                    first_video_media_path = VegasUtil.GetMediaPath(track.Events[0]);
                }
                else
                {
                    hash = VideoTrackHash.FullEventHash(video_event, render_frame_period, frame_height);
                    SourceVideoEvent = video_event;
                    first_video_media_path = VegasUtil.GetMediaPath(video_event);
                }
                // first see if there's a suitable file already, in which case we don't need to re-render
                string file_prefix = m_video_prefix + Util.StringHash(Path.GetFileName(first_video_media_path)).ToString(
                    "X8", CultureInfo.InvariantCulture);
                string project_temp = VegasUtil.GetProjectTempFilesFolder(vegas.Project, "Presto");
                if (project_temp == null)
                {
                    Util.ShowError("Unable to create Presto render folder:\n" + project_temp + 
                        "\n\nYour Vegas project needs to be saved to a location where Presto can create this folder.");
                    return;
                }
                // Names have the form prefix_start_length_hash_type_random.mov, with start and
                // length in whole tenths of a second.
                string[] matches = Directory.GetFiles(project_temp, file_prefix + "_*_*_*_*.mov");
                foreach (string match_file in matches)
                {
                    string file_name = Path.GetFileName(match_file);
                    // With the prefix and its underscore removed, the split yields start, length,
                    // hash, type and the random part. A non-numeric part makes int.Parse throw,
                    // which the catch reports and rethrows.
                    string suffix = file_name.Substring(file_prefix.Length + 1);
                    string[] suffix_split = suffix.Split(new char[] { '_' });
                    // The tenths are scaled by 100, undoing the division of milliseconds by 100
                    // used when a name is built below.
                    Timecode match_begin = new Timecode(
                        (int.Parse(suffix_split[0], CultureInfo.InvariantCulture) * 100)
                        );
                    Timecode match_length = new Timecode(int.Parse(suffix_split[1], CultureInfo.InvariantCulture) * 100);
                    int match_hash = int.Parse(suffix_split[2],
                        NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    string match_type = suffix_split[3];
                    double offset_error = TimecodeExt.ToSeconds(MediaRenderStart - match_begin);
                    double sub_frame_time = Math.Abs(Math.IEEERemainder(offset_error, TimecodeExt.ToSeconds(RenderFramePeriod)));
                    // A file is reused when it starts at most 0.1 s after the requested start,
                    // sits within 0.1 s of a whole number of frames from it, ends at most 0.1 s
                    // before the requested end, and has the same hash and type. Example with a 1 s
                    // period: a file starting 2 s earlier gives offset_error 2 and remainder 0, so
                    // it qualifies if long enough.
                    if ((offset_error > -0.1)
                        && (sub_frame_time <= 0.1)
                        && TimecodeExt.ToSeconds(match_begin + match_length - MediaRenderStart - RenderLength) > -0.1
                        && match_hash == hash && match_type == track_type)
                    {
                        RenderedMediaPath = match_file;
                        RenderSuccess = true;
                        // Negative when the file starts earlier, −2 in the example above, so
                        // GetMediaFrameIndex shifts indices forward by those frames.
                        m_frame_index_offset = (int)TimecodeExt.divide(match_begin - MediaRenderStart, RenderFramePeriod);
                        break;
                    }
                }
                if (RenderSuccess == false)
                {
                    // The hash is written in hex without padding, and a random byte in hex makes a
                    // clash with an earlier name less likely when every other field is equal.
                    RenderedMediaPath = project_temp + file_prefix
                        + "_" + ((int)(MediaRenderStart.ToMilliseconds() / 100.0)).ToString(CultureInfo.InvariantCulture)
                        + "_" + ((int)(RenderLength.ToMilliseconds() / 100.0)).ToString(CultureInfo.InvariantCulture)
                        + "_" + hash.ToString("X", CultureInfo.InvariantCulture)
                        + "_" + track_type
                        + "_" + new Random().Next(0, 256).ToString("X", CultureInfo.InvariantCulture)
                        + m_video_ext;
                    // Solo only the track being rendered
                    foreach (Track t in m_vegas.Project.Tracks)
                    {
                        // Tracks soloed before the render are remembered so the finally block can
                        // solo them again; every track, this one included, is cleared first.
                        if (t.Solo)
                            soloed_tracks.Add(t);
                        t.Solo = false;
                    }
                    track.Solo = true;
                    // The track's own mute is cleared for the render; finally restores both its
                    // mute and its solo.
                    track.Mute = false;
                    RenderArgs args = new RenderArgs();
                    args.Start = AbsoluteRenderStart;
                    args.Length = RenderLength;
                    args.OutputFile = RenderedMediaPath;
                    args.UseSelection = false;
                    args.StretchToFill = true;
                    string renderer_name = "QuickTime 7";
                    Renderer quicktime = m_vegas.Renderers.FindByName(renderer_name);
                    if (quicktime == null)
                    {
                        m_vegas.ShowError("Unable to find " + renderer_name + " renderer plugin.\n\nPlease install Apple Quicktime and restart Vegas Pro.");
                        return;
                    }
                    // determine template based on frame height and frame rate
                    string template_name = null;
                    // Example: a 500 ms period gives 2.0 frames per second, which with height 320
                    // selects the 320p2 template. The comparisons are exact, so rates other than
                    // exactly 1 or 2 find no template.
                    double render_frame_rate = 1000.0 / render_frame_period.ToMilliseconds();
                    switch (frame_height)
                    {
                        case 270:
                            if ( render_frame_rate == 1.0 )
                                template_name = "Presto 270p1 MJPEG";
                            break;
                        case 320:
                            if ( render_frame_rate == 1.0 )
                                template_name = "Presto 320p1 MJPEG";
                            else if ( render_frame_rate == 2.0 )
                                template_name = "Presto 320p2 MJPEG";
                            break;
                    }
                    if (template_name == null)
                    {
                        string error_msg = string.Format(CultureInfo.CurrentCulture, "Unsupported frame height ({0:D}) and/or frame rate ({1:N})", frame_height, render_frame_rate);
                        m_vegas.ShowError(error_msg);
                        return;
                    }
                    RenderTemplate jpeg_template = quicktime.Templates.FindByName(template_name);
                    if (jpeg_template == null)
                    {
                        m_vegas.ShowError("Unable to find render template \"" + template_name + "\"");
                        return;
                    }
                    args.RenderTemplate = jpeg_template;
                    // Start the render
                    Util.LogStringWithTimestamp("Start render: " + args.OutputFile);
                    Util.LogString(" start   : " + args.Start);
                    Util.LogString(" length  : " + args.Length);
                    Util.LogString(" template: " + template_name);
                    // Any status other than Complete is reported and leaves RenderSuccess false.
                    RenderStatus status = m_vegas.Render(args);
                    Util.LogStringWithTimestamp("End render");
                    if (status != RenderStatus.Complete)
                    {
                        m_vegas.ShowError("Render failed with status: " + status.ToString());
                        return;
                    }
                    RenderSuccess = true;
                }
            }
            catch (Exception e)
            {
                // The error is shown to the user and then rethrown, so the caller still receives
                // it after finally restores the tracks.
                m_vegas.ShowError(e);
                throw;
            }
            finally
            {
                foreach (Track t in soloed_tracks)
                    t.Solo = true;
                track.Solo = track_solo;
                track.Mute = track_mute;
            }
        }
        /// <summary>
        /// Converts an index counted from the requested start into one counted from the file's
        /// first frame. Example: with an offset of −2, index 0 maps to media frame 2. A result
        /// below zero returns −1.
        /// </summary>
        public int GetMediaFrameIndex(int frame_index)
        {
            int media_frame_index = frame_index - m_frame_index_offset;
            if (media_frame_index < 0)
                return -1;
            return media_frame_index;
        }
        /// <summary>
        /// Rounds up, so a time between two grid points maps to the later frame; times before
        /// AbsoluteRenderStart give zero or negative indices.
        /// </summary>
        public int GetEventRelativeIndex(Timecode t)
        {
            return (int)(Math.Ceiling(TimecodeExt.divide(t - AbsoluteRenderStart, RenderFramePeriod)));
        }
        /// <summary>
        /// Timeline time of a frame; GetMediaFrameTime gives the same frame measured from
        /// MediaRenderStart instead.
        /// </summary>
        public Timecode GetAbsoluteFrameTime(int frame_index)
        {
            return AbsoluteRenderStart + TimecodeExt.multiply(RenderFramePeriod, frame_index);
        }
        public Timecode GetMediaFrameTime(int frame_index)
        {
            return MediaRenderStart + TimecodeExt.multiply(RenderFramePeriod, frame_index);
        }
        /// <summary>
        /// Removes renders named after the track's first event media, searching the project's
        /// render folder. A failed delete is ignored so that one locked file does not stop the rest.
        /// </summary>
        public static void DeleteTempFiles(VideoTrack track)
        {
            // get media corresponding to the track. Our naming convention depends on it
            if (track == null || track.Events.Count == 0)
                return;
            // Uses the track's first event, the same media the constructor names whole-track
            // renders after.
            string first_video_media_path = VegasUtil.GetMediaPath(track.Events[0]);
            string file_prefix = m_video_prefix + Util.StringHash(Path.GetFileName(first_video_media_path)).ToString(
                "X8", CultureInfo.InvariantCulture);
            string project_temp = VegasUtil.GetProjectTempFilesFolder(track.Project, "Presto");
            if (project_temp == null)
                return;
            // The trailing wildcard also matches names that continue past .mov, and one failed
            // delete does not stop the loop.
            string[] matches = Directory.GetFiles(project_temp, file_prefix + "*.mov*");
            foreach (string match_file in matches)
            {
                try
                {
                    File.Delete(match_file);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
