/*
 * Matches frames of a rendered screen recording to slide images through FeaturePtsDLL and turns
 * the matches into timed slide events. PrepareSlides hands each slide to the native code;
 * AutoRegister opens the render, marks frames in "no slides" regions and samples frames until
 * enough distinct slides register; SlideSync then matches frames, fills short gaps and collapses
 * runs into a time-keyed SlideSyncResults. SlideSync reads the render, slide list, per-frame index
 * and usage flags that AutoRegister stored, so AutoRegister must run first. Results persist as a
 * string and become a "Slides" track in PopulateSlideTrack. Loops stop on a shared cancel flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

using Sony.Vegas;

namespace Presto
{
    class SlideSyncAlgo
    {
        //
        // -2 = no slides guard region
        //
        const int k_no_slides_region = -2;

        /// <summary>
        /// Maps the negative result codes of the FeaturePtsDLL calls to the text shown to the user;
        /// lookups use the raw code, so a code outside -1 to -10 raises KeyNotFoundException.
        /// </summary>
        public Dictionary<int,string> FeaturePtsLibErrorMessage { get; private set; }
        /// <summary>
        /// Each AutoRegister call appends its registration image path here; this class never clears
        /// the list.
        /// </summary>
        public List<string> TempFiles { get; private set; }

        /// <summary>
        /// Set to new Timecode (1000) by the constructor; SlideSync uses it only to compute the
        /// time passed with its progress reports.
        /// </summary>
        public Timecode SlideSamplePeriod { get; set; }

        public event ProgressEventHandler   SlideSyncProgress;
        public event EventHandler           SlideSyncSuccess;
        public event EventHandler           SlideSyncFailure;

        public SlideSyncResults SlideSyncData { get; private set; }

        public string RegistrationImagePath { get; private set; }

        /// <summary>
        /// Reset by OnProjectOpen, PrepareSlides and SlideSync; SlideSync fills it with the file
        /// names of slides that no frame matched.
        /// </summary>
        public List<string> MissingSlides { get; private set; }

        Vegas m_vegas;

        /// <summary>
        /// Cleared at the start of PrepareSlides, AutoRegister and SlideSync; set by
        /// OnSyncCancelled or SetError, and each frame or slide loop checks it before its next
        /// pass.
        /// </summary>
        bool        m_sync_cancelled;
        /// <summary>
        /// One entry per rendered frame plus one spare: a slide position in m_slide_files, -1 for
        /// no match, or k_no_slides_region for guarded frames.
        /// </summary>
        int[]       m_slide_index;
        RenderedVideo       m_screen_video;
        ReadOnlyCollection<string> m_slide_files;
        /// <summary>
        /// Parallel to m_slide_files; MatchSlide sets an entry once any frame matches that slide.
        /// </summary>
        bool[]              m_slides_used;

        /// <summary>
        /// Suffix appended to a temporary file root to name the registration image.
        /// </summary>
        string m_registration_ext = "_reg_Presto.png";


        public SlideSyncAlgo (Vegas vegas)
        {
            m_vegas = vegas;

            SlideSamplePeriod = new Timecode (1000);

            TempFiles = new List<string> ();

            MissingSlides = new List<string> ();

            //
            // Keys are negative because we don't know how many slides there will be, so there
            // can be conflicts with positive slide index numbers.
            //
            FeaturePtsLibErrorMessage = new Dictionary<int,string> ();
            FeaturePtsLibErrorMessage.Add ( -1, "Unable to open slide image file" );
            FeaturePtsLibErrorMessage.Add ( -2, "Unable to read video frame" );
            FeaturePtsLibErrorMessage.Add ( -3, "Unable to match slide and video frame" );
            FeaturePtsLibErrorMessage.Add ( -4, "Unable to save registration model file" );
            FeaturePtsLibErrorMessage.Add ( -5, "Unable to save registered video frame file" );
            FeaturePtsLibErrorMessage.Add ( -6, "Slide list is empty" );
            FeaturePtsLibErrorMessage.Add ( -7, "Expected log file to be open" );
            FeaturePtsLibErrorMessage.Add ( -8, "Unable to load slide data" );
            FeaturePtsLibErrorMessage.Add ( -9, "Empty frame; no feature pts detected" );
            FeaturePtsLibErrorMessage.Add (-10, "This product has expired. Please contact support@fabrikam.example" );
        }


        public void OnProjectOpen ()
        {
            // Missing-slide names from a previously open project no longer apply.
            MissingSlides = new List<string> ();
        }


        /// <summary>
        /// A null string clears the results; a parse failure is logged and shown, and the previous
        /// SlideSyncData stays in place because the assignment never runs.
        /// </summary>
        public void LoadSlideSyncData (string data)
        {
            if (data == null)
            {
                SlideSyncData = null;
                return;
            }

            try
            {
                SlideSyncData = new SlideSyncResults (data);
            }
            catch (Exception ex)
            {
                Util.LogString ("LoadSlideSyncData failed:" + ex.ToString ());

                m_vegas.ShowError (
                    "There was a problem loading previous slide sync results; you may need to re-run slide sync."
                );
            }
        }


        public string GetSlideSyncDataString ()
        {
            // The returned string uses the SlideSyncResults format, so it can be passed back to
            // LoadSlideSyncData.
            if (SlideSyncData == null)
                return null;

            return SlideSyncData.ToString ();
        }


        /// <summary>
        /// Clears the native slide set, then passes every listed slide that is in the project media
        /// pool to ProcessSlide; slides not in the pool are skipped without a prompt and stay in
        /// the list.
        /// </summary>
        public void PrepareSlides
                (List<string>    slide_list,
                 int             frame_height,
                 int             progress_start,
                 int             progress_length)
        {
            m_sync_cancelled = false;

            MissingSlides = new List<string> ();

            FeaturePtsDLL.ClearSlides ();

            //
            // On error, ask user what to do about the slide; ignored slides are collected
            // here and removed from the list afterwards.
            //
            var ignored_slides = new List<string> ();

            // An Abort calls SetError, which sets m_sync_cancelled, and this condition then ends
            // the loop.
            for (int i = 0; i < slide_list.Count && ! m_sync_cancelled; i++)
            {
                string slide_file = slide_list[i];
                var slide_media = m_vegas.Project.MediaPool.Find (slide_file);

                if (slide_media == null)
                    continue;

                int index;
                // Retry leaves index negative and repeats the slide; Abort and Ignore break out,
                // and success ends the loop with index 0.
                do
                {
                    index = ProcessSlide (slide_media, frame_height);

                    if (index < 0)
                    {
                        var choice = MessageBox.Show (
                            "There was a problem processing slide " + slide_file 
                            + "\n(" + FeaturePtsLibErrorMessage[index] + ")\n\n"
                            + "Choose Abort to cancel processing\n"
                            + "Choose Retry to try processing this slide again\n"
                            + "Choose Ignore to exclude this slide from the processing"
                            ,
                            "Fabrikam Presto",
                            MessageBoxButtons.AbortRetryIgnore
                        );

                        if (choice == DialogResult.Abort)
                        {
                            SetError (null);
                            // This break leaves only the retry loop; progress is still reported
                            // for this slide before the outer loop sees the cancel flag.
                            break;
                        }
                        else if (choice == DialogResult.Ignore)
                        {
                            ignored_slides.Add (slide_file);
                            break;
                        }
                    }
                }
                while (index < 0);

                // Multiplication comes before the integer division: with start 0, length 100 and
                // four slides, slide 2 reports 50.
                SlideSyncProgress.Invoke
                (
                    this,
                    new ProgressEventArgs  
                            (progress_start + i * progress_length / slide_list.Count, 
                             slide_file, null, true)
                );
            }

            // Removal waits until the loop ends so positions stay stable while iterating, and the
            // caller's list itself loses the ignored slides.
            foreach (var file in ignored_slides)
                slide_list.Remove (file);
        }


        /// <summary>
        /// Passes the path as NUL-terminated UTF-8 bytes; returns 0 on success or a negative code
        /// listed in FeaturePtsLibErrorMessage.
        /// </summary>
        static int ProcessSlide (Media slide_media, int analysis_height)
        {
            var result = FeaturePtsDLL.GenerateFeaturePts
                            (System.Text.Encoding.UTF8.GetBytes (slide_media.FilePath + "\0"), analysis_height);

            if (result != 0)
            {
                Util.LogString ("ProcessSlide error: " + result);
            }

            return result;
        }


        void SetError (string message)
        {
            // A null message skips the dialog, which is how PrepareSlides reports Abort; the
            // native slides are cleared and the failure event fires before the cancel flag is set.
            Util.LogString ("SlideSync failed");

            if (message != null)
            {
                m_vegas.ShowError (message);
            }

            FeaturePtsDLL.ClearSlides ();

            SlideSyncFailure.Invoke (this, null);

            m_sync_cancelled = true;
        }


        //
        // returns true if the video contains one of the slides, else false
        //
        public bool AutoRegister 
                        (RenderedVideo       screen_render,
                         ReadOnlyCollection<string>   slide_files,
                         int                 progress_start,
                         int                 progress_length)
        {
            // Stores the render, slide list and usage flags for SlideSync, builds m_slide_index
            // and samples frames until enough distinct slides register.
            m_sync_cancelled = false;

            m_screen_video = screen_render;
            m_slide_files = slide_files;
            m_slides_used = new bool [slide_files.Count];

            // GetTempFileName creates an empty file; deleting it and appending the suffix gives a
            // fresh PNG path under the same unique root.
            string root = Path.GetTempFileName ();
            File.Delete (root);
            RegistrationImagePath = root + m_registration_ext;
            TempFiles.Add (RegistrationImagePath);

            Util.LogString ("AutoRegister: temp image: " + RegistrationImagePath);

            // Failure to open the render throws, leaving the registration state as set above.
            if (! FeaturePtsDLL.OpenVideoFile (Encoding.UTF8.GetBytes (m_screen_video.RenderedMediaPath + "\0")))
            {
                throw new FileNotFoundException
                    ("Unable to open video file", m_screen_video.RenderedMediaPath);
            }

            FeaturePtsDLL.ResetModel ();

            // The spare last entry lets SlideSync write a sentinel after the final frame; every
            // frame starts as -1, unmatched.
            m_slide_index = new int [m_screen_video.Frames + 1];

            for (int i = 0; i < m_slide_index.Length; i++)
            {
                m_slide_index[i] = -1;
            }

            // Only regions whose label is exactly "no slides" guard frames.
            var no_slide_regions = m_vegas.Project.Regions.Where (
                (region) => region.Label == "no slides"
            ).ToList ();

            foreach (var no_slide in no_slide_regions)
            {
                // Entries are frames of the render. With a 1 s frame period, a region 12.4 s after
                // the render start and 2.5 s long marks entries 12, 13 and 14. Entries outside the
                // array are skipped.
                int no_slide_start  = (int)(no_slide.Position - m_screen_video.AbsoluteRenderStart).divide (m_screen_video.RenderFramePeriod);

                for (int j = 0; j < (int)Math.Ceiling (no_slide.Length.divide (m_screen_video.RenderFramePeriod)); j++)
                {
                    int index = no_slide_start + j;

                    if (index >= 0 && index < m_slide_index.Length)
                        m_slide_index[index] = k_no_slides_region;
                }
            }

            // Every fourth frame is sampled, starting at frame 4, so frame 0 is never tried here;
            // with one slide file a single match is enough, otherwise three.
            int step        = 4;
            int last_index  = -1;
            int last_counted_index  = -1;
            int distinct_slides_found = 0;
            int max_slides_expected = Math.Min (3, m_slide_files.Count);

            int recent_frame_count = 0;

            //
            // Task #986: sometimes Auto Register wrongly finds 0, resulting in the last slide
            // being applied to the entire slow motion region... so we test slides 3x in the 
            // beginning of the video
            //
            for (int x = step; x < m_screen_video.Frames && ! m_sync_cancelled 
                                    && distinct_slides_found < max_slides_expected; x += step)
            {
                // Guarded frames are not registered, but they still advance recent_frame_count.
                if (m_slide_index[x] != k_no_slides_region)
                {
                    // Returns a slide position when the frame registers, -1 when it does not, and
                    // a lower code on error.
                    int index = FeaturePtsDLL.TryRegisterFrame 
                            (m_screen_video.GetMediaFrameIndex (x), m_screen_video.FrameHeight, 
                             0, 7, Encoding.UTF8.GetBytes (RegistrationImagePath + "\0"));

                    // Codes below -1 are errors: the run is failed, the video is closed and false
                    // is returned.
                    if (index < -1)
                    {
                        SetError ("Slide/screen registration failed: " + FeaturePtsLibErrorMessage[index]);
                        FeaturePtsDLL.CloseVideoFile ();
                        return false;
                    }

                    bool found_slide = index >= 0;

                    if (found_slide)
                    {
                        last_index = index;

                        // Only changes of slide are counted, so registered slides A, B, A count as
                        // three.
                        if (last_index != last_counted_index)
                        {
                            last_counted_index = last_index;
                            distinct_slides_found++;
                        }
                    }

                    // The registration image goes out only on a match; a time is passed on a match
                    // or on every fifth loop pass, and null otherwise.
                    SlideSyncProgress.Invoke 
                        (this, 
                         new ProgressEventArgs 
                            (progress_start + x * progress_length / m_screen_video.Frames, 
                             found_slide ? RegistrationImagePath : null, 
                             found_slide || recent_frame_count % 5 == 0
                                    ? m_screen_video.AbsoluteRenderStart
                                        + m_screen_video.RenderFramePeriod.multiply (x)
                                    : null, 
                             found_slide
                            )
                        );
                }

                recent_frame_count++;
            }

            FeaturePtsDLL.CloseVideoFile ();

            Thread.Sleep (1000);

            // Cancellation or reaching the last frame first leaves the count short, and the result
            // is false.
            return distinct_slides_found >= max_slides_expected;
        }


        /// <summary>
        /// Only sets the flag; a running loop stops at its next check.
        /// </summary>
        public void OnSyncCancelled (object sender, EventArgs e)
        {
            m_sync_cancelled = true;
        }


        /// <summary>
        /// Matches frame f with current_slide as a hint and records the result. Errors below -1 are
        /// stored as -1 but still returned to the caller. On an even frame whose preceding frame is
        /// not guarded, an unchanged slide is copied into f - 1 without a query; a change queries f
        /// - 1 instead. Because f - 1 is then odd, the recursion goes only one level. Example:
        /// current slide 0 and frame 4 matching 1 re-matches frame 3 with hint 0, placing the
        /// switch at frame 3 or 4.
        /// </summary>
        int MatchSlide (int f, int current_slide, int[] slide_index, int analysis_height)
        {
            int index = FeaturePtsDLL.MatchFrameToSlide
                    (m_screen_video.GetMediaFrameIndex (f), current_slide, analysis_height);

            if (index >= -1)
            {
                slide_index[f]  = index;

                if (index >= 0)
                {
                    m_slides_used[index] = true;
                }

                if (f > 0
                 && f % 2 == 0
                 && slide_index[f - 1] != k_no_slides_region
                )
                {
                    if (index == current_slide)
                    {
                        slide_index[f - 1] = current_slide;
                    }
                    else
                    {
                        // can have blank frames at the start; make sure we don't extend the blank
                        int prior_slide = current_slide != -1 ? current_slide : index;

                        // The hint is the new slide when nothing has matched yet, so leading
                        // unmatched frames are not carried forward.
                        MatchSlide (f - 1, prior_slide, slide_index, analysis_height);
                    }
                }
            }
            else
                slide_index[f] = -1;

            return index;
        }


        /// <summary>
        /// Needs the state AutoRegister stored. Matches even frames directly (odd frames through
        /// MatchSlide), fills flashes, collapses runs into SlideSyncResults, reports slides never
        /// matched, then raises success or failure.
        /// </summary>
        public void SlideSync
                        (VideoTrack        screen_track,
                         int                progress_start,
                         int                progress_length)
        {
            m_sync_cancelled = false;

            MissingSlides = new List<string> ();

            try
            {
                // A null string yields empty results, replacing any earlier ones.
                SlideSyncData = new SlideSyncResults (null);

                if (m_screen_video.Frames == 0)
                {
                    SetError ("There were no frames in the loop region");
                    return;
                }

                screen_track.Solo = true;
                screen_track.Mute = false;

                int current_index = -1;
                int prev_index = -1;

                if (! FeaturePtsDLL.OpenVideoFile (Encoding.UTF8.GetBytes (m_screen_video.RenderedMediaPath + "\0")))
                {
                    throw new FileNotFoundException
                        ("Unable to open video file", m_screen_video.RenderedMediaPath);
                }

                // The step is two; when it lands exactly on Frames it backs up one, so the last
                // frame is always matched directly. With 6 frames it visits 0, 2, 4 and 5.
                for (int f = 0; f < m_screen_video.Frames && ! m_sync_cancelled; )
                {
                    if (m_slide_index[f] != k_no_slides_region)
                        current_index = MatchSlide (f, current_index, m_slide_index, m_screen_video.FrameHeight);

                    // No slide name is shown for unmatched or guarded frames; a time is sent when
                    // the slide changes or at every tenth frame.
                    SlideSyncProgress.Invoke
                    (
                        this,
                        new ProgressEventArgs
                                (progress_start + f * progress_length / m_screen_video.Frames,
                                 current_index < 0 || m_slide_index[f] == k_no_slides_region
                                    ? null : m_slide_files[current_index],
                                 current_index != prev_index || f % 10 == 0
                                    ? m_screen_video.AbsoluteRenderStart 
                                        + SlideSamplePeriod.multiply (f)
                                    : null,
                                 false
                                )
                    );

                    f += 2;

                    if (f == m_screen_video.Frames)
                        f--;

                    prev_index = current_index;
                }

                // From here on only m_slide_index is used, so the native slides and the video are
                // released first.
                FeaturePtsDLL.ClearSlides ();
                FeaturePtsDLL.CloseVideoFile ();

                //
                // Clean up flashes (3 frames)
                //
                for (int f = 0; f < m_screen_video.Frames && ! m_sync_cancelled; f++)
                {
                    // Only unmatched entries are filled; guarded entries are below zero and never
                    // count as slides on either side.
                    if (m_slide_index[f] == -1)
                    {
                        int f0 = Math.Max (0, f - 1);
                        int f1 = Math.Min (m_screen_video.Frames - 1, f + 1);
                        int f2 = Math.Min (m_screen_video.Frames - 1, f + 2);

                        bool slide0 = m_slide_index[f0] >= 0;
                        bool slide1 = m_slide_index[f1] >= 0;
                        bool slide2 = m_slide_index[f2] >= 0;

                        // A two-frame gap between slides splits between them: 3, -1, -1, 4 becomes
                        // 3, 3, 4, 4.
                        if (slide0 && ! slide1 && slide2)
                        {
                            m_slide_index[f] = m_slide_index[f0];
                            m_slide_index[f1] = m_slide_index[f2];
                        }
                        else if (slide0 && slide1)
                        {
                            m_slide_index[f] = m_slide_index[f0];
                        }
                    }
                }

                // Each run of equal entries becomes one result keyed by its first frame's time.
                // The scan reads m_slide_index[Frames], the extra entry, which differs from every
                // slide, no-slide and guard value, so the run that ends on the last frame is still
                // closed.
                m_slide_index[m_screen_video.Frames] = int.MinValue;
                // The first run starts at frame 0 with its value.
                int run_slide = m_slide_index[0];
                int run_start = 0;

                // The loop runs to Frames itself so that it reads the sentinel.
                for (int x = 1; x <= m_screen_video.Frames && ! m_sync_cancelled; x++)
                {
                    if (m_slide_index [x] != run_slide)
                    {
                        Timecode time = m_screen_video.GetAbsoluteFrameTime (run_start);

                        // Starts move back half a render frame and are clamped to the render
                        // start: with a 1 s period and start 10 s, a run at 20 s begins at 19.5 s
                        // and one at 10 s stays at 10 s.
                        if (time > m_screen_video.RenderFramePeriod.divide (2.0))
                            time -= m_screen_video.RenderFramePeriod.divide (2.0);

                        if (time < m_screen_video.AbsoluteRenderStart)
                            time = m_screen_video.AbsoluteRenderStart;

                        // Unmatched and guarded runs keep their negative index with an empty name,
                        // so PopulateSlideTrack places no event for them.
                        string slide_name = "";

                        if (run_slide >= 0)
                        {
                            var media = m_vegas.Project.MediaPool.Find (m_slide_files[run_slide]);

                            slide_name = Path.GetFileName (media.FilePath);
                        }

                        // Times are dictionary keys, so two runs at one time would throw and end
                        // the sync through the catch below.
                        SlideSyncData.Add (time, new SlideInfo (run_slide, slide_name));

                        run_start = x;
                        run_slide = m_slide_index[x];
                    }
                }

                // The closing entry at the render end gives the last run its end time in
                // PopulateSlideTrack.
                SlideSyncData.Add (m_screen_video.AbsoluteRenderStart + m_screen_video.RenderLength,
                                   new SlideInfo (-1, ""));
            }
            catch (Exception ex)
            {
                // Any failure shows the full exception text and skips the missing-slide check and
                // the success event.
                SetError (ex.ToString ());
                return;
            }

            // Reached when the user cancels during matching; the results built so far stay in
            // SlideSyncData.
            if (m_sync_cancelled)
            {
                SlideSyncFailure.Invoke (this, null);
                return;
            }

            // Only matches made in SlideSync count; registration in AutoRegister does not mark
            // slides used.
            for (int i = 0; i < m_slides_used.Length; i++)
            {
                if (! m_slides_used[i])
                    MissingSlides.Add (Path.GetFileName (m_slide_files[i]));
            }

            if (MissingSlides.Count > 0)
            {
                string message = MissingSlides.Count == 1 ? "one slide was" : 
                                    MissingSlides.Count.ToString(CultureInfo.CurrentCulture) + " slides were";

                MessageBox.Show
                (
                    "Warning: " + message + " not found on the screen track.\n" +
                    "\n" +
                    "Refer to the Get Slides tab for details. " +
                    "Presto puts \"(used)\" beside the name of each slide that has been placed on the Slide track.\n" +
                    "\n" +
                    "You can manually add missing slides by dragging " +
                    "them from Vegas Pro's Project Media view onto the Slide track.",
                    "Fabrikam Presto", MessageBoxButtons.OK
                );
            }


            // MessageBox.Show is modal, so success fires only after any warning is dismissed.
            SlideSyncSuccess.Invoke  (this, null);
        }


        /// <summary>
        /// Retimes an existing slide track so listed slides that overlap or nearly meet overlap by
        /// exactly transition_time, sets or clears their fades, and optionally adds one "Slide N"
        /// marker per listed event. A null track changes nothing.
        /// </summary>
        public static void RefreshSlideTrack
                (Project project, VideoTrack slide_track, List<string> slide_list,
                 bool add_markers,
                 Timecode transition_time, PlugInNode transition_plugin,
                 EffectPreset transition_preset)
        {
            if (slide_track == null)
                return;

            Timecode half_transition_time = transition_time.divide (2.0);

            RemoveSlideMarkers (project);

            VideoEvent  prev_slide = null;

            int prev_index = -1, index;

            foreach (var track_event in slide_track.Events)
            {
                var slide_event = track_event as VideoEvent;
                Timecode time = slide_event.Start;

                string file_name = slide_event.ActiveTake.MediaPath;

                // Events whose media path is not in slide_list get no marker or fades, and the
                // event after them is not retimed.
                index = slide_list.IndexOf (file_name);

                if (index >= 0)
                {
                    if (prev_slide != null)
                    {
                        Timecode prev_slide_end   = prev_slide.End;
                        Timecode this_slide_start  = slide_event.Start;

                        Timecode gap_between_slides = prev_slide_end - this_slide_start;

                        // Gap here is the overlap: positive when the events overlap, negative when
                        // there is a gap. Only pairs less than half a transition apart are
                        // retimed.
                        if (prev_index >= 0 && gap_between_slides >= TimecodeExt.TimeZero - half_transition_time)
                        {
                            // Both sides move by trim, keeping the midpoint: transition 1 s,
                            // previous end 10.4 s, this start 10.0 s gives trim -0.3 s, so the
                            // ends become 10.7 s and 9.7 s, an overlap of 1 s.
                            Timecode trim   = gap_between_slides.divide (2.0) - half_transition_time;

                            prev_slide.End = prev_slide_end - trim;

                            Timecode slide_end = slide_event.End;
                            slide_event.Start = this_slide_start + trim;
                            // Length is recomputed so the event's end stays where it was.
                            slide_event.Length = slide_end - slide_event.Start;

                            time = prev_slide.End;
                        }
                    }

                    var media = slide_event.ActiveTake.Media;

                    if (media != null)
                    {
                        var stream = media.GetVideoStreamByIndex (0);

                        if (stream != null)
                        {
                            // Each fade gets its own Effect instance; without both plugin and
                            // preset the fades are cleared.
                            if (transition_plugin != null && transition_preset != null)
                            {
                                var in_transition = new Effect (transition_plugin);
                                slide_event.FadeIn.Transition = in_transition;
                                slide_event.FadeIn.Transition.CurrentPreset = transition_preset;

                                var out_transition = new Effect (transition_plugin);
                                slide_event.FadeOut.Transition = out_transition;
                                slide_event.FadeOut.Transition.CurrentPreset = transition_preset;
                            }
                            else
                            {
                                slide_event.FadeIn.Transition = null;
                                slide_event.FadeOut.Transition = null;
                            }
                        }
                    }

                    if (add_markers)
                    {
                        // The marker sits one frame's duration after the slide start, or after the
                        // end of the overlap when retimed, and is numbered by slide_list position
                        // plus one.
                        project.Markers.Add (new Marker (time + new Timecode (1000 / project.Video.FrameRate), 
                                                        "Slide " + (index + 1)));
                    }
                }

                prev_index = index;
                prev_slide = slide_event;
            }
        }


        /// <summary>
        /// Removes markers labelled "Slide " followed by one integer, such as "Slide 3"; labels
        /// like "Slide show" or "Slide 3 b" stay.
        /// </summary>
        public static void RemoveSlideMarkers (Project project)
        {
            // Matches are copied to a list first so the marker collection is not changed while it
            // is enumerated.
            var slide_markers = new List<Marker> (project.Markers.Where 
                (m => m.Label.StartsWith ("Slide ")));

            foreach (var marker in slide_markers)
            {
                var parts = marker.Label.Split (' ');
                int i;

                if (parts.Count () == 2 && int.TryParse (parts[1], out i))
                {
                    project.Markers.Remove (marker);
                }
            }
        }
    }



    /// <summary>
    /// Index is a position in the slide list, -1 for no slide, or -2 for a guarded region; the file
    /// name is empty unless Index is a slide.
    /// </summary>
    public class SlideInfo
    {
        public int    Index { get; private set; }
        public string SlideFilename { get; private set; }

        public SlideInfo (int index, string slide_filename)
        {
            Index           = index;
            SlideFilename   = slide_filename;
        }
    }


    /// <summary>
    /// Slide changes kept sorted by start time, serialised as "seconds:index:filename" records
    /// joined by '|'.
    /// </summary>
    public class SlideSyncResults
    {
        SortedDictionary<Timecode, SlideInfo> m_slides = 
                                new SortedDictionary<Timecode, SlideInfo> ();

        /// <summary>
        /// Null or empty data gives empty results. Example: "12.50:2:a.png|20.00:-1:" gives slide 2
        /// from 12.5 s and none from 20 s. A malformed record or a repeated time throws, and a file
        /// name containing ':' keeps only its part before the first ':'.
        /// </summary>
        public SlideSyncResults (string data)
        {
            if (! string.IsNullOrEmpty (data))
            {
                var str_slides =   data.Split ('|');

                foreach (var s in str_slides)
                {
                    var vals = s.Split (':');

                    int i = 0;

                    m_slides.Add (TimecodeExt.FromSeconds 
                                  (double.Parse (vals[i++], CultureInfo.InvariantCulture)),
                                  new SlideInfo (int.Parse (vals[i++], CultureInfo.InvariantCulture),
                                  vals[i++]));
                }
            }
        }


        public void Add (Timecode time, SlideInfo slide)
        {
            // A time already present throws ArgumentException.
            m_slides.Add (time, slide);
        }


        public override string ToString ()
        {
            string ret = "";

            foreach (var slide in m_slides)
            {
                // Times are written in seconds with two decimals, so 12.5 s becomes "12.50" and
                // finer precision is lost on reload.
                ret += (slide.Key.ToMilliseconds () / 1000.0).ToString ("F2", CultureInfo.InvariantCulture)
                     + ":" + slide.Value.Index + ":" + slide.Value.SlideFilename + "|";
            }

            // Only the separator after the last record is removed; empty results give an empty
            // string.
            ret = ret.Trim ('|');

            return ret;
        }


        /// <summary>
        /// Replaces current_slide_track with a new "Slides" track created with the screen track's
        /// index, removes old slide markers and adds one event per slide entry, ending each at the
        /// next entry's time. The last entry only supplies an end time. Empty results return the
        /// current track untouched.
        /// </summary>
        public VideoTrack PopulateSlideTrack
                        (Project            project,
                         VideoTrack         current_slide_track,
                         VideoTrack         screen_track,
                         List<string>       slide_list,
                         bool               add_markers,
                         Timecode           transition_time,
                         PlugInNode         transition_plugin,
                         EffectPreset       transition_preset)
        {
            if (m_slides.Count == 0)
                return current_slide_track;

            Util.LogString ("PopulateSlideTrack");
            Util.LogString ("  add markers      : " + add_markers);
            Util.LogString ("  transition time  : " + transition_time);

            if (transition_plugin == null)
            {
                Util.LogString ("  transition plugin: none (standard cross fade)");
            }
            else
            {
                Util.LogString ("  transition plugin: " + transition_plugin.Name);

                if (transition_preset != null)
                    Util.LogString ("  transition preset: " + transition_preset.Name);
            }

            //
            // We'll adjust the regions so that the sections of video between slides changes
            // where the slides meet... so that we don't need transitions between end of the 
            // last slide and the start of the next.
            //
            VideoTrack track;

            Timecode half_transition_time = transition_time.divide (2.0);

            if (current_slide_track != null)
                project.Tracks.Remove (current_slide_track);

            SlideSyncAlgo.RemoveSlideMarkers (project);

            track = new VideoTrack (screen_track.Index, "Slides");
            project.Tracks.Add (track);
            track.CompositeMode = CompositeMode.Add;

            string missing_slides = "";

            // Stops one short of the end because each event needs the next entry's time for its
            // end.
            for (int i = 0; i < m_slides.Count - 1; i++)
            {
                var this_slide = m_slides.ElementAt (i);
                var next_slide = m_slides.ElementAt (i + 1);

                if (this_slide.Value.Index >= 0)
                {
                    Timecode this_slide_start  = this_slide.Key;
                    Timecode next_slide_start  = next_slide.Key;

                    // Where slides meet, each side gains half a transition: with 1 s, a slide from
                    // 10 s to 20 s between two slides spans 9.5 s to 20.5 s, overlapping its
                    // neighbours by 1 s.
                    if (next_slide.Value.Index >= 0)
                        next_slide_start += half_transition_time;

                    // The first entry and any starting before transition_time are not moved
                    // earlier.
                    if (i > 0 && this_slide_start >= transition_time)
                    {
                        if (m_slides.ElementAt (i - 1).Value.Index >= 0)
                            this_slide_start -= half_transition_time;
                    }

                    if (add_markers)
                    {
                        // The marker sits a full transition and one frame after the event start,
                        // 10.5 s plus a frame in the example above.
                        project.Markers.Add (new Marker (this_slide_start + transition_time 
                                + new Timecode (1000 / project.Video.FrameRate), 
                                                    "Slide " + (this_slide.Value.Index + 1)));
                    }

                    // Matches file names exactly, ignoring folders; names not found are collected
                    // and reported together after the loop.
                    string slide_file = 
                        slide_list.FirstOrDefault (s => Path.GetFileName (s).Equals (this_slide.Value.SlideFilename));

                    if (slide_file == null)
                    {
                        if (missing_slides.Length == 0)
                            missing_slides += this_slide.Value.SlideFilename;
                        else
                            missing_slides += "\n" + this_slide.Value.SlideFilename;

                        continue;
                    }

                    var media = project.MediaPool.Find (slide_file);

                    // Slides missing from the media pool or without a first video stream are
                    // skipped without a report.
                    if (media != null)
                    {
                        var stream = media.GetVideoStreamByIndex (0);

                        if (stream != null)
                        {
                            var slide_track_event = track.AddVideoEvent (
                                this_slide_start, next_slide_start - this_slide_start);

                            slide_track_event.AddTake (stream);

                            // Without both plugin and preset no transition is set on the event.
                            if (transition_plugin != null && transition_preset != null)
                            {
                                var in_transition = new Effect (transition_plugin);
                                slide_track_event.FadeIn.Transition = in_transition;
                                in_transition.CurrentPreset = transition_preset;

                                var out_transition = new Effect (transition_plugin);
                                slide_track_event.FadeOut.Transition = out_transition;
                                out_transition.CurrentPreset = transition_preset;
                            }
                        }
                    }
                }
            }

            if (missing_slides != "")
            {
                Util.ShowError ("Some slide files were missing from the Project Resources: "
                                    + missing_slides);
            }

            return track;
        }
    }
}
