/*
 * Builds and applies a timeline of presenter/slide layouts for a Vegas project.
 * GetDefaultLayoutSequence produces a SortedDictionary keyed by timeline time, where each value
 * names a Layout and whether to cut or transition to it. It seeds start, tail and main-layout
 * points from the track extents, overlays layout markers found in the media, forces slides-only
 * over no-tracking regions and fills gaps between events. ApplyLayout consumes such a sequence in
 * time order, writing motion keyframes, composite-envelope points and mask events onto the
 * presenter, slide and a newly built mask track. Both halves share the six Layout objects made in
 * the constructor and compare them by reference.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Sony.Vegas;
using System.Drawing;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace Presto
{
    /// <summary>
    /// Keeps one instance of each layout, so equality checks on Layout in this class are reference
    /// checks against these objects.
    /// </summary>
    class LayoutAlgo
    {

        /// <summary>
        /// Same text as the presenter-only layout's label, so a media marker with this text selects
        /// that layout in FindLayoutMarkers.
        /// </summary>
        public static string PresenterLabel = "Presenter";
        /// <summary>
        /// Marker text that selects whichever main layout GetDefaultLayout picked for the call,
        /// rather than a fixed entry; it is not in m_layout_labels.
        /// </summary>
        private static string main_label = "Main";

        /// <summary>
        /// Wraps the live list in a new read-only view on each read; callers cannot add or remove
        /// layouts, but they get the same Layout instances used for comparisons here.
        /// </summary>
        public ReadOnlyCollection<Layout> Layouts { get { return new ReadOnlyCollection<Layout>(m_layouts); } }

        /// <summary>
        /// Order is fixed by the constructor, and GetDefaultLayout reads indices 2 to 5 directly,
        /// so reordering the Add calls changes which layout it returns.
        /// </summary>
        private List<Layout> m_layouts = new List<Layout>();
        /// <summary>
        /// Parallel to m_layouts: the label at index i belongs to the layout at index i, which lets
        /// FindLayoutMarkers map a marker label to a layout with IndexOf.
        /// </summary>
        private List<string> m_layout_labels = new List<string>();

        private Vegas m_vegas;

        private int m_slide_only_layout_index;
        private int m_presenter_only_layout_index;
        
        /// <summary>
        /// Shortest time a temporary layout is held by FillVideoGaps and ApplyNoTrackingRegions
        /// before the earlier layout is restored.
        /// </summary>
        private Timecode m_minimum_transition = TimecodeExt.FromSeconds(5.0);

        public LayoutAlgo(Vegas vegas)
        {
            m_vegas = vegas;
            // Reading Count before each Add records the index the next layout will occupy, here 0
            // for slides-only and 1 for presenter-only.
            m_slide_only_layout_index = m_layouts.Count;
            m_layouts.Add(new Layout("Slide", "Slides only",     Properties.Resources.Slide_Only, Layout.ElementsType.SlidesOnly, false, false));
            m_presenter_only_layout_index = m_layouts.Count;        
            m_layouts.Add(new Layout("Presenter", "Presenter only", Properties.Resources.Presenter_Only, Layout.ElementsType.PresenterOnly, false, false));
            // The last two flags of the four combined layouts line up with their left/right and
            // slanted/flat descriptions; ComputeKeyframe reads them back as PresenterOnLeft and
            // SlantSlides.
            m_layouts.Add(new Layout("LS", "Left, slanted",  Properties.Resources.Spkr_Left_Slide_Slant, Layout.ElementsType.PresenterAndSlides, true, true));
            m_layouts.Add(new Layout("LF", "Left, flat",     Properties.Resources.Spkr_Left_Slide_Flat, Layout.ElementsType.PresenterAndSlides, true, false));
            m_layouts.Add(new Layout("RS", "Right, slanted", Properties.Resources.Spkr_Right_Slide_Slant, Layout.ElementsType.PresenterAndSlides, false, true));
            m_layouts.Add(new Layout("RF", "Right, flat",    Properties.Resources.Spkr_Right_Slide_Flat, Layout.ElementsType.PresenterAndSlides, false, false));
            // Labels are copied once, in the same order as m_layouts, to keep the two lists
            // index-aligned.
            foreach (Layout layout in m_layouts)
                m_layout_labels.Add(layout.Label);
        }
        
               
        /// <summary>
        /// SortedDictionary.Add throws on an existing key, so the old entry is removed first; the
        /// latest call for a given time wins, which is why the order of the steps in
        /// GetDefaultLayoutSequence matters.
        /// </summary>
        private void AddLayoutItem(SortedDictionary<Timecode, LayoutItem> sequence, Timecode time, LayoutItem.LayoutEffect effect, Layout layout)
        {
            if (sequence.ContainsKey(time))
                sequence.Remove(time);
            sequence.Add(time, new LayoutItem(effect, layout));
        }
        
        
        /// <summary>
        /// A null presenter_start or presenter_end is taken from the first or last presenter event,
        /// so presenter_track needs events in that case. A slanted main layout is chosen unless the
        /// slide track is the screen track, in which case a flat one is used. The result has
        /// frame-aligned keys and never repeats a layout on consecutive entries.
        /// </summary>
        public SortedDictionary<Timecode, LayoutItem> GetDefaultLayoutSequence(bool presenter_on_left, Timecode presenter_start, Timecode presenter_end,
                                                                               Timecode transition_time, VideoTrack screen_track, VideoTrack presenter_track,
                                                                               VideoTrack slide_track, List<TimeInterval> no_tracking_regions)
        {
            SortedDictionary<Timecode, LayoutItem> sequence = new SortedDictionary<Timecode, LayoutItem>();
            
            Layout main_layout = GetDefaultLayout(presenter_on_left, slide_track == screen_track);
            
            // Handle default values for presenter_start and presenter_end            
            if (presenter_start == null)
                presenter_start = presenter_track.Events[0].Start;
            // A start inside a no-tracking region moves to that region's end; regions are checked
            // once each in list order, so a moved start is only pushed further by regions later in
            // the list.
            if (no_tracking_regions.Count > 0)
            {
                foreach (TimeInterval t in no_tracking_regions)
                {
                    if (t.WithinInterval(presenter_start))
                        presenter_start = t.End;
                }
            }
            
            if (presenter_end == null)
                presenter_end = presenter_track.Events.Last().End;
            // Mirror of the start adjustment: an end inside a region moves back to the region's
            // start.
            if (no_tracking_regions.Count > 0)
            {
                foreach (TimeInterval t in no_tracking_regions)
                {
                    if (t.WithinInterval(presenter_end))
                        presenter_end = t.Start;
                }
            }

            if (slide_track != null && slide_track.Events.Count > 0)
            {
                // We have slides
                Timecode slide_start_time = slide_track.Events[0].Start;
                // The tail rule compares the two extents against transition_time. Example with
                // transition_time 2 s: slides ending at 600 s and presenter_end 590 s gives a
                // slides-only transition at 590 s; presenter_end 610 s gives presenter-only at 600
                // s; extents within 2 s of each other add no tail entry.
                Timecode slide_end_time = slide_track.Events.Last().End;

                // Start the video with slides only if they overlap with the presenter segment                
                if (slide_start_time <= presenter_start)
                    AddLayoutItem(sequence, TimecodeExt.TimeZero, LayoutItem.LayoutEffect.Cut, m_layouts[m_slide_only_layout_index]);
                else
                    AddLayoutItem(sequence, TimecodeExt.TimeZero, LayoutItem.LayoutEffect.Cut, m_layouts[m_presenter_only_layout_index]);
        
                // Transition back to slides-only if last slide goes a fair bit beyond the last presenter marker
                if (slide_end_time - presenter_end > transition_time)
                    AddLayoutItem(sequence, presenter_end, LayoutItem.LayoutEffect.Transition, m_layouts[m_slide_only_layout_index]);
                else if (presenter_end - slide_end_time > transition_time)
                    AddLayoutItem(sequence, slide_end_time, LayoutItem.LayoutEffect.Transition, m_layouts[m_presenter_only_layout_index]);
                
                // If the presenter marker is after the project start, transition to the main (speaker + slides) view.
                Timecode time = (presenter_start >= slide_start_time ? presenter_start : slide_start_time) + transition_time;

                // Animation break at the start
                if (time.ToSeconds() < 2.0)
                    time = TimecodeExt.FromSeconds(2.0);
                     
                // The main layout starts transition_time after the later of presenter_start and
                // the first slide, never before 2 s. Example: both at 0 with transition 1 s gives
                // 1 s, which is raised to 2 s; presenter at 30 s and slides at 5 s gives 31 s.
                AddLayoutItem(sequence, time, LayoutItem.LayoutEffect.Transition, main_layout);
            }
            else
            {
                // No slides.  Start with the presenter-only view as soon as the presenter begins speaking.
                AddLayoutItem(sequence, presenter_start, LayoutItem.LayoutEffect.Transition, m_layouts[m_presenter_only_layout_index]);
            }
            
            // Markers run after the default points and replace them at equal times; with presenter
            // markers applied last, they win any time collision with screen or slide markers. Null
            // tracks are allowed.
            FindLayoutMarkers(sequence, main_layout, screen_track);
            FindLayoutMarkers(sequence, main_layout, slide_track);
            FindLayoutMarkers(sequence, main_layout, presenter_track);
            // Runs after the markers so the slides-only entry at a region start and the restore
            // point replace any marker entries at those exact times.
            ApplyNoTrackingRegions(sequence, no_tracking_regions);

            // In order to support presenter segments with no slides for a project with mostly slides,
            // (i.e., presenter intro or conclusion), we need to fill in any points in the presenter
            // video events with the slides only layout.
            
            FillVideoGaps(sequence, presenter_track, m_layouts[m_slide_only_layout_index]);

            // We hack the case where there are slides but no speaker, which is fairly likely given two tracks.
            // This can also happen by accident in a more complex timeline.
            FillVideoGaps(sequence, slide_track, m_layouts[m_presenter_only_layout_index]);

            // Drops entries that repeat the previous layout, including repeats created by the gap
            // filling above, and snaps every key to a frame.
            sequence = RemoveDuplicatesAndFrameAlign(sequence);
            
            return sequence;
        }
        
        
        /// <summary>
        /// Walks the entries in time order and keeps one only when its Layout differs by reference
        /// from the previous entry's. Example: Slide@0, Slide@5, Main@7 becomes Slide@0, Main@7,
        /// and the dropped entry's effect is lost. The method is static, so ApplyLayout also uses
        /// it on sequences it receives.
        /// </summary>
        public static SortedDictionary<Timecode, LayoutItem> RemoveDuplicatesAndFrameAlign(SortedDictionary<Timecode, LayoutItem> sequence)
        {
            Layout last = null;
            SortedDictionary<Timecode, LayoutItem> new_sequence = new SortedDictionary<Timecode, LayoutItem>();
            foreach (var kvp in sequence)
            {
                if (kvp.Value.Layout != last)
                {
                    // Rebuilding the Timecode from its frame count snaps the key to a whole frame.
                    Timecode t = Timecode.FromFrames(kvp.Key.FrameCount);
                    new_sequence.Add(t, kvp.Value);
                }
                // Updated for every entry, kept or not, so a run of equal layouts collapses to its
                // first entry.
                last = kvp.Value.Layout;
            }
            return new_sequence;
        }
        
        /// <summary>
        /// Assumes the track's events are in time order. For each gap longer than one frame between
        /// consecutive events, it switches to temp_layout at the end of the earlier event and
        /// switches back to the layout that was showing at the next event's start.
        /// </summary>
        private void FillVideoGaps(SortedDictionary<Timecode, LayoutItem> sequence, VideoTrack track, Layout temp_layout)
        {
            if (track == null)
                return;
                
            TrackEvent last_event = null;
            Timecode min_gap = Timecode.FromFrames(1);
            
            foreach (TrackEvent e in track.Events)
            {
                if (last_event != null)
                {                        
                    if (e.Start - last_event.End > min_gap)
                    {
                        // The sorted keys make LastOrDefault return the latest entry at or before
                        // e.Start. It is read before the temp item is added, since that item sits
                        // at last_event.End, which is not after e.Start and would otherwise be
                        // found.
                        Layout last_layout = sequence.LastOrDefault(kvp => kvp.Key <= e.Start).Value.Layout;
                        // Show the temporary layout during the gap, then restore the previous layout
                        AddLayoutItem(sequence, last_event.End, LayoutItem.LayoutEffect.Transition, temp_layout);
                        // Example with the 5 s minimum: an event ending at 100 s and the next
                        // starting at 102 s restores at 105 s, overlapping the next event; a 10 s
                        // gap restores at 110 s, the next event's start.
                        Timecode restore_time = e.Start - last_event.End < m_minimum_transition ? last_event.End + m_minimum_transition : e.Start;
                        AddLayoutItem(sequence, restore_time, LayoutItem.LayoutEffect.Transition, last_layout);
                    }
                }
                last_event = e;
            }
        }
        
        /// <summary>
        /// Shows slides only for each region, then goes back to the layout that was in effect at
        /// the region's start, using the same minimum-hold rule as FillVideoGaps.
        /// </summary>
        private void ApplyNoTrackingRegions(SortedDictionary<Timecode, LayoutItem> sequence, List<TimeInterval> no_tracking_regions)
        {
            foreach (TimeInterval interval in no_tracking_regions)
            {
                // Read before the slides-only item is inserted at interval.Start, which would
                // otherwise be the match.
                Layout last_layout = sequence.LastOrDefault(kvp => kvp.Key <= interval.Start).Value.Layout;

                AddLayoutItem(sequence, interval.Start, LayoutItem.LayoutEffect.Transition, m_layouts[m_slide_only_layout_index]);
                // Example: a region from 10 s to 12 s is shorter than 5 s and restores at 15 s; a
                // region from 10 s to 30 s restores at 30 s.
                Timecode restore_time = interval.Length < m_minimum_transition ? interval.Start + m_minimum_transition : interval.End;
                AddLayoutItem(sequence, restore_time, LayoutItem.LayoutEffect.Transition, last_layout);
            }
        }
            
        /// <summary>
        /// Media markers are positioned in media time; each kept marker is translated into timeline
        /// time through the event's take offset and start.
        /// </summary>
        private void FindLayoutMarkers(SortedDictionary<Timecode, LayoutItem> sequence, Layout main_layout, VideoTrack track)
        {
            if (track == null)
                return;     // Allow null tracks as arguments to make main code simpler
                
            foreach (TrackEvent e in track.Events)
            {
                var markers = e.ActiveTake.Media.Markers;
                // Keeps markers whose label matches a layout label or the main label; matching is
                // exact and case-sensitive.
                var some_markers = markers.Where(
                    (marker, i) => m_layout_labels.Contains(marker.Label) || marker.Label == main_label);
                
                foreach (MediaMarker marker in some_markers)
                {
                    Layout new_layout;
                    
                    if (marker.Label == main_label)
                        new_layout = main_layout;
                    else
                        new_layout = m_layouts[m_layout_labels.IndexOf(marker.Label)];

                    // Example: a take offset of 20 s and a marker at 25 s in the media is 5 s into
                    // the event; with the event starting at 100 s, the entry goes at 105 s.
                    // Markers before the offset or past the event's length are in trimmed media
                    // and are skipped.
                    Timecode relative_marker_timecode = marker.Position - e.ActiveTake.Offset; 
                    if (relative_marker_timecode >= TimecodeExt.TimeZero && relative_marker_timecode <= e.Length)
                    {
                        Timecode timeline_timecode = e.Start + relative_marker_timecode;
                        AddLayoutItem(sequence, timeline_timecode, LayoutItem.LayoutEffect.Transition, new_layout);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the largest size with in_size's aspect ratio that fits inside out_size. Example:
        /// 640x480 (1.33) into 1920x1080 (1.78): since ar_in is smaller, the width becomes 1920 ×
        /// 1.33 / 1.78 = 1440, giving 1440x1080.
        /// </summary>
        private static Size scale_to_fit(Size in_size, Size out_size)
        {
            double ar_in = in_size.Width / (double)in_size.Height;
            double ar_out = out_size.Width / (double)out_size.Height;
            // Fit image to out_size while preserving aspect ratio.            
    
            Size outsize = new Size(out_size.Width, out_size.Height);
            if (ar_in < ar_out)
                outsize.Width = (int)Math.Round(outsize.Width * ar_in / ar_out);
            else
                outsize.Height = (int)Math.Round(outsize.Height * ar_out / ar_in);
            
            return outsize;
        }
        
        /// <summary>
        /// Returns the smallest size with out_size's aspect ratio that contains in_size, which is
        /// the inverse of scale_to_fit. Example: 1440x1080 against 1920x1080: the width grows to
        /// 1440 × 1.78 / 1.33 = 1920, giving 1920x1080.
        /// </summary>
        private static Size full_size_bounds(Size in_size, Size out_size)
        {
            double ar_in = in_size.Width / (double)in_size.Height;
            double ar_out = out_size.Width / (double)out_size.Height;
            // Fit out rect into smallest possible dimensions consistent with in rect.
    
            Size outsize = new Size(in_size.Width, in_size.Height);
            if (ar_in < ar_out)
                outsize.Width = (int)Math.Round(outsize.Width * ar_out / ar_in);
            else
                outsize.Height = (int)Math.Round(outsize.Height * ar_in / ar_out);
            
            return outsize;
        }

             
        public void OnProjectOpen(VideoTrack presenter_track)
        {
        }

        /// <summary>
        /// Mask files are cached on disk by size and type, so the native MakeMask call only runs
        /// the first time a combination is requested. mask_dir is prepended as is, so it must end
        /// with a path separator. A null return means creation failed and an error was already
        /// shown; callers return false.
        /// </summary>
        private MediaStream GetMask(string mask_dir, Size size, char mask_type)
        {
            string mask_filename = mask_dir + "Mask_" + size.Width + "_" + size.Height + "_" + mask_type + "2_Presto.png";

            if (File.Exists(mask_filename) == false)
            {
                // The native call receives the path as null-terminated UTF-8 bytes.
                int create_mask_res = FaceDetectDLL.MakeMask(Encoding.UTF8.GetBytes(mask_filename + "\0"), 
                                                             size.Width, size.Height, mask_type);
                if (create_mask_res != 0)
                {
                    Util.ShowError("Unable to create mask image to " + mask_filename +
                                   "\n\nIs there a file write permissions problem?");
                    return null;
                }
            }
                
            // The mask is added to the project's media pool, and its first video stream is what
            // callers attach as a take.
            Media mask_media = m_vegas.Project.MediaPool.AddMedia(mask_filename);
            return mask_media.GetVideoStreamByIndex(0);
        }

        /// <summary>
        /// AddTrackMotionKeyframe derives the shadow offset from ScaleFactors.X, so this reset runs
        /// before any keyframes are written.
        /// </summary>
        private void SetScaleFactors(TrackMotion track_motion)
        {
            track_motion.ScaleFactors.Reset();
        }

        /// <summary>
        /// Linear search that returns the first envelope of the requested type, or null if the
        /// collection is null or holds no such envelope.
        /// </summary>
        static Envelope FindByType(Envelopes envelopes, EnvelopeType envelope_type)
        {
            if (envelopes == null)
                return null;
        
            int count = envelopes.Count;  // for loop conditionals can actually execute many times in Vegas 9.0, shame on you SCS

            for (int n = 0; n < count; n++)
            {
                if (envelopes[n].Type == envelope_type)
                    return envelopes[n];
            }
            
            return null;
        }        

        /// <summary>
        /// Reuses the track's existing envelope of this type, or adds a new one, then empties its
        /// points so ApplyLayout builds the curve from scratch on each run.
        /// </summary>
        static Envelope PrepareEnvelope(Track track, EnvelopeType envelope_type, double initial_value)
        {
            Envelope env = FindByType(track.Envelopes, envelope_type);
                        
            if (env == null)
            {
                env = new Envelope(envelope_type);
                track.Envelopes.Add(env);
            }
            
            env.Points.Clear();
            
            if (env.Points.Count > 0)
                env.Points[0].Y = initial_value;
            
            return env;
        }

        /// <summary>
        /// Example: presenter on the left with the slide track equal to the screen track returns
        /// index 3, "Left, flat"; with separate slides it returns index 2, "Left, slanted".
        /// </summary>
        private Layout GetDefaultLayout(bool presenter_on_left, bool no_slides)
        {
            if (no_slides)
            {
                if (presenter_on_left)
                    return m_layouts[3]; // LF
                return m_layouts[5]; // RF;
            }

            if (presenter_on_left)
                return m_layouts[2]; // LS
            return m_layouts[4]; // RS;
        }
        
        
        /// <summary>
        /// Media paths are collected before the track is removed because the events go with the
        /// track; Distinct stops the same mask file from being removed twice when several events
        /// share it.
        /// </summary>
        public void RemoveMaskTrack(Track mask_track)
        {
            //  Remove all temporary media
            string[] mask_paths = mask_track.Events.Select(e => e.ActiveTake.MediaPath).Distinct().ToArray();
            
            m_vegas.Project.Tracks.Remove(mask_track);

            foreach (string mask_path in mask_paths)
                m_vegas.Project.MediaPool.Remove(mask_path);
        }

        /// <summary>
        /// Returns false only when the temp folder or a mask image cannot be created, and true
        /// otherwise, including for an empty sequence. presenter_track needs at least one event.
        /// Any existing mask_track is removed and replaced, and the new track is returned through
        /// the ref parameter.
        /// </summary>
        public bool ApplyLayout(SortedDictionary<Timecode, LayoutItem> input_sequence,
                                bool presenter_on_left, Timecode transition_time,
                                double pan_crop_aspect_ratio,
                                bool shadow, bool spotlight,
                                VideoTrack screen_track, VideoTrack presenter_track, VideoTrack slide_track, ref VideoTrack mask_track)        
        {
            Util.LogString("ApplyLayout");
            Util.LogString("  presenter on left: " + presenter_on_left);
            Util.LogString("  transition time  : " + transition_time);
            Util.LogString("  pan crop aspect  : " + pan_crop_aspect_ratio);
            Util.LogString("  shadow           : " + shadow);
            Util.LogString("  spotlight        : " + spotlight);
            
            // Normalizes the input again so sequences edited by callers are also deduplicated and
            // frame-aligned before keyframes are placed.
            SortedDictionary<Timecode, LayoutItem> sequence = RemoveDuplicatesAndFrameAlign(input_sequence);
            
            Layout main_layout = GetDefaultLayout(presenter_on_left, slide_track == screen_track);

            // An empty sequence returns before any track, envelope or mask is changed.
            if (sequence.Count == 0)
                return true;
            
            // When slides come from their own track, the screen track is muted and un-soloed so it
            // does not show under the layout.
            if (slide_track != screen_track)
            {
                screen_track.Mute = true;
                screen_track.Solo = false;
            }

            // Both sizes fall back to 1x1 when a track has no video, which keeps the aspect
            // divisions below finite.
            Size largest_slide_size = GetLargestMediaSize(slide_track);
            Size largest_presenter_size = GetLargestMediaSize(presenter_track);
            
            // Account for pan-crop starting center crop which reduces width and height proportionally.
            // This is used to fit the image into a max-square bounds.

            Size center_cropped_size = largest_presenter_size; 
            // Center-crops the presenter to the pan/crop aspect. Example: 1920x1080 (1.78) with
            // pan/crop 1.0: since 1.0 is smaller, the width becomes 1920 × 1.0 / 1.78 = 1080,
            // giving 1080x1080; with pan/crop 2.0 the height becomes 1080 × 1.78 / 2.0 = 960,
            // giving 1920x960.
            double presenter_aspect_ratio = center_cropped_size.Width / (double)center_cropped_size.Height;
            if (pan_crop_aspect_ratio >= presenter_aspect_ratio)
                center_cropped_size.Height = (int)Math.Round(center_cropped_size.Height * presenter_aspect_ratio / pan_crop_aspect_ratio);
            else
                center_cropped_size.Width = (int)Math.Round(center_cropped_size.Width * pan_crop_aspect_ratio / presenter_aspect_ratio);            

            // Now we precompute all the resulting layout points in presenter video and slide pixel space.
            // Then we apply these points to video track motion and aligned audio fading envelopes.
            // Keyframe values are in video props pixels, not scaled pre-mapped pixels as they are in the GUI.

            // We need to clear out this track motion, because pan / crop adds keyframes. We'll add them back later.
            
            TrackMotion track_motion = presenter_track.TrackMotion;
            track_motion.ShadowKeyframes.Clear();

            // Mask images are written to and read from this project temp folder.
            string mask_dir = VegasUtil.GetProjectTempFilesFolder(m_vegas.Project, "Presto");

            if (mask_dir == null)
            {
                Util.ShowError("Unable to create Presto temp folder for mask images");
                return false;
            }

            // Remove any mask in case the user deleted transitions and the new sequence has no mask.
            if (mask_track != null)
            {
                // The old mask track and its media are removed first, and the reference is cleared
                // so a fresh track is built below.
                RemoveMaskTrack(mask_track);
                mask_track = null;
            }
         
            // One full-frame mask at the largest presenter size is shared by every slides-only or
            // presenter-only mask event.
            MediaStream fullscreen_mask = GetMask(mask_dir, largest_presenter_size, 'M');
            if (fullscreen_mask == null)
                return false;

            if (mask_track == null)
            {
                // The mask track is inserted at the presenter track's index with Multiply
                // compositing, and the presenter's nesting level is raised one step; from then on
                // track_motion is the mask track's parent motion, so presenter keyframes and the
                // shadow go there instead of onto the presenter track's own motion.
                mask_track = new VideoTrack(presenter_track.Index, "Presenter Mask");
                m_vegas.Project.Tracks.Add(mask_track);
                mask_track.CompositeMode = CompositeMode.Multiply;
                presenter_track.CompositeNestingLevel++;
                m_vegas.UpdateUI();
                track_motion = mask_track.ParentTrackMotion;
                track_motion.ShadowKeyframes.Clear();
            }

            SetScaleFactors(presenter_track.TrackMotion);
            if (mask_track != null)
                SetScaleFactors(mask_track.TrackMotion);
            if (slide_track != null)
                SetScaleFactors(slide_track.TrackMotion);

            // Project frame in square pixels. Example: 1440x1080 with pixel aspect 1.3333 gives
            // 1920x1080.
            Size presenter_size = new Size((int)Math.Round(m_vegas.Project.Video.Width * m_vegas.Project.Video.PixelAspectRatio), m_vegas.Project.Video.Height);
            
            Size scaled_slide_size = scale_to_fit(largest_slide_size, presenter_size);
            Size scaled_presenter_size = scale_to_fit(center_cropped_size, presenter_size);
            
            // Unlike presenter_size, this is in the project's own pixels, which is the size
            // ClearTrackMotion receives for the slide and presenter tracks.
            Size full_size = new Size(m_vegas.Project.Video.Width, m_vegas.Project.Video.Height);

            if (slide_track != null)
                VegasUtil.ClearTrackMotion(slide_track.TrackMotion, full_size);
            
            VegasUtil.ClearTrackMotion(presenter_track.TrackMotion, full_size);
            if (mask_track != null)
                VegasUtil.ClearTrackMotion(mask_track.ParentTrackMotion, new Size((int) Math.Round(presenter_size.Height / m_vegas.Project.Video.PixelAspectRatio), presenter_size.Height));
            
            track_motion.ShadowEnabled = shadow;

            // The first layout sets the starting composite level: the presenter is hidden when it
            // opens slides-only, and the slides are hidden when it opens presenter-only.
            Envelope presenter_envelope = PrepareEnvelope(presenter_track, EnvelopeType.Composite,
                                                          sequence.First().Value.Layout.Elements == Layout.ElementsType.SlidesOnly ? 0 : 1);

            Envelope slide_envelope = PrepareEnvelope(slide_track, EnvelopeType.Composite,
                                                     sequence.First().Value.Layout.Elements == Layout.ElementsType.PresenterOnly ? 0 : 1);
            
            Layout prev_layout = null;
            
            // Index of the current entry, used to look ahead with ElementAt to the next one.
            int idx = 0;
                      
            //Make sure all tracks have the same length - "Last event" may be either the presenter or slides track
            
            var tracks_end = (presenter_track.Events.Last().End);
            Timecode slides_end;
            
            // slide_track is dereferenced here and in PrepareEnvelope above without a null check,
            // so ApplyLayout needs a non-null slide track.
            if (slide_track.Events.Count > 0)
            {
                slides_end = slide_track.Events.Last().End;
                // The end is the later of the last presenter event and the last slide event; the
                // final mask event runs to this time.
                tracks_end = presenter_track.Events.Last().End > slides_end ? presenter_track.Events.Last().End : slides_end;
            }
            else
                tracks_end = presenter_track.Events.Last().End;
            
            
            Timecode start;
            if (sequence.Count > 0)
            {
                // Start of the first mask event; each later mask event starts where the previous
                // one's unpadded end was set.
                start = sequence.First().Key;
            }
            else
                start = TimecodeExt.TimeZero;
            
            
            // A one-frame length stands in for a cut, so cuts use the same keyframe and envelope
            // arithmetic as transitions.
            Timecode frame = Timecode.FromFrames(1);
            
            foreach (var kvp in sequence)
            {
                Timecode t = kvp.Key;
                
                // Is slide in or out transition being skipped?  Need to fade it instead.
                bool out_slide_with_fade = false, out_slide_with_switch = false;
                bool out_speaker_with_fade = false, out_speaker_with_switch = false;

                // How long does each layout last before being replaced by the next layout or before another transition takes place
                Timecode layout_length = (kvp.Value.Effect == LayoutItem.LayoutEffect.Cut ? frame : transition_time);
                // Half the span is used on each side of the key. Example: a 2 s transition gives
                // length 1 s; a cut gives half a frame.
                Timecode length = TimecodeExt.divide(layout_length, 2.0);
                
                // Length of the following entry's change; the last entry reuses its own.
                Timecode next_length = layout_length;
                if (idx < sequence.Count - 1)
                {
                    var next_layout = sequence.ElementAt(idx + 1);
                    next_length = (next_layout.Value.Effect == LayoutItem.LayoutEffect.Cut ? frame : transition_time);
                }
                Timecode next_half_length = TimecodeExt.divide(next_length, 2.0);
                
                Timecode layout_end_pad = TimecodeExt.TimeZero;
                
                // Slide volume not based on t because it can be adjusted to emulate a soft fade transition override
                if (prev_layout != null)
                {
                    // Example: SlidesOnly to a combined layout sets out_slide_with_fade; a
                    // combined layout to SlidesOnly sets out_slide_with_switch; PresenterOnly to
                    // SlidesOnly sets both out_slide_with_switch and out_speaker_with_fade.
                    out_slide_with_fade   = prev_layout.Elements == Layout.ElementsType.SlidesOnly && kvp.Value.Layout.Elements != Layout.ElementsType.SlidesOnly;
                    out_slide_with_switch = prev_layout.Elements != Layout.ElementsType.SlidesOnly && kvp.Value.Layout.Elements == Layout.ElementsType.SlidesOnly;
                    out_speaker_with_fade   = prev_layout.Elements == Layout.ElementsType.PresenterOnly && kvp.Value.Layout.Elements != Layout.ElementsType.PresenterOnly;
                    out_speaker_with_switch = prev_layout.Elements != Layout.ElementsType.PresenterOnly && kvp.Value.Layout.Elements == Layout.ElementsType.PresenterOnly;

                    // When a track fades in, the motion keyframes move earlier by half the
                    // transition so the new layout is in place while the fade runs.
                    if (out_slide_with_fade || out_speaker_with_fade)
                    {
                        // Prolong, since no fade transition on this end
                        layout_end_pad = length;
                    }
                    
                    // The outgoing layout is pinned at key − length − pad and the incoming one
                    // reached at key − pad. Example: key 10 s with a 2 s transition gives 9 s and
                    // 10 s, or 8 s and 9 s with the pad. Negative times clamp to zero.
                    AddTrackMotionKeyframe(kvp.Key - length - layout_end_pad, prev_layout,
                                           slide_track, track_motion, mask_track != null, shadow, presenter_size, scaled_slide_size, scaled_presenter_size);
                }

                AddTrackMotionKeyframe(kvp.Key - layout_end_pad, kvp.Value.Layout,
                                       slide_track, track_motion, mask_track != null, shadow, presenter_size, scaled_slide_size, scaled_presenter_size);

                Timecode next_time;
                if (idx < sequence.Count - 1)
                {
                    var next_layout = sequence.ElementAt(idx + 1);
                    next_time = next_layout.Key;
                } else
                {
                    // The last entry's mask event runs to the end of the longer of the two tracks.
                    next_time = tracks_end;
                }
                
                Timecode mask_padding = TimecodeExt.TimeZero;
                
                // Background image should be same length as event, due to cross fade
                if (mask_track != null)
                {
                    Timecode start_time = start;
                    
                    if (idx < sequence.Count - 1)
                    {
                        Layout.ElementsType curr_l = kvp.Value.Layout.Elements;
                        Layout.ElementsType next_l = sequence.ElementAt(idx + 1).Value.Layout.Elements;
                            
                        // The mask event's end is pulled back ahead of the next change. Example: a
                        // combined layout followed by PresenterOnly at 30 s with a 2 s transition
                        // ends the event at 28 s plus 1 s of padding, i.e. 29 s, while the next
                        // event starts at 28 s. SlidesOnly followed by a combined layout ends at
                        // 29 s with no padding.
                        if (curr_l == Layout.ElementsType.PresenterAndSlides && next_l == Layout.ElementsType.PresenterOnly)
                        {
                            next_time = next_time - next_length;
                            mask_padding = next_half_length;
                        } 
                        else if (curr_l == Layout.ElementsType.SlidesOnly && next_l == Layout.ElementsType.PresenterAndSlides)
                            next_time = next_time - next_half_length;
                        else if (curr_l == Layout.ElementsType.PresenterOnly && next_l == Layout.ElementsType.PresenterAndSlides)
                        {
                            next_time = next_time - next_half_length;
                            mask_padding = next_half_length;
                        }
                    }
                    VideoEvent background_event = mask_track.AddVideoEvent(start_time, next_time - start_time + mask_padding);
                    
                    // Single-element layouts take the full-frame mask. Combined layouts take a
                    // center-cropped mask: 'L' or 'R' by presenter side when spotlight is on,
                    // otherwise 'M'.
                    if (kvp.Value.Layout.Elements == Layout.ElementsType.PresenterOnly || kvp.Value.Layout.Elements == Layout.ElementsType.SlidesOnly)
                        background_event.AddTake(fullscreen_mask);
                    else {
                        MediaStream mask = GetMask(mask_dir, center_cropped_size, spotlight ? (kvp.Value.Layout.PresenterOnLeft ? 'L' : 'R' ) : 'M');
                        if (mask == null)
                            return false;

                        background_event.AddTake(mask);
                    }
                }

                // Adjust envelopes for future event aside from presenter-only
                if (prev_layout != null)
                {
                    // Presenter composite ramps. Example with key 10 s and a 2 s transition:
                    // fading in rises from 0 at 9 s to 1 at 10 s; switching out falls from 1 at 8
                    // s to 0 at 9 s, or from 1 at 9 s to 0 at 10 s when going straight from
                    // presenter-only to slides-only.
                    if (out_slide_with_fade)
                    {
                        presenter_envelope.Points.Add(new EnvelopePoint(kvp.Key - length, 0));
                        presenter_envelope.Points.Add(new EnvelopePoint(kvp.Key, 1));
                    } else if (out_slide_with_switch)
                    {
                        Timecode mute = kvp.Key - layout_length;
                        Timecode unmute = kvp.Key - length; 
                        if (prev_layout.Elements == Layout.ElementsType.PresenterOnly && kvp.Value.Layout.Elements == Layout.ElementsType.SlidesOnly)
                        {
                            mute = kvp.Key - length;
                            unmute = kvp.Key;
                        }
                        
                        presenter_envelope.Points.Add(new EnvelopePoint(mute, 1));
                        presenter_envelope.Points.Add(new EnvelopePoint(unmute, 0));
                    }
                    
                    // Same ramps as for the presenter, applied to the slide envelope when leaving
                    // or entering presenter-only.
                    if (out_speaker_with_fade)
                    {
                        slide_envelope.Points.Add(new EnvelopePoint(kvp.Key - length, 0));
                        slide_envelope.Points.Add(new EnvelopePoint(kvp.Key, 1));
                    } else if (out_speaker_with_switch)
                    {
                        Timecode mute = kvp.Key - layout_length;
                        Timecode unmute = kvp.Key - length;
                        if (prev_layout.Elements == Layout.ElementsType.SlidesOnly && kvp.Value.Layout.Elements == Layout.ElementsType.PresenterOnly)
                        {
                            mute = kvp.Key - length;
                            unmute = kvp.Key;
                        }
                        slide_envelope.Points.Add(new EnvelopePoint(mute, 1));
                        slide_envelope.Points.Add(new EnvelopePoint(unmute, 0));
                    }
                } else
                {
                    // On the first entry, the first point of each envelope is set from the opening
                    // layout. A leading cut gives the first event of each visible track a fade-in
                    // of transition_time, so the opening still eases in.
                    EnvelopePoint p = presenter_envelope.Points[0];
                    if (kvp.Value.Layout.Elements == Layout.ElementsType.SlidesOnly)
                        p.Y = 0.0;

                    p = slide_envelope.Points[0];
                    if (kvp.Value.Layout.Elements == Layout.ElementsType.PresenterOnly)
                        p.Y = 0.0;
                
                    if (kvp.Value.Effect == LayoutItem.LayoutEffect.Cut)
                    {
                        if (slide_track.Events.Count > 0)
                        {
                            if (kvp.Value.Layout.Elements == Layout.ElementsType.SlidesOnly ||
                                kvp.Value.Layout.Elements == Layout.ElementsType.PresenterAndSlides)
                            {
                                slide_track.Events.First().FadeIn.Length = transition_time;
                            }
                        }

                        if (presenter_track.Events.Count > 0)
                        {
                            if (kvp.Value.Layout.Elements == Layout.ElementsType.PresenterOnly ||
                                kvp.Value.Layout.Elements == Layout.ElementsType.PresenterAndSlides)
                            {
                                presenter_track.Events.First().FadeIn.Length = transition_time;
                            }
                        }
                    }                    
                }
                
                prev_layout = kvp.Value.Layout;
                // The next mask event starts at the adjusted, unpadded end of this one, so mask_padding
                // is exactly the overlap.
                start = next_time;
                idx++;
            }

            return true;
        }
                
        /// <summary>
        /// Writes one keyframe at t on the presenter motion (the mask parent motion when a mask
        /// exists) and one on the slide track. At time zero the existing first keyframe is reused
        /// instead of inserting a new one. Single-element layouts are recognised by reference and
        /// fill the whole frame.
        /// </summary>
        private void AddTrackMotionKeyframe(Timecode t, Layout layout, VideoTrack slide_track, TrackMotion presenter_track_motion, bool is_parent_track, bool shadow, Size dst_project_size, Size dst_slide_size, Size dst_presenter_size)
        {
            double pixel_aspect_ratio = m_vegas.Project.Video.PixelAspectRatio;
            if (t < TimecodeExt.TimeZero)
                t = TimecodeExt.TimeZero;
            
            TrackMotionKeyframe key = t == TimecodeExt.TimeZero && presenter_track_motion.MotionKeyframes.Count > 0 ?
                presenter_track_motion.MotionKeyframes[0] : presenter_track_motion.InsertMotionKeyframe(t);
            if (layout == m_layouts[m_presenter_only_layout_index] || layout == m_layouts[m_slide_only_layout_index])
            {
                key.PositionX = 0.0;
                key.PositionY = 0.0;
                // Example for a square-pixel 1920x1080 project: the parent motion gets 1080x1080,
                // and a plain presenter track gets 1920x1080.
                key.Width = (is_parent_track ? dst_project_size.Height : dst_project_size.Width) / pixel_aspect_ratio; // scales evenly on page
                key.Height = dst_project_size.Height;
            }
            else
            {
                // Only combined layouts reach this branch, so the is_visible argument is always
                // true here.
                ComputeKeyframe(key, layout, dst_presenter_size, dst_project_size, false, layout.Elements == Layout.ElementsType.PresenterAndSlides || layout.Elements == Layout.ElementsType.PresenterOnly);
                
                if (is_parent_track)
                    key.Width = key.Height / pixel_aspect_ratio; // mask track is squashed

                if (shadow)
                {
                    TrackShadowKeyframe shadow_key = t == TimecodeExt.TimeZero && presenter_track_motion.MotionKeyframes.Count > 0 ?
                        presenter_track_motion.ShadowKeyframes[0] : presenter_track_motion.InsertShadowKeyframe(t);
                        
                    // The shadow is offset downward by 1/30 of the X scale factor and sideways
                    // toward the presenter's side, with the X offset divided by the pixel aspect.
                    double shadow_offset = presenter_track_motion.ScaleFactors.X / 30.0;
                    shadow_key.PositionY = key.PositionY + shadow_offset;
                    if (layout.PresenterOnLeft)
                        shadow_key.PositionX = (key.PositionX + shadow_offset) / pixel_aspect_ratio;
                    else
                        shadow_key.PositionX = (key.PositionX - shadow_offset) / pixel_aspect_ratio;
                }
            }

            // The slide keyframe is set for every layout; in single-element layouts the slides
            // fill the frame unrotated, and their visibility is left to the composite envelope.
            if (slide_track != null)
            {
                TrackMotionKeyframe slide_key = t == TimecodeExt.TimeZero && slide_track.TrackMotion.MotionKeyframes.Count > 0 ?
                    slide_track.TrackMotion.MotionKeyframes[0] : slide_track.TrackMotion.InsertMotionKeyframe(t);
                
                if (layout == m_layouts[m_slide_only_layout_index] || layout == m_layouts[m_presenter_only_layout_index])
                {
                    slide_key.PositionX = 0.0;
                    slide_key.PositionY = 0.0;
                    slide_key.OrientationY = 0.0;
                    slide_key.Width = dst_project_size.Width / pixel_aspect_ratio;
                    slide_key.Height = dst_project_size.Height;
                }
                else
                {
                    ComputeKeyframe(slide_key, layout, dst_slide_size, dst_project_size, true, true);
                }
            }
        }

        /// <summary>
        /// Width and height are maximized independently, so the result need not match any single
        /// event. Example: events of 1920x1080 and 1080x1920 give 1920x1920. Widths are in square
        /// pixels.
        /// </summary>
        private Size GetLargestMediaSize(VideoTrack track)
        {
            Size largest_event = new Size(1, 1);

            if (track != null)
            {
                foreach (TrackEvent e in track.Events)
                {
                    if (e.IsVideo() == true)
                    {
                        VideoStream vs = (e as VideoEvent).ActiveTake.MediaStream as VideoStream;
                        largest_event.Width = Math.Max((int)Math.Round(vs.Width * vs.PixelAspectRatio), largest_event.Width);
                        largest_event.Height = Math.Max(vs.Height, largest_event.Height);
                    }
                }
            }
            
            return largest_event;
        }

        /// <summary>
        /// The presenter gets a third of the project width and the slides two thirds. The media is
        /// fitted into that column, then expanded to the project aspect ratio, because key Width
        /// and Height describe the whole viewed frame. Slides sit on the side opposite the
        /// presenter and at the top; the presenter sits at the bottom.
        /// </summary>
        private void ComputeKeyframe(TrackMotionKeyframe key, Layout layout, Size dst_size, Size dst_project_size, bool is_slide, bool is_visible)
        {
            int gap = 0;
            
            double pixel_aspect_ratio = m_vegas.Project.Video.PixelAspectRatio;
            
            bool key_position_left = is_slide ? !layout.PresenterOnLeft : layout.PresenterOnLeft;
            bool key_position_top = is_slide;
            
            // Keep in mind PositionX and PositionY ar both in same aspect ratio as project,
            // unlike Width, Height, which are both square pixels, scaled to video aspect.
            
            // Divide regions horizontally into two, then into two again to cover cross size between solo presenter and center view
            // Assingment of region size to speaker vs slides is flipped when speaker is on the right and slides on the left.
            // The speaker panel will actually overlap the adjacent quadrant (a little outside the corner out-circle).
            double size_width_fraction = (is_slide ? 2.0 : 1.0) / 3.0;
            // Example for a square-pixel 1920x1080 project with a 1080x1080 presenter: the column
            // is 640 wide, the fit is 640x640, and the bounds become 1138x640, placed at X −640 or
            // 640 and Y −220.
            int size_width = (int)(dst_project_size.Width * size_width_fraction);
            Size size = scale_to_fit(dst_size, new Size(size_width - gap * 2, dst_project_size.Height - gap * 2));

            Size full_size = full_size_bounds(size, dst_project_size);

            if (is_slide)
            {
                if (layout.SlantSlides && is_visible)
                {
                    // Hack to adjust scale slide size, based on measuring with wide and 16:9 artboard aspect ratio
                    double artboard = (double)dst_project_size.Width / dst_project_size.Height;
                    // Linear in the artboard aspect; at exactly 16:9 the factor is 0.964.
                    double size_slope = (artboard - (16.0/9.0)) * 0.002467 + 0.964;
                    key.Width = full_size.Width * size_slope / pixel_aspect_ratio;
                    key.Height = full_size.Height * size_slope;
                    key.OrientationY = (key_position_left ? 1 : -1) * 15.5;                    
                }
                else
                {
                    key.Width = full_size.Width / pixel_aspect_ratio;
                    key.Height = full_size.Height;
                    key.OrientationY = 0.0;
                }                
            }
            else
            {
                key.Width = full_size.Width / pixel_aspect_ratio;
                key.Height = full_size.Height;
            }
                
            if (is_slide && layout.SlantSlides)
            {
                // Hack to adjust scale slide size, based on measuring with wide and 16:9 artboard aspect ratio
                double artboard = (double)dst_project_size.Width / dst_project_size.Height;
                // At exactly 16:9 the factor is 0.7172 and PositionY below is zero, because the
                // height equals width × 9 / 16.
                double offset_factor = (artboard - (16.0/9.0)) * -0.16875 + 0.7172;
                key.PositionX = (key_position_left ? -1 : 1) * (dst_project_size.Width / 6.0) * offset_factor / pixel_aspect_ratio;
                key.PositionY = (dst_project_size.Height - (dst_project_size.Width * 9.0 / 16.0)) / 2.0 * 0.93333;
            } else
            {
                // Unslanted slides are offset by a sixth of the project width, and the presenter
                // by a third, both divided by the pixel aspect.
                key.PositionX = (key_position_left ? -1 : 1) * (dst_project_size.Width / ((is_slide ? 2.0 : 1.0) * 3.0)) / pixel_aspect_ratio;
                
                key.PositionY = (key_position_top ? 1 : -1) * ((dst_project_size.Height - gap * 2 - full_size.Height) / 2.0);            
            }
        }
        
        /// <summary>
        /// Each audio track with events gets a volume envelope if it has none, plus a 1 s fade-in
        /// on its first event and a 1 s fade-out on its last.
        /// </summary>
        public void SetAudioFadeInOut()
        {
            Timecode fade = TimecodeExt.FromSeconds(1.0);
            foreach (Track track in m_vegas.Project.Tracks)
            {
                if (track.IsAudio() == true && track.Events.Count > 0)
                {
                    if (FindByType(track.Envelopes, EnvelopeType.Volume) == null)
                        track.Envelopes.Add(new Envelope(EnvelopeType.Volume));

                    track.Events[0].FadeIn.Length = fade;
                    track.Events.Last().FadeOut.Length = fade;
                }
            }
        }
    }
    
}
