/*
 * Hosts the dockable panel that drives a presentation-building workflow inside the host video
 * editor. The constructor does several things in turn: it reads the install directory from the
 * registry, starts an asynchronous update check and runs an expiry check that may disable
 * processing. It then wires the wizard UI's events to handlers here and to the face-tracking,
 * slide-sync and layout algorithm objects. OnProcessPresentation runs the main pipeline as ordered
 * stages inside one undo block, and the shared m_cancelled flag lets cancel and failure events
 * skip every later stage. Smaller handlers reapply options or clear stored results in their own
 * undo blocks and persist state through the wizard's SaveSettings, while project open and close
 * events reload stored results and delete temporary files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Sony.Vegas;
using System.Globalization;
using Microsoft.Win32;
using System.IO;
using System.Net;
using System.Xml;
using System.Collections.ObjectModel;
using System.Security.Principal;

//*********************************************************
// Presto
//*********************************************************

namespace Presto
{
    /// <summary>
    /// Owns the wizard control and the three algorithm objects for the lifetime of the panel, and
    /// routes every wizard event to one of the handlers below.
    /// </summary>
    public class PrestoControl : DockableControl
    {
        #region Constructors

        /// <summary>
        /// Construction fails with RegKeyMissingException if the install directory cannot be read.
        /// Otherwise the update check, the expiry check, the event wiring and the wizard's Init all
        /// run before the panel is shown.
        /// </summary>
        public PrestoControl(Vegas vegas)
            : base("PrestoControl")
        {
            DisplayName = "Brightfield Labs Presto";
            m_vegas = vegas;

            RegistryKey key;

            // Reads from HKLM. A missing key and a missing AppDir value both end construction with
            // the same exception, so the panel never starts without an install directory.
            key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\TeldaLia\\Presto");
            if (key == null)
            {
                throw new RegKeyMissingException();
            }
            // The null-conditional operator turns a missing value into null instead of throwing,
            // so the check below can report it.
            String app_dir = key.GetValue("AppDir")?.ToString();
            key.Close();
            if (app_dir == null)
            {
                throw new RegKeyMissingException();
            }
            // A trailing backslash is appended so that FaceTrackingAlgo and the wizard receive a
            // directory prefix to which file names can be joined directly.
            app_dir += "\\";

            // Start AppCast check
            WebClient client = new WebClient();
            Uri appcast = new Uri(@"http://www.brightfield.example/presto/VegasAppcast.xml");
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(OnAppCastInfoDownloaded);
            // The download runs asynchronously, so the constructor continues at once and
            // OnAppCastInfoDownloaded runs later, whenever the response or an error arrives.
            client.DownloadStringAsync(appcast);
            Util.LogStringWithTimestamp("Check for updates: start");

            // check if this version has expired
            bool enable_processing = true;
            byte[] reg_id = new byte[256];
            // A status of 0 skips the whole block. Only -1 and -2 show the trial form. Any other
            // non-zero value just logs the text decoded from the 256-byte buffer passed in.
            int days_left = FaceDetectDLL.DaysLeft(reg_id);
            Util.LogStringWithTimestamp("DaysLeft: status = " + days_left);
            if (days_left != 0)
            {
                string reg_id_s = Encoding.UTF8.GetString(reg_id);
                Util.LogString(reg_id_s + "\n");
                bool is32 = System.IntPtr.Size == 4;
                bool isWoW64 = Util.IsWoW64();
                if (days_left == -1 || days_left == -2)
                {
                    TrialManagerForm form = new TrialManagerForm(reg_id_s, is32, isWoW64);
                    // With -2, the form's continue option is disabled and processing is switched
                    // off. The flag reaches the wizard below through EnableProcessing, and
                    // processing stays blocked even after the dialog closes.
                    if (days_left == -2)
                    {
                        form.disableContinue();
                        enable_processing = false;
                    }
                    // ShowDialog is modal, so the rest of the constructor, including all event
                    // wiring, waits until the user closes the form.
                    form.ShowDialog();
                }
            }
            Util.LogStringWithTimestamp("DaysLeft: finish");

            // OnClose undoes the two project subscriptions added next and disposes the wizard.
            Closed += new EventHandler(OnClose);
            m_vegas.ProjectClosed += new EventHandler(OnProjectClose);
            m_vegas.ProjectOpened += new EventHandler(OnProjectOpen);

            // Each algorithm reports progress through OnPrestoProgress and failure through
            // OnPrestoFailure. Failure sets m_cancelled, which OnProcessPresentation checks
            // between stages.
            m_face_track_algo = new FaceTrackingAlgo(vegas, app_dir);
            m_face_track_algo.TrackingProgress += new ProgressEventHandler(OnPrestoProgress);
            m_face_track_algo.TrackingSuccess += new EventHandler(OnPrestoSuccess);
            m_face_track_algo.TrackingFailed += new EventHandler(OnPrestoFailure);

            m_slide_sync_algo = new SlideSyncAlgo(vegas);
            m_slide_sync_algo.SlideSyncProgress += new ProgressEventHandler(OnPrestoProgress);
            m_slide_sync_algo.SlideSyncSuccess += new EventHandler(OnPrestoSuccess);
            m_slide_sync_algo.SlideSyncFailure += new EventHandler(OnPrestoFailure);

            m_layout_algo = new LayoutAlgo(vegas);

            m_wizard = new PrestoWizard();
            m_wizard.EnableProcessing = enable_processing;
            m_wizard.ProcessProject += new EventHandler(OnProcessPresentation);
            // Three handlers share the cancel button: one sets this control's m_cancelled flag,
            // and the other two let each running algorithm stop its own work.
            m_wizard.CancelButtonClicked += new EventHandler(OnPrestoCancelled);
            m_wizard.CancelButtonClicked += new EventHandler(m_slide_sync_algo.OnSyncCancelled);
            m_wizard.CancelButtonClicked += new EventHandler(m_face_track_algo.OnTrackingCancelled);
            m_wizard.PresenterOptionsChanged += new LayoutUpdateEventHandler(OnApplyPresenterOptions);
            m_wizard.SlideOptionsChanged += new LayoutUpdateEventHandler(OnApplySlideOptions);
            m_wizard.SlideLayoutChanged += new LayoutUpdateEventHandler(OnApplyLayout);
            m_wizard.ResetLayout += new EventHandler(OnResetLayout);
            m_wizard.Dock = DockStyle.Fill;
            // Init receives the layout list from the LayoutAlgo built just above, which is why
            // m_layout_algo is created before the wizard is initialised.
            m_wizard.Init(vegas, app_dir, m_layout_algo.Layouts);
            m_wizard.ClearTrackingResults += new EventHandler(OnClearTrackingResults);
            m_wizard.ClearSlideSyncResults += new EventHandler(OnClearSlideSyncResults);
            m_wizard.SaveModel += new EventHandler(OnSaveModel);
            m_wizard.RunPluralEyes += new EventHandler(OnRunPluralEyes);
            AllowDrop = true;
        }

        private void OnClose(object sender, EventArgs e)
        {
            // Removing a newly created delegate works because delegate equality compares the
            // target object and method, so it matches the instances subscribed in the constructor.
            m_vegas.ProjectClosed -= new EventHandler(OnProjectClose);
            m_vegas.ProjectOpened -= new EventHandler(OnProjectOpen);
            m_wizard.Dispose();
        }
        #endregion

        /// <summary>
        /// Returns quietly on cancellation and logs download errors. Any parsing failure, such as a
        /// missing enclosure element or a non-numeric version, is caught and logged rather than
        /// thrown back into the event.
        /// </summary>
        private void OnAppCastInfoDownloaded(object sender, DownloadStringCompletedEventArgs args)
        {
            if (args.Cancelled)
                return;

            if (args.Error != null)
            {
                Util.LogStringWithTimestamp("\nCheck for updates error: " + args.Error.ToString());
                return;
            }

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A null XmlResolver stops the parser from fetching any external resource named in
                // the downloaded document.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(args.Result);
                XmlElement element = (XmlElement)xmlDoc.SelectSingleNode(".//enclosure");
                String appcast_build = element.GetAttribute("appcast:version");
                Util.LogString("\nCheck for updates: AppCast version: " + element.GetAttribute("appcast:version"));

                int build_num = Convert.ToInt32(appcast_build, CultureInfo.InvariantCulture);
                // The release-notes form is shown only when the advertised build number is
                // strictly greater than this hard-coded value. An equal or lower number shows
                // nothing.
                if (build_num > 3834)
                {
                    // Display info about new update
                    XmlElement notes_link = (XmlElement)xmlDoc.SelectSingleNode(".//releaseNotesLink");
                    String link = notes_link.InnerText;
                    ReleaseNotesForm form = new ReleaseNotesForm(link);
                    form.ShowDialog();
                }
            }
            catch(Exception ex)
            {
                Util.LogString("\nCheck for updates: AppCast Error: " + ex.ToString());
            }
            finally
            {
                // This runs only when the try block was entered. The cancelled and error returns
                // above skip the finish log line.
                Util.LogStringWithTimestamp("Check for updates: finish");
            }
        }

        #region Overrides

        //*********************************************************
        // DefaultDockWindowStyle
        //*********************************************************

        public override DockWindowStyle DefaultDockWindowStyle
        {
            get
            {
                return DockWindowStyle.FixedBottom;
            }
        }

        //*********************************************************
        // DefaultFloatingSize
        //*********************************************************

        // On first display, Vegas will use DefaultFloatingSize
        // to size the window.

        public override Size DefaultFloatingSize
        {
            get
            {
                // Pads the wizard's minimum size by 20 pixels each way so the floating window
                // opens slightly larger than its content.
                return m_wizard.MinimumSize + new Size(20, 20);
            }
        }
        #endregion

        #region Private Methods

        //*********************************************************
        // OnLoad
        //*********************************************************

        protected override void OnLoad(System.EventArgs e)
        {
            // The wizard is added to the controls before the project-open logic runs, and
            // OnProjectOpen is called directly so that a project already open when the panel loads
            // gets its settings and results loaded.
            Controls.Add(m_wizard);
            OnProjectOpen(this, null);
        }

        //*********************************************************
        // OnProjectClose
        //*********************************************************

        private void OnProjectClose(object sender, EventArgs e)
        {
            // File.Delete does not throw for a file that no longer exists. A file that is still in
            // use is left, so that it does not stop the rest.
            foreach (string path in m_slide_sync_algo.TempFiles)
            {
                // Each delete has its own try, so one failing path does not stop the remaining
                // files in either list from being deleted.
                try { File.Delete(path); } catch (Exception) { }
            }
            foreach (string path in m_face_track_algo.TempFiles)
            {
                try { File.Delete(path); } catch (Exception) { }
            }
        }

        //*********************************************************
        // OnProjectOpen
        //*********************************************************

        private void OnProjectOpen(object sender, EventArgs e)
        {
            // Returns when no project is loaded, which can happen when this is called from OnLoad.
            if (m_vegas.Project == null)
            {
                return;
            }

            String project_path = m_vegas.Project.IsUntitled ? "(untitled)" : m_vegas.Project.FilePath;
            Util.LogStringWithTimestamp("OnProjectOpen start: " + project_path);

            // The wizard is refreshed first because the calls that follow read its
            // PresenterVideoTrack, ModelPath and stored tracking and slide-sync strings.
            m_wizard.OnProjectOpen(sender, e);
            m_face_track_algo.OnProjectOpen();
            m_slide_sync_algo.OnProjectOpen();
            m_layout_algo.OnProjectOpen(m_wizard.PresenterVideoTrack);

            m_face_track_algo.LoadModel(m_wizard.ModelPath, false);
            m_face_track_algo.LoadTrackingResults(m_wizard.PresenterVideoTrack, m_wizard.TrackingResultsString);
            m_slide_sync_algo.LoadSlideSyncData(m_wizard.SlideSyncResultsString);

            Util.LogStringWithTimestamp("OnProjectOpen end");
        }

        #region Processing

        /*********************************************************/

        // The progress numbers aren't particularly accurate; but it doesn't really matter
        private const int m_num_stages = 7;
        /// <summary>
        /// Relative weights for the seven stages, summing to 100. OnProcessPresentation copies
        /// them, lowers skipped stages to 1 and rescales them into percentages.
        /// </summary>
        private int[] m_stage_progress = new int[] { 13, 13, 50, 1, 6, 16, 1 };

        /// <summary>
        /// Shared flag set by the cancel button, by algorithm failure events and by errors inside
        /// OnProcessPresentation. Each stage checks it before running.
        /// </summary>
        private bool m_cancelled;
        /// <summary>
        /// Index of the current stage. It is used both as an index into the scaled stage weights
        /// and, plus one, as the stage number shown to the user.
        /// </summary>
        private int m_stage;
        /// <summary>
        /// Cumulative progress percentage. A stage's share is added after it, whether it ran or was
        /// skipped, so later stages start from the right base.
        /// </summary>
        private int m_progress;                 

        private void NextStage(String comment)
        {
            // The stage number is displayed one-based, for example m_stage 2 shows "Stage 3 of 7".
            String s = "Stage " + (m_stage + 1).ToString(CultureInfo.CurrentCulture) + " of " + m_num_stages + ": " + comment;
            m_wizard.SetProgress(m_progress);
            m_wizard.SetStageInfo(s);
        }

        /// <summary>
        /// Also called from stage 0 of processing with a null EventArgs to wipe earlier results
        /// before re-rendering. Any failure marks the undo block cancelled.
        /// </summary>
        private void OnClearTrackingResults(object sender, EventArgs e)
        {
            using (UndoBlock block = new UndoBlock("Clear Presto Tracking Results"))
            {
                try
                {
                    Util.LogString("Clear tracking results start");
                    // The cleared range runs from the first presenter event's start to the last
                    // event's end. An empty or null track throws here and lands in the catch
                    // below.
                    if (!m_face_track_algo.ClearTrackingResults(m_wizard.PresenterVideoTrack, m_wizard.PresenterVideoTrack.Events[0].Start, m_wizard.PresenterVideoTrack.Events.Last().End))
                    {
                        String message = "ClearTrackingResults failed";
                        Util.ShowError(message);
                        block.Cancel = true;
                        return;
                    }

                    if (m_wizard.MaskTrack != null)
                    {
                        VideoTrack mask_track = m_wizard.MaskTrack;
                        // The wizard's reference is cleared before the track is removed, so the
                        // wizard no longer points at the deleted mask track.
                        m_wizard.MaskTrack = null;
                        m_layout_algo.RemoveMaskTrack(mask_track);
                    }

                    Envelope pan_crop_envelope = m_wizard.PresenterVideoTrack.Envelopes.FindByType(EnvelopeType.VideoPanCrop);
                    if (pan_crop_envelope != null)
                    {
                        // The presenter track's pan/crop envelope, if present, is removed together
                        // with the tracking results.
                        m_wizard.PresenterVideoTrack.Envelopes.Remove(pan_crop_envelope);
                    }

                    // Nulling the stored results string makes the next processing run track the
                    // presenter again, because track_presenter requires it to be null.
                    m_wizard.TrackingResultsString = null;
                    m_wizard.SaveSettings(null);

                    m_vegas.UpdateUI();

                    Util.LogString("Clear tracking results end");
                }
                catch (Exception ex)
                {
                    Util.ShowError(ex.ToString());
                    block.Cancel = true;
                    return;
                }
            }            
        }

        private void OnClearSlideSyncResults(object sender, EventArgs e)
        {
            using (UndoBlock block = new UndoBlock("Clear Presto Slide Sync Results"))
            {
                try
                {
                    Util.LogString("Clear slide sync results start");
                    // Nulling the stored slide-sync string makes sync_slides true again on the
                    // next processing run, provided the checkbox is checked.
                    m_wizard.SlideSyncResultsString = null;
                    m_wizard.SaveSettings(null);
                    Util.LogString("Clear slide sync results end");
                }
                catch (Exception ex)
                {
                    Util.ShowError(ex.ToString());
                    block.Cancel = true;
                    return;
                }
            }
        }

        private static string[] m_slide_file_types = new string[] { "*.png", "*.jpg", "*.bmp" };

        // SPP-9472: Delete PluralEyes markers because they confuse Presto
        private void OnRunPluralEyes(object sender, EventArgs e)
        {
            // Marker removal gets its own undo entry, which is closed before the external command
            // is invoked.
            using (var block = new UndoBlock("Remove PluralEyes markers"))
            {
                RemovePluralEyesMarkers();
            };
            m_vegas.InvokeCommand("Global", "Tools.PluralEyesLoaderCommand");
        }

        public void RemovePluralEyesMarkers()
        {
            try
            {
                // The match is a case-sensitive ordinal Contains on the label. The matches are
                // copied to a list first so that removing them does not change the collection
                // being enumerated.
                List<Marker> markers = m_vegas.Project.Markers.Where(m => m.Label.Contains("pluraleyes")).ToList();
                foreach (Marker m in markers)
                {
                    m_vegas.Project.Markers.Remove(m);
                }
                m_vegas.UpdateUI();
            }
            catch (Exception ex)
            {
                // Errors are shown to the user but not rethrown. A call made from processing
                // therefore does not set m_cancelled.
                Util.ShowError(ex.ToString());
            }
        }


        /// <summary>
        /// Validates the wizard's choices, then runs the stages in a fixed order inside one undo
        /// block. The block is cancelled if m_cancelled ends up true, and the transport loop region
        /// is always restored afterwards.
        /// </summary>
        private void OnProcessPresentation(object sender, EventArgs e)
        {
            m_stage = 0;
            m_progress = 0;

            VideoTrack presenter_track = m_wizard.PresenterVideoTrack;
            VideoTrack screen_track = m_wizard.ScreenVideoTrack;
            List<String> slide_paths = m_wizard.SlidePaths;
            // Tracking runs only when its checkbox is checked and no stored results exist. The
            // sync flag on the next line follows the same rule, so earlier results are reused
            // instead of being recomputed.
            bool track_presenter = m_wizard.TrackPresenterCheckBox.Checked && m_wizard.TrackingResultsString == null;
            bool sync_slides = m_wizard.SlideSyncCheckBox.Checked && m_wizard.SlideSyncResultsString == null;
            bool reset_sync = true;
            // m_cancelled starts true and is cleared only when every check passes, so it doubles
            // as the "validation failed" flag. The first failing check supplies the error text.
            m_cancelled = true;

            String error = null;
            if (m_vegas.Project.IsUntitled)
            {
                error = "Please save the project first.";
            }
            else if (presenter_track == null || screen_track == null)
            {
                error = "No tracks to process";
            }
            else if (presenter_track.Events.Count == 0)
            {
                error = "There are no video events on the presenter track";
            }
            else if (screen_track.Events.Count == 0)
            {
                error = "There are no video events on the screen track";
            }
            else if (slide_paths.Count == 0 && !m_wizard.NoSlidesCheckBox.Checked)
            {
                error = "No slide files (images) were found in the project resources";
            }
            else
            {
                m_cancelled = false;
            }

            if (m_cancelled)
            {
                Util.ShowError(error);
                m_wizard.ProgressFinished(false);
                return;
            }

            int screen_frame_height = 270;
            int presenter_frame_height = 320;

            // Save off the loop region so that we can restore it at the end
            Timecode loop_start = m_vegas.Transport.LoopRegionStart;
            Timecode loop_length = m_vegas.Transport.LoopRegionLength;

            Timecode transition_time = m_wizard.TransitionTime;

            // Save off the extents of the presenter track and the screen track separately.
            // When the screen track is rendered to a prores file at the exact same size 
            // as the original screen track, the render extents can be slightly different.
            Timecode ptrack_start = presenter_track.Events[0].Start;
            // The extents come from the first event's start and the last event's end, so they
            // assume events are listed in timeline order.
            Timecode ptrack_end = presenter_track.Events[presenter_track.Events.Count - 1].End;
            Timecode strack_start = screen_track.Events[0].Start;
            Timecode strack_end = screen_track.Events[screen_track.Events.Count - 1].End;

            // Calculate progress per stage in proportion to total progress n
            int[] stage_progress = new int[m_stage_progress.Length];
            m_stage_progress.CopyTo(stage_progress, 0);
            // A skipped job keeps weight 1 in each of its stages. For example, with tracking only,
            // the weights become 13, 1, 50, 1, 1, 1, 1.
            if (!sync_slides)
            {
                stage_progress[1] = 1;
                stage_progress[3] = 1;
                stage_progress[4] = 1;
                stage_progress[5] = 1;
                stage_progress[6] = 1;
            }
            if (!track_presenter)
            {
                stage_progress[0] = 1;
                stage_progress[2] = 1;
            }

            int total_progress = stage_progress.Sum();
            for (int i = 0; i < stage_progress.Length; i++)
            {
                // Integer division scales the weights into percentages that can total less than
                // 100. For example, the weights 13, 1, 50, 1, 1, 1, 1 sum to 68 and become 19, 1,
                // 73, 1, 1, 1, 1, which total 97.
                stage_progress[i] = stage_progress[i] * 100 / total_progress;
            }

            RenderedVideo video;

            // Every change made by the stages falls inside this one undo entry. The finally block
            // cancels the entry when any stage fails or the user cancels.
            using (UndoBlock block = new UndoBlock("Presto Processing"))
            {
                try
                {
                    List<RenderedVideo> tracking_videos = new List<RenderedVideo>();

                    //*************************************
                    // STAGE 0: Render Presenter Track
                    //*************************************
                    if (!m_cancelled && track_presenter)
                    {
                        try
                        {
                            NextStage("Render presenter track");

                            //*************************************
                            // SUB-STAGE: Render Track In Parts
                            //*************************************
                            m_vegas.Transport.LoopRegionStart = ptrack_start;
                            // The loop region is set to the presenter track's extent before
                            // rendering, and the finally block puts back the values saved above.
                            m_vegas.Transport.LoopRegionLength = ptrack_end - ptrack_start;
                            OnClearTrackingResults(this, null);

                            foreach (VideoEvent video_event in presenter_track.Events)
                            {
                                // Each presenter event is rendered on its own. The loop stops at
                                // the first failed render, which sets m_cancelled and skips every
                                // later stage.
                                video = new RenderedVideo(m_vegas, presenter_track, presenter_frame_height, m_face_track_algo.TrackingData.TrackingPeriod, "P", video_event);
                                if (!video.RenderSuccess)
                                {
                                    m_cancelled = true;
                                    break;
                                }
                                tracking_videos.Add(video);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors here are caught locally, so only m_cancelled carries the
                            // failure forward to the remaining stages.
                            Util.ShowError(ex.ToString());
                            m_cancelled = true;
                        }
                    }

                    // The stage index advances and its share is added even when the stage was
                    // skipped, keeping later stages' progress bases consistent.
                    m_progress += stage_progress[m_stage++];

                    //*************************************
                    // STAGE 1: Render Screen Track
                    //*************************************
                    RenderedVideo screen_video = null;
                    if (!m_cancelled && sync_slides)
                    {
                        try
                        {
                            NextStage("Render screen track");

                            m_vegas.Transport.LoopRegionStart = strack_start;
                            m_vegas.Transport.LoopRegionLength = strack_end - strack_start;
                            // The screen track is rendered as a whole, with no single event, using
                            // the same frame height that stage 3 later passes to PrepareSlides.
                            // screen_video stays null when slide sync is off.
                            screen_video = new RenderedVideo(m_vegas, screen_track, screen_frame_height, m_slide_sync_algo.SlideSamplePeriod, "s", null);
                            if (!screen_video.RenderSuccess)
                            {
                                m_cancelled = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Util.ShowError(ex.ToString());
                            m_cancelled = true;
                        }
                    }

                    m_progress += stage_progress[m_stage++];

                    //*************************************
                    // Remove Plural Eyes Markers
                    //*************************************
                    if (!m_cancelled)
                    {
                        // The same marker removal used before the external command runs here
                        // inside the processing undo block.
                        RemovePluralEyesMarkers();
                    }

                    //*************************************
                    // STAGE 2: Track Presenter Face(s)
                    //*************************************
                    if (!m_cancelled && track_presenter)
                    {
                        NextStage("Track presenter");

                        m_vegas.Transport.LoopRegionStart = ptrack_start;
                        m_vegas.Transport.LoopRegionLength = ptrack_end - ptrack_start;

                        // Track receives the current progress base and this stage's share so it
                        // can report progress within that range. Cancel or failure events raised
                        // during the call can set m_cancelled.
                        m_face_track_algo.Track(tracking_videos, m_wizard.PresenterSize, m_progress, stage_progress[m_stage], m_wizard.Debugging());

                        // Results are saved only when no cancel or failure event arrived during
                        // tracking, so a partial result is never persisted.
                        if (!m_cancelled)
                        {
                            m_wizard.TrackingResultsString = m_face_track_algo.SaveTrackingResults();
                            m_wizard.SaveSettings(null);
                        }
                    }

                    m_progress += stage_progress[m_stage++];

                    //*************************************
                    // STAGE 3: Prepare Slides
                    //*************************************
                    if (!m_cancelled && sync_slides)
                    {
                        NextStage("Prepare slides");

                        // The same screen_frame_height value is passed here and to the screen render
                        // in stage 1.
                        m_slide_sync_algo.PrepareSlides(slide_paths, screen_frame_height, m_progress, stage_progress[m_stage]);
                    }

                    m_progress += stage_progress[m_stage++];

                    //*************************************
                    // STAGE 4: Auto Register
                    //*************************************
                    if (!m_cancelled && sync_slides)
                    {
                        NextStage("Slide/screen registration");

                        // Disable the tracking overlay while running AutoRegister
                        // because it causes the presenter track to flicker black
                        // screen if the tracking invalidation rect changes
                        screen_track.Solo = true;

                        // The message box appears only when registration failed and the user had
                        // not cancelled. A cancelled run skips both the message and the fallback
                        // below.
                        if (!m_slide_sync_algo.AutoRegister(screen_video, new ReadOnlyCollection<String>(slide_paths), m_progress, stage_progress[m_stage]) && !m_cancelled)
                        {
                            MessageBox.Show("Presto was unable to register the screen to the slides\n\n"
                                            + "If the screen does not fill the whole frame, use the pan-crop tool to crop the screen video "
                                            + "so that just the screen is visible, and try processing again.", "Brightfield Labs Presto", MessageBoxButtons.OK);

                            // Disable the slide sync algorithm because just using tracking overlays still looks better than no overlays
                            if (track_presenter)
                            {
                                // When tracking also ran, slide sync is dropped and the run
                                // continues with tracking alone. reset_sync becomes false, so
                                // ProgressFinished receives false at the end. Without tracking,
                                // the whole run is cancelled.
                                sync_slides = false;
                                reset_sync = false;
                            }
                            else
                            {
                                m_cancelled = true;
                            }
                        }

                        // Solo is switched back off on every path that entered this stage and did
                        // not throw.
                        screen_track.Solo = false;
                    }

                    m_progress += stage_progress[m_stage++];

                    //*************************************
                    // STAGE 5: Slide Synchronization
                    //*************************************
                    if (!m_cancelled && sync_slides != false)
                    {
                        NextStage("Synchronize slides");

                        m_vegas.Transport.LoopRegionStart = strack_start;
                        m_vegas.Transport.LoopRegionLength = strack_end - strack_start;
                        m_slide_sync_algo.SlideSync(screen_track, m_progress, stage_progress[m_stage]);

                        // PopulateSlideTrack returns the track to use for slides, and the wizard
                        // stores it for stage 6 and for later layout updates.
                        m_wizard.SlideTrack = m_slide_sync_algo.SlideSyncData.PopulateSlideTrack(m_vegas.Project, m_wizard.SlideTrack, screen_track, slide_paths, m_wizard.SlideMarkerOptionChecked, transition_time, m_wizard.Transition, m_wizard.Preset);
                    }
                    else if (m_wizard.NoSlidesCheckBox.Checked)
                    {
                        // In no-slides mode the screen track itself acts as the slide track,
                        // composited with Add mode.
                        m_wizard.SlideTrack = screen_track;
                        screen_track.CompositeMode = CompositeMode.Add;
                    }
 
                    m_progress += stage_progress[m_stage++];

                    //*************************************
                    // STAGE 6: Apply Track layout
                    //*************************************
                    if (!m_cancelled)
                    {
                        // This stage needs at least one of slide sync, tracking or no-slides mode.
                        // If slide sync was dropped in stage 4, tracking keeps this branch alive.
                        if (sync_slides || track_presenter || m_wizard.NoSlidesCheckBox.Checked)
                        {
                            NextStage("Finalize presentation");

                            // A default layout sequence is built from the presenter extents only
                            // when the wizard has none, so an existing user layout is kept.
                            if (m_wizard.LayoutSequence.Count == 0)
                            {
                                m_wizard.LayoutSequence = m_layout_algo.GetDefaultLayoutSequence(m_wizard.PresenterOnLeft.Value, ptrack_start, ptrack_end, m_wizard.TransitionTime, screen_track, presenter_track, m_wizard.SlideTrack, m_face_track_algo.GetNoTrackingRegions());
                            }
                            if (m_face_track_algo.TrackingData != null)
                            {
                                m_face_track_algo.TrackingData.ApplyPanCrop(m_wizard.PresenterSize, m_wizard.LayoutSequence, false, transition_time, m_wizard.Debugging());
                                m_wizard.TrackingResultsString = m_face_track_algo.SaveTrackingResults();
                            }

                            ApplyAudioOptions();

                            VideoTrack temp_mask_track = m_wizard.MaskTrack;
                            // The mask track is passed by ref. The wizard's copy is updated only
                            // on success, and a failure cancels the whole run.
                            if (m_layout_algo.ApplyLayout(m_wizard.LayoutSequence, m_wizard.PresenterOnLeft.Value, transition_time, m_wizard.PanCropAspectRatio,
                                                          m_wizard.ShadowCheckBox.Checked, m_wizard.SpotlightCheckBox.Checked, screen_track, presenter_track, m_wizard.SlideTrack, ref temp_mask_track))
                            {
                                m_wizard.MaskTrack = temp_mask_track;
                            }
                            else
                            {
                                m_cancelled = true;
                            }
                        }
                    }

                    m_progress += stage_progress[m_stage++];

                    //*************************************
                    // STAGE 7
                    //*************************************
                    if (!m_cancelled)
                    {
                        // persist slide sync results
                        if (sync_slides)
                        {
                            // If slide sync was dropped in stage 4, neither branch runs and the
                            // stored slide-sync string stays as it was.
                            m_wizard.SlideSyncResultsString = m_slide_sync_algo.GetSlideSyncDataString();
                        }
                        else if (m_wizard.NoSlidesCheckBox.Checked)
                        {
                            m_wizard.SlideSyncResultsString = null;
                        }
                        m_wizard.SaveSettings(null);
                    }
                }
                catch (Exception ex)
                {
                    Util.ShowError(ex.ToString());
                    m_cancelled = true;
                }
                finally
                {
                    if (m_cancelled)
                    {
                        // Cancelling the block discards the changes made by the stages when any
                        // stage failed or the user cancelled.
                        block.Cancel = true;
                    }

                    // Restore the preferred loop region
                    m_vegas.Transport.LoopRegionStart = loop_start;
                    m_vegas.Transport.LoopRegionLength = loop_length;
                    // The cursor is moved to the start of the restored loop region.
                    m_vegas.Transport.CursorPosition = loop_start;
                }
            }

            // True is passed only when the run finished without cancellation and slide sync was
            // not abandoned during registration.
            m_wizard.ProgressFinished(reset_sync && !m_cancelled);
        }

        /// <summary>
        /// Assuming that only one audio track can be at a time OnCameraView or OnScreenView,
        /// this function mutes all audio tracks, and then unmutes the audio track that
        /// should be on.
        /// </summary>
        private void ApplyAudioOptions()
        {
            // Fade settings are always applied. Mute states change only when a primary audio track
            // is chosen, and then exactly that audio track is left unmuted.
            m_layout_algo.SetAudioFadeInOut();
            if (m_wizard.PrimaryAudioTrack != null)
            {
                foreach (Track track in m_vegas.Project.Tracks)
                {
                    if (track.IsAudio())
                    {
                        track.Mute = true;
                    }
                }
                m_wizard.PrimaryAudioTrack.Mute = false;
            }
        }

        #endregion

        #region Interact with Presto Control

        /// <summary>
        /// The null-track check runs before the undo block is opened, so a missing track adds no
        /// undo entry.
        /// </summary>
        private void OnApplyLayout(object sender, LayoutUpdateEventArgs e)
        {
            VideoTrack presenter_track = m_wizard.PresenterVideoTrack;
            VideoTrack screen_track = m_wizard.ScreenVideoTrack;
            VideoTrack slide_track = m_wizard.SlideTrack;

            VideoTrack temp_mask_track = m_wizard.MaskTrack;

            if (presenter_track == null || screen_track == null || slide_track == null)
            {
                Util.ShowError("Unexpected null track");
                return;
            }

            using (UndoBlock block = new UndoBlock("Apply Presto Layout"))
            {
                try
                {
                    // StartProjectChange is paired with EndProjectChange in the finally block, so
                    // the end call runs on success, failure and error alike.
                    m_wizard.StartProjectChange();

                    bool apply_layout = true;
                    // Apply pan-crop first because watermark track position is based on presenter track
                    if (m_face_track_algo.TrackingData != null)
                    {
                        // A null EventArgs counts as "do not restore keyframes", so ApplyPanCrop
                        // then receives true.
                        bool restore_keyframes = e == null ? false : e.RestoreKeyframes;
                        // Tracking data is reloaded from the stored string before pan/crop is
                        // applied, so the result depends on the saved results rather than on
                        // earlier in-memory changes.
                        m_face_track_algo.LoadTrackingResults(m_wizard.PresenterVideoTrack, m_wizard.TrackingResultsString);
                        apply_layout = m_face_track_algo.TrackingData.ApplyPanCrop(m_wizard.PresenterSize, m_wizard.LayoutSequence, 
                            !restore_keyframes, m_wizard.TransitionTime, m_wizard.Debugging());
                        if (apply_layout)
                        {
                            m_wizard.TrackingResultsString = m_face_track_algo.SaveTrackingResults();
                        }
                    }

                    // If ApplyPanCrop returned false, the layout, audio options and slide refresh
                    // are skipped. The settings are still saved and the undo block is not
                    // cancelled.
                    if (apply_layout)
                    {
                        ApplyAudioOptions();

                        if (!m_layout_algo.ApplyLayout(m_wizard.LayoutSequence, m_wizard.PresenterOnLeft.Value, m_wizard.TransitionTime, m_wizard.PanCropAspectRatio, 
                                                  m_wizard.ShadowCheckBox.Checked, m_wizard.SpotlightCheckBox.Checked, screen_track, presenter_track, slide_track, ref temp_mask_track))
                        {
                            // A failed layout cancels the undo block, and the slide-track refresh
                            // in the other branch does not run.
                            block.Cancel = true;
                        }
                        else
                        {
                            m_wizard.MaskTrack = temp_mask_track;
                            SlideSyncAlgo.RefreshSlideTrack(m_vegas.Project, slide_track, m_wizard.SlidePaths, m_wizard.SlideMarkerOptionChecked, m_wizard.TransitionTime, m_wizard.Transition, m_wizard.Preset);
                        }
                    }

                    m_wizard.SaveSettings(null);
                }
                catch (Exception ex)
                {
                    Util.ShowError(ex.ToString());
                    block.Cancel = true;
                }
                finally
                {
                    m_wizard.EndProjectChange();
                }
            }
        }

        /// <summary>
        /// Reloads tracking results, reapplies pan/crop, then audio options and the layout.
        /// </summary>
        private void OnApplyPresenterOptions(object sender, LayoutUpdateEventArgs e)
        {
            using (UndoBlock block = new UndoBlock("Apply Presenter Options"))
            {
                try
                {
                    m_wizard.StartProjectChange();

                    VideoTrack presenter_track = m_wizard.PresenterVideoTrack;
                    VideoTrack screen_track = m_wizard.ScreenVideoTrack;
                    VideoTrack slide_track = m_wizard.SlideTrack;

                    if (presenter_track == null || screen_track == null || slide_track == null)
                    {
                        Util.ShowError("Unexpected null track");
                        // This return happens inside try, so the finally block still calls
                        // EndProjectChange and the undo block is not cancelled.
                        return;
                    }
                    
                    // Apply pan-crop first because watermark track position is based on presenter track
                    bool restore_keyframes = e == null ? false : e.RestoreKeyframes;
                    // Unlike OnApplyLayout, the results are loaded before the TrackingData check,
                    // so data stored in the wizard can be picked up even when none was loaded
                    // before.
                    m_face_track_algo.LoadTrackingResults(m_wizard.PresenterVideoTrack, m_wizard.TrackingResultsString);
                    if (m_face_track_algo.TrackingData != null)
                    {
                        // The return value of ApplyPanCrop is not checked here, so the layout is
                        // applied regardless.
                        m_face_track_algo.TrackingData.ApplyPanCrop(m_wizard.PresenterSize, m_wizard.LayoutSequence,
                            !restore_keyframes, m_wizard.TransitionTime, m_wizard.Debugging());
                        m_wizard.TrackingResultsString = m_face_track_algo.SaveTrackingResults();
                    }

                    if (presenter_track != null && screen_track != null && slide_track != null)
                    {
                        ApplyAudioOptions();

                        VideoTrack temp_mask_track = m_wizard.MaskTrack;
                        // When ApplyLayout fails, MaskTrack keeps its old value and the undo block
                        // is not cancelled.
                        if (m_layout_algo.ApplyLayout(m_wizard.LayoutSequence, m_wizard.PresenterOnLeft.Value, m_wizard.TransitionTime, m_wizard.PanCropAspectRatio,
                                                  m_wizard.ShadowCheckBox.Checked, m_wizard.SpotlightCheckBox.Checked, screen_track, presenter_track, slide_track, ref temp_mask_track))
                        {
                            m_wizard.MaskTrack = temp_mask_track;
                        }
                    }

                    m_wizard.SaveSettings(null);
                }
                catch (Exception ex)
                {
                    Util.ShowError(ex.ToString());
                    block.Cancel = true;
                }
                finally
                {
                    m_wizard.EndProjectChange();
                }
            }
        }

        private void OnApplySlideOptions(object sender, LayoutUpdateEventArgs e)
        {
            // Returns before any undo entry exists when there is no screen track or no slide-sync
            // data loaded, so slide options only act after a sync has produced data.
            if (m_wizard.ScreenVideoTrack == null || m_slide_sync_algo.SlideSyncData == null)
            {
                return;
            }

            using (UndoBlock block = new UndoBlock("Apply Slide Options"))
            {
                try
                {
                    m_wizard.StartProjectChange();

                    VideoTrack presenter_track = m_wizard.PresenterVideoTrack;
                    VideoTrack screen_track = m_wizard.ScreenVideoTrack;
                    VideoTrack slide_track = m_wizard.SlideTrack;

                    if (presenter_track == null || screen_track == null || slide_track == null)
                    {
                        Util.ShowError("Unexpected null track");
                        return;
                    }

                    // The slide track is refreshed before the audio options and layout are
                    // reapplied.
                    SlideSyncAlgo.RefreshSlideTrack(m_vegas.Project, slide_track, m_wizard.SlidePaths, m_wizard.SlideMarkerOptionChecked, m_wizard.TransitionTime, m_wizard.Transition, m_wizard.Preset);

                    if (presenter_track != null && screen_track != null && slide_track != null)
                    {
                        ApplyAudioOptions();

                        VideoTrack temp_mask_track = m_wizard.MaskTrack;
                        if (m_layout_algo.ApplyLayout(m_wizard.LayoutSequence, m_wizard.PresenterOnLeft.Value, m_wizard.TransitionTime, m_wizard.PanCropAspectRatio, m_wizard.ShadowCheckBox.Checked, 
                                                  m_wizard.SpotlightCheckBox.Checked, screen_track, presenter_track, slide_track, ref temp_mask_track))
                        {
                            m_wizard.MaskTrack = temp_mask_track;
                        }
                    }

                    m_wizard.SaveSettings(null);
                }
                catch (Exception ex)
                {
                    Util.ShowError(ex.ToString());
                    block.Cancel = true;
                }
                finally
                {
                    m_wizard.EndProjectChange();
                }
            }
        }

        private void OnResetLayout(object sender, System.EventArgs e)
        {
            // Replaces the layout sequence with a fresh default. Unlike the processing stage, it
            // passes null for the two timecodes instead of the presenter extents.
            m_wizard.LayoutSequence = m_layout_algo.GetDefaultLayoutSequence(m_wizard.PresenterOnLeft.Value, null, null, m_wizard.TransitionTime, m_wizard.ScreenVideoTrack, m_wizard.PresenterVideoTrack, m_wizard.SlideTrack, m_face_track_algo.GetNoTrackingRegions());
        }

        private void OnPrestoCancelled(object sender, EventArgs e)
        {
            // Only sets the flag. The running stage finishes its current work, and later stages
            // then see the flag and are skipped.
            m_cancelled = true;
        }

        private void OnPrestoFailure(object sender, EventArgs e)
        {
            // Algorithm failure is handled the same way as a user cancel: processing stops at the
            // next stage check and the undo block is cancelled.
            m_cancelled = true;
        }

        private void OnPrestoSuccess(object sender, EventArgs e)
        {
        }

        private void OnPrestoProgress(object sender, ProgressEventArgs e)
        {
            // Progress from both algorithms goes straight to the wizard's progress display.
            m_wizard.OnProgress(e);
        }

        #region Face Tracking

        private void OnSaveModel(object sender, EventArgs e)
        {
            // Delegates to the face-tracking object.
            m_face_track_algo.SaveModel();
        }

        private void OnModelSelectionChanged(object sender, EventArgs e)
        {
            // Reloads the face model from the wizard's current path, passing false as at project
            // open.
            m_face_track_algo.LoadModel(m_wizard.ModelPath, false);
        }

        private void OnDeleteTempFiles(object sender, EventArgs e)
        {
            // Asks the rendered-video helper to delete the temporary files for the presenter track
            // and the screen track.
            RenderedVideo.DeleteTempFiles(m_wizard.PresenterVideoTrack);
            RenderedVideo.DeleteTempFiles(m_wizard.ScreenVideoTrack);
        }

        #endregion
        #endregion
        #endregion

        /// <summary>
        /// The algorithm objects, the host object and the wizard are set once in the constructor
        /// and shared by every handler in this class.
        /// </summary>
        FaceTrackingAlgo m_face_track_algo;
        SlideSyncAlgo m_slide_sync_algo;
        LayoutAlgo m_layout_algo;
        Vegas m_vegas;
        PrestoWizard m_wizard;
    }
}
