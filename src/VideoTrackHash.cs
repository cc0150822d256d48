/*
 * Builds integer fingerprints of a track's or an event's placement, source media and motion, so
 * that renders can be matched to the content they came from. FullTrackHash and FullEventHash also
 * fold in frame period and height and combine steps by multiplying by 31 and XORing, so keyframe
 * order changes the result. BasicTrackHash only XORs placement values of events that carry a given
 * custom-data key, so order has no effect there. Times and coordinates are truncated to int, so
 * differences below a millisecond or below one unit leave a hash unchanged.
 */
using System;
using System.Text;
using Sony.Vegas;
using System.IO;

namespace Presto
{
    public class VideoTrackHash
    {
        public static int FullTrackHash(VideoTrack track, Timecode frame_period, int frame_height)
        {
            // Period and height are XORed, so different pairs can give the same seed. Later
            // multiplications wrap on overflow in C#'s default unchecked context.
            int hash = (int)frame_period.ToMilliseconds() ^ frame_height;
            foreach (VideoEvent video_event in track.Events)
            {
                hash = hash * 31 ^ (int)video_event.Start.ToMilliseconds();
                hash = hash * 31 ^ (int)video_event.ActiveTake.Offset.ToMilliseconds();
                Media video_media = video_event.ActiveTake.Media;
                // Including the subclip's start lets two subclips of one file at equal offsets
                // hash differently.
                if (video_media.IsSubclip())
                    hash = hash * 31 ^ (int)((Subclip)video_media).Start.ToMilliseconds();
                hash = hash * 31 ^ (int)video_event.Length.ToMilliseconds();
                // The rate is scaled by 1000 and truncated, so rates that differ by less than
                // 0.001 hash the same.
                hash = hash * 31 ^ (int)(video_event.PlaybackRate * 1000.0);
                hash = hash * 31 ^ Util.StringHash(Path.GetFileName(VegasUtil.GetMediaPath(video_event)));
                
                foreach (VideoMotionKeyframe kf in video_event.VideoMotion.Keyframes)
                {
                    // Fields within a keyframe are combined by plain XOR, so swapping two
                    // coordinate values inside one keyframe gives the same kfhash.
                    int kfhash = (int)kf.Position.ToMilliseconds() ^
                    (int)kf.Bounds.TopLeft.X ^ (int)kf.Bounds.TopLeft.Y ^ (int)kf.Bounds.BottomRight.X ^ (int)kf.Bounds.BottomRight.Y;
                    hash = hash * 31 ^ kfhash;
                }
            }
            foreach (TrackMotionKeyframe kf in track.TrackMotion.MotionKeyframes)
            {
                int kfhash = (int)kf.Position.ToMilliseconds() ^
                    (int)kf.PositionX ^ (int)kf.PositionY ^ (int)kf.Width ^ (int)kf.Height ^ (int)kf.RotationZ;
                hash = hash * 31 ^ kfhash;
            }
            
            return hash;
        }

        /// <summary>
        /// Plain XOR makes event order irrelevant, but two identical qualifying events cancel each
        /// other out. Length, motion, frame period and height are not included.
        /// </summary>
        public static int BasicTrackHash(VideoTrack track, Guid event_guid)
        {
            int hash = 0;
            foreach (VideoEvent video_event in track.Events)
            {
                byte[] dataBytes = video_event.CustomData.GetBytes(event_guid);
                if (dataBytes != null)
                {
                    hash ^= (int)video_event.Start.ToMilliseconds();
                    hash ^= (int)video_event.ActiveTake.Offset.ToMilliseconds();
                    Media video_media = video_event.ActiveTake.Media;
                    if (video_media.IsSubclip())
                        hash ^= (int)((Subclip)video_media).Start.ToMilliseconds();
                    hash ^= (int)(video_event.PlaybackRate * 1000.0);
                    hash ^= Util.StringHash(Path.GetFileName(VegasUtil.GetMediaPath(video_event)));
                }
            }
            return hash;
        }

        /// <summary>
        /// Leaves out the event's start, offset, length and rate, so the same media with the same
        /// motion hashes the same wherever it sits. The cast expects the event to be on a video
        /// track.
        /// </summary>
        public static int FullEventHash(VideoEvent event_, Timecode frame_period, int frame_height)
        {
            int hash = (int)frame_period.ToMilliseconds() ^ frame_height;
            hash ^= Util.StringHash(Path.GetFileName(VegasUtil.GetMediaPath(event_)));

            foreach (VideoMotionKeyframe kf in event_.VideoMotion.Keyframes)
            {
                int kfhash = (int)kf.Position.ToMilliseconds() ^
                (int)kf.Bounds.TopLeft.X ^ (int)kf.Bounds.TopLeft.Y ^ (int)kf.Bounds.BottomRight.X ^ (int)kf.Bounds.BottomRight.Y;
                hash = hash * 31 ^ kfhash;
            }
            foreach (TrackMotionKeyframe kf in ((VideoTrack)event_.Track).TrackMotion.MotionKeyframes)
            {
                int kfhash = (int)kf.Position.ToMilliseconds() ^
                    (int)kf.PositionX ^ (int)kf.PositionY ^ (int)kf.Width ^ (int)kf.Height ^ (int)kf.RotationZ;
                hash = hash * 31 ^ kfhash;
            }

            return hash;
        }
    }
}
