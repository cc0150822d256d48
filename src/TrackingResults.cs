/*
 * Keeps face-detection records for one video track and turns them into pan/crop keyframes on the
 * track's events. Records arrive in one of two stored forms: a legacy string of
 * "seconds,detection" records with an optional track hash, or per-media strings kept in each
 * media's custom data under TrackingDataGuid. m_media_detections holds records by media-relative
 * time and is what gets persisted in media form. m_absolute_detections holds records by timeline
 * time and is the working set for filtering, culling, CSV output and keyframe creation.
 * ApplyPanCrop runs the whole pipeline in order: rebuild the absolute set, drop old layout
 * records, Filter, Cull, insert transition records, then write keyframes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.Drawing.Imaging;

using System.IO;
using System.Xml.Serialization;

using System.Runtime.InteropServices;

using System.Windows.Forms;

using Sony.Vegas;

namespace Presto {
    public class TrackingResults {
        /// <summary>
        /// Detections for one media object, keyed by media-relative time; the sorted dictionary
        /// makes every enumeration, and so every serialized string, run in ascending time.
        /// </summary>
        private class MediaDetections {
            public Media MediaObject{
                get;
                private set;
            }

            public SortedDictionary<Timecode, DetectionInfo> DetectionsSet = new SortedDictionary<Timecode, DetectionInfo>();

            public MediaDetections(Media media) {
                MediaObject = media;
            }
        }

        /// <summary>
        /// Set only by the parsing constructor, true whenever the input is anything other than
        /// "media". It selects the ToString format and decides whether ApplyPanCrop rebuilds the
        /// absolute set from media data.
        /// </summary>
        private bool                    m_legacy_format = false;

        /// <summary>
        /// Events of the selected track that overlap [m_start, m_end], in track order, rebuilt by
        /// FillEventList in Init. Its indexes are reused as indexes into kept_frame_zero in
        /// ApplyPanCrop.
        /// </summary>
        public List<VideoEvent>         EventList {
            get;
            private set;
        }

        private Timecode                m_start;
        private Timecode                m_end;
        /// <summary>
        /// Zero means no saved hash, which switches off the changed-track prompt in ApplyPanCrop;
        /// only the legacy "hash/" prefix sets it.
        /// </summary>
        private int                     m_track_hash = 0;

        /// <summary>
        /// Records keyed by timeline time. SetXFilteredArray and the other setters match array
        /// elements to records purely by position in this ascending order, so the set must not
        /// change between building an array and writing it back.
        /// </summary>
        private SortedDictionary<Timecode, DetectionInfo>   
                                        m_absolute_detections = new SortedDictionary<Timecode,DetectionInfo>();

        /// <summary>
        /// AddMediaResult treats positions in this list as a lookup cursor, so entries are only
        /// appended or cleared, never reordered.
        /// </summary>
        private List<MediaDetections>   m_media_detections = new List<MediaDetections>();

        public Timecode TrackingPeriod {
            get;
            set;
        }

        public VideoTrack               SelectedVideoTrack {
            get;
            private set;
        }

        /// <summary>
        /// Shared by both constructors. m_start and m_end must be set before FillEventList runs,
        /// because it selects events by them.
        /// </summary>
        private void Init(VideoTrack track, Timecode start, Timecode end, int hash)
        {
            SelectedVideoTrack  = track;
            m_start             = start;
            m_end               = end;
            m_track_hash        = hash;

            TrackingPeriod      = new Timecode(1000);

            FillEventList();
        }

        /// <summary>
        /// Passed to the track hash calculation so the current hash can be compared with the one
        /// saved in legacy data.
        /// </summary>
        private static Guid m_tracking_event_guid = new Guid("{E0818C01-FC42-42e9-AA06-47069B9C5276}");

        /// <summary>
        /// Starts an empty result set for a time range in media format, with no saved hash, so the
        /// hash prompt never appears for it.
        /// </summary>
        public TrackingResults(VideoTrack track, Timecode start, Timecode end)
        {
            Init(track, start, end, 0);
        }

        /// <summary>
        /// Parses stored results. Legacy input looks like
        /// "12345/1.500,&lt;info&gt;;2.000,&lt;info&gt;", which gives hash 12345 and records at 1.5
        /// s and 2 s; without a '/' the whole string is records. Any exception is logged, and the
        /// records parsed before it are kept. The time range always comes from the track's events,
        /// not from the data, so the track must hold at least one event.
        /// </summary>
        public TrackingResults(Project project, VideoTrack track, string input)
        {
            int input_track_hash = 0;
            try {
                // A null input throws here; the catch logs it and m_legacy_format stays false.
                m_legacy_format    = !input.Equals("media");

                if (m_legacy_format) {
                    string[] main_parts = input.Split('/');
                    string string_data  = null;
                    // Only exactly one '/' gives a hash prefix; any other count treats the whole
                    // input as record data.
                    if (main_parts.Length == 2) {
                        input_track_hash = int.Parse(main_parts[0], System.Globalization.CultureInfo.InvariantCulture);
                        string_data = main_parts[1];
                    } else {
                        string_data = input;
                    }

                    string[] result_parts = string_data.Split(';');
                    foreach (string result in result_parts) {
                        int comma_index  = result.IndexOf(',');
                        string time_str  = result.Substring(0, comma_index);
                        // Invariant culture matches the "F3" invariant output of ToString, so '.'
                        // is always the decimal separator.
                        Timecode t = TimecodeExt.FromSeconds(double.Parse(time_str, System.Globalization.CultureInfo.InvariantCulture));
                        // AddAbsoluteResult drops invalid records and lets a later record replace
                        // an earlier one at the same time.
                        AddAbsoluteResult(t, new DetectionInfo(result.Substring(comma_index + 1)));
                    }
                } else {

                    // Only media that carry data under TrackingDataGuid get an entry, in
                    // media-pool order.
                    m_media_detections = new List<MediaDetections>();

                    // parse keyframe state for each media file
                    foreach (Media media in project.MediaPool) {

                        object md_object = media.CustomData.GetObject(TrackingDataGuid);

                        if (md_object != null) {
                            string md_string = md_object as string;
                            MediaDetections media_detections = new MediaDetections(media);
                            m_media_detections.Add(media_detections);

                            string[] result_parts = md_string.Split(';');
                            foreach (string result in result_parts) {
                                int comma_index     = result.IndexOf(',');
                                // Empty data (every record removed) holds no record to parse.
                                if (comma_index < 0)
                                    continue;
                                string time_str     = result.Substring(0, comma_index);
                                Timecode t  = TimecodeExt.FromSeconds(double.Parse(time_str, System.Globalization.CultureInfo.InvariantCulture));

                                // Records here can collide because times are stored with three
                                // decimals. Instead of being replaced, a duplicate is moved
                                // forward 1 ms until its key is free, so two records at 2.000 s
                                // become 2.000 s and 2.001 s. Unlike the legacy branch, no IsValid
                                // check is made here.
                                while (media_detections.DetectionsSet.ContainsKey(t))
                                    t += Timecode.FromMilliseconds(1);

                                media_detections.DetectionsSet.Add(t, new DetectionInfo(result.Substring(comma_index + 1)));
                            }
                        }
                    }
                }
            } catch (System.Exception e) {
                Util.LogString("Failed parsing tracking results:" + e.ToString());
            }

            // The range spans the first event's start to the last event's end, regardless of the
            // range the data was first created for.
            m_start = track.Events[0].Start;
            m_end   = track.Events.Last().End;

            Init(track, m_start, m_end, input_track_hash);
        }

        /// <summary>
        /// Invalid results are ignored. A result at an existing time replaces the old one rather
        /// than being nudged.
        /// </summary>
        public void AddAbsoluteResult(Timecode t, DetectionInfo result)
        {
            if (!result.IsValid)
                return;

            if (m_absolute_detections.ContainsKey(t))
                m_absolute_detections.Remove(t);

            m_absolute_detections.Add(t, result);
        }

        /// <summary>
        /// current_index is a cursor the caller passes back on its next call. With the list [A, B],
        /// a call with index 0 and media B misses at A, finds B and returns 1, and the next call
        /// with 1 hits directly. Unknown media are appended and the new index is returned. An
        /// out-of-range index just triggers a search, and an invalid result returns the cursor
        /// unchanged.
        /// </summary>
        public uint AddMediaResult(uint current_index, Media media, Timecode t, DetectionInfo result)
        {
            if (!result.IsValid)
                return current_index;
                        
            MediaDetections md = null;
            if (m_media_detections.Count > current_index)
                md = m_media_detections[(int) current_index];

            if (md == null || md.MediaObject != media) {
                md = m_media_detections.FirstOrDefault(x => x.MediaObject == media);

                if (md == null) {
                    md = new MediaDetections(media);
                    m_media_detections.Add(md);
                }

                current_index = (uint) m_media_detections.IndexOf(md);
            }

            if (md.DetectionsSet.ContainsKey(t))
                md.DetectionsSet.Remove(t);

            md.DetectionsSet.Add(t, result); // it is assumed that we are passed results in ascending time order

            return current_index;
        }

        /// <summary>
        /// Deletes stored data from the active take's media of every event on the track, not only
        /// those in EventList.
        /// </summary>
        public void ClearData()
        {
            m_absolute_detections.Clear();
            m_media_detections.Clear();

            // The media deletions form one undo step. The in-memory sets are cleared outside it.
            using (UndoBlock undo = new UndoBlock("Clear tracking data")) {
                Media media;
                foreach (TrackEvent te in SelectedVideoTrack.Events) {

                    media = te.ActiveTake.Media;

                    if (media.CustomData.GetObject(TrackingDataGuid) != null)
                        media.CustomData.DeleteData(TrackingDataGuid);
                }
            }
        }

        /// <summary>
        /// An event is included if it contains m_start, contains m_end, or lies wholly inside the
        /// range, with all bounds inclusive. For a range of 10–20 s, events 5–12, 18–25, 12–15 and
        /// 5–25 are included, an event 0–10 is included by its shared end, and 0–9 is excluded.
        /// </summary>
        private void FillEventList()
        {
            EventList = new List<VideoEvent>();

            foreach (TrackEvent te in SelectedVideoTrack.Events) {

                if ((te.Start <= m_start && te.End >= m_start)
                    || (te.Start <= m_end && te.End >= m_end)
                    || (te.Start >= m_start && te.End <= m_end)
                    ) {
                    EventList.Add(te as VideoEvent);
                }
            }
        }

        /// <summary>
        /// Legacy output is the hash, '/', then records with times in seconds to three decimals;
        /// for hash 0 and one record at 1.5 s that is "0/1.500,&lt;info&gt;". Media format returns
        /// just "media" and, as a side effect, writes every media's records into its custom data,
        /// so calling ToString is what persists media-format results.
        /// </summary>
        public override string ToString()
        {
            string result = null;
            if (m_legacy_format) {

                result = m_track_hash.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/";
                foreach (KeyValuePair<Timecode, DetectionInfo> entry in m_absolute_detections) {
                    DetectionInfo di = entry.Value;
                    string st = TimecodeExt.ToSeconds(entry.Key).ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ',' + di.ToString() + ';';
                    result += st;
                }
                result = result.TrimEnd(';');
            
            } else {

                result = "media";

                SaveDataOnMedia();
            }

            return result;
        }

        /// <summary>
        /// Uses the same record format as the legacy string, without the hash. A media whose set is
        /// empty gets an empty string, which the media parser reads back as no records.
        /// </summary>
        private void SaveDataOnMedia()
        {
            string  md_string;
            string  st;

            foreach (MediaDetections md in m_media_detections) {

                md_string = "";
                foreach (KeyValuePair<Timecode, DetectionInfo> entry in md.DetectionsSet) {
                    DetectionInfo di = entry.Value;
                    st = TimecodeExt.ToSeconds(entry.Key).ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ',' + di.ToString() + ';';
                    md_string += st;
                }
                md_string = md_string.TrimEnd(';');

                PrestoProjectSettings.SaveObject(md.MediaObject.CustomData, TrackingDataGuid, md_string);
            }
        }

        /// <summary>
        /// Writes a CSV of the absolute set next to the media of the first event, replacing any
        /// file already there. ApplyPanCrop calls it in debug mode, so the columns show values
        /// after Filter and Cull.
        /// </summary>
        public void Save()
        {
            if (SelectedVideoTrack == null || SelectedVideoTrack.Events.Count == 0)
                return;

            string output_path = VegasUtil.GetMediaPath(SelectedVideoTrack.Events[0]) + "_Presto_FD.csv";

            using (StreamWriter sw = new StreamWriter(output_path)) {

                sw.WriteLine("time,faces,raw_x,raw_y,raw_width,raw_height,size,cor_max,filtered_x,filtered_y,filtered_width,filtered_height,culled_x,culled_y,keep,state");

                foreach (KeyValuePair<Timecode, DetectionInfo> entry in m_absolute_detections) {
                    DetectionInfo di = entry.Value;
                    string st =   TimecodeExt.ToSeconds(entry.Key).ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ','
                                + di.Faces.ToString(System.Globalization.CultureInfo.InvariantCulture) + ','
                                + di.X.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ','
                                + di.Y.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ','
                                + di.Width.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ','
                                + di.Height.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ','
                                + di.Running_Mean_Size.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ','
                                + di.CorMax.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + ','
                                + di.X_filtered.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ','
                                + di.Y_filtered.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ','
                                + di.Width_filtered.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ','
                                + di.Height_filtered.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ','
                            ;
                    // The culled_x and culled_y columns repeat the filtered position for kept
                    // records and show "#N/A" for dropped ones. The last column is the state as an
                    // integer.
                    if (di.Keep) {
                        st += di.X_filtered.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ','
                            + di.Y_filtered.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ','
                            ;
                    } else {
                        st += "#N/A,#N/A,";
                    }
                    st += di.Keep.ToString(System.Globalization.CultureInfo.InvariantCulture) + ',' + (int)di.State;
                    sw.WriteLine(st);
                }

            }
        }

        /// <summary>
        /// For each event in range, the frame-zero keyframe is set to the full source frame before
        /// the collection is cleared.
        /// </summary>
        public void ClearAllKeyframes()
        {
            foreach (VideoEvent ve in EventList) {
                VideoStream vs = ve.ActiveTake.MediaStream as VideoStream;
                VideoMotionKeyframes keyframes = ve.VideoMotion.Keyframes;
                VideoMotionKeyframe keyframe0 = VegasUtil.GetOrCreateVideoMotionKeyframeAtZero(keyframes);
                keyframe0.Bounds = new VideoMotionBounds(0, 0, vs.Width, 0, vs.Width, vs.Height, 0, vs.Height);
                keyframes.Clear();
            }
        }

        /// <summary>
        /// Positional: src[i] goes to the i-th record in time order, so src needs at least as many
        /// elements as the set holds.
        /// </summary>
        public void SetXFilteredArray(double[] src)
        {
            int i=0;
            foreach (KeyValuePair<Timecode, DetectionInfo> kvp in m_absolute_detections)
                kvp.Value.X_filtered = src[i++];
        }

        public void SetYFilteredArray(double[] src)
        {
            int i=0;
            foreach (KeyValuePair<Timecode, DetectionInfo> kvp in m_absolute_detections)
                kvp.Value.Y_filtered = src[i++];
        }

        /// <summary>
        /// width holds filtered values only for records with a nonzero raw Width. Zero-width
        /// records hold the last filtered value, and records before the first valid one get the
        /// first valid value in a second pass. For raw widths [0,0,0.2,0,0.3] and width
        /// [0.21,0.29], the result is [0.21,0.21,0.21,0.21,0.29]. Height is width divided by
        /// aspect_ratio.
        /// </summary>
        public void SetWidthHeightFilteredArrays(double[] width, double aspect_ratio)
        {
            int valid_index = 0, index = 0, first_valid_index = -1;
            double first_valid_value = 0.0;
            double filt_val = 0.0;

            foreach (KeyValuePair<Timecode, DetectionInfo> kvp in m_absolute_detections) {
                if (kvp.Value.Width != 0) {
                    filt_val = width[valid_index++];
                    if (first_valid_index < 0) {
                        first_valid_value = filt_val;
                        first_valid_index = index;
                    }
                }
                kvp.Value.Width_filtered = filt_val;
                kvp.Value.Height_filtered = filt_val / aspect_ratio;
                index++;
            }

            // If no record was valid, first_valid_index stays -1 and this loop stops at once.
            index = 0;
            foreach (KeyValuePair<Timecode, DetectionInfo> kvp in m_absolute_detections) {
                if (index >= first_valid_index)
                    break;

                kvp.Value.Width_filtered = first_valid_value;
                kvp.Value.Height_filtered = first_valid_value / aspect_ratio;
                index++;
            }
        }

        /// <summary>
        /// Returns false, leaving the records untouched, when no record has a nonzero width.
        /// </summary>
        public bool Filter(RectangleF presenter_size)
        {
            double[] width = m_absolute_detections.Select(kvp => kvp.Value.Width).Where(w => w != 0).ToArray();

            if (width.Length == 0)
                return false;

            // The aspect ratio comes from the first record with a nonzero width, as its width
            // divided by its height.
            double aspect_ratio = 1.0;
            if (width.Length > 0)
                aspect_ratio = width[0] / m_absolute_detections.First(kvp => kvp.Value.Width != 0).Value.Height;

            // Widths get two 15-point median passes over the nonzero values only, while Y gets two
            // 11-point passes over every record, zero-width ones included.
            width = Filter1D.median(Filter1D.median(width, 15), 15);
            SetWidthHeightFilteredArrays(width, aspect_ratio);

            double[] raw_y = m_absolute_detections.Select(kvp => kvp.Value.Y).ToArray();
            SetYFilteredArray(Filter1D.median(Filter1D.median(raw_y, 11), 11));

            double[] width_filt = m_absolute_detections.Select(kvp => kvp.Value.Width_filtered).ToArray();

            // The threshold passed to limited_median grows with presenter width: width 4 gives
            // max(0.75, 0) = 0.75, and width 6 gives 1.0.
            double thld = Math.Max(0.75, presenter_size.Width / 2 - 2.0);
            double[] x_raw = m_absolute_detections.Select(kvp => kvp.Value.X).ToArray();
            x_raw = Filter1D.limited_median(x_raw, 5, width_filt, thld);

            x_raw = Filter1D.limited_median(x_raw, 5, width_filt, thld);

            SetXFilteredArray(x_raw);

            return true;
        }

        /// <summary>
        /// Clears Keep on records that add little, then forces every tenth record back to kept.
        /// Fewer than three records are left as they are.
        /// </summary>
        public void Cull()
        {
            if (m_absolute_detections.Count < 3)
                return;

            double[] x = m_absolute_detections.Select(kvp => kvp.Value.X_filtered).ToArray();

            // d is the next step x[i+1]-x[i] and last_d the previous step. A record is dropped
            // when the change between steps is under 10% of its filtered width, or when its CorMax
            // is under 20% of the running average.
            double last_d = 0.0, d = x[1] - x[0];
            // The running average starts at 10 and moves 10% toward each record's CorMax. At the
            // first record a CorMax below 2 is therefore dropped, since the step test needs i > 0.
            double average_cor = 10.0;

            int i = 0;
            foreach (KeyValuePair<Timecode, DetectionInfo> kvp in m_absolute_detections) {
                if    (i > 0 && Math.Abs(d - last_d) < 0.1 * kvp.Value.Width_filtered 
                    || kvp.Value.CorMax < average_cor * 0.2) {
                    kvp.Value.Keep = false;
                }
                // Stops at the second-to-last record because d looks one record ahead, so the last
                // record's Keep is never changed by this loop.
                if (i == m_absolute_detections.Count - 2)
                    break;

                ++i;
                last_d = d;
                d = x[i + 1] - x[i];

                average_cor = 0.9 * average_cor + 0.1 * kvp.Value.CorMax;
            }

            i=0;
            // Records 0, 10, 20 and so on are always kept, whatever the first pass decided.
            foreach (KeyValuePair<Timecode, DetectionInfo> kvp in m_absolute_detections) {
                if (i % 10 == 0)
                    kvp.Value.Keep = true;
                ++i;
            }
        }

        /// <summary>
        /// Counts only the per-media sets, not the absolute set, so it reflects data that was
        /// parsed or added with AddMediaResult.
        /// </summary>
        public bool CheckResultsOK()
        {
            int faces_total=0;

            foreach (MediaDetections md in m_media_detections)
                faces_total += md.DetectionsSet.Where(kvp => kvp.Value.Width != 0).Count();

            return (faces_total > 0);
        }

        /// <summary>
        /// Remembers an existing keyframe whose record was dropped, so it can be removed after all
        /// new keyframes are in place.
        /// </summary>
        private class PanCropKeyFrame {
            public VideoEvent  TheEvent {
                get;
                private set;
            }
            public Timecode    EventRelativeTime {
                get;
                private set;
            }
            public Timecode    AbsoluteTime {
                get;
                private set;
            }

            public PanCropKeyFrame(VideoEvent the_event, Timecode relative_time, Timecode absolute_time) {
                TheEvent            = the_event;
                EventRelativeTime   = relative_time;
                AbsoluteTime        = absolute_time;
            }
        }

        /// <summary>
        /// Returns false only when the changed-track prompt is cancelled, before anything changes.
        /// Every other path returns true, including those that stop early with no records or no
        /// valid widths.
        /// </summary>
        public bool ApplyPanCrop(RectangleF presenter_size, SortedDictionary<Timecode, LayoutItem> input_sequence, bool preserve_keyframe_deletions, Timecode transition_time, bool debug)
        {
            // The hash check runs only for legacy data that carried a nonzero hash.
            if (m_legacy_format && (m_track_hash != 0)) {
                int current_track_hash = VideoTrackHash.BasicTrackHash(SelectedVideoTrack, m_tracking_event_guid);
                if (current_track_hash != m_track_hash) {

                    DialogResult dialogResult = MessageBox.Show("The tracking data on this project was generated by an earlier version of Presto.\n\n"
                        + "One or more events on the presenter track that include Presto tracking data may have been moved or adjusted. Presto may not be able to update the keyframes correctly.\n\n"
                        + "It is recommended that you either undo the event changes, or re-run presenter tracking.\n\n"
                        + "Do you still want to continue with this layout refresh? (Note: If you choose OK, you can undo the changes if you don't like the result)",
                        "Contoso Presto", MessageBoxButtons.OKCancel);

                    if (dialogResult == DialogResult.Cancel)
                        return false;
                }
            }


            Util.LogString("ApplyPanCrop");
            Util.LogString("  presenter size       : (X,Y)=(" + presenter_size.X + "," + presenter_size.Y + ") (W,H)=(" + presenter_size.Width + "," + presenter_size.Height + ")");
            Util.LogString("  preserve deletions   : " + preserve_keyframe_deletions);
            Util.LogString("  transition time      : " + transition_time);
            Util.LogString("  detection items count: " + m_absolute_detections.Count);

            // In media format the absolute set is replaced with one rebuilt from the media data;
            // the legacy format holds its records in the absolute set alone.
            if (!m_legacy_format)
                MapMediaDataToTrack();

            // Without preserved deletions, all keyframes in range are wiped and rebuilt only from
            // the records.
            if (!preserve_keyframe_deletions)
                ClearAllKeyframes();

            if (m_absolute_detections.Count == 0)
                return true;

            //
            // remove all the data that corresponds directly to the sequence, as it will be regenerated
            //
            SortedDictionary<Timecode, LayoutItem> sequence = LayoutAlgo.RemoveDuplicatesAndFrameAlign(input_sequence);

            // GetEventIndex only moves its cursor forward, which works because the layout keys
            // come out of the sorted set in ascending order.
            int event_index = 0;

            var layout_keys = from kvp in m_absolute_detections where kvp.Value.State == DetectionInfo.KeyframeState.Layout select kvp.Key;
            // The keys are copied to a list first because records are removed from the same
            // dictionary inside the loop.
            List<Timecode> layout_keys_list = layout_keys.ToList();

            int deleted_layout_key_count = 0;
            foreach (Timecode t in layout_keys_list) {
                m_absolute_detections.Remove(t);

                if (GetEventIndex(EventList, ref event_index, t)) {
                    VideoEvent ve = EventList[event_index];

                    Media media = VegasUtil.GetMedia(ve);
                    MediaDetections media_detections = m_media_detections.FirstOrDefault(x => x.MediaObject == media);
                    if (media_detections != null) {
                        // The same record is removed from the media store, at its media-relative
                        // time, so a later ToString does not persist it again.
                        Timecode media_relative_time = VegasUtil.MediaRelativeTime(t, ve);
                        media_detections.DetectionsSet.Remove(media_relative_time);
                    }

                    Timecode    kf_position_rel = t - ve.Start;
                    // A keyframe within 2 ms counts as a match, which allows for times rounded to
                    // three decimals when stored.
                    VideoMotionKeyframe vmk = ve.VideoMotion.Keyframes.FirstOrDefault(k => Math.Abs((k.Position - kf_position_rel).ToMilliseconds()) <= 2);
                    if (vmk != null) {
                        ve.VideoMotion.Keyframes.Remove(vmk);
                        ++deleted_layout_key_count;
                    }
                }
            }

            // With no valid widths, the old layout records and keyframes are gone and no new ones
            // are made.
            if (!Filter(presenter_size))
                return true;

            Cull();

            VideoMotionBounds last_bounds = null;

            {   // perform operations that relate to transition effects first (based on straight read of the layout, no content)
                // For each layout boundary where either side is presenter-only, records in a
                // transition window are dropped, and layout records are added at the window's
                // edges. Each added record is cloned from the nearest record outside the window.
                Layout                  last_layout   = null;

                // A deferred query, re-run on each use, so records added by AddLayoutKeyframe at
                // earlier boundaries are seen at later ones.
                var reduced_set = from kvp in m_absolute_detections select kvp.Key;
                foreach (KeyValuePair<Timecode, LayoutItem> layout_item in sequence) {

                    if (last_layout != null) {

                        Layout.ElementsType this_elements = last_layout.Elements;
                        Layout.ElementsType next_elements = layout_item.Value.Layout.Elements;

                        if (this_elements == Layout.ElementsType.PresenterOnly || next_elements == Layout.ElementsType.PresenterOnly) {

                            Timecode transition_start = null;
                            Timecode transition_end = null;

                            // A cut uses a one-frame window ending at the switch. Otherwise, with
                            // a transition time of 1 s and a switch at 10 s, presenter-only to
                            // presenter-and-slides, or any change from slides-only, gives 9.0–9.5
                            // s. Presenter-only to slides-only gives 10.0–10.5 s, and other cases
                            // give 9.5–10.0 s.
                            if (layout_item.Value.Effect == LayoutItem.LayoutEffect.Cut) {
                                transition_start = layout_item.Key - Timecode.FromFrames(1);
                                transition_end   = layout_item.Key;
                            } else {

                                Timecode half_transition_time = TimecodeExt.divide(transition_time, 2);
                                        
                                Timecode base_line_offset = TimecodeExt.TimeZero;
                                if (this_elements == Layout.ElementsType.PresenterOnly && next_elements == Layout.ElementsType.PresenterAndSlides
                                    || this_elements == Layout.ElementsType.SlidesOnly) {

                                    base_line_offset = half_transition_time;

                                } else if (this_elements == Layout.ElementsType.PresenterOnly && next_elements == Layout.ElementsType.SlidesOnly) {
                                        
                                    base_line_offset = TimecodeExt.multiply(half_transition_time, -1);
                                }

                                transition_start = layout_item.Key - half_transition_time - base_line_offset;
                                transition_end   = transition_start + half_transition_time;
                            }

                            // Records are dropped from the window start up to the switch time
                            // itself, not up to the window end.
                            var proposed_drop = from t in reduced_set where (t >= transition_start) && (t <= layout_item.Key) select t;
                            foreach (Timecode t in proposed_drop) 
                                m_absolute_detections[t].Keep = false;
                        
                            // The nearest record before the window, or the first record overall
                            // when there is none. The record after the window falls back to the
                            // last record in the same way.
                            Timecode first_detection = reduced_set.LastOrDefault(t => t < transition_start);
                            if (first_detection == null)
                                first_detection = m_absolute_detections.First().Key;

                            Timecode last_detection = reduced_set.FirstOrDefault(t => t > transition_end);
                            if (last_detection == null)
                                last_detection = m_absolute_detections.Last().Key;

                            // The start edge takes its presenter-only flag from the layout before
                            // the switch, and the end edge from the layout after it.
                            if (first_detection != transition_start)
                                AddLayoutKeyframe(transition_start, m_absolute_detections[first_detection].Clone() as DetectionInfo, this_elements == Layout.ElementsType.PresenterOnly);

                            if (last_detection != transition_end)
                                AddLayoutKeyframe(transition_end, m_absolute_detections[last_detection].Clone() as DetectionInfo, next_elements == Layout.ElementsType.PresenterOnly);
                        }
                    }

                    last_layout = layout_item.Value.Layout;
                }
            }
            {
                event_index = 0;
                last_bounds = null;

                // The layout enumerator runs alongside the ascending records. last_layout is the
                // layout in force, and layout_consumed is already true when the sequence has a
                // single item.
                SortedDictionary<Timecode, LayoutItem>.Enumerator layout_items = sequence.GetEnumerator();
                layout_items.MoveNext();
                KeyValuePair<Timecode, LayoutItem> last_layout = layout_items.Current;
                bool layout_consumed = !layout_items.MoveNext();


                List<PanCropKeyFrame> pan_crop_keyframes = new List<PanCropKeyFrame>();

                // next_frame_threshold is carried by reference between calls on one event's
                // keyframes, so it is reset whenever the event changes.
                int next_frame_threshold = 0;
                bool[] kept_frame_zero = new bool[EventList.Count];

                double half_frame_ms = Timecode.FromFrames(1).ToMilliseconds() / 2;
                
                foreach (KeyValuePair<Timecode, DetectionInfo> kvp in m_absolute_detections) {

                    Timecode cur_time = kvp.Key;

                    // The layout moves forward at most one item per record.
                    if (!layout_consumed) {
                        if (cur_time >= layout_items.Current.Key) {
                            last_layout = layout_items.Current;
                            layout_consumed = !layout_items.MoveNext();
                        }
                    }

                    // With deletions preserved, records already marked ManuallyDeleted are skipped
                    // entirely.
                    if (!preserve_keyframe_deletions || kvp.Value.State != DetectionInfo.KeyframeState.ManuallyDeleted) {

                        if (cur_time < m_start) // ignore any zero padding, or content before/after the timeline start and end
                            continue;

                        if (cur_time > m_end)
                            continue;

                        // Inside a presenter-only layout only the layout records stay, so the
                        // inserted full-frame records decide the framing.
                        if (kvp.Value.State != DetectionInfo.KeyframeState.Layout && last_layout.Value.Layout.Elements == Layout.ElementsType.PresenterOnly)
                            kvp.Value.Keep = false;

                        int last_event_index = event_index;

                        if (GetEventIndex(EventList, ref event_index, cur_time)) {

                            VideoEvent ve = EventList[event_index];

                            // When the record moves into a new event that starts less than 1 s
                            // after the previous record's event ends, the new event's frame-zero
                            // keyframe takes the last bounds with smoothness 0.5, so the crop
                            // continues across the cut.
                            if (last_event_index != event_index && last_bounds != null) {
                                if (TimecodeExt.ToSeconds(ve.Start - EventList[last_event_index].End) < 1.0) {
                                    VideoMotionKeyframe vmk = VegasUtil.GetOrCreateVideoMotionKeyframeAtZero(ve.VideoMotion.Keyframes);
                                    vmk.Bounds = last_bounds;
                                    vmk.Smoothness = 0.5f;
                                    kept_frame_zero[event_index] = true;
                                }
                            }
                            if (last_event_index != event_index)
                                next_frame_threshold = 0;

                            VideoStream vs = ve.ActiveTake.MediaStream as VideoStream;

                            // cur_time is absolute
                            Timecode    event_relative_time = cur_time - ve.Start;

                            VideoMotionKeyframe keyframe = null;

                            // Records not yet processed, and layout records, look for an existing
                            // keyframe at this time, with half a frame in milliseconds passed
                            // along. A not-yet-processed record with no keyframe is marked
                            // ManuallyDeleted and skipped, so later runs leave it out.
                            if (preserve_keyframe_deletions) {
                                if (kvp.Value.State == DetectionInfo.KeyframeState.NotProcessed
                                    || kvp.Value.State == DetectionInfo.KeyframeState.Layout) {

                                    keyframe = VegasUtil.FindVideoMotionKeyframe(ve.VideoMotion.Keyframes, ref next_frame_threshold, event_relative_time, half_frame_ms);

                                    if (keyframe == null && kvp.Value.State == DetectionInfo.KeyframeState.NotProcessed) {
                                        kvp.Value.State = DetectionInfo.KeyframeState.ManuallyDeleted;
                                        continue;  // skip these keyframes. can be handled if we start/end on a different type
                                                   // of frame, or if we create our own source rect rather than use whats 
                                                   // already there. we won't do that while rectangles are directly 
                                                   // associated with frames
                                    }
                                } 
                            }

                            // Non-layout records get NotDeleted or Culled from Keep, and a later
                            // run with deletions preserved reads these states.
                            if (kvp.Value.State != DetectionInfo.KeyframeState.Layout)
                                kvp.Value.State = kvp.Value.Keep ? DetectionInfo.KeyframeState.NotDeleted : DetectionInfo.KeyframeState.Culled; // not deleted and deleted. Culled (useless for both) is in the keep==false and elsewhere

                            // Dropped records make no keyframe. If one already existed, it is
                            // queued for the final check.
                            if (kvp.Value.Keep == false) {
                                if (keyframe != null)
                                    pan_crop_keyframes.Add(new PanCropKeyFrame(ve, keyframe.Position, cur_time));
                                continue;
                            }
                           
                            Point source_xy;
                            Size source_size;

                            if (kvp.Value.PresenterOnly) {
                                source_xy   = new Point(0, 0);
                                source_size = new Size(vs.Width, vs.Height);
                            } else {
                                // size of line drawn around whole face
                                source_size = new Size((int)(kvp.Value.Width_filtered * vs.Width *  presenter_size.Width)
                                                     , (int)(kvp.Value.Height_filtered * vs.Height * presenter_size.Height));

                                if (source_size.Width > vs.Width) {
                                    source_size.Height = (int) ((double) source_size.Height * vs.Width / source_size.Width);
                                    source_size.Width = vs.Width;
                                }
                                if (source_size.Height > vs.Height) {
                                    source_size.Width = (int) ((double) source_size.Width * vs.Height / source_size.Height);
                                    source_size.Height = vs.Height;
                                }
                                // position of left side of drawn line around face
                                source_xy       = new Point((int)(kvp.Value.X_filtered * vs.Width) - source_size.Width/2 + (int)(kvp.Value.Width_filtered * vs.Width * presenter_size.X),
                                                            (int)(kvp.Value.Y_filtered * vs.Height) - source_size.Height/2 + (int)(kvp.Value.Height_filtered * vs.Height * presenter_size.Y));

                                if (source_xy.X < 0)
                                    source_xy.X = 0;
                                else if (source_xy.X + source_size.Width > vs.Width)
                                    source_xy.X = vs.Width - source_size.Width;

                                if (source_xy.Y < 0)
                                    source_xy.Y = 0;
                                else if (source_xy.Y + source_size.Height > vs.Height)
                                    source_xy.Y = vs.Height - source_size.Height;
                            }
                            
                            Rectangle box = new Rectangle(source_xy, source_size);

                            if (keyframe == null) {
                            
                                keyframe    = new VideoMotionKeyframe(event_relative_time);

                                ve.VideoMotion.Keyframes.Add(keyframe);
                            }

                            // Marks that this event's frame-zero keyframe was set in this pass, so
                            // the cleanup below keeps it.
                            if (event_relative_time == TimecodeExt.TimeZero)
                                kept_frame_zero[event_index] = true;
                           
                            // Corners are given clockwise from top-left. The bounds are kept for
                            // the next event's frame-zero keyframe.
                            last_bounds     = new VideoMotionBounds(box.Left, box.Top, box.Right, box.Top,
                                                                    box.Right, box.Bottom, box.Left, box.Bottom);

                            keyframe.Bounds     = last_bounds;
                            keyframe.Smoothness = 0.75f;
                        }
                   }
                }

                // Any event whose frame-zero keyframe was not set in this pass has the keyframe at
                // position zero removed.
                for (int ke = 0; ke < kept_frame_zero.Length; ++ke) {
                    if (!kept_frame_zero[ke]) {
                        VideoMotionKeyframes keyframes = EventList[ke].VideoMotion.Keyframes;

                        if (keyframes.Count > 0 && keyframes[0].Position == TimecodeExt.TimeZero)
                            keyframes.RemoveAt(0);
                    }
                }

                // Keyframes matched to dropped records are removed, unless a layout record lies
                // within half a frame of that time.
                foreach (PanCropKeyFrame keyframe in pan_crop_keyframes) {

                    VideoMotionKeyframes keyframes = keyframe.TheEvent.VideoMotion.Keyframes;

                    VideoMotionKeyframe vmk_match = keyframes.FirstOrDefault(k => k.Position == keyframe.EventRelativeTime);
                    if (vmk_match != null) {

                        DetectionInfo di = FindLayoutRecord(m_absolute_detections, keyframe.AbsoluteTime, half_frame_ms);
                        if (di == null)
                            keyframe.TheEvent.VideoMotion.Keyframes.Remove(vmk_match);
                    }
                }


                if (debug)
                    Save();
            }

            return true;
        }

        /// <summary>
        /// Scans in ascending time and returns the first layout-state record within thld_delta_ms
        /// of t, or null. It stops early once a key lies more than the threshold past t. With a 20
        /// ms threshold and t at 10.000 s, a layout record at 9.990 s is returned, and a record at
        /// 10.030 s ends the scan.
        /// </summary>
        public static DetectionInfo FindLayoutRecord(SortedDictionary<Timecode, DetectionInfo> detection_set, Timecode t, double thld_delta_ms)
        {
            DetectionInfo layout_info = null;
            foreach (KeyValuePair<Timecode, DetectionInfo> kvp in detection_set) {
                double    delta_t = (kvp.Key - t).ToMilliseconds();

                if (Math.Abs(delta_t) <= thld_delta_ms && kvp.Value.State == DetectionInfo.KeyframeState.Layout) {
                    layout_info = kvp.Value;
                    break;
                } else if (delta_t > thld_delta_ms) {
                    break;
                }
            }

            return layout_info;
        }

        /// <summary>
        /// Modifies info in place, so callers pass clones. The key moves forward by Timecode(1)
        /// until it is free. The record is also added to its media's set so media-format output
        /// keeps it, but only when t falls inside an event in EventList.
        /// </summary>
        private void AddLayoutKeyframe(Timecode t, DetectionInfo info, bool presenter_only)
        {
            info.State          = DetectionInfo.KeyframeState.Layout;
            info.Keep           = true;
            info.PresenterOnly  = presenter_only;

            while (m_absolute_detections.ContainsKey(t))
                t += new Timecode(1);

            m_absolute_detections.Add(t, info);

            int event_index = 0;

            if (!GetEventIndex(EventList, ref event_index, t))
                return;

            VideoEvent ve = EventList[event_index];
            Timecode   media_relative_time = VegasUtil.MediaRelativeTime(t, ve);

            AddMediaResult(0, VegasUtil.GetMedia(ve), media_relative_time, info);
        }

        /// <summary>
        /// Forward-only scan over events in track order. It returns true when the event at index
        /// contains t, with both ends inclusive. It returns false when t lies before that event or
        /// after all events. For events 0–5 and 6–10, t at 5.5 moves index to 1 and returns false,
        /// and t at exactly 5 matches the first event. Callers must pass non-decreasing times on
        /// one cursor.
        /// </summary>
        private static bool GetEventIndex(List<VideoEvent> events, ref int index, Timecode t) {
            while (true) {
                if (index >= events.Count)
                    return false;

                if (events[index].Start <= t && events[index].End >= t)
                    return true;

                if (events[index].Start > t)
                    return false;

                ++index;
            }
        }

        /// <summary>
        /// Replaces the absolute set. For each track event, the records of its media that fall
        /// between the media times of the event's start and end are moved to timeline time. Media
        /// used by two events yields records for both. Records landing at the same timeline time
        /// keep the last one added, and invalid ones are dropped.
        /// </summary>
        private void MapMediaDataToTrack()
        {
            m_absolute_detections = new SortedDictionary<Timecode,DetectionInfo>();

            foreach (VideoEvent ve in SelectedVideoTrack.Events) {
                Media media = VegasUtil.GetMedia(ve);

                MediaDetections md = m_media_detections.FirstOrDefault(x => x.MediaObject == media);

                if (md != null) {
                    Timecode media_start_time   = VegasUtil.MediaRelativeTime(ve.Start, ve);
                    Timecode media_end_time     = VegasUtil.MediaRelativeTime(ve.End, ve);

                    foreach (KeyValuePair<Timecode, DetectionInfo> info in md.DetectionsSet) {
                        if (info.Key >= media_start_time && info.Key <= media_end_time) {

                            Timecode abs_time = VegasUtil.AbsoluteTime(info.Key, ve);

                            AddAbsoluteResult(abs_time, info.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The custom-data key under which each media's record string is read by the parsing
        /// constructor, written by SaveDataOnMedia and deleted by ClearData.
        /// </summary>
        public static Guid        TrackingDataGuid = new Guid("{3C4EF3C3-7767-4ea7-BF41-A0297A63D736}");
    }
}
