/*
 * Adds user-chosen media files to paired video and audio tracks and keeps the wizard's state with
 * the project: UI and track choices are saved into it, read back on open, and refreshed in the
 * slide and layout views. SaveSettings copies controls and fields into a PrestoProjectSettings
 * bound to the current project. It also flattens the layout sequence, slide file names and
 * per-media tracking data into delimited strings. LoadSettings reverses this, then reattaches
 * slide marks and tracking data to media-pool items matched by bare file name. OnProjectOpen runs
 * LoadSettings first, then the track, media and layout refreshes, and last clears
 * m_settings_changed so restoring is not counted as an edit.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Sony.Vegas;
using System.IO;
using System.Globalization;

#endregion Using directives

namespace Presto
{
    using System.Runtime.CompilerServices;

    #region Public Types

    /// <summary>
    /// The application's main Wizard component
    /// </summary>

    public partial class PrestoWizard : UserControl
    {
        #region Private Methods

        /// <summary>
        /// Inserts every chosen file at the cursor, one after another, inside one undo block. A
        /// guid with a value and a null track makes this call create a track and pass it and the
        /// guid to MarkTrack. A null track with no guid leaves that media kind out. Tracks are
        /// passed by ref so created tracks reach the caller. result becomes true once the file
        /// dialog is confirmed, and the missing-video abort returns false.
        /// </summary>
        private bool AddMedia(ref VideoTrack video_track, ref AudioTrack audio_track,
                              Guid? video_track_guid, Guid? audio_track_guid, string label,
                              bool match_frame_rate)
        {
            bool result = false;
            // These flags record which tracks this call created, so the finally block clears only
            // those from the ref parameters after an abort.
            bool temp_created_video_track = false;
            bool temp_created_audio_track = false;
            // Set only by the two aborts inside the undo block; cancelling the file dialog leaves
            // it false, so created tracks stay in the ref parameters then.
            bool cancelled = false;

            try
            {
                // Paired with EndProjectChange in the finally block, so the change is closed on
                // early return and on exception too.
                StartProjectChange();
                using (var undo = new UndoBlock("Add " + label + " Media"))
                {
                    // deselect all tracks (New items will be selected)
                    foreach (Track t in m_vegas.Project.Tracks)
                    {
                        t.Selected = false;
                    }
                    // what to do if there are no tracks to add the media to
                    if (video_track_guid.HasValue && video_track == null)
                    {
                        // Passing Tracks.Count as the index appends the new track after all
                        // existing ones; it is named from the label, e.g. label "Screen" gives
                        // "Screen video".
                        video_track = new VideoTrack(m_vegas.Project.Tracks.Count, label + " video");
                        temp_created_video_track = true;
                        m_vegas.Project.Tracks.Add(video_track);
                        PrestoProjectSettings.MarkTrack(null, video_track, video_track_guid.Value);
                        // A newly created track is empty, so the cursor moves to time zero and
                        // media on it starts at the project start.
                        m_vegas.Transport.CursorPosition = TimecodeExt.TimeZero;
                        m_vegas.Transport.ViewCursor(true);
                    }
                    if (audio_track_guid.HasValue && audio_track == null)
                    {
                        audio_track = new AudioTrack(m_vegas.Project.Tracks.Count, label + " audio");
                        temp_created_audio_track = true;
                        m_vegas.Project.Tracks.Add(audio_track);
                        PrestoProjectSettings.MarkTrack(null, audio_track, audio_track_guid.Value);
                        m_vegas.Transport.CursorPosition = TimecodeExt.TimeZero;
                        m_vegas.Transport.ViewCursor(true);
                    }
                    if (video_track != null)
                        video_track.Selected = true;
                    if (audio_track != null)
                        audio_track.Selected = true;


                    // The prompt appears only if a target track already has events; OK keeps the
                    // current cursor as the insert point.
                    if (((video_track != null) && (video_track.Events.Count > 0)) ||
                        ((audio_track != null) && (audio_track.Events.Count > 0)))
                    {
                        var show_message_result = MessageBox.Show(
                            "One or both tracks already contain one or more events.\n\n" +
                            "Do you want to insert the new media at the current cursor position?",
                            "Contoso Presto", MessageBoxButtons.OKCancel);
                        if (show_message_result == DialogResult.Cancel)
                        {
                            // Cancelling the undo block and setting cancelled makes the finally
                            // block drop any tracks created above; the return still runs finally.
                            undo.Cancel = true;
                            cancelled = true;
                            return false;
                        }
                    }


                    string[] files;

                    // files receives the chosen paths; each is later looked up in the media pool
                    // by full path.
                    DialogResult show_dialog_result = m_vegas.OpenFileDialog(null, true, out files);

                    // The undo block is cancelled, but result stays false and cancelled stays
                    // false.
                    if (show_dialog_result == DialogResult.Cancel)
                    {
                        undo.Cancel = true;
                    }
                    else
                    {
                        result = true;

                        foreach (string s in files)
                        {
                            Util.LogString("AddMedia " + label + ": " + s);
                            // A path with no matching media-pool entry is skipped without a
                            // message.
                            Media media = m_vegas.Project.MediaPool.Find(s);

                            if (media != null)
                            {
                                // max_end starts at the cursor and grows to the later end of this
                                // file's events. Example: cursor at 10 s, video 30 s, audio 31 s
                                // gives max_end 41 s, where the next file starts.
                                Timecode max_end = m_vegas.Transport.CursorPosition;

                                // video portion of file
                                VideoEvent video_event = null;
                                AudioEvent audio_event = null;

                                if (video_track != null)
                                {
                                    // Only the first video stream of the file is used; any further
                                    // streams are ignored.
                                    var video_stream = media.GetVideoStreamByIndex(0);
                                    if (video_stream != null)
                                    {
                                        video_event = video_track.AddVideoEvent(m_vegas.Transport.CursorPosition,
                                                                                video_stream.Length);
                                        video_event.AddTake(video_stream);
                                        m_vegas.UpdateUI();

                                        max_end = TimecodeExt.max(max_end, video_event.End);

                                        // Events.Count is 1 only right after the first event lands
                                        // on this track, so only that first clip sets the project
                                        // frame rate, and only if its rate is above 1.0.
                                        if (match_frame_rate && video_track.Events.Count == 1 &&
                                            video_stream.FrameRate > 1.0)
                                        {
                                            m_vegas.Project.Video.FrameRate = video_stream.FrameRate;
                                        }
                                    }
                                        // file has no video track
                                    else if (video_track_guid.HasValue)
                                    {
                                        // A file without video aborts the whole call when a video
                                        // guid was given; cancelling the undo block also takes
                                        // back files added earlier in this loop. With an existing
                                        // track and no guid, the file is simply treated as
                                        // audio-only.
                                        Util.ShowError("A selected file does not contain any video: " + s);
                                        undo.Cancel = true;
                                        cancelled = true;
                                        return false;
                                    }
                                }

                                // audio portion of file
                                if (audio_track != null)
                                {
                                    // As with video, only audio stream index 0 is read.
                                    var audio_stream = media.GetAudioStreamByIndex(0);
                                    if (audio_stream != null)
                                    {
                                        audio_event = audio_track.AddAudioEvent(m_vegas.Transport.CursorPosition,
                                                                                audio_stream.Length);
                                        audio_event.AddTake(audio_stream);
                                        m_vegas.UpdateUI();

                                        max_end = TimecodeExt.max(max_end, audio_event.End);
                                    }
                                        // no audio in file
                                    else if (video_event != null && audio_track_guid.HasValue)
                                    {
                                        // Shown only when this file produced a video event and an
                                        // audio guid was given; the file's video stays on the
                                        // timeline and the loop continues.
                                        MessageBox.Show(
                                            "WARNING: A selected file does not contain any audio: " + s +
                                            "\n\nPluralEyes requires each video file to have an audio track for use in synchronizing events.",
                                            "Contoso Presto", MessageBoxButtons.OK);

                                        Util.LogString("No audio found in: " + s);
                                    }
                                }

                                // Group video and audio together
                                if (video_event != null && audio_event != null)
                                {
                                    // Grouping happens only when the same file produced both a
                                    // video and an audio event.
                                    var group = new TrackEventGroup();
                                    m_vegas.Project.Groups.Add(group);

                                    group.Add(video_event);
                                    group.Add(audio_event);
                                }

                                // set cursor to end of the new media
                                m_vegas.Transport.CursorPosition = max_end;
                                m_vegas.Transport.ViewCursor(true);

                                // Set for each inserted file, so the wizard treats the project as
                                // edited even if SaveSettings below fails.
                                m_settings_changed = true;
                            }
                        }

                        // Settings are written once after all files, not per file.
                        SaveSettings(null);
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions are shown and swallowed; result keeps the value it had when the throw
                // happened.
                Util.ShowError(exc.ToString());
            }
            finally
            {
                EndProjectChange();
                Cursor = Cursors.Default;

                // Only tracks created by this call are nulled, so tracks the caller passed in are
                // kept.
                if (cancelled)
                {
                    if (temp_created_video_track)
                        video_track = null;
                    if (temp_created_audio_track)
                        audio_track = null;
                }
            }

            return result;
        }

        /// <summary>
        /// A fresh settings object is filled from controls and fields and then written through its
        /// SaveSettings. button may be null, as the internal callers pass. m_settings_changed is
        /// cleared only after the write returns.
        /// </summary>
        public void SaveSettings(Button button)
        {
            var settings = new PrestoProjectSettings(m_vegas.Project);

            // BuildAtSave is read from the new settings object here, not written to it.
            BuildAtSave = settings.BuildAtSave;

            settings.PresenterOnLeft = PresenterOnLeft;
            settings.ShadowEffect = ShadowCheckBox.Checked;
            settings.SpotlightEffect = SpotlightCheckBox.Checked;
            settings.SlideMarkers = SlideMarkerCheckBox.Checked;
            settings.TransitionTime = TransitionTimeControl.Value;
            // as string yields null when nothing is selected or the item is not a string.
            settings.TransitionPlugInName = TransitionComboBox.SelectedItem as string;
            settings.TransitionPresetName = TransitionSubSelectionBox.SelectedItem as string;
            settings.PresenterVideoTrack = m_presenter_video_track;
            settings.PresenterAudioTrack = m_presenter_audio_track;
            settings.ScreenVideoTrack = m_screen_video_track;
            settings.ScreenAudioTrack = m_screen_audio_track;
            settings.SlideTrack = SlideTrack;
            settings.MaskTrack = MaskTrack;
            settings.PrimaryAudioTrack = m_primary_audio_track;
            settings.MixAudio = MixAudio;
            settings.PresenterSize = PresenterSize;
            settings.TrackingResultsString = TrackingResultsString;
            settings.SlideSyncResultsString = SlideSyncResultsString;
            settings.LayoutSequenceString = LayoutSequenceToString(LayoutSequence);
            settings.NoSlides = NoSlidesCheckBox.Checked;
            settings.TracksSynced = TrackSyncCheckBox.Checked;
            settings.AutoTracking = TrackPresenterCheckBox.Checked;
            settings.AutoSlideSync = SlideSyncCheckBox.Checked;

            // Directories are stripped and names joined with ';', e.g. paths ending in s1.png and
            // s2.png give "s1.png;s2.png"; an empty list gives "".
            var filenames = SlidePaths.Select(x => Path.GetFileName(x));
            settings.SlideFileNamesString = "";
            foreach (var name in filenames)
            {
                settings.SlideFileNamesString += name + ";";
            }
            settings.SlideFileNamesString = settings.SlideFileNamesString.TrimEnd(';');
            // Gathered from every media-pool item at save time, not from the wizard's fields.
            settings.AllMediaTrackingDataString = CollectTrackingDataFromMedia();

            settings.SaveSettings();
            
            Util.MomentaryDisable(button);
            m_settings_changed = false;
        }

        /// <summary>
        /// m_loading_settings stays true while values are pushed into controls and is reset at the
        /// end. Each media-level restore at the end runs in its own undo block.
        /// </summary>
        private void LoadSettings()
        {
            m_loading_settings = true;

            var settings = new PrestoProjectSettings(m_vegas.Project);

            settings.LoadSettings();

            BuildAtSave = settings.BuildAtSave;
            Util.LogString("Loaded settings from project created by build " + BuildAtSave.ToString(CultureInfo.InvariantCulture));

            PresenterSize = settings.PresenterSize;
            TrackingResultsString = settings.TrackingResultsString;
            SlideSyncResultsString = settings.SlideSyncResultsString;

            m_presenter_video_track = settings.PresenterVideoTrack;
            m_presenter_audio_track = settings.PresenterAudioTrack;
            m_screen_video_track = settings.ScreenVideoTrack;
            m_screen_audio_track = settings.ScreenAudioTrack;
            SlideTrack = settings.SlideTrack;
            MaskTrack = settings.MaskTrack;
            m_primary_audio_track = settings.PrimaryAudioTrack;
            MixAudio = settings.MixAudio;
            // Entries are matched to m_layouts by label, so m_layouts must already be filled;
            // unknown labels are dropped.
            LayoutSequence = LayoutSequenceFromString(settings.LayoutSequenceString, m_layouts);
            ShadowCheckBox.Checked = settings.ShadowEffect;
            SpotlightCheckBox.Checked = settings.SpotlightEffect;
            SlideMarkerCheckBox.Checked = settings.SlideMarkers;
            NoSlidesCheckBox.Checked = settings.NoSlides;
            // The sync box is also checked when stored tracking results exist, even if the saved
            // flag was false.
            TrackSyncCheckBox.Checked = settings.TracksSynced || settings.TrackingResultsString != null;
            TrackPresenterCheckBox.Checked = settings.AutoTracking;
            SlideSyncCheckBox.Checked = settings.AutoSlideSync;
            TransitionTimeControl.Value = settings.TransitionTime;
            // IndexOf gives -1 for a name not in the list, including null, and the first plug-in
            // is chosen instead.
            int index = TransitionComboBox.Items.IndexOf(settings.TransitionPlugInName);

            if (index >= 0)
            {
                TransitionComboBox.SelectedIndex = index;
            }
            else
            {
                TransitionComboBox.SelectedIndex = 0;
            }

            // The preset list may be empty, so the fallback applies only when it has items;
            // otherwise the selection is left as it is.
            index = TransitionSubSelectionBox.Items.IndexOf(settings.TransitionPresetName);

            if (index >= 0)
            {
                TransitionSubSelectionBox.SelectedIndex = index;
            }
            else if (TransitionSubSelectionBox.Items.Count > 0)
            {
                TransitionSubSelectionBox.SelectedIndex = 0;
            }

            PresenterOnLeft = settings.PresenterOnLeft;

            // A null side means no choice was saved, so both radio buttons are cleared.
            if (PresenterOnLeft == null)
            {
                PresenterLeftRadioButton.Checked = false;
                PresenterRightRadioButton.Checked = false;
            }
            else
            {
                PresenterLeftRadioButton.Checked = PresenterOnLeft.Value;
                PresenterRightRadioButton.Checked = !PresenterOnLeft.Value;
            }

            // Redrawn only after PresenterSize and the layout sequence are restored, so the views
            // show the loaded values.
            RefreshPresenterImage();
            RefreshLayoutSequenceView();

            // Media marks come last; both helpers only fill media that has no value yet.
            MarkSlideFileNames(settings.SlideFileNamesString);
            AttachTrackingDataToMedia(settings.AllMediaTrackingDataString);

            m_loading_settings = false;
        }

        /// <summary>
        /// Media is matched by file name only, so same-named files in different folders are all
        /// marked. Every mark stores 0, and GetMarkedSlides checks only that a value exists.
        /// </summary>
        private void MarkSlideFileNames(string filenames_string)
        {
            if (filenames_string == null || filenames_string.Length == 0)
                return;

            using (var undo = new UndoBlock("Restore Presto slide list"))
            {
                string[] listed_names = filenames_string.Split(';');

                foreach (Media m in m_vegas.Project.MediaPool)
                {
                    var filename = Path.GetFileName(m.FilePath);

                    if (listed_names.Contains(filename))
                    {
                        int slide_index = 0;

                        // An existing mark is kept, so reloading never overwrites it.
                        if (m.CustomData.GetObject(m_slide_guid) == null)
                        {
                            m.CustomData.SetObject(m_slide_guid, slide_index);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects "name:data|name:data" as written by CollectTrackingDataFromMedia. An entry with
        /// no ':' makes pair[1] throw IndexOutOfRangeException. Text after a second ':' in an entry
        /// is dropped.
        /// </summary>
        private void AttachTrackingDataToMedia(string all_tracking_data_sets)
        {
            if (all_tracking_data_sets == null || all_tracking_data_sets.Length == 0)
                return;

            using (var undo = new UndoBlock("Restore Presto tracking data"))
            {
                var data_sets = all_tracking_data_sets.Split('|');
                var mediafilename_list = new List<string>();
                var trackingdata_list = new List<string>();

                foreach (var each_set in data_sets)
                {
                    var pair = each_set.Split(':');

                    mediafilename_list.Add(pair[0]);
                    trackingdata_list.Add(pair[1]);
                }

                foreach (Media m in m_vegas.Project.MediaPool)
                {
                    var filename = Path.GetFileName(m.FilePath);

                    // With duplicate names in the string, IndexOf returns the first, so only that
                    // entry's data is used.
                    int index = mediafilename_list.IndexOf(filename);

                    // Media that already holds tracking data keeps it.
                    if (index >= 0 &&
                        m.CustomData.GetObject(TrackingResults.TrackingDataGuid) == null)
                    {
                        m.CustomData.SetObject(TrackingResults.TrackingDataGuid, trackingdata_list[index]);
                    }
                }
            }
        }

        /// <summary>
        /// Example: a.mp4 holding "X" and b.mp4 holding "Y" give "a.mp4:X|b.mp4:Y". A value that is
        /// not a string becomes null through as, which leaves a "name:" entry.
        /// </summary>
        private string CollectTrackingDataFromMedia()
        {
            string result = "";

            foreach (Media m in m_vegas.Project.MediaPool)
            {
                var object_value = m.CustomData.GetObject(TrackingResults.TrackingDataGuid);
                if (object_value != null)
                {
                    var data_string = object_value as string;
                    result += Path.GetFileName(m.FilePath) + ":" + data_string + "|";
                }
            }

            // Trim removes the trailing separator; with no tracking data in the pool the result is
            // "".
            result = result.Trim('|');
            return result;
        }

        public void SetProgress(int progress)
        {
            // The label is set before the bar, so a value outside the bar's Minimum..Maximum
            // throws ArgumentOutOfRangeException after the text has changed.
            ProgressLabel.Text = progress.ToString(CultureInfo.CurrentCulture) + "%";
            ProgressBar.Value = progress;
        }

        public void SetStageInfo(string text)
        {
            StageInfoLabel.Text = text;
            // DoEvents pumps pending messages so the label repaints during long work on the UI
            // thread; other queued UI events can also run here.
            Application.DoEvents();
        }

        public event EventHandler ProcessProject;

        /// <summary>
        /// Each entry is "milliseconds,effect,label" in ascending time, because SortedDictionary
        /// enumerates in key order. F0 rounds, e.g. 1234.6 ms with effect 1 and label L gives
        /// "1235,1,L". Entries are joined with ';'.
        /// </summary>
        public static string LayoutSequenceToString(SortedDictionary<Timecode, LayoutItem> sequence)
        {
            string result = "";
            foreach (var item in sequence)
            {
                result += String.Format(CultureInfo.InvariantCulture, "{0:F0},{1:D},{2};", item.Key.ToMilliseconds(),
                                        (int) item.Value.Effect, item.Value.Layout.Label);
            }
            result = result.TrimEnd(';');
            return result;
        }

        /// <summary>
        /// Fields are read in the order written by LayoutSequenceToString. Items with fewer than
        /// three fields, such as the lone "" from an empty input, are skipped. A non-numeric field
        /// throws FormatException. Two entries that land on the same frame make Add throw
        /// ArgumentException.
        /// </summary>
        public static SortedDictionary<Timecode, LayoutItem> LayoutSequenceFromString(string input,
                                                                                      ReadOnlyCollection<Layout>
                                                                                          layouts)
        {
            var sequence = new SortedDictionary<Timecode, LayoutItem>();

            string[] items = input.Split(';');
            foreach (string item in items)
            {
                string[] values = item.Split(',');

                if (values.Length >= 3)
                {
                    var time = new Timecode(double.Parse(values[0], CultureInfo.InvariantCulture));
                    // Turning the time into a frame count and back snaps it to a frame boundary
                    // before it is used as a key.
                    time = Timecode.FromFrames(time.FrameCount);
                    var layout = new LayoutItem((LayoutItem.LayoutEffect) (int.Parse(values[1], CultureInfo.InvariantCulture)),
                        layouts.FirstOrDefault(x => x.Label == values[2]));
                    if (layout.Layout != null)
                    {
                        sequence.Add(time, layout);
                    }
                }
            }

            return sequence;
        }

        private void RefreshPresenterImage()
        {
            // The ratio ppi*Height turns m_size_* units into panel pixels. Both offset lines scale
            // by the panel height, and the horizontal centre is m_size_aspect/2 of that height.
            double ppi = 1.0f/m_size_height;

            int oldbottom = PresenterImagePanel.Bottom;
            // Height follows width through the aspect ratio, and the old bottom is restored, so
            // the panel grows upward; e.g. width 160 and aspect 16/9 give height 90.
            PresenterImagePanel.Height = (int) (PresenterImagePanel.Width/m_size_aspect);
            PresenterImagePanel.Top = oldbottom - PresenterImagePanel.Height;

            double scale = ppi*PresenterImagePanel.Height/m_face_diameter;
            PresenterSizePicture.Width = (int) (PresenterSizePicture.Image.Size.Width*scale);
            PresenterSizePicture.Height = (int) (PresenterSizePicture.Image.Size.Height*scale);
            // With m_size_LR and m_size_UD both 0 the face center lands on the panel center.
            // Non-zero values move it by those amounts times ppi*Height pixels.
            PresenterSizePicture.Left = (int) (
                                             ((m_size_aspect/2.0f) - (m_size_LR*ppi))*PresenterImagePanel.Height -
                                             m_face_center.X*scale);
            PresenterSizePicture.Top = (int) (
                                           (0.5f - (m_size_UD*ppi))*PresenterImagePanel.Height - m_face_center.Y*scale);

            // The resize strip and its label are re-anchored above the panel's new top.
            ResizePanel.Top = PresenterImagePanel.Top - ResizePanel.Height;
            ResizeLabel.Top = ResizePanel.Top - 2;
        }

        /// <summary>
        /// New rows are built first, and the ListView is rebuilt only if a row differs, so an
        /// unchanged sequence keeps the current selection.
        /// </summary>
        private void RefreshLayoutSequenceView()
        {
            var new_items = new List<ListViewItem>();

            foreach (var item in LayoutSequence)
            {
                // convert item.Key.ToSeconds() to the format "h:m:ss"
                double seconds = item.Key.ToSeconds();

                // Each part is truncated, not rounded; e.g. 3725.9 s gives 1, 2 and 5, shown as
                // "1:02:05".
                int hours = (int) (seconds/3600);
                int minutes = (int) ((seconds - hours*3600)/60);
                int ss = (int) (seconds - hours*3600 - minutes*60);

                var cursor_time = String.Format(CultureInfo.InvariantCulture, "{0:D}:{1:D2}:{2:D2}",
                                                hours, minutes, ss);

                string[] row = {cursor_time, item.Value.Layout.Description, item.Value.Effect.ToString()};
                var element = new ListViewItem(row);

                new_items.Add(element);
            }

            // determine whether the items have changed
            // use a direct compare of row counts and column values instead of a full array compare, for performance
            bool items_changed = new_items.Count != LayoutSequenceView.Items.Count;

            for (int i = 0; i < new_items.Count && !items_changed; i++)
            {
                var new_item = new_items[i];
                var old_item = LayoutSequenceView.Items[i];

                // Only the three column texts are compared; a difference in any of them triggers
                // the rebuild.
                items_changed |= !new_item.SubItems[0].Text.Equals(old_item.SubItems[0].Text) ||
                                 !new_item.SubItems[1].Text.Equals(old_item.SubItems[1].Text) ||
                                 !new_item.SubItems[2].Text.Equals(old_item.SubItems[2].Text);
            }

            if (items_changed)
            {
                Util.LogString("Layout sequence changed");

                LayoutSequenceView.Items.Clear();                                
                foreach (var item in new_items)
                {
                    var row = "";
                    for (int i = 0; i < 3; i++)
                    {
                        // Each row is logged as the three column texts, each preceded by a tab.
                        row += "\t" + item.SubItems[i].Text;
                    }
                    Util.LogString(row);

                    LayoutSequenceView.Items.Add(item);
                }
            }
        }

        private LayoutItem.LayoutEffect GetLayoutEffectSelection()
        {
            LayoutItem.LayoutEffect result;

            // Any state other than the transition button checked counts as a cut.
            if (TransitionRadioButton.Checked)
                result = LayoutItem.LayoutEffect.Transition;
            else
                result = LayoutItem.LayoutEffect.Cut;

            return result;
        }

        private void SetLayoutEffectSelection(LayoutItem.LayoutEffect effect)
        {
            // Effect values other than these two leave both radio buttons unchanged.
            switch (effect)
            {
                case LayoutItem.LayoutEffect.Transition:
                    TransitionRadioButton.Checked = true;
                    break;
                case LayoutItem.LayoutEffect.Cut:
                    CutRadioButton.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// selected_indices must be non-empty and valid in the refreshed view, and
        /// SlideLayoutChanged must have a subscriber; otherwise this throws.
        /// </summary>
        private void SlideLayoutRefresh(List<int> selected_indices)
        {
            // The view is rebuilt first so the indices refer to the new items, then listeners are
            // told, then the selection is restored.
            RefreshLayoutSequenceView();
            SlideLayoutChanged(this, null);

            foreach (int index in selected_indices)
                LayoutSequenceView.Items[index].Selected = true;
            LayoutSequenceView.Focus();

            LayoutSequenceView.Items[selected_indices.First()].EnsureVisible();
        }

        private void SetVideoProperties(RadioButton button)
        {
            ProjectVideoProperties video = m_vegas.Project.Video;
            // The RenderSpecs key whose radio button is the given one is looked up; the first
            // match wins.
            var new_render_settings =
                m_render_options.FirstOrDefault(kvp => kvp.Value == button);

            RenderSpecs settings = new_render_settings.Key;

            // The project is changed only when the chosen specs differ from its current width,
            // height and pixel aspect, so selecting the current format does nothing.
            if (
                settings !=
                new RenderSpecs(video.Width, video.Height, video.PixelAspectRatio))
            {
                using (var undo = new UndoBlock("Change Project Video Properties"))
                {
                    video.Width = settings.Resolution.Width;
                    video.Height = settings.Resolution.Height;
                    video.PixelAspectRatio = settings.PixelAspectRatio;
                    m_vegas.UpdateUI();
                    // Listeners are told inside the same undo block as the size change.
                    SlideLayoutChanged(this, null);
                }
                ManageFormatButtons();
            }
        }

        private void SetLayoutTemplateIndex(int index)
        {
            // An index outside m_layouts is ignored, leaving the current template selected.
            if (index >= 0 && index < m_layouts.Count)
            {
                m_selected_layout_index = index;
                LayoutPictureBox.Image = m_layouts[index].Picture;
                LayoutTextBox.Text = m_layouts[index].Description;

                ManageLayoutButtons();
            }
        }

        /// <summary>
        /// Looks up full paths in the media pool and marks only unmarked items with 0 under
        /// m_slide_guid. Missing media is logged and skipped. Settings are saved while the undo
        /// block is still open.
        /// </summary>
        private void MarkSlideMedia(List<string> slide_list)
        {
            using (var undo = new UndoBlock("Mark Presto slide files"))
            {
                foreach (var filename in slide_list)
                {
                    Media m = m_vegas.Project.MediaPool.Find(filename);
                    if (m != null)
                    {
                        var slide_index = 0;

                        if (m.CustomData.GetObject(m_slide_guid) == null)
                        {
                            m.CustomData.SetObject(m_slide_guid, slide_index);
                        }
                    }
                    else
                    {
                        Util.LogString("MarkSlideFiles error: Unexpected missing media: " + filename);
                    }
                }
                SaveSettings(null);
            }
        }

        /// <summary>
        /// Returns full paths of every media item carrying a slide mark, in media-pool order; the
        /// stored value is not checked.
        /// </summary>
        private List<string> GetMarkedSlides()
        {
            var result = new List<string>();

            foreach (Media m in m_vegas.Project.MediaPool)
            {
                if (m.CustomData.GetObject(m_slide_guid) != null)
                    result.Add(m.FilePath);
            }

            return result;
        }


        /// <summary>
        /// Collects, in event order, the file names of SlideTrack events whose active take is one
        /// of SlidePaths. It replaces UsedSlideList only if the count or any name differs. Returns
        /// whether it changed; any exception is logged and gives false.
        /// </summary>
        private bool RefreshUsedSlideList()
        {
            bool result = false;

            try
            {
                List<string> usedSlideList = new List<string>();

                var video_track = this.SlideTrack;

                if (video_track != null)
                {
                    foreach (var t in video_track.Events)
                    {
                        if (SlidePaths.Contains(t.ActiveTake.MediaPath))
                        {
                            usedSlideList.Add(Path.GetFileName(t.ActiveTake.MediaPath));
                        }
                    }
                }

                result = UsedSlideList.Count != usedSlideList.Count;

                for (int i = 0; i < UsedSlideList.Count && !result; i++)
                {
                    result = !UsedSlideList[i].Equals(usedSlideList[i]);
                }

                if (result)
                    UsedSlideList = usedSlideList;
            }
            catch (Exception exc) { Util.LogString(exc.ToString()); }

            return result;
        }

        /// <summary>
        /// A null slide_list keeps the current SlidePaths. A new list triggers a full rebuild with
        /// thumbnails. If only the used set changed, items are relabeled in place, which needs
        /// SlideListView items in the same order as SlidePaths.
        /// </summary>
        private void RefreshSlideListView(List<string> slide_list)
        {
            bool slides_changed = false;

            if (slide_list != null)
            {
                slides_changed = SlidePaths.Count != slide_list.Count;
                for (int i = 0; i < SlidePaths.Count && !slides_changed; i++)
                    slides_changed |= !SlidePaths[i].Equals(slide_list[i]);

                if (slides_changed)
                    SlidePaths = slide_list;
            }

            SelectAllSlidesButton.Enabled = SlidePaths.Count > 0;
            ClearAllSlidesButton.Enabled = SlidePaths.Count > 0;

            // The no-slides option is offered only while the slide list is empty.
            NoSlidesCheckBox.Visible = (SlidePaths.Count == 0);

            bool usedlist_changed = RefreshUsedSlideList();

            if (!slides_changed && usedlist_changed != false)
            {
                for (int i = 0; i < SlidePaths.Count; i++)
                {
                    string filename = Path.GetFileName(SlidePaths[i]);
                    if (UsedSlideList.Contains(filename))
                        filename += " (used)";
                    SlideListView.Items[i].Text = filename;
                }
            }
            else if (slides_changed)
            {
                try
                {
                    // The wait cursor is reset in finally even if the rebuild throws.
                    Cursor = Cursors.WaitCursor;

                    SlideListView.Items.Clear();
                    SlideImageList.Images.Clear();

                    foreach (string file in SlidePaths)
                    {
                        try
                        {
                            string filename = Path.GetFileName(file);
                            if (UsedSlideList.Contains(filename))
                                filename += " (used)";

                            ListViewItem item = SlideListView.Items.Add(filename);

                            {
                                Util.LogString("Slide file: " + file);
                                Image image = Util.GetImage(file);
                                // A file that cannot be loaded still gets a list item, only
                                // without a thumbnail; a per-file exception is logged and the loop
                                // goes on.
                                if (image == null)
                                {
                                    Util.LogString("RefreshSlideListView: unable to load image: " + file);
                                }
                                else
                                {
                                    SlideImageList.Images.Add(image);
                                    item.ImageIndex = (SlideImageList.Images.Count - 1);

                                    // The first image sets the thumbnail width from its aspect at
                                    // the current height; e.g. height 48 and a 1024x768 image give
                                    // 64x48.
                                    if (SlideImageList.Images.Count == 1)
                                        SlideImageList.ImageSize =
                                            new Size(
                                                SlideImageList.ImageSize.Height*image.Width/image.Height,
                                                SlideImageList.ImageSize.Height);
                                }
                            }
                        }
                        catch (Exception exc) { Util.LogString(exc.ToString()); }
                    }
                }
                catch (Exception exc) { Util.LogString(exc.ToString()); }
                finally
                {
                    Cursor = Cursors.Default;
                }
            }

            // Evaluated on every call, whichever branch ran above.
            RemoveSlideFilesButton.Enabled = AnySlideListViewItemsChecked();
        }

        private bool AnySlideListViewItemsChecked()
        {
            foreach (ListViewItem item in SlideListView.Items)
            {
                if (item != null && item.Checked)
                    return true;
            }
            return false;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// LoadSettings must run first so the track, media and layout refreshes use the restored
        /// values. The dirty flag is cleared last so restoring is not counted as an edit. The
        /// opening tab is the defaults tab, capped at m_valid_tab_range.
        /// </summary>
        public void OnProjectOpen(object sender, EventArgs e)
        {
            LoadSettings();
            SetProgress(0);
            OnTracksChanged(sender, e);
            OnMediaPoolChanged(sender, e);
            RefreshLayoutSequenceView();
            m_settings_changed = false;
            m_pluraleyes_running = false;

            WizardTabs.SelectedIndex = Math.Min((int)WTID.DEFAULTS, m_valid_tab_range);
        }

        private void OnProjectClose(object sender, EventArgs e)
        {
            // Disposing and nulling the save timer means nothing is left pending after the project
            // closes.
            if (m_project_save_timer != null)
            {
                m_project_save_timer.Dispose();
                m_project_save_timer = null;
            }
        }

        #endregion Public Methods
    }

    #endregion Public Types
}
