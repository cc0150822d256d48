/*
 * Drives a native face detection library over the rendered clips of a video track. It first learns
 * one face model per presenter, then tracks faces frame by frame into TrackingResults. Track loops
 * on DoNextTrackStep while the state is learning or tracking, raising TrackingProgress after each
 * step and TrackingSuccess or TrackingFailed at the end. StartTracking must run first to set up
 * the temp detection image, the model slots, the presenter markers and the first clip. Learning
 * samples each presenter's marker interval with a shrinking frame step. Tracking then visits every
 * frame of every clip outside no-tracking regions, switching models at presenter markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using Sony.Vegas;
using System.IO;
using System.Windows.Forms;

namespace Presto
{
    public class FaceTrackingAlgo
    {
        /// <summary>
        /// Learning and tracking keep Track's loop running. Done leads to TrackingSuccess, error is
        /// set by TrackingFail, and cancelled is set by OnTrackingCancelled, which ends the loop
        /// without Track raising either event.
        /// </summary>
        private enum TrackingState { learning, tracking, done, cancelled, error};

        /// <summary>
        /// Suffix added to a temp file name to give the path where the library writes its detection
        /// image on each FaceDetect call.
        /// </summary>
        private static string m_detection_ext = "_FD_Presto.png";
        /// <summary>
        /// Suffix added to the media path of a track's first event, so SaveModel and
        /// LoadModel(VideoTrack) look for the same file beside that media.
        /// </summary>
        private static string m_model_ext = "_Presto_model.txt";

        /// <summary>
        /// Learning plan for one presenter: its marker label, the time span learned from, and the
        /// index in the rendered video list where that span starts.
        /// </summary>
        private class LearnPresenter
        {
            public string Label;
            public TimeInterval LearningInterval;
            public int StartVideoIndex;

            public LearnPresenter(string label, TimeInterval interval, int start_video_index)
            {
                this.Label = label;
                this.LearningInterval = interval;
                this.StartVideoIndex = start_video_index;
            }
        }

        private Sony.Vegas.Vegas m_vegas;

        public FaceTrackingAlgo(Sony.Vegas.Vegas vegas, string appDir)
        {
            m_vegas = vegas;

            // Defaults for the two learning thresholds. The summed CorMax over learning steps and
            // the face count returned by a detection must both reach them before a presenter
            // counts as learned.
            LearningCorSumThld = 400;
            LearningFaceCountThld = 10;

            // Added to each frame's media time when tracking results are stored.
            TrackingLatency = new Sony.Vegas.Timecode(200.0);

            TempFiles = new List<string>();

            // Maps the negative codes returned by library calls to the messages shown by
            // TrackingFail, SaveModel and LoadModel.
            FaceDetectLibErrorMessage = new Dictionary<int, string>();

            FaceDetectLibErrorMessage.Add(-1, "Detection data file not loaded");
            FaceDetectLibErrorMessage.Add(-2, "Unable to read video frame");
            FaceDetectLibErrorMessage.Add(-3, "Unable to open log file");
            FaceDetectLibErrorMessage.Add(-4, "Results buffer limit reached");
            FaceDetectLibErrorMessage.Add(-5, "Unable to open model file for writing");
            FaceDetectLibErrorMessage.Add(-6, "Unable to save model file");
            FaceDetectLibErrorMessage.Add(-7, "Unable to open model file for reading");
            FaceDetectLibErrorMessage.Add(-8, "Unable to load model file");
            FaceDetectLibErrorMessage.Add(-9, "Expected log file to be open");
            FaceDetectLibErrorMessage.Add(-10, "This product has expired. Please contact support@contoso-labs.example");

            // The cascade path is built by plain concatenation, so appDir must end with a
            // directory separator. The string is null-terminated ASCII for the native call. On
            // failure an error is shown and construction still completes.
            if (!FaceDetectDLL.InitCascade(Encoding.ASCII.GetBytes(appDir + @"data\haarcascade_frontalface_alt.xml" + "\0")))
            {
                Util.ShowError("Presto was unable to find the face detection data file" +
                                 "\n\nThe Presto installation may be corrupted.  It is recommended that you re-install Presto");
            }
        }

        public event ProgressEventHandler TrackingProgress;

        public event EventHandler TrackingSuccess;

        public event EventHandler TrackingFailed;

        /// <summary>
        /// Read by Track's loop after every step; moved by DoNextTrackStep, TrackingFail and
        /// OnTrackingCancelled.
        /// </summary>
        private TrackingState m_tracking_state;

        public TrackingResults TrackingData { get; private set; }
        
        public Timecode TrackingLatency { get; set; }
        
        /// <summary>
        /// Sum of Frames over all rendered videos, used as the denominator of both progress
        /// formulas in DoNextTrackStep.
        /// </summary>
        private int m_total_frames_to_process;
        private int m_frames_processed;
        /// <summary>
        /// Percent of the whole run: 0 to 25 during learning and 25 to 100 during tracking. Track
        /// rescales it into the caller's range.
        /// </summary>
        private int m_progress;                

        public Dictionary<int, string> FaceDetectLibErrorMessage { get; private set; }

        public List<string> TempFiles { get; private set; }

        /// <summary>
        /// Result of the latest detection. When learning ends, its Running_Mean_Size seeds
        /// MinObjectSize for tracking.
        /// </summary>
        private DetectionInfo m_detection_info;

        /// <summary>
        /// Frame index relative to the current rendered video, turned into absolute, media and
        /// event times through RenderedVideo methods.
        /// </summary>
        private int m_frame;

        /// <summary>
        /// Smallest object size passed to FaceDetect. It is zero during learning and is then kept
        /// at the running mean size times m_size_decay.
        /// </summary>
        public double MinObjectSize { get; private set; }

        public double LearningCorSumThld { get; set; }

        public int LearningFaceCountThld { get; set; }

        public string DetectionImagePath { get; private set; }

        /// <summary>
        /// Index into m_video_list of the clip being processed; PrepareToProcessNextEvent opens the
        /// clip it points at.
        /// </summary>
        private int m_current_event_index;

        /// <summary>
        /// Frame stride while learning. It starts at 4 in StartTracking and is halved each time a
        /// presenter's interval is passed without the thresholds being met.
        /// </summary>
        private int m_learn_step;
        /// <summary>
        /// Running CorMax total across learning steps. It is reset only in StartTracking, so it
        /// carries over between presenters and retries.
        /// </summary>
        private double m_learn_cormax_sum;

        private RenderedVideo m_current_video;
        private List<RenderedVideo> m_video_list;

        /// <summary>
        /// Filled by FindPresenterMarkers; an entry's position in the list equals the library model
        /// slot learned for that presenter.
        /// </summary>
        private List<LearnPresenter> m_presenters_to_learn;

        /// <summary>
        /// Presenter markers in range, in the order the project returns them; used during tracking
        /// to find the marker in effect.
        /// </summary>
        List<Marker> m_presenter_markers;
        /// <summary>
        /// Distinct presenter labels in first-seen order. A label's index here is the model id
        /// selected for it during tracking.
        /// </summary>
        List<string> m_presenter_labels;

        /// <summary>
        /// Both the selected library model slot and the index into m_presenters_to_learn. It
        /// changes only when SelectModel accepts the id.
        /// </summary>
        private int m_current_presenter_id;

        private Media m_current_media;
        /// <summary>
        /// Handle passed into TrackingData.AddMediaResult, which returns the value for the next
        /// call. It is reset to zero whenever a clip is opened.
        /// </summary>
        private uint m_current_detections_set_index;

        private bool m_show_debug_overlay;
        private bool m_skip_learning;

        /// <summary>
        /// Asks the library for each model's name into one reused 256-byte buffer and converts the
        /// buffer to a string per model.
        /// </summary>
        public List<String> ModelNames
        {
            get
            {
                List<string> list = new List<string>();

                byte[] name_buffer = new byte[256];

                int n = FaceDetectDLL.GetNumModels();

                for (int i = 0; i < n; ++i)
                {
                    FaceDetectDLL.GetModelName(i, name_buffer, name_buffer.Length);
                    list.Add(Util.BytesToString(name_buffer));
                }

                return list;
            }
        }

        /// <summary>
        /// Spans of project regions labeled exactly "no tracking". Frames inside them are stepped
        /// over without detection in both phases.
        /// </summary>
        private List<TimeInterval> m_no_tracking_regions = new List<TimeInterval>();

        /// <summary>
        /// Detection region handed to SetDetectionParams for every model slot.
        /// </summary>
        private RectangleF m_roi = new RectangleF(0.0f, 0.0f, 1.0f, 0.8f);

        /// <summary>
        /// Factor applied to the running mean face size to get the next MinObjectSize; a mean of
        /// 100 gives a minimum of 95.
        /// </summary>
        private double m_size_decay = 0.95;

        public void OnProjectOpen()
        {
        }

        public void ResetModel()
        {
            FaceDetectDLL.ResetModel();
        }

        /// <summary>
        /// Writes the library's models to the model file beside the media of the first event on the
        /// selected track. It requires tracking data with at least one event.
        /// </summary>
        public void SaveModel()
        {
            if (TrackingData == null ||
                TrackingData.SelectedVideoTrack == null ||
                TrackingData.SelectedVideoTrack.Events.Count == 0)
            {
                Util.ShowError("Empty tracking data or video track");
                return;
            }

            string path = VegasUtil.GetMediaPath(TrackingData.SelectedVideoTrack.Events[0]) + m_model_ext;

            // The path is sent as null-terminated UTF-8. Zero means success; any other value is
            // looked up in FaceDetectLibErrorMessage.
            int err = FaceDetectDLL.SaveModel(Encoding.UTF8.GetBytes(path + "\0"));

            if (err != 0)
            {
                Util.ShowError(FaceDetectLibErrorMessage[err] + " (" + path + ")");
            }
            else
            {
                string msg = "Model saved to: " + path;
                Util.LogString(msg);
                MessageBox.Show(msg, "Contoso Labs Presto", MessageBoxButtons.OK);
            }            
        }

        /// <summary>
        /// Derives the model path the same way SaveModel does, but from the given track, so a model
        /// saved for a track is found again from that track.
        /// </summary>
        public void LoadModel(VideoTrack presenter_track, bool skip_learning)
        {
            if( presenter_track == null || presenter_track.Events.Count == 0 )
            {
                Util.ShowError("The presenter track contains no events.\n\nPresto cannot locate the model file because it expected to find the model file in the same folder as the media for the first event.");
                return;
            }

            string path = VegasUtil.GetMediaPath(presenter_track.Events[0]) + m_model_ext;

            LoadModel(path, skip_learning);
        }

        public void LoadModel(string model_path, bool skip_learning)
        {
            int err = FaceDetectDLL.LoadModel(Encoding.UTF8.GetBytes(model_path + "\0"));

            if (err != 0)
            {
                Util.ShowError(FaceDetectLibErrorMessage[err]);
            }
            else
            {
                // Learning is skipped on later runs only after a successful load; a failed load
                // keeps the previous setting.
                m_skip_learning = skip_learning;
            }
        }

        /// <summary>
        /// Parses saved results against the current project. A null track or null results clears
        /// TrackingData.
        /// </summary>
        public void LoadTrackingResults(VideoTrack track, string results)
        {
            if (track != null && results != null)
            {
                TrackingData = new TrackingResults(m_vegas.Project, track, results);
            }
            else
            {
                TrackingData = null;
            }
        }

        /// <summary>
        /// Returns null when no tracking data exists, otherwise the string form of the results.
        /// </summary>
        public string SaveTrackingResults()
        {
            if (TrackingData == null)
            {
                return null;
            }

            return TrackingData.ToString();
        }

        public void InitTrackingResults(VideoTrack track, Timecode start, Timecode end)
        {
            TrackingData = new TrackingResults(track, start, end);
        }

        /// <summary>
        /// Replaces TrackingData with fresh results for the span, drops their keyframes and data
        /// and the track's motion keyframes, then returns whether the new results found any events.
        /// </summary>
        public bool ClearTrackingResults(VideoTrack track, Timecode start, Timecode end)
        {
            InitTrackingResults(track, start, end);

            TrackingData.ClearAllKeyframes();

            TrackingData.ClearData();

            if (track.TrackMotion.MotionKeyframes.Count > 0)
            {
                track.TrackMotion.MotionKeyframes.Clear();
            }

            // If keyframes remain after clearing, the first one is reset to cover the whole
            // project frame.
            if (track.TrackMotion.MotionKeyframes.Count > 0)
            {
                TrackMotionKeyframe keyframe = track.TrackMotion.MotionKeyframes[0];

                int width = m_vegas.Project.Video.Width;
                int height = m_vegas.Project.Video.Height;

                if (keyframe.PositionX != 0 || keyframe.PositionY != 0 || keyframe.Width != width || keyframe.Height != height)
                {   
                    keyframe.PositionX = 0;
                    keyframe.PositionY = 0;
                    keyframe.Width = width;
                    keyframe.Height = height;
                }
            }

            return (TrackingData.EventList.Count != 0);
        }        

        /// <summary>
        /// Blocks until the run ends. Exceptions, including a clip file that cannot be opened, go
        /// to TrackingFail. The finally block clears solo and mute on the selected track and closes
        /// the video file.
        /// </summary>
        public void Track(List<RenderedVideo> video, RectangleF presenter_size, int progress_start, int progress_length, bool show_debug_overlay)
        {
            try
            {                
                StartTracking(video, show_debug_overlay);
                int cnt = 0;
                while (m_tracking_state == TrackingState.learning
                       || m_tracking_state == TrackingState.tracking)
                {
                    DoNextTrackStep();
                    // Maps m_progress into the caller's range: with progress_start 10,
                    // progress_length 50 and m_progress 40, it reports 10 + 40*50/100 = 30. A
                    // frame time is sent on every tenth step and null otherwise.
                    TrackingProgress(this, 
                                        new ProgressEventArgs(progress_start + m_progress * progress_length / 100,
                                                                DetectionImagePath,
                                                                cnt % 10 == 0 ? m_current_video.GetAbsoluteFrameTime(m_frame) : null,
                                                                true));
                    ++cnt;
                }
                // A cancelled run leaves the loop in the cancelled state and raises neither event
                // here.
                if (m_tracking_state == TrackingState.done)
                {
                    TrackingSuccess(this, null);
                }
            }
            catch (Exception x)
            {
                TrackingFail(x.ToString());
            }
            finally
            {
                //Restore the video track's mute/solo settings
                TrackingData.SelectedVideoTrack.Solo = false;
                TrackingData.SelectedVideoTrack.Mute = false;
                FaceDetectDLL.CloseVideoFile();
            }
        }

        /// <summary>
        /// Shows msg unless it is null, as when the user declines to continue. It then marks the
        /// state as error so Track's loop stops, closes the video file and raises TrackingFailed.
        /// </summary>
        private void TrackingFail(string msg)
        {
            Util.LogString("TrackingFail");

            if (msg != null)
            {
                Util.ShowError(msg);
            }

            m_tracking_state = TrackingState.error;

            FaceDetectDLL.CloseVideoFile();

            TrackingFailed(this, null);
        }

        public void OnTrackingCancelled(object sender, EventArgs e)
        {
            m_tracking_state = TrackingState.cancelled;
        }

        /// <summary>
        /// Order matters. Model slots are reset and configured before markers are read, markers
        /// must succeed before model 0 is selected and positioned, and the first clip is opened
        /// last.
        /// </summary>
        private void StartTracking(List<RenderedVideo> video_list, bool show_debug_overlay)
        {
            Util.LogString("StartTracking");

            //Mute all tracks other than the video track  
            TrackingData.SelectedVideoTrack.Solo = true;

            // GetTempFileName creates an empty file, which is deleted at once. Only its name is
            // kept, and the library writes to the suffixed path.
            string detection_path = Path.GetTempFileName();
            File.Delete(detection_path);
            DetectionImagePath = detection_path + m_detection_ext;
            TempFiles.Add(DetectionImagePath);

            Util.LogString("StartTracking: temp image: " + DetectionImagePath);

            // A successfully loaded model lets the run start straight in the tracking phase.
            if (m_skip_learning)
            {
                m_tracking_state = TrackingState.tracking;
            }
            else
            {
                m_tracking_state = TrackingState.learning;
            }

            m_video_list = video_list;

            m_current_event_index = 0;
            MinObjectSize = 0.0f;

            // Learning begins by sampling every fourth frame.
            m_learn_step = 4;
            m_learn_cormax_sum = 0;

            m_frames_processed = 0;
            m_total_frames_to_process = 0;
            foreach (RenderedVideo v in m_video_list)
            {
                m_total_frames_to_process += v.Frames;
            }

            m_show_debug_overlay = show_debug_overlay;

            int n = FaceDetectDLL.GetNumModels();

            // Every model slot is reset and given the starting detection settings, not only the
            // slots that presenters will use.
            for (int i = 0; i < n; ++i)
            {
                SetModelId(i);
                FaceDetectDLL.ResetModel();
                FaceDetectDLL.SetDetectionParams(m_roi.X, m_roi.Y, m_roi.Width, m_roi.Height, (m_show_debug_overlay ? 3 : 1));
            }

            FindPresenterMarkers(TrackingData.SelectedVideoTrack.Events.First().Start,
                                    TrackingData.SelectedVideoTrack.Events.Last().End);

            // FindPresenterMarkers calls TrackingFail when markers cannot be mapped; the run stops
            // here and Track's loop does not run.
            if (m_tracking_state == TrackingState.error)
            {
                return;
            }

            SetModelId(0);

            // Sets the clip and frame where presenter 0's learning begins; the call at the end of
            // this method opens that clip.
            PrepareToLearnModel();

            m_no_tracking_regions = GetNoTrackingRegions();

            m_progress = 0;

            if (m_tracking_state == TrackingState.learning)
            {
                Util.LogStringWithTimestamp("Learning phase");
            }
            else
            {
                Util.LogStringWithTimestamp("Tracking phase");
            }
            PrepareToProcessNextEvent();
        }

        /// <summary>
        /// Label matching is exact and case-sensitive; each matching region becomes a span from its
        /// position to its end.
        /// </summary>
        public List<TimeInterval> GetNoTrackingRegions()
        {
            IEnumerable<Sony.Vegas.Region> regions = m_vegas.Project.Regions.Where(r => r.Label == "no tracking");
            List<TimeInterval> list = new List<TimeInterval>();
            foreach (Sony.Vegas.Region r in regions)
            {
                list.Add(new TimeInterval(r.Position, r.End));
            }
            return list;
        }

        /// <summary>
        /// Closes any open clip before opening the rendered file of the clip at
        /// m_current_event_index. If the file won't open, this throws, and Track catches it and
        /// reports through TrackingFail.
        /// </summary>
        private void PrepareToProcessNextEvent()
        {            
            FaceDetectDLL.CloseVideoFile();

            m_current_video = m_video_list[m_current_event_index];

            m_current_media = VegasUtil.GetMedia(m_current_video.SourceVideoEvent);

            m_current_detections_set_index = 0;

            if (!FaceDetectDLL.OpenVideoFile(Encoding.UTF8.GetBytes(m_current_video.RenderedMediaPath + "\0")))
            {
                throw new FileNotFoundException("Unable to open video file", m_current_video.RenderedMediaPath);                
            }
        }

        /// <summary>
        /// A presenter marker is any marker before presenter_end whose label has two characters and
        /// starts with p or P, such as p1 or P2.
        /// </summary>
        private void FindPresenterMarkers(Timecode presenter_start, Timecode presenter_end)
        {
            m_presenters_to_learn = new List<LearnPresenter>();

            m_presenter_markers = m_vegas.Project.Markers.Where(m => m.Label.StartsWith("p", StringComparison.InvariantCultureIgnoreCase) && m.Position < presenter_end).ToList<Marker>();
            m_presenter_markers = m_presenter_markers.Where(m => m.Label.Length == 2).ToList<Marker>();

            // Distinct keeps first occurrences, so the first label met gets model 0, the next
            // model 1, and so on.
            m_presenter_labels = m_presenter_markers.Select(m => m.Label).Distinct().ToList<string>();

            // Each presenter needs its own library model slot.
            if (m_presenter_labels.Count > FaceDetectDLL.GetNumModels())
            {
                TrackingFail("Too many presenters; the maximum supported is " + FaceDetectDLL.GetNumModels());
                return;
            }

            foreach (string label in m_presenter_labels)
            {
                Timecode interval_start = Timecode.FromNanos(0);
                Timecode interval_end = Timecode.FromNanos(0);
                RenderedVideo interval_video = null;

                // FindIndex moves i to the next marker with this label, and the loop's ++i then
                // steps past it, so each occurrence is visited once.
                for (int i = 0; i < m_presenter_markers.Count; ++i)
                {
                    i = m_presenter_markers.FindIndex(i, m => m.Label == label);
                    if (i < 0)
                    {
                        break;
                    }

                    Timecode marker_start = m_presenter_markers[i].Position;
                    Timecode marker_end = marker_start;
                    // A marker's span runs to the next presenter marker of any label; the last
                    // marker's span runs to presenter_end.
                    if (i < m_presenter_markers.Count - 1)
                    {
                        marker_end = m_presenter_markers[i + 1].Position;
                    }
                    else if (marker_start < presenter_end)
                    {
                        marker_end = presenter_end;
                    }

                    TimeInterval interval = new TimeInterval(marker_start, marker_end);

                    // Only the first rendered video that overlaps the span is used.
                    RenderedVideo video = m_video_list.FirstOrDefault(x => interval.Overlaps(new TimeInterval(x.AbsoluteRenderStart, x.AbsoluteRenderStart + x.RenderLength)));

                    if (video != null)
                    {
                        // The start is clamped to the clip's render start; the end is not clamped.
                        if (marker_start < video.AbsoluteRenderStart)
                        {
                            marker_start = video.AbsoluteRenderStart;
                        }
                                                
                        // The longest span wins, and with >= a later span of equal length replaces
                        // an earlier one. For example, spans of 5 s and 8 s for p1 keep the 8 s
                        // one.
                        if (marker_end - marker_start >= interval_end - interval_start)
                        {
                            interval_start = marker_start;
                            interval_end = marker_end;
                            interval_video = video;
                        }
                    }
                }

                if (interval_video == null)
                {
                    TrackingFail("One or more instances of presenter marker " + label + " are used, but none of them are associated with any events on the presenter track.\n\nDelete all instances of that marker and try again.");
                    return;
                }

                LearnPresenter p = new LearnPresenter(label, new TimeInterval(interval_start, interval_end), m_video_list.IndexOf(interval_video));

                m_presenters_to_learn.Add(p);
            }

            // With no presenter markers, a single presenter p1 is learned over the whole track
            // span, starting in the first clip.
            if (m_presenters_to_learn.Count == 0)
            {
                LearnPresenter p = new LearnPresenter("p1", new TimeInterval(presenter_start, presenter_end), 0);

                m_presenters_to_learn.Add(p);
            }               
        }

        /// <summary>
        /// The id is recorded only when the library accepts it, so a rejected id leaves the
        /// previous selection recorded.
        /// </summary>
        private void SetModelId(int model_id)
        {
            if (FaceDetectDLL.SelectModel(model_id))
            {
                m_current_presenter_id = model_id;
            }
        }

        /// <summary>
        /// Uses m_current_presenter_id to index m_presenters_to_learn, so the model must be
        /// selected first. m_frame starts m_learn_step frames after the interval start; an interval
        /// at event frame 120 with step 4 gives 124.
        /// </summary>
        private void PrepareToLearnModel()
        {
            LearnPresenter p = m_presenters_to_learn[m_current_presenter_id];
            m_current_event_index = p.StartVideoIndex;
            m_current_video = m_video_list[m_current_event_index];

            m_frame = m_current_video.GetEventRelativeIndex(p.LearningInterval.Start) + m_learn_step;
        }

        /// <summary>
        /// True when t falls in any no-tracking span; an empty list gives false.
        /// </summary>
        private bool InNoTrackingRegion(Timecode t)
        {
            foreach (TimeInterval r in m_no_tracking_regions)
            {
                if (r.WithinInterval(t))
                {
                    return true;
                }
            }
            return false;
        }

        private void DoNextTrackStep()
        {
            // The library writes a text result into this buffer, which DetectionInfo parses.
            byte[] result_buffer = new byte[256];

            switch (m_tracking_state)
            {
                case TrackingState.learning:
                    {
                        bool present = false;

                        // Frames in no-tracking regions are stepped over without detection and
                        // cannot mark the presenter as learned.
                        if (!InNoTrackingRegion(m_current_video.GetAbsoluteFrameTime(m_frame)))
                        {
                            int faces = FaceDetectDLL.FaceDetect(m_current_video.GetMediaFrameIndex(m_frame),
                                                                    false,
                                                                    MinObjectSize,
                                                                    Encoding.ASCII.GetBytes(DetectionImagePath + "\0"),
                                                                    result_buffer, result_buffer.Length);

                            // A negative count is a library error code.
                            if (faces < 0)
                            {
                                TrackingFail(FaceDetectLibErrorMessage[faces]);
                                return;
                            }

                            m_detection_info = new DetectionInfo(Util.BytesToString(result_buffer));

                            if (m_detection_info.IsValid)
                            {
                                m_learn_cormax_sum += m_detection_info.CorMax;
                            }

                            // Compares the current frame's face count and the CorMax sum over all
                            // learning steps so far against the two thresholds.
                            present = (m_learn_cormax_sum >= LearningCorSumThld && faces >= LearningFaceCountThld);
                        }
                        m_frame += m_learn_step;
                        m_frames_processed += m_learn_step;
                                                
                        // Leaving the learning interval without success halves the step and
                        // retries the same presenter from its start: 4, then 2, then 1. One more
                        // halving gives 0 and asks the user whether to go on.
                        if (!present && !m_presenters_to_learn[m_current_presenter_id].LearningInterval.WithinInterval(m_current_video.GetAbsoluteFrameTime(m_frame)))
                        {
                            m_learn_step = m_learn_step / 2;

                            if (m_learn_step < 1)
                            {
                                DialogResult r = MessageBox.Show("Presto is not confident that it can reliably track the presenter.\n\nDo you want to continue with tracking anyway?", "Contoso Labs Presto", MessageBoxButtons.OKCancel);

                                if (r == DialogResult.OK)
                                {
                                    present = true;
                                    // A presenter still to learn goes on at the last step.
                                    m_learn_step = 1;
                                }
                                else
                                {
                                    TrackingFail(null);
                                    return;
                                }
                            }
                            else
                            {
                                PrepareToLearnModel();
                                PrepareToProcessNextEvent();
                                // Progress counting is reset to the restart frame, so learning
                                // progress moves back.
                                m_frames_processed = m_frame;
                            }
                        }

                        // A presenter not yet learned who runs past the end of the clip continues
                        // at frame 0 of the next clip, if there is one.
                        if (!present && m_frame >= m_current_video.Frames)
                        {
                            if (m_current_event_index < m_video_list.Count - 1)
                            {
                                ++m_current_event_index;
                                PrepareToProcessNextEvent();
                                m_frame = 0;
                            }
                        }

                        if (present)
                        {
                            // The next presenter is learned in the next model slot from its own
                            // interval.
                            if (m_current_presenter_id < m_presenters_to_learn.Count - 1)
                            {
                                SetModelId(m_current_presenter_id + 1);

                                PrepareToLearnModel();
                                PrepareToProcessNextEvent();

                                m_frames_processed = m_frame;
                            }
                            else
                            {
                                // With several presenters, every slot is switched to the
                                // tracking-phase settings; with one presenter, the settings from
                                // StartTracking stay.
                                if( m_presenters_to_learn.Count > 1)
                                {
                                    int n = FaceDetectDLL.GetNumModels();

                                    for (int i = 0; i < n; ++i)
                                    {
                                        SetModelId(i);
                                        FaceDetectDLL.SetDetectionParams(m_roi.X, m_roi.Y, m_roi.Width, m_roi.Height, (m_show_debug_overlay ? 2 : 0));
                                    }
                                }

                                SetModelId(0);
                                // Tracking restarts from the first clip at frame 0, and data
                                // gathered while learning is cleared.
                                m_current_event_index = 0;

                                Util.LogStringWithTimestamp("Tracking phase");

                                m_tracking_state = TrackingState.tracking;

                                PrepareToProcessNextEvent();

                                TrackingData.ClearData();
                                // Seeds the minimum size from the last learning detection; a mean
                                // of 80 gives 76.
                                MinObjectSize = m_detection_info.Running_Mean_Size * m_size_decay;

                                m_frame = 0;
                                m_frames_processed = 0;
                            }
                        }
                        else
                        {
                            // Learning fills the first quarter with integer division: 200 of 1000
                            // frames gives 25*200/1000 = 5.
                            m_progress = 25 * m_frames_processed / m_total_frames_to_process;
                        }
                        break;
                    }
                case TrackingState.tracking:
                        // With several presenters, the model follows the last presenter marker at
                        // or before the current frame time. Before the first marker, the current
                        // model stays.
                        if (m_presenters_to_learn.Count > 1)
                        {
                            double current_time_ms = m_current_video.GetAbsoluteFrameTime(m_frame).ToMilliseconds();

                            Marker last_marker = m_presenter_markers.LastOrDefault(m => m.Position.ToMilliseconds() <= current_time_ms);
                            if (last_marker != null)
                            {
                                // The label's index in m_presenter_labels is the model slot
                                // learned for that presenter.
                                int model_id = m_presenter_labels.IndexOf(last_marker.Label);
                                if (model_id != m_current_presenter_id)
                                {
                                    SetModelId(model_id);
                                }
                            }
                        }

                        if (!InNoTrackingRegion(m_current_video.GetAbsoluteFrameTime(m_frame)))
                        {
                            int faces = FaceDetectDLL.FaceDetect(m_current_video.GetMediaFrameIndex(m_frame),
                                                                    true,
                                                                    MinObjectSize,
                                                                    Encoding.ASCII.GetBytes(DetectionImagePath + "\0"),
                                                                    result_buffer, result_buffer.Length);

                            if (faces < 0)
                            {
                                TrackingFail(FaceDetectLibErrorMessage[faces]);
                                return;
                            }

                            m_detection_info = new DetectionInfo(Util.BytesToString(result_buffer));

                            // Stored at the frame's media time plus TrackingLatency; the returned
                            // set index feeds the next call.
                            m_current_detections_set_index = TrackingData.AddMediaResult(m_current_detections_set_index,
                                                                                            m_current_media,
                                                                                            m_current_video.GetMediaFrameTime(m_frame) + TrackingLatency,
                                                                                            m_detection_info);

                            // Each detection sets the minimum size used for the next frame.
                            MinObjectSize = m_detection_info.Running_Mean_Size * m_size_decay;
                        }

                        m_frame += 1;
                        m_frames_processed += 1;

                        // Past the clip's last frame, tracking moves to frame 0 of the next clip.
                        // After the last clip, the results must pass CheckResultsOK before the
                        // state becomes done.
                        if (m_frame >= m_current_video.Frames)
                        {
                            if (m_current_event_index < m_video_list.Count - 1)
                            {
                                ++m_current_event_index;
                                PrepareToProcessNextEvent();
                                m_frame = 0;
                            }
                            else
                            {
                                if (!TrackingData.CheckResultsOK())
                                {
                                    TrackingFail("Insufficient tracking results to track presenter; clip too short?");
                                    return;
                                }
                                m_tracking_state = TrackingState.done;
                                m_progress = 100;
                            }
                        }
                        else
                        {
                            // Tracking fills the remaining 75 percent: with 1000 frames in total
                            // and 400 processed, 25 + 75*400/1000 = 55.
                            m_progress = 25 + 75 * m_frames_processed / m_total_frames_to_process;
                        }                        
                        break;
            }            
        }
    }
}
