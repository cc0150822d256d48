/*
 * Handles the wizard control's host-project events and its own control events. Project changes
 * (tracks, track events, media pool, markers) rebuild the track selectors and slide list and
 * re-evaluate reachable tabs through ManageTabCompletion. Buttons, check boxes and combo boxes
 * update shared fields such as the selected tracks, MixAudio, the presenter size values and
 * m_settings_changed, and raise the public events that outside code subscribes to. Tab navigation
 * keeps WizardTabs.SelectedIndex at or below m_valid_tab_range and saves pending edits in an undo
 * block on each tab change. Processing runs synchronously, reports through OnProgress and ends in
 * ProgressFinished, and m_presto_processing blocks settings reloads in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Globalization;

using Sony.Vegas;

namespace Presto
{
    public partial class PrestoWizard : UserControl
    {
        #region event handlers

        /// <summary>
        /// Rebuilds the three track combo boxes from the project's tracks and restores their
        /// selections. Index 0 of each box is the "New Track" entry, followed by matching tracks in
        /// project order. For example, with video tracks V1 and V2 and one audio track A1, the
        /// presenter and screen boxes hold New Track, V1, V2, and the audio box holds New Track,
        /// A1. Setting SelectedIndex raises the selector handlers, which mark settings changed only
        /// when the chosen track differs from the stored field.
        /// </summary>
        public void OnTracksChanged(object sender, EventArgs e)
        {
            // LoadSettings is called only when neither a project switch nor a processing run is
            // under way; otherwise the current field values are kept as they are.
            if (!m_project_changing && !m_presto_processing)
            {
                // track removing also uncheck the tracks
                LoadSettings();
            }

            // Get audio and video track lists.
            List<Track> video_tracks = (from t in m_vegas.Project.Tracks
                                        where t.IsVideo()
                                        select t).ToList();

            List<Track> audio_tracks = (from t in m_vegas.Project.Tracks
                                        where t.IsAudio()
                                        select t).ToList();

            // Start with track 1 instead of 0
            PresenterTrackBox.Items.Clear();
            PresenterTrackBox.Items.Add("New Track");

            ScreenTrackBox.Items.Clear();
            ScreenTrackBox.Items.Add("New Track");

            AudioTrackBox.Items.Clear();
            AudioTrackBox.Items.Add("New Track");

            // Each project track is visited once in project order. A track that is neither video
            // nor audio is left out of every box.
            foreach (Track track in m_vegas.Project.Tracks)
            {
                string text = TrackText(track);
                if (track.IsVideo())
                {
                    PresenterTrackBox.Items.Add(text);
                    ScreenTrackBox.Items.Add(text);
                }
                else if (track.IsAudio())
                {
                    AudioTrackBox.Items.Add(text);
                }
            }

            // The two LINQ lists are used only for these counts; the box items come from the loop
            // above.
            int video_track_count = video_tracks.Count;

            // Only enable selectors if there are enough tracks available
            PresenterTrackBox.Enabled = (video_track_count > 0) && (TrackingResultsString == null);
            // The screen selector needs at least two video tracks. Each video selector also stays
            // disabled while its results string (tracking or slide sync) is non-null.
            ScreenTrackBox.Enabled = (video_track_count > 1) && (SlideSyncResultsString == null);

            int audio_track_count = audio_tracks.Count;
            if (audio_track_count > 1)
            {
                // Mix is appended after all the audio tracks, and only when there are at least two
                // to mix, so when present it is always the last item.
                AudioTrackBox.Items.Add("Mix");
            }
            // A single audio track is enough to enable the box, but it then offers no Mix entry.
            AudioTrackBox.Enabled = (audio_track_count > 0);

            // Select ...
            PresenterTrackBox.SelectedIndex = GetSelectionIndexFromTrack(m_presenter_video_track, PresenterTrackBox);
            ScreenTrackBox.SelectedIndex = GetSelectionIndexFromTrack(m_screen_video_track, ScreenTrackBox);

            // The second condition allows us to support the older (no audio mixing) version of Presto
            if ((m_primary_audio_track == null) && (! MixAudio) && (AudioTrackBox.Items.Count > 1))
            {
                // ... the first audio track
                AudioTrackBox.SelectedIndex = 1;
            }
            else if (MixAudio)
            {
                // Count - 1 is the Mix entry whenever two or more audio tracks exist.
                AudioTrackBox.SelectedIndex = AudioTrackBox.Items.Count - 1;
            }
            else
            {
                AudioTrackBox.SelectedIndex = GetSelectionIndexFromTrack(m_primary_audio_track, AudioTrackBox);
            }

            // Both refreshes run last so that they see the selections just restored above.
            ManageTabCompletion();
            RefreshSlideListView(null);
        }

        /// <summary>
        /// Adding or removing track events can change which steps count as complete and which
        /// slides are in use, so both states are recomputed.
        /// </summary>
        private void OnTrackEventCountChanged(object sender, EventArgs e)
        {
            ManageTabCompletion();

            // Update media checkmarks
            RefreshSlideListView(null);
        }

        /// <summary>
        /// Rebuilds the slide file list when the media pool changes. Projects with BuildAtSave of
        /// 2945 or lower take every png, jpg or bmp still in the project as a slide, drop files
        /// ending in _Presto.png, and mark the rest via MarkSlideMedia. Later projects read back
        /// only media already marked as slides through GetMarkedSlides. Either way the list is
        /// sorted with Util.ComparePath before the view and tab state are refreshed.
        /// </summary>
        private void OnMediaPoolChanged(object sender, EventArgs e)
        {
            Util.LogString("OnMediaPoolChanged");

            List<string> sorted_paths;

            if (BuildAtSave <= 2945)
            {
                // Set presentation slides from still files
                string[] extensions = {"*.png", "*.jpg", "*.bmp"};
                sorted_paths = VegasUtil.GetFilesFromProject(m_vegas.Project, extensions);

                // Ignore layout images (these are still in the project file, but we're not using
                // them any more).
                sorted_paths = (from path in sorted_paths
                                where ! path.EndsWith("_Presto.png")
                                select path).ToList();

                // Applies the same marking that AddSlideFilesButton_Click applies to files added
                // by the user.
                MarkSlideMedia(sorted_paths);
            }
            else
            {
                sorted_paths = GetMarkedSlides();
            }

            // Sort from the GUID-based slide images, which mess up the sort order we need
            sorted_paths.Sort(Util.ComparePath);

            RefreshSlideListView(sorted_paths);
            ManageTabCompletion();
        }

        /// <summary>
        /// Called for each progress report during processing. It updates the progress bar, lets
        /// pending window messages run so that the Cancel button can be clicked, moves the timeline
        /// cursor to the reported time, and swaps the preview image when needed.
        /// </summary>
        public void OnProgress(ProgressEventArgs e)
        {
            // SetProgress also processes window messages, which we need to do to
            // get cancel working.
            //
            SetProgress(e.Progress);

            Application.DoEvents();       // so that the UI can respond

            // Update cursor and preview area unless we're cancelling
            if (e.CurrentTime != null)
            {
                // A null CurrentTime leaves the cursor where it is. The following calls make the
                // timeline view follow the new cursor position.
                m_vegas.Transport.CursorPosition = e.CurrentTime;

                m_vegas.Transport.ViewCursor(true);
                m_vegas.UpdateUI();
            }

            // Only update the image if the image path changes, so that we don't hog
            // the CPU with needless image changes
            if (e.ImagePath == null || e.ImagePath != m_current_image_path || e.RefreshImage)
            {
                // The file is reloaded when the path changes, when RefreshImage is set, or when
                // the path is null; a null path simply clears the picture. For example, two
                // reports with the same path and RefreshImage false load the file only once.
                m_current_image_path = e.ImagePath;
                if (m_current_image_path == null)
                {
                    ProgressPictureBox.Image = null;
                }
                else
                {
                    try
                    {
                        ProgressPictureBox.Image = Util.GetImage(m_current_image_path);
                    }
                    catch (Exception)
                    {
                        // A failed load is only logged. The previous picture stays on screen, and
                        // because m_current_image_path already holds the new path, the load is not
                        // retried until the path changes or RefreshImage is set.
                        Util.LogString("Unable to open progress image: " + m_current_image_path);
                    }
                }
            }
        }


        /// <summary>
        /// Waits for the markers placed by the external sync run that PluralEyesButton_Click
        /// starts. While that run is flagged and the tracks are not yet marked synchronized, any
        /// marker whose label contains the tool's lowercase tag ends the wait. If any marker label
        /// in the project also contains "unsynced", the user is warned and left to tick the box;
        /// otherwise the box is ticked here. The running flag is then cleared, so later marker
        /// edits are ignored.
        /// </summary>
        private void OnMarkersChanged(object sender, EventArgs e)
        {
            if (m_pluraleyes_running)
            {
                if (TrackSyncCheckBox.Checked == false)
                {
                    int count = (from mark in m_vegas.Project.Markers
                                where mark.Label.Contains("pluraleyes")
                                select mark).Count();  // LINQ extension
                    if (count > 0)
                    {
                        if (m_vegas.Project.Markers.FirstOrDefault(
                            delegate(Marker m)
                            {
                                return m.Label.Contains("unsynced");
                            }
                            ) != null)
                        {
                            Util.LogString("PluralEyes placed unsynced markers");

                            MessageBox.Show("Warning: PluralEyes was not able to sync all of your media.\n\n" +
                                    "You may need to run PluralEyes again with different option settings.\n\n" +
                                    "If you are satisfied with the sync results, check the \"Tracks are synchronized\" checkbox.", "Example Media Presto", MessageBoxButtons.OK);
                        }
                        else
                        {
                            Util.LogStringWithTimestamp("PluralEyes placed markers");
                            // Checking the box raises TrackSyncCheckBox_CheckedChanged, which
                            // saves settings in an undo block unless settings are loading.
                            TrackSyncCheckBox.Checked = true;
                        }
                        m_pluraleyes_running = false;
                        ManageTabCompletion();
                    }
                }
            }
        }

        /// <summary>
        /// Once the project has a file path, m_project_save_timer is disposed and the field is
        /// cleared, and tab completion is re-evaluated so that steps which need a saved project can
        /// open.
        /// </summary>
        private void OnCheckProjectSaved(object sender, EventArgs e)
        {
            if (m_vegas.Project.FilePath != null)
            {
                m_project_save_timer.Dispose();
                m_project_save_timer = null;

                Util.LogString("Project saved: " + m_vegas.Project.FilePath);
                ManageTabCompletion();
            }
        }

        /// <summary>
        /// Clearing m_presto_processing lets OnTracksChanged reload settings again. On success the
        /// tab advances by one, and that change goes through TabControl_SelectedIndexChanged and
        /// its m_valid_tab_range check.
        /// </summary>
        public void ProgressFinished(Boolean success)
        {
            m_presto_processing = false;
            ManageTabCompletion();

            if (success)
            {
                WizardTabs.SelectedIndex++;
            }
        }
        #endregion

        #region event handlers (for WizardTabs)

        private void BackButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(BackButton);
            // Back stops at the first tab.
            if (WizardTabs.SelectedIndex > 0)
            {
                WizardTabs.SelectedIndex--;
            }
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(NextButton);
            // Next moves only while the current tab is below m_valid_tab_range, the highest tab
            // index the user may open.
            if (WizardTabs.SelectedIndex < m_valid_tab_range)
            {
                WizardTabs.SelectedIndex++;
            }
        }

        /// <summary>
        /// Runs for every tab change, including clicks on the tab headers that bypass the Back and
        /// Next checks. A jump past m_valid_tab_range shows an error and snaps back to that tab.
        /// The reassignment raises this handler again, which then passes the check and does the
        /// remaining work.
        /// </summary>
        private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            Util.LogTabSelection(WizardTabs);

            // Serialize our settings when we change tabs.
            if (WizardTabs.SelectedIndex > m_valid_tab_range)
            {
                Util.ShowError("\"Patience, Grasshopper.\"\n\n" +
                                "You need to finish the current step before you can move on to this step.");
                WizardTabs.SelectedIndex = m_valid_tab_range;
                return;
            }

            ManageBackNextButtons();

            // On the presentation tab, make sure we display the presenter image, ...
            if (WizardTabs.SelectedIndex == (int)WTID.DEFAULTS)
            {
                // The presenter preview and the layout sequence are rebuilt each time this tab is
                // entered.
                RefreshPresenterImage();

                RefreshLayoutSequenceView();
            }

            // ... and put the file names in the write format dialog.
            if (WizardTabs.SelectedIndex == 4)
            {
                ManageFormatButtons();
            }

            // Edits from the track selectors and the presenter-side radio buttons are written out
            // here, at the next tab change, rather than when they are made. Saving is skipped
            // while settings are loading.
            if (m_settings_changed && !m_loading_settings)
            {
                // Monitor code says we have to wrap this in an undo block, but MS "fixed" it.
                using (UndoBlock undo = new UndoBlock("Save Presto Wizard Settings"))
                {
                    SaveSettings(null);
                }
            }
        }

        #endregion

        #region PresenterSelelection
        /// <summary>
        /// Clicking a preview image checks its radio button, and that raises
        /// PresenterRadioButton_CheckedChanged.
        /// </summary>
        void PresenterRightImage_Click(object sender, EventArgs e)
        {
            Util.LogControlClick(PresenterRightImage);
            PresenterRightRadioButton.Checked = true;
        }

        void PresenterLeftImage_Click(object sender, EventArgs e)
        {
            Util.LogControlClick(PresenterLeftImage);
            PresenterLeftRadioButton.Checked = true;
        }

        /// <summary>
        /// Wired to both presenter-side radio buttons. It reads their Checked state rather than the
        /// sender, so PresenterOnLeft ends up matching whichever button is checked, no matter which
        /// button's event is raised.
        /// </summary>
        void PresenterRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            Util.LogRadioButton(sender as RadioButton);
            // One button will be set, the other cleared
            if (PresenterLeftRadioButton.Checked)
            {
                PresenterOnLeft = true;
            }
            else if (PresenterRightRadioButton.Checked)
            {
                PresenterOnLeft = false;
            }

            m_settings_changed = true;
            ManageTabCompletion();
        }

        private void PresenterBrowseButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(PresenterBrowseButton);
            // AddMedia receives the track fields by reference so it can replace them. It is passed
            // the settings IDs for the video and the audio track, a label, and a flag that is true
            // only for the presenter.
            AddMedia(ref m_presenter_video_track, ref m_presenter_audio_track,
                     PrestoProjectSettings.PresenterVideoTrackId,
                     PrestoProjectSettings.PresenterAudioTrackId, "Presenter", true);
        }

        private void ScreenBrowseButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(ScreenBrowseButton);
            AddMedia(ref m_screen_video_track, ref m_screen_audio_track,
                     PrestoProjectSettings.ScreenVideoTrackId,
                     PrestoProjectSettings.ScreenAudioTrackId, "Screen", false);
        }

        private void AudioBrowseButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(AudioBrowseButton);
            VideoTrack unused = null;  // Can't just throw away &m_primary_audio_track

            // Independent track
            AddMedia(ref unused, ref m_primary_audio_track, null,
                     PrestoProjectSettings.PrimaryAudioTrackId, "Independent", false);
        }

        private void PresenterTrackBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Util.LogComboBoxSelection(PresenterTrackBox);
            // The as cast yields null for anything that is not a VideoTrack. Settings are flagged
            // only on a real change, so when OnTracksChanged restores the same track, nothing is
            // marked.
            VideoTrack track = GetTrackFromSelection(PresenterTrackBox) as VideoTrack;
            if (track != m_presenter_video_track)
            {
                m_presenter_video_track = track;
                m_settings_changed = true;

                ManageTabCompletion();
            }
        }

        private void ScreenTrackBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Util.LogComboBoxSelection(ScreenTrackBox);
            VideoTrack track = GetTrackFromSelection(ScreenTrackBox) as VideoTrack;
            if (track != m_screen_video_track)
            {
                m_screen_video_track = track;
                m_settings_changed = true;

                ManageTabCompletion();
            }
        }

        private void AudioTrackBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Util.LogComboBoxSelection(AudioTrackBox);
            AudioTrack track = GetTrackFromSelection(AudioTrackBox) as AudioTrack;

            // The Mix flag and the primary audio track are compared separately. Each one sets
            // m_settings_changed only when its own value differs.
            Boolean mix_audio = (string) AudioTrackBox.SelectedItem == "Mix";
            if (mix_audio != MixAudio)
            {
                MixAudio = mix_audio;
                m_settings_changed = true;
            }

            if (m_primary_audio_track != track)
            {
                m_primary_audio_track = track;
                m_settings_changed = true;
            }

            // m_settings_changed may still be true from an earlier edit, and in that case tab
            // completion is re-evaluated even if nothing changed here.
            if (m_settings_changed)
            {
                ManageTabCompletion();
            }
        }

        #endregion

        #region SlideSelection
        /// <summary>
        /// Lets the user pick slide files through the host's open-file dialog and marks them as
        /// slide media inside one undo block. A cancelled dialog, an empty selection or a file-name
        /// clash cancels the undo block. The first successful add also creates the Slides track and
        /// tags it with SlideTrackId. The button stays disabled while the dialog is open and is
        /// re-enabled at the end.
        /// </summary>
        private void AddSlideFilesButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(AddSlideFilesButton);

            // With an undo block, the user can undo File > Add
            using (UndoBlock undo = new UndoBlock("Add Presto slides"))
            {
                AddSlideFilesButton.Enabled = false;

                string[] paths;
                DialogResult result = m_vegas.OpenFileDialog(null, true, out paths);
                if (result == DialogResult.OK && paths.Length > 0)
                {
                    List<string> paths_list = new List<string>(paths);
                    foreach (string path in paths_list)
                    {
                        string filename = Path.GetFileName(path);
                        if (SlidePaths.FirstOrDefault(
                            delegate(string x)
                            {
                                // A clash is a listed slide with the same file name at a different
                                // path. For example, adding b\s1.png while a\s1.png is listed
                                // clashes, but re-adding a\s1.png itself does not.
                                // RemoveSlideFilesButton_Click maps names back to paths, and that
                                // depends on the names being unique.
                                return (!x.Equals(path) && Path.GetFileName(x).Equals(filename));
                            }
                            ) != null)
                        {
                            Util.ShowError("At least one of the slide files you are trying to add " +
                                     "has the same file name as a slide already in the list.\n\n" +
                                     "Rename the conflicting files so that the names are unique, " +
                                     "and are in the same order that the slides were presented");
                            undo.Cancel = true;
                            // The first clash stops the loop, and no file from this batch is
                            // marked.
                            break;
                        }
                    }

                    if (!undo.Cancel)
                    {
                        MarkSlideMedia(paths_list);

                        if (SlideTrack == null)
                        {
                            SlideTrack = new VideoTrack(m_screen_video_track.Index, "Slides");  // new V track just above Screen
                            m_vegas.Project.Tracks.Add(SlideTrack);
                            // The composite mode and the track mark are set only when the track is
                            // created; an existing SlideTrack is reused unchanged.
                            SlideTrack.CompositeMode = CompositeMode.Add;

                            // Presenter.py looks for this ID to know where to place the slides
                            PrestoProjectSettings.MarkTrack(null, SlideTrack, PrestoProjectSettings.SlideTrackId);
                        }
                    }
                }
                else
                {
                    undo.Cancel = true;
                }
                AddSlideFilesButton.Enabled = true;
            }
        }

        private void SlideListView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            Util.LogListViewItemChecked(SlideListView, e.Item);
            // e.Item.Checked covers the item that just changed. Otherwise
            // AnySlideListViewItemsChecked checks the other items, so Remove stays enabled while
            // any item is checked.
            RemoveSlideFilesButton.Enabled = e.Item.Checked || AnySlideListViewItemsChecked();
        }

        private void SelectAllSlidesButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(SelectAllSlidesButton);
            foreach (ListViewItem item in SlideListView.Items)
            {
                item.Checked = true;
            }
        }

        private void ClearAllSlidesButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(ClearAllSlidesButton);
            foreach (ListViewItem item in SlideListView.Items)
            {
                item.Checked = false;
            }
        }

        /// <summary>
        /// Removes the checked slide files from the media pool inside one undo block. If any
        /// checked item carries the " (used)" suffix, nothing is removed. Each display name is
        /// mapped back to its full path by searching SlidePaths for the first matching file name.
        /// </summary>
        private void RemoveSlideFilesButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(RemoveSlideFilesButton);
            List<string> removable_filenames = new List<String>();
            Boolean allow_remove = true;
            foreach (ListViewItem item in SlideListView.Items)
            {
                if (item.Checked)
                {
                    string filename = item.Text;
                    if (filename.EndsWith(" (used)"))
                    {
                        allow_remove = false;
                    }
                    else
                    {
                        removable_filenames.Add(filename);
                    }
                }
            }
            if (! allow_remove)
            {
                Util.ShowError("One or more of the checked items are in use on the Slide track.");
                return;
            }

            Util.LogString("Start remove slides");

            // Remove the checked items (even if 0).
            using (UndoBlock undo = new UndoBlock("Remove Slides"))
            { 
                foreach (String filename in removable_filenames)
                {
                    // Need to find out what slide is really at this path
                    string path = SlidePaths.FirstOrDefault(p => Path.GetFileName(p) == filename);
                    // A name with no matching path in SlidePaths is skipped without an error.
                    if (path != null)
                    {
                        m_vegas.Project.MediaPool.Remove(path);
                    }
                }
                Util.LogString("End remove slides");
            }
            // Don't refresh the slide list here; we'll get notification from vegas.
        }

        private void NoSlidesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Util.LogCheckBox(NoSlidesCheckBox);
            // Declaring that there are no slides forces slide sync off and locks it, and
            // unchecking the box turns it back on and unlocks it. Setting
            // SlideSyncCheckBox.Checked raises its own handler, which saves settings.
            SlideSyncCheckBox.Checked = !NoSlidesCheckBox.Checked;
            SlideSyncCheckBox.Enabled = !NoSlidesCheckBox.Checked;
            ManageTabCompletion();
        }

        #endregion

        #region SyncSelection
        private void PluralEyesLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Util.LogLinkClicked(LearnPluralEyesLink);
            // Opens the help page, passing the local help root and page name along with the web
            // address.
            Util.ShowWebPage("http://www.examplemedia.example",
                                m_local_help_root, "pluraleyes.html");
        }

        private void TrackSyncCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Util.LogCheckBox(TrackSyncCheckBox);
            // Each sync checkbox saves immediately in its own undo block, unlike the track
            // selectors, which wait for a tab change. The m_loading_settings guard keeps
            // LoadSettings from writing back or adding undo entries while it sets the boxes.
            if (!m_loading_settings)
            {
                // Monitor code says we have to wrap this in an undo block, but MS "fixed" it.
                using (UndoBlock undo = new UndoBlock("Change Presto tracks synced checkbox"))
                {
                    SaveSettings(null);
                }
            }
            ManageTabCompletion();
        }

        private void TrackPresenterCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Util.LogCheckBox(TrackPresenterCheckBox);
            // Follows the same save pattern as TrackSyncCheckBox_CheckedChanged, under its own
            // undo label.
            if (!m_loading_settings)
            {
                // Monitor code says we have to wrap this in an undo block, but MS "fixed" it.
                using (UndoBlock undo = new UndoBlock("Change Presto track presenter checkbox"))
                {
                    SaveSettings(null);
                }
            }
            ManageTabCompletion();
        }

        private void SlideSyncCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Util.LogCheckBox(SlideSyncCheckBox);
            // Follows the same save pattern again; it also runs when
            // NoSlidesCheckBox_CheckedChanged changes this box.
            if (!m_loading_settings)
            {
                // Monitor code says we have to wrap this in an undo block, but MS "fixed" it.
                using (UndoBlock undo = new UndoBlock("Change Presto slide sync checkbox"))
                {
                    SaveSettings(null);
                }
            }
            ManageTabCompletion();
        }

        private void PluralEyesButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(PluralEyesButton);
            // Starts the external sync run only if its registry key exists under
            // HKEY_LOCAL_MACHINE and the project has been saved.
            using (Microsoft.Win32.RegistryKey pluraleyes = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\TeldaLia\PluralEyes"))
            {
                if (pluraleyes == null)
                {
                    Util.ShowError("PluralEyes is not installed.\n\n" +
                            "Follow the \"About PluralEyes\" link to find out how to obtain " +
                            "PluralEyes from Example Media.");
                }
                else if (m_vegas.Project.IsUntitled)
                {
                    Util.ShowError("Please save the project first.");
                }
                else
                {
                    // The running flag is set before the event is raised, so that OnMarkersChanged
                    // reacts to the markers the run places.
                    m_pluraleyes_running = true;
                    RunPluralEyes(this, null);
                }
            }
        }

        /// <summary>
        /// Raised with this control as the sender and null event arguments; subscribers do the
        /// actual work.
        /// </summary>
        public event EventHandler RunPluralEyes;

        public event EventHandler ClearTrackingResults;

        public event EventHandler ClearSlideSyncResults;

        private void ClearTrackingButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(ClearTrackingButton);
            // Tab completion is re-evaluated right after the subscribers clear the results.
            ClearTrackingResults(this, null);
            ManageTabCompletion();
        }

        private void ClearSlideSyncButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(ClearSlideSyncButton);
            ClearSlideSyncResults(this, null);
            ManageTabCompletion();
        }
        #endregion

        #region ProcessSelection
        /// <summary>
        /// Runs processing synchronously through ProcessProject. The navigation buttons are
        /// disabled and m_presto_processing is set first. During the call, OnProgress pumps
        /// messages, which lets CancelButton_Click run. The progress tab is shown for the length of
        /// the call and the summary tab once it returns. This method re-enables none of the buttons
        /// it disabled.
        /// </summary>
        private void ProcessButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(ProcessButton);
            if (m_vegas.Project.IsUntitled)
            {
                Util.ShowError("Please save the project first.");
                return;
            }

            ProcessButton.Enabled = false;
            CancelButton.Enabled = true;
            BackButton.Enabled = false;
            NextButton.Enabled = false;
            m_presto_processing = true;

            ProcessingTabControl.SelectedIndex = 1;  // show progress tab
            Util.LogStringWithTimestamp("ProcessPresentation start");
            ProcessProject(this, null);  // Synchronous
            Util.LogStringWithTimestamp("ProcessPresentation end");
            ProcessingTabControl.SelectedIndex = 0;  // show summary tab
        }

        public event EventHandler CancelButtonClicked;

        private void CancelButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(CancelButton);
            // Raises CancelButtonClicked for the processing code and clears the processing flag at
            // once, so a track change from then on reloads settings again.
            CancelButtonClicked(this, e);
            m_presto_processing = false;
            ManageTabCompletion();
        }
        #endregion ProcessSelection

        #region LayoutSelection

        private void RestoreKeyframesButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(RestoreKeyframesButton);
            RestoreKeyframesButton.Enabled = false;

            // The true argument sets this call apart from the other PresenterOptionsChanged calls,
            // which pass null. The button is disabled while the call runs.
            PresenterOptionsChanged(this, new LayoutUpdateEventArgs(true));

            RestoreKeyframesButton.Enabled = true;
        }

        private void PresenterCheckBoxChanged(object sender, EventArgs e)
        {
            Util.LogCheckBox(sender as CheckBox);
            // Shared by the presenter option checkboxes. Changes made while settings are loading
            // are not forwarded.
            if (!m_loading_settings)
            {
                PresenterOptionsChanged(this, null);
            }
        }

        private void SlideMarkerCheckBox_Changed(object sender, EventArgs e)
        {
            Util.LogCheckBox(SlideMarkerCheckBox);
            // Changes made while settings load are not forwarded, the same as in the other slide
            // option handlers below.
            if (!m_loading_settings)
            {   
                SlideOptionsChanged(this, null);
            }
        }

        private void TransitionTimeControl_ValueChanged(object sender, EventArgs e)
        {
            Util.LogNumericUpDown(TransitionTimeControl);
            if (!m_loading_settings)
            {
                SlideOptionsChanged(this, null);
            }
        }

        private void TransitionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Util.LogComboBoxSelection(TransitionComboBox);

            TransitionSubSelectionBox.Items.Clear();
            // Combo index 0 has no plugin, so combo index i maps to m_transition_list[i - 1]; for
            // example, index 3 reads entry 2. The plugin's preset names fill the sub-selection box
            // and the first one is selected, but the box stays disabled.
            if (TransitionComboBox.SelectedIndex != 0)
            {
                // Add items for presets, if any
                PlugInNode plugin = m_transition_list[TransitionComboBox.SelectedIndex - 1];
                foreach (EffectPreset preset in plugin.Presets)
                {
                    TransitionSubSelectionBox.Items.Add(preset.Name);
                }
                if (TransitionSubSelectionBox.Items.Count > 0)
                    TransitionSubSelectionBox.SelectedIndex = 0;  // Default
            }

            // Activate subselection box
            EffectPresetLabel.Enabled = (TransitionComboBox.SelectedIndex != 0);
            TransitionSubSelectionBox.Enabled = false;  // We're keeping it disabled for now
                                                        // because we don't have a list of
                                                        // reasonable total path defaults,
                                                        // e.g. "Checkerboard\Large Squares"
            if (!m_loading_settings)
            {
                SlideOptionsChanged(this, null);
            }
        }

        #endregion LayoutSelection

        #region Preview events

        private void OptionsTabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            Util.LogTabSelection(OptionsTabs);

            // Tab 0 restores the template selection from m_selected_layout_index and focuses the
            // sequence view, tab 1 redraws the presenter preview, and other tabs do nothing.
            switch (OptionsTabs.SelectedIndex)
            {
                default:
                    break;
                case 0:
                    // Restore selection based on display
                    SetLayoutTemplateIndex(m_selected_layout_index);

                    // Give focus, so that we can press L or P
                    LayoutSequenceView.Focus();
                    break;
                case 1:
                    RefreshPresenterImage();
                    break;
            }
        }
        /// <summary>
        /// Starts dragging the presenter preview, which is allowed only once tracking results
        /// exist. The press point inside the picture and the picture's location are stored for the
        /// move and release handlers.
        /// </summary>
        private void PresenterSizePicture_MouseDown(object sender, MouseEventArgs e)
        {
            Util.LogControlClick(PresenterSizePicture);
            if (e.Button == MouseButtons.Left)
            {
                if (TrackingResultsString == null)
                {
                    Util.ShowError("You need to process the presentation with automatic tracking enabled to be able to move &/or resize the presenter using this control.");
                    return;
                }

                m_mouse_down_image_pt = e.Location;
                m_mouse_down_image_location = PresenterSizePicture.Location;
            }
        }

        private void PresenterSizePicture_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (TrackingResultsString == null)
                {
                    return;
                }

                // e.Location is relative to the picture, which moves with the mouse, so adding the
                // offset from the press point keeps the grab point under the cursor. For example,
                // after a press at (10,10), a move reported at (13,8) shifts the picture by
                // (3,-2), and the cursor is back at (10,10) within it.
                PresenterSizePicture.Left += e.Location.X - m_mouse_down_image_pt.X;
                PresenterSizePicture.Top += e.Location.Y - m_mouse_down_image_pt.Y;
            }
        }

        private void PresenterSizePicture_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (TrackingResultsString == null)
                {
                    return;
                }

                // Recompute LR &UD values from picture's offset from center
                float radius_for_100_percent = 1f / m_size_height;
                // Converts the picture's final position back into LR and UD offsets, with lengths
                // measured in panel heights. One LR or UD unit is 1/m_size_height, and scale maps
                // face-image pixels to panel pixels. shift_x is the negated distance from the
                // panel's left edge to the face centre, and m_size_aspect/2 (the panel's
                // width-to-height ratio from ResizePanel_MouseMove) marks the horizontal centre.
                // Example: a 300x200 panel with aspect 1.5, size 2 and the face centre at x=100
                // gives shift_x=-0.5 and LR=(0.75-0.5)/0.5=0.5.
                float scale = radius_for_100_percent * PresenterImagePanel.Height / m_face_diameter;
                float shift_x = -(PresenterSizePicture.Left + m_face_center.X * scale) / PresenterImagePanel.Height;
                float new_lr = (m_size_aspect/2 + shift_x) / radius_for_100_percent;
                float shift_y = -(PresenterSizePicture.Top + m_face_center.Y * scale) / PresenterImagePanel.Height;
                float new_ud = (0.5f + shift_y) / radius_for_100_percent;

                m_size_LR = new_lr;
                m_size_UD = new_ud;

                RefreshPresenterImage(); // some rounding correction
                PresenterOptionsChanged(this, null);
            }
        }
        #endregion

        #region resizing panels

        private void ResizePanel_MouseDown(object sender, MouseEventArgs e)
        {
            Util.LogControlClick(ResizePanel);
            if (e.Button == MouseButtons.Left)
            {
                // Only the press point is stored; the move handler measures the drag from it.
                m_mouse_down_size_pt = e.Location;
            }
        }

        private void ResizePanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Don't allow the viewport to exceed maximum height or minimum height
            if (e.Button == MouseButtons.Left)
            {
                // diff is the upward drag distance, clamped so that the panel height plus diff
                // stays between the panel's minimum and maximum heights. For example, with height
                // 200, maximum 300 and minimum 150, a 120 px drag gives min(120,100)=100, and then
                // max(100,-50)=100.
                int diff = Math.Max(Math.Min(m_mouse_down_size_pt.Y - e.Y,
                    PresenterImagePanel.MaximumSize.Height - PresenterImagePanel.Height),
                        PresenterImagePanel.MinimumSize.Height - PresenterImagePanel.Height);

                // When animating a resize, this value should stay constant

                float presenter_width = m_size_aspect * m_size_height; // width of presenter area in viewport

                // When the viewport gets taller, the presenter becomes relatively smaller, and the presenter area's
                // width gets smaller (to keep the aspect ratio of the presenter intact)
                m_size_aspect = (float)PresenterImagePanel.Width / (PresenterImagePanel.Height + diff);

                // Relative width of the presenter area should remain constant while resizing
                m_size_height = presenter_width / m_size_aspect;

                // Update the presenter image based on the new PresenterSize settings
                RefreshPresenterImage();
            }
        }

        private void ResizePanel_MouseUp(object sender, MouseEventArgs e)
        {
            // Runs for any mouse button. It only logs the final values and reports the change that
            // the move handler already applied.
            Util.LogString("Aspect = " + m_size_aspect.ToString("F2",
                CultureInfo.InvariantCulture));
            Util.LogString("Size = " + m_size_height.ToString("F2",
                CultureInfo.InvariantCulture));

            PresenterOptionsChanged(this, null);
        }
        #endregion

        #region zoom buttons
        private void ZoomPlusButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(ZoomPlusButton);
            // m_size_height works inversely, so dividing by 1.05 enlarges the presenter and
            // multiplying shrinks it. For example, 2.00 becomes about 1.90 on zoom in, and a zoom
            // out returns it to 2.00 apart from float rounding.
            m_size_height /= 1.05f;
            Util.LogString("Size = " + m_size_height.ToString("F2",
                CultureInfo.InvariantCulture));
            RefreshPresenterImage();
            PresenterOptionsChanged(this, null);
        }

        private void ZoomMinusButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(ZoomMinusButton);
            m_size_height *= 1.05f;
            Util.LogString("Size = " + m_size_height.ToString("F2",
                CultureInfo.InvariantCulture));
            RefreshPresenterImage();
            PresenterOptionsChanged(this, null);
        }

        private void ResetSizeButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(ResetSizeButton);
            // Restores the default through the PresenterSize property rather than by setting the
            // individual size fields.
            PresenterSize = PrestoProjectSettings.DefaultPresenterSize;
            RefreshPresenterImage();
            PresenterOptionsChanged(this, null);
        }
        #endregion

        #region Layout sequence view
        private void LayoutSequenceView_SelectedIndexChanged(object sender, EventArgs e)
        {
            Util.LogListViewSelectionChanged(LayoutSequenceView);

            // Row 0 of the sequence view can be neither deleted nor moved. Delete needs at least
            // one selected row, none of them row 0, and Move to cursor needs exactly one such row.
            // Row i of the view is read as LayoutSequence.ElementAt(i).
            ListView.SelectedIndexCollection selected_indices = LayoutSequenceView.SelectedIndices;
            Boolean contains_ndx_0 = selected_indices.Contains(0);
            DeleteLayoutItemButton.Enabled = (selected_indices.Count > 0) && !contains_ndx_0;
            MoveToCursorButton.Enabled = (selected_indices.Count == 1) && !contains_ndx_0;

            // One, or more selected?
            if (selected_indices.Count >= 1)
            {
                KeyValuePair<Timecode, LayoutItem> item = LayoutSequence.ElementAt(selected_indices[0]);
                int layout_index = m_layouts.IndexOf(item.Value.Layout);
                // The first selected item decides which layout template is shown.
                SetLayoutTemplateIndex(layout_index);

                // Only reflect the effect radio buttons if they are consistent for the selection.
                // If not, then clear them.
                LayoutItem.LayoutEffect effect = item.Value.Effect;
                Boolean differ = false;

                // The Transition and Cut buttons show an effect only when every selected item
                // shares it; otherwise both buttons are cleared.
                foreach (int ndx in selected_indices)
                {
                    if (LayoutSequence.ElementAt(ndx).Value.Effect != effect)
                    {
                        differ = true;
                    }
                }

                if (! differ)
                {
                    SetLayoutEffectSelection(effect);
                }
                else
                {
                    TransitionRadioButton.Checked = false;
                    CutRadioButton.Checked = false;
                }
            }
        }

        private void LayoutSequenceView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Util.LogControlDoubleClick(LayoutSequenceView);
            ListView.SelectedIndexCollection selected_indices = LayoutSequenceView.SelectedIndices;

            // One, or more selected?
            if (selected_indices.Count >= 1)
            {
                // With several rows selected, the cursor jumps to the time of the first one.
                KeyValuePair<Timecode, LayoutItem> item = LayoutSequence.ElementAt(selected_indices[0]);

                // Jump the timeline cursor to the selected time
                m_vegas.Transport.CursorPosition = item.Key;
                m_vegas.Transport.ViewCursor(true);
            }
        }

        private void RefreshLayoutButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(RefreshLayoutButton);
            // Rebuilds the sequence view, then raises SlideLayoutChanged for its subscribers.
            RefreshLayoutSequenceView();
            SlideLayoutChanged(this, null);
        }
        #endregion
    }
}
