/*
 * Drives the wizard's setup steps the way a user would, against a Vegas object, using clips and
 * slides that TestMedia makes in a fresh folder and the dialog helpers of TestHost. Each test
 * calls Start first, which fills the shared fields m_dir, m_vegas and m_wizard that Click and the
 * assertions then use, and each test ends by closing the dock form. Click reaches private button
 * handlers by reflection and answers the file dialog they open, so the order of clicks in a test
 * follows the order a user must take.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Sony.Vegas;
using Xunit;

namespace Presto.Tests
{
    /// <summary>Jobs 4, 5, 6 and 14: get video, get slides, synchronize, close and reopen the project.</summary>
    public class SetupJobTests
    {
        /// <summary>
        /// Set by Start and read by every other member, so Start must run before Click or any
        /// assertion.
        /// </summary>
        string m_dir;
        Vegas m_vegas;
        PrestoWizard m_wizard;

        /// <summary>Starts the panel; with media, adds a presenter clip (with sound) and a screen clip as the user does.</summary>
        void Start(int seconds)
        {
            // A new, uniquely named folder per call keeps the generated media of different tests
            // apart.
            m_dir = TestMedia.NewFolder("setup");
            m_vegas = new Vegas();
            // Clearing first means the dialog assertions see only text from this test's dialogs.
            TestHost.Dialogs.Clear();
            m_wizard = TestHost.Wizard(TestHost.StartPanel(m_vegas));
            // Zero seconds leaves the panel with no media, for tests that pick their own clips.
            if (seconds == 0)
                return;
            // The presenter clip goes first, because the screen browse button stays disabled until
            // then, as GetVideo checks.
            Click("PresenterBrowseButton", TestMedia.WithSound(TestMedia.FaceClip(m_dir, "talk", seconds, 0.3, 0.6)));
            string[] slides = { TestMedia.Slide(m_dir, "s1", 1), TestMedia.Slide(m_dir, "s2", 2) };
            // Each slide gets seconds / 2, so two slides together last about as long as the
            // presenter clip: with Start(2), both clips run 2 s.
            Click("ScreenBrowseButton", TestMedia.ScreenClip(m_dir, "screen", slides, seconds / 2));
            // Choosing a side is one of the conditions for NextButton to become enabled.
            TestHost.Field<RadioButton>(m_wizard, "PresenterRightRadioButton").Checked = true;
        }

        /// <summary>Clicks a button of the wizard; files answer the host's open dialog that the click shows.</summary>
        void Click(string button, params string[] files)
        {
            // The handler is invoked directly, which would ignore a disabled button, so the
            // enabled state is asserted first.
            Assert.True(TestHost.Field<Button>(m_wizard, button).Enabled, button + " is disabled");
            // The TestHost timer calls Answer for each modal form it finds while the handler runs;
            // here that puts the given names into the file dialog and closes it with OK.
            TestHost.Answer = f => {
                TestHost.PickFiles(f, files);
                return DialogResult.OK;
            };
            // Handlers follow the name pattern button + "_Click" and receive a null sender.
            m_wizard.GetType().GetMethod(button + "_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_wizard, new object[] { null, EventArgs.Empty });
            // Resetting to Cancel keeps later dialogs, such as message boxes, from being answered
            // with this click's files.
            TestHost.Answer = f => DialogResult.Cancel;
        }


        /// <summary>
        /// A track counts as marked when its custom data holds bytes under the given id.
        /// </summary>
        static bool Marked(Track t, Guid id) { return t.CustomData.GetBytes(id) != null; }

        [Fact]
        public void GetVideo()
        {
            Start(0);
            // Two clips with sound at 25 fps, 2 s and 1 s long, with the face moving in opposite
            // directions; both are picked in one dialog.
            string a = TestMedia.WithSound(TestMedia.FaceClip(m_dir, "a", 2, 0.3, 0.6, 25)), b = TestMedia.WithSound(TestMedia.FaceClip(m_dir, "b", 1, 0.6, 0.3, 25));
            Assert.False(TestHost.Field<Button>(m_wizard, "ScreenBrowseButton").Enabled);
            Click("PresenterBrowseButton", a, b);

            VideoTrack video = m_wizard.PresenterVideoTrack;
            AudioTrack audio = m_wizard.PresenterAudioTrack;
            Assert.True(Marked(video, PrestoProjectSettings.PresenterVideoTrackId) && Marked(audio, PrestoProjectSettings.PresenterAudioTrackId));
            // Two picked clips give two events on the presenter video track.
            Assert.Equal(2, video.Events.Count);
            // The second clip starts where the later of the first video and audio events ends, so
            // the clips do not overlap.
            Assert.Equal(TimecodeExt.max(video.Events[0].End, audio.Events[0].End), video.Events[1].Start);
            Assert.Equal(video.Events[1].Start, audio.Events[1].Start);
            // There are two groups, one per clip; the second group holds the second audio event as
            // its second member.
            Assert.Equal(2, m_vegas.Project.Groups.Count);
            Assert.Same(audio.Events[1], m_vegas.Project.Groups[1][1]);
            // The project frame rate follows the clips' 25 fps, compared to three decimals.
            Assert.Equal(25, m_vegas.Project.Video.FrameRate, 3);

            // The ScreenClip output has no sound, so a warning dialog is expected, but the screen
            // track is still marked.
            Click("ScreenBrowseButton", TestMedia.ScreenClip(m_dir, "screen", new[] { TestMedia.Slide(m_dir, "s1", 1) }, 2));
            Assert.Contains(TestHost.Dialogs, d => d.Contains("does not contain any audio"));
            Assert.True(Marked(m_wizard.ScreenVideoTrack, PrestoProjectSettings.ScreenVideoTrackId));

            // Independent sound: "New Track" in the audio box, then Browse.
            var audioBox = TestHost.Field<ComboBox>(m_wizard, "AudioTrackBox");
            // By default the audio box points at the presenter's audio track, and its browse
            // button is off.
            Assert.Equal("Track 2: Presenter audio", audioBox.SelectedItem);
            Assert.False(TestHost.Field<Button>(m_wizard, "AudioBrowseButton").Enabled);
            // Index 0 is the new-track entry, which enables AudioBrowseButton.
            audioBox.SelectedIndex = 0;
            string voice = Path.Combine(m_dir, "voice.wav");
            // ffmpeg writes a 3 s, 300 Hz tone, which becomes the independent sound.
            TestMedia.Run("ffmpeg", "-loglevel error -y -f lavfi -i sine=frequency=300:duration=3 \"" + voice + "\"");
            Click("AudioBrowseButton", voice);
            Assert.Equal("Independent audio", m_wizard.PrimaryAudioTrack.Name);
            Assert.True(Marked(m_wizard.PrimaryAudioTrack, PrestoProjectSettings.PrimaryAudioTrackId));

            // With all media chosen, Next still waits for a presenter side, because Start(0) chose
            // none.
            Assert.False(TestHost.Field<Button>(m_wizard, "NextButton").Enabled);
            TestHost.Field<RadioButton>(m_wizard, "PresenterLeftRadioButton").Checked = true;
            Assert.True(m_wizard.PresenterOnLeft.Value);
            Assert.True(TestHost.Field<Button>(m_wizard, "NextButton").Enabled);
            m_vegas.DockForm.Close();
        }

        [Fact]
        public void GetSlides()
        {
            Start(2);
            Click("NextButton");
            // The slides get their own folder, so the list shows only these three file names.
            string folder = Directory.CreateDirectory(Path.Combine(m_dir, "slides")).FullName;
            string[] slides = { TestMedia.Slide(folder, "a", 1), TestMedia.Slide(folder, "b", 2), TestMedia.Slide(folder, "c", 3) };
            Click("AddSlideFilesButton", slides);

            Assert.Equal(slides, m_wizard.SlidePaths);
            var list = TestHost.Field<ListView>(m_wizard, "SlideListView");
            Assert.Equal(new[] { "a.png", "b.png", "c.png" }, Texts(list));
            Assert.Equal(3, TestHost.Field<ImageList>(m_wizard, "SlideImageList").Images.Count);
            // The wizard tags each slide's media-pool entry with data under its private static
            // slide guid, which the test reads by reflection.
            var slideId = (Guid)typeof(PrestoWizard).GetField("m_slide_guid", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.All(slides, x => Assert.NotNull(m_vegas.Project.MediaPool.Find(x).CustomData.GetObject(slideId)));
            Assert.True(Marked(m_wizard.SlideTrack, PrestoProjectSettings.SlideTrackId));
            // The slide track sits directly above the screen track, one index lower.
            Assert.Equal(m_wizard.ScreenVideoTrack.Index - 1, m_wizard.SlideTrack.Index);

            // On the host's timeline the user puts slide b on the Slides track (one undoable edit).
            VideoEvent used;
            // The undo block makes the new event a single undoable edit; afterwards the list marks
            // slide b as used.
            using (new UndoBlock("Add event"))
            {
                used = m_wizard.SlideTrack.AddVideoEvent(new Timecode(0), new Timecode(1000));
                used.AddTake(m_vegas.Project.MediaPool.Find(slides[1]).GetVideoStreamByIndex(0));
            }
            Assert.Equal(new[] { "a.png", "b.png (used)", "c.png" }, Texts(list));

            // Removing every slide is refused because b is on the slide track, and nothing is
            // removed, as the later list shows.
            Click("SelectAllSlidesButton");
            Assert.All(list.Items.Cast<ListViewItem>(), i => Assert.True(i.Checked));
            Click("RemoveSlideFilesButton");
            Assert.Contains(TestHost.Dialogs, d => d.Contains("in use on the Slide track"));
            // Clear all unchecks every item, which disables the remove button.
            Click("ClearAllSlidesButton");
            Assert.False(TestHost.Field<Button>(m_wizard, "RemoveSlideFilesButton").Enabled);
            list.Items[0].Checked = true;
            Click("RemoveSlideFilesButton");
            Assert.Equal(new[] { "b.png (used)", "c.png" }, Texts(list));
            // Removing a slide also takes its entry out of the media pool.
            Assert.Null(m_vegas.Project.MediaPool.Find(slides[0]));

            // No slides after all: the user deletes the event and removes the rest.
            m_wizard.SlideTrack.Events.Remove(used);
            // With the event gone, b is no longer in use, so removing all slides leaves the list
            // empty.
            Click("SelectAllSlidesButton");
            Click("RemoveSlideFilesButton");
            Assert.Empty(m_wizard.SlidePaths);
            var noSlides = TestHost.Field<CheckBox>(m_wizard, "NoSlidesCheckBox");
            // The no-slides box shows once the list is empty; the slides tab stays incomplete
            // until the box is checked.
            Assert.True(noSlides.Visible);
            Assert.False(TestHost.Field<bool[]>(m_wizard, "m_tab_complete")[(int)WTID.SLIDES]);
            noSlides.Checked = true;
            Assert.True(TestHost.Field<bool[]>(m_wizard, "m_tab_complete")[(int)WTID.SLIDES]);
            // Choosing no slides turns slide sync off and disables adding slides.
            Assert.False(m_wizard.SlideSyncCheckBox.Checked);
            Assert.False(TestHost.Field<Button>(m_wizard, "AddSlideFilesButton").Enabled);
            m_vegas.DockForm.Close();
        }

        [Fact]
        public void ASlideWithTheNameOfAListedSlideIsRefused()
        {
            // Both slides are named talk.png but sit in different folders; the second is refused
            // by its name even though its path differs.
            Start(2);
            string first = TestMedia.Slide(Directory.CreateDirectory(Path.Combine(m_dir, "one")).FullName, "talk", 1);
            string second = TestMedia.Slide(Directory.CreateDirectory(Path.Combine(m_dir, "two")).FullName, "talk", 2);
            Click("AddSlideFilesButton", first);
            Click("AddSlideFilesButton", second);

            Assert.Contains(TestHost.Dialogs, d => d.Contains("has the same file name as a slide already in the list"));
            Assert.Equal(new[] { first }, m_wizard.SlidePaths);
            // The refused file never reaches the media pool.
            Assert.Null(m_vegas.Project.MediaPool.Find(second));
            m_vegas.DockForm.Close();
        }

        [Fact]
        public void Synchronize()
        {
            Start(2);
            // The sync tool counts as installed only when this registry key exists, so deleting it
            // first gives the not-installed message.
            const string key = @"Software\TeldaLia\PluralEyes";
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            var sync = TestHost.Field<CheckBox>(m_wizard, "TrackSyncCheckBox");
            Click("PluralEyesButton");
            Assert.Contains("PluralEyes is not installed", TestHost.Dialogs.Last());
            // An empty key passes the install check; an unsaved project is refused next.
            Registry.LocalMachine.CreateSubKey(key).Close();
            Click("PluralEyesButton");
            Assert.Contains("Please save the project first", TestHost.Dialogs.Last());

            // PluralEyes: once unable to sync everything, then synced.
            string label = "pluraleyes unsynced";
            // The command registered under the tool's loader name adds a marker at 500 with
            // whatever label holds when it runs, so changing label changes the next result.
            m_vegas.RegisterCommand("Tools.PluralEyesLoaderCommand", () => m_vegas.Project.Markers.Add(new Marker(new Timecode(500), label)));
            m_vegas.SaveProjectAs(Path.Combine(m_dir, "talk.veg"));
            Click("PluralEyesButton");
            // The unsynced label leads to the not-all-synced dialog and leaves the sync box
            // unchecked.
            Assert.Contains("PluralEyes was not able to sync all of your media", TestHost.Dialogs.Last());
            Assert.False(sync.Checked);
            label = "pluraleyes synced";
            Click("PluralEyesButton");
            // Only the synced marker remains, so the unsynced marker from the first run is gone
            // after the second.
            Assert.Equal(new[] { "pluraleyes synced" }, m_vegas.Project.Markers.Select(x => x.Label));
            Assert.True(sync.Checked);
            Assert.False(TestHost.Field<Button>(m_wizard, "PluralEyesButton").Enabled);
            // Settings() reloads from the project, so this checks the stored flag, not the
            // wizard's state.
            Assert.True(Settings().TracksSynced);
            // Removing the key again leaves the machine without it, as the test started.
            Registry.LocalMachine.DeleteSubKeyTree(key);
            m_vegas.DockForm.Close();
        }

        [Fact]
        public void CloseAndReopen()
        {
            // Start made s1.png and s2.png in m_dir, so they can be added below by path alone.
            Start(12);
            Click("NextButton");
            Click("AddSlideFilesButton", Path.Combine(m_dir, "s1.png"), Path.Combine(m_dir, "s2.png"));
            TestHost.Field<CheckBox>(m_wizard, "TrackSyncCheckBox").Checked = true;
            string project = Path.Combine(m_dir, "talk.veg");
            // The project is saved before processing and again after it, so the second save holds
            // the results.
            m_vegas.SaveProjectAs(project);
            // Processing starts by raising the wizard's ProcessProject event, as its button would.
            TestHost.Raise(m_wizard, "ProcessProject", EventArgs.Empty);
            m_vegas.SaveProjectAs(project);

            var control = (PrestoControl)m_vegas.DockForm.Controls[0];
            // The temp files of both algorithms are gathered so the test can check that closing
            // deletes them.
            string[] temp = TestHost.Field<FaceTrackingAlgo>(control, "m_face_track_algo").TempFiles
                .Concat(TestHost.Field<SlideSyncAlgo>(control, "m_slide_sync_algo").TempFiles).ToArray();
            Assert.NotEmpty(temp);
            Assert.All(temp, f => Assert.True(File.Exists(f), f));
            string tracking = m_wizard.TrackingResultsString, sync = m_wizard.SlideSyncResultsString;
            // WithSound named the presenter clip talk.sound.mov; face data is read from its
            // media-pool entry each time media runs.
            Func<object> media = () => m_vegas.Project.MediaPool.Find(Path.Combine(m_dir, "talk.sound.mov")).CustomData.GetObject(TrackingResults.TrackingDataGuid);
            object faces = media();
            Assert.NotNull(tracking);
            Assert.NotNull(sync);
            Assert.NotNull(faces);

            // A new project closes the current one: the temp files are deleted and the wizard
            // drops its tracks, slides and results.
            m_vegas.NewProject();
            Assert.All(temp, f => Assert.False(File.Exists(f), f));
            Assert.Null(m_wizard.PresenterVideoTrack);
            Assert.Empty(m_wizard.SlidePaths);
            Assert.Null(m_wizard.TrackingResultsString);

            // Reopening restores everything from the saved file, including the right-hand
            // presenter side chosen in Start.
            m_vegas.OpenProject(project);
            Assert.Equal(new[] { Path.Combine(m_dir, "s1.png"), Path.Combine(m_dir, "s2.png") }, m_wizard.SlidePaths);
            Assert.False(m_wizard.PresenterOnLeft.Value);
            Assert.True(TestHost.Field<CheckBox>(m_wizard, "TrackSyncCheckBox").Checked);
            Assert.Equal(tracking, m_wizard.TrackingResultsString);
            Assert.Equal(sync, m_wizard.SlideSyncResultsString);
            Assert.Equal(faces, media());
            // Face-tracking data is loaded back into the algorithm, not only into the wizard's
            // strings.
            Assert.NotNull(TestHost.Field<FaceTrackingAlgo>(control, "m_face_track_algo").TrackingData);
            m_vegas.DockForm.Close();
            // The closed panel no longer follows the host's projects.
            foreach (string name in new[] { "ProjectOpened", "ProjectClosed", "TrackCountChanged", "TrackEventCountChanged", "MediaPoolChanged", "MarkersChanged" })
                Assert.True(TestHost.Field<EventHandler>(m_vegas, name) == null, name);
        }

        /// <summary>
        /// Builds a fresh settings object and loads it from the project, so callers see what is
        /// stored.
        /// </summary>
        PrestoProjectSettings Settings()
        {
            var settings = new PrestoProjectSettings(m_vegas.Project);
            settings.LoadSettings();
            return settings;
        }

        /// <summary>
        /// Returns the item texts in list order, for comparison with the expected names.
        /// </summary>
        static string[] Texts(ListView list) { return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray(); }
    }
}
