using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Sony.Vegas;

namespace Presto
{
    public static class VegasUtil
    {
        /// <summary>
        /// Paths of the project's media whose file names match any of the patterns ("*.png").
        /// </summary>
        public static List<string> GetFilesFromProject(Project project, string[] patterns)
        {
            List<Regex> regexes = patterns.Select(p => new Regex("^" + Regex.Escape(p).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase)).ToList();
            List<string> result = new List<string>();
            foreach (Media m in project.MediaPool)
            {
                if (regexes.Any(r => r.IsMatch(Path.GetFileName(m.FilePath))) && !result.Contains(m.FilePath))
                    result.Add(m.FilePath);
            }
            return result;
        }

        /// <summary>
        /// The subfolder beside the saved project, made if missing, ending with a separator. Null
        /// for an untitled project or when the folder cannot be made.
        /// </summary>
        public static string GetProjectTempFilesFolder(Project project, string subfolder)
        {
            if (project.IsUntitled || string.IsNullOrEmpty(project.FilePath))
                return null;
            try
            {
                string folder = Path.Combine(Path.GetDirectoryName(project.FilePath), subfolder) + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(folder);
                return folder;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetMediaPath(TrackEvent ev)
        {
            return ev.ActiveTake.MediaPath;
        }

        public static Media GetMedia(VideoEvent ev)
        {
            return ev.ActiveTake.Media;
        }

        /// <summary>
        /// Timeline time to time in the event's media (playback rate 1).
        /// </summary>
        public static Timecode MediaRelativeTime(Timecode absTime, VideoEvent ev)
        {
            return absTime - ev.Start + ev.ActiveTake.Offset;
        }

        public static Timecode AbsoluteTime(Timecode mediaTime, VideoEvent ev)
        {
            return mediaTime - ev.ActiveTake.Offset + ev.Start;
        }

        public static VideoMotionKeyframe GetOrCreateVideoMotionKeyframeAtZero(VideoMotionKeyframes keyframes)
        {
            VideoMotionKeyframe keyframe = keyframes.FirstOrDefault(k => k.Position == TimecodeExt.TimeZero);
            if (keyframe == null)
            {
                keyframe = new VideoMotionKeyframe(TimecodeExt.TimeZero);
                keyframes.Add(keyframe);
            }
            return keyframe;
        }

        /// <summary>
        /// Searches from startIndex for a keyframe within tolMs of eventRelTime. startIndex is left
        /// at the first keyframe not earlier than eventRelTime - tolMs, so ascending searches
        /// continue from there.
        /// </summary>
        public static VideoMotionKeyframe FindVideoMotionKeyframe(VideoMotionKeyframes keyframes, ref int startIndex, Timecode eventRelTime, double tolMs)
        {
            for (; startIndex < keyframes.Count; startIndex++)
            {
                double delta = (keyframes[startIndex].Position - eventRelTime).ToMilliseconds();
                if (delta > tolMs)
                    return null;
                if (delta >= -tolMs)
                    return keyframes[startIndex];
            }
            return null;
        }

        /// <summary>
        /// Removes the motion keyframes and sets the one at zero to the full frame of the given size.
        /// </summary>
        public static void ClearTrackMotion(TrackMotion track_motion, Size size)
        {
            track_motion.MotionKeyframes.Clear();
            TrackMotionKeyframe key = track_motion.MotionKeyframes.Count > 0 ?
                track_motion.MotionKeyframes[0] : track_motion.InsertMotionKeyframe(TimecodeExt.TimeZero);
            key.PositionX = 0;
            key.PositionY = 0;
            key.Width = size.Width;
            key.Height = size.Height;
        }
    }
}
