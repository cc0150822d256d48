/*
 * Drives the Presto wizard's process, clear-results and save-model handlers on a fresh Vegas
 * project built from generated media, then checks the project, its saved settings and the wizard's
 * state. Start builds the project and panel, picks media by answering file dialogs, and moves on
 * to the Process tab. Processed then runs ProcessProject and requires that no dialog appeared. The
 * fields vegas, dir and control are set by Start, so each test calls it first and closes the dock
 * form at its end. Dialog texts raised by the code under test are collected in TestHost.Dialogs
 * and matched by substring.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sony.Vegas;
using Xunit;

namespace Presto.Tests
{
    /// <summary>Jobs 7 (process), 8 (clear results) and 15 (save model).</summary>
    public class ProcessJobTests
    {
        /// <summary>
        /// Instance members of any visibility, so private click handlers can be invoked by
        /// reflection without their buttons.
        /// </summary>
        static readonly BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        Vegas vegas;
        string dir;
        PrestoControl control;

        /// <summary>
        /// Answers the next file dialog with the given files, calls the named handler as a click
        /// with a null sender, then sets the answer back to Cancel so later dialogs in the test are
        /// not answered with the same files.
        /// </summary>
        static void Click(PrestoWizard wizard, string handler, params string[] files)
        {
            TestHost.Answer = f => TestHost.PickFiles(f, files);
            wizard.GetType().GetMethod(handler, Any).Invoke(wizard, new object[] { null, EventArgs.Empty });
            TestHost.Answer = f => DialogResult.Cancel;
        }

        /// <summary>
        /// The panel on a saved project (unless untitled). With media, in the wizard: the presenter clip
        /// (a face moving from 0.3 to 0.7 of the width, with sound), the screen clip (three slides, five
        /// seconds each), presenter on the left, tracks synchronized, the slides, then Next to the Process tab.
        /// </summary>
        PrestoWizard Start(bool saved = true, bool media = true, bool slides = true)
        {
            // Every call makes its own folder, so the project file, generated media and any
            // "Presto" output folder of one test are kept apart from the others.
            dir = TestMedia.NewFolder("process");
            vegas = new Vegas();
            // Leaving the project unsaved is how the "untitled" case reaches the save-first error.
            if (saved)
                vegas.SaveProjectAs(Path.Combine(dir, "talk.veg"));
            control = TestHost.StartPanel(vegas);
            PrestoWizard wizard = TestHost.Wizard(control);
            if (media)
            {
                // The same three images are shown in the screen clip and added as slide files,
                // which gives slide sync something to match.
                string[] slide_files = Enumerable.Range(1, 3).Select(n => TestMedia.Slide(dir, "s" + n, n)).ToArray();
                // The save-model test builds the model's file name from this presenter media's
                // name.
                string presenter = TestMedia.WithSound(TestMedia.FaceClip(dir, "face", 15, 0.3, 0.7, 5));
                Click(wizard, "PresenterBrowseButton_Click", presenter);
                Click(wizard, "ScreenBrowseButton_Click", TestMedia.ScreenClip(dir, "screen", slide_files, 5));
                TestHost.Field<RadioButton>(wizard, "PresenterLeftRadioButton").Checked = true;
                TestHost.Field<CheckBox>(wizard, "TrackSyncCheckBox").Checked = true;
                if (slides)
                    Click(wizard, "AddSlideFilesButton_Click", slide_files);
                // Two Next clicks from the media page; the cancel and clear tests expect this tab
                // at index 2.
                TestHost.Field<Button>(wizard, "NextButton").PerformClick();
                TestHost.Field<Button>(wizard, "NextButton").PerformClick();
            }
            // Drops the dialogs raised during setup, so tests see only those raised by the step
            // under test.
            TestHost.Dialogs.Clear();
            return wizard;
        }

        /// <summary>
        /// Full processing on the default setup; an empty dialog list means it ran without an error
        /// or a question.
        /// </summary>
        PrestoWizard Processed()
        {
            PrestoWizard wizard = Start();
            TestHost.Raise(wizard, "ProcessProject", EventArgs.Empty);
            Assert.Empty(TestHost.Dialogs);
            return wizard;
        }

        /// <summary>
        /// Index 2 is the Process tab and 3 is Adjust, as the tests below assert.
        /// </summary>
        static int Tab(PrestoWizard wizard) { return TestHost.Field<TabControl>(wizard, "WizardTabs").SelectedIndex; }

        static double Seconds(Timecode t) { return t.ToMilliseconds() / 1000; }

        [Fact]
        public void ProcessingTracksTheFaceSyncsTheSlidesAndAppliesTheLayout()
        {
            PrestoWizard wizard = Processed();

            // Slides track: one event per slide where the screen shows it, each with its marker.
            VideoTrack slides = wizard.SlideTrack;
            Assert.Equal(new[] { "s1.png", "s2.png", "s3.png" }, slides.Events.Select(e => Path.GetFileName(e.ActiveTake.MediaPath)));
            for (int k = 0; k < 3; k++)
            {
                // Slide k is shown from 5k to 5k+5 s; its event may start up to 1 s early and end
                // up to 1 s late. For k = 1, the start must lie in 4..5.1 and the end in 9.9..11.
                Assert.InRange(Seconds(slides.Events[k].Start), 5 * k - 1, 5 * k + 0.1);
                Assert.InRange(Seconds(slides.Events[k].End), 5 * k + 4.9, 5 * k + 6);
            }
            Assert.Equal(new[] { "Slide 1", "Slide 2", "Slide 3" }, vegas.Project.Markers.Select(m => m.Label));

            // Pan-crop keyframes follow the face from left to right (latency 0.2 s, clip at 5 fps).
            VideoMotionKeyframe[] keyframes = ((VideoEvent)wizard.PresenterVideoTrack.Events[0]).VideoMotion.Keyframes.ToArray();
            Assert.True(keyframes.Length >= 2);
            foreach (VideoMotionKeyframe k in keyframes)
            {
                // Expected face centre in pixels. Take the keyframe time less the 0.2 s latency
                // and convert it to a frame at 5 fps; index 74 is the last of 75 frames (15 s at 5
                // fps). Map it onto 0.3..0.7 of the 568-pixel width. At 7.6 s: round(7.4 × 5) =
                // 37, 0.3 + 0.4 × 37/74 = 0.5, times 568 = 284, so 269..299 is accepted.
                double face_x = (0.3 + 0.4 * Math.Round((Seconds(k.Position) - 0.2) * 5) / 74) * 568;
                Assert.InRange((k.Bounds.TopLeft.X + k.Bounds.BottomRight.X) / 2, face_x - 15, face_x + 15);
            }

            // Layout: sequence in the wizard, mask track, composite envelope, audio of the presenter only.
            Assert.Equal(0, Seconds(wizard.LayoutSequence.Keys.First()));
            Assert.Equal(CompositeMode.Multiply, wizard.MaskTrack.CompositeMode);
            Assert.NotEmpty(wizard.MaskTrack.Events);
            Assert.NotNull(wizard.PresenterVideoTrack.Envelopes.FindByType(EnvelopeType.Composite));
            Assert.False(wizard.PrimaryAudioTrack.Mute);
            // The presenter's sound fades in, and every other audio track is muted so only the
            // presenter is heard.
            Assert.True(Seconds(wizard.PrimaryAudioTrack.Events[0].FadeIn.Length) > 0);
            Assert.True(vegas.Project.Tracks.Where(t => t.IsAudio() && t != wizard.PrimaryAudioTrack).All(t => t.Mute));

            // Results saved in the project's custom data; the wizard moves on to Adjust.
            var saved = new PrestoProjectSettings(vegas.Project);
            saved.LoadSettings();
            // "media" means the tracking data was stored on the presenter media; the check on its
            // custom data below confirms that.
            Assert.Equal("media", saved.TrackingResultsString);
            // Entries take the form time:slide index:file separated by "|"; the first must put
            // s1.png at 0.00 s.
            Assert.StartsWith("0.00:0:s1.png|", saved.SlideSyncResultsString);
            Assert.Equal(PrestoWizard.LayoutSequenceToString(wizard.LayoutSequence), saved.LayoutSequenceString);
            Assert.NotNull(wizard.PresenterVideoTrack.Events[0].ActiveTake.Media.CustomData.GetObject(TrackingResults.TrackingDataGuid));
            Assert.Equal(100, TestHost.Field<ProgressBar>(wizard, "ProgressBar").Value);
            Assert.Equal(3, Tab(wizard));
            vegas.DockForm.Close();
        }

        [Theory]
        [InlineData("untitled", "Please save the project first.")]
        [InlineData("no tracks", "No tracks to process")]
        [InlineData("no events", "There are no video events on the presenter track")]
        [InlineData("no events, tracking and sync off", "There are no video events on the presenter track")]
        [InlineData("no slides", "No slide files (images) were found in the project resources")]
        public void ProcessingRefusesWhatItCannotProcess(string setup, string error)
        {
            // The third argument is always false, so slide files are never added. Only "no slides"
            // loads media, so it gets past the track checks, while the other cases stop before
            // that.
            PrestoWizard wizard = Start(setup != "untitled", setup == "no slides", false);
            if (setup.StartsWith("no events"))
            {
                // Two empty video tracks chosen as presenter and screen in the track boxes.
                vegas.Project.Tracks.Add(new VideoTrack(0, "Camera"));
                vegas.Project.Tracks.Add(new VideoTrack(1, "Desktop"));
                TestHost.Field<ComboBox>(wizard, "PresenterTrackBox").SelectedIndex = 1;
                TestHost.Field<ComboBox>(wizard, "ScreenTrackBox").SelectedIndex = 2;
                // Both checks are on for "no events" and off for its variant. The same error is
                // expected either way, so the empty-presenter check does not depend on tracking or
                // sync being enabled.
                wizard.TrackPresenterCheckBox.Checked = wizard.SlideSyncCheckBox.Checked = setup == "no events";
            }
            // Counted before processing, to show that a refused run adds no tracks.
            int tracks = vegas.Project.Tracks.Count;

            TestHost.Raise(wizard, "ProcessProject", EventArgs.Empty);

            Assert.Contains(TestHost.Dialogs, d => d.Contains(error));
            // No Presto folder beside the project means no render or mask output was started.
            Assert.False(Directory.Exists(Path.Combine(dir, "Presto")));
            Assert.Equal(tracks, vegas.Project.Tracks.Count);
            Assert.Null(wizard.TrackingResultsString);
            vegas.DockForm.Close();
        }

        [Fact]
        public void CancelWhileTrackingStopsProcessing()
        {
            PrestoWizard wizard = Start();
            // The user clicks Cancel while the face is being tracked (the progress handler pumps the click).
            TestHost.Field<FaceTrackingAlgo>(control, "m_face_track_algo").TrackingProgress +=
                (s, e) => TestHost.Raise(wizard, "CancelButtonClicked", EventArgs.Empty);

            TestHost.Raise(wizard, "ProcessProject", EventArgs.Empty);

            // Cancelling is silent and leaves no results, no slide events and no mask track, and
            // the wizard stays on the Process tab.
            Assert.Empty(TestHost.Dialogs);
            Assert.Null(wizard.TrackingResultsString);
            Assert.Null(wizard.SlideSyncResultsString);
            Assert.Empty(wizard.SlideTrack.Events);
            Assert.Null(wizard.MaskTrack);
            Assert.Equal(2, Tab(wizard));
            vegas.DockForm.Close();
        }

        [Fact]
        public void ClearingResultsPutsTheWizardBackToNeedsProcessing()
        {
            PrestoWizard wizard = Processed();
            // Kept before clearing, because its custom data must be empty afterwards.
            Media presenter = wizard.PresenterVideoTrack.Events[0].ActiveTake.Media;

            // Both clear buttons are clicked with no files to pick; any dialog they raised would
            // be answered Cancel and would fail the empty check.
            Click(wizard, "ClearTrackingButton_Click");
            Click(wizard, "ClearSlideSyncButton_Click");

            Assert.Empty(TestHost.Dialogs);
            var saved = new PrestoProjectSettings(vegas.Project);
            saved.LoadSettings();
            Assert.Null(saved.TrackingResultsString);
            Assert.Null(saved.SlideSyncResultsString);
            Assert.Null(presenter.CustomData.GetObject(TrackingResults.TrackingDataGuid));
            Assert.Null(wizard.MaskTrack);
            // Clearing also removes the pan-crop envelope that the layout put on the presenter
            // track.
            Assert.Null(wizard.PresenterVideoTrack.Envelopes.FindByType(EnvelopeType.VideoPanCrop));
            // The re-enabled checkboxes mean the next run will track and sync again.
            Assert.True(TestHost.Field<CheckBox>(wizard, "TrackPresenterCheckBox").Enabled);
            Assert.True(TestHost.Field<CheckBox>(wizard, "SlideSyncCheckBox").Enabled);
            Assert.Equal(2, Tab(wizard));
            vegas.DockForm.Close();
        }

        [Fact]
        public void SaveModelWritesTheModelBesideThePresenterMedia()
        {
            PrestoWizard wizard = Processed();
            // Debugging() is the constant m_debug (false), so the Save Model button stays hidden;
            // the event is raised through its delegate as the button's handler does.
            Assert.False(wizard.Debugging());
            // The model goes beside the presenter media, named after that file plus
            // "_Presto_model.txt".
            string model = Path.Combine(dir, "face.sound.mov_Presto_model.txt");

            // Raises the delegate field directly, since its button is hidden.
            TestHost.Raise(wizard, "m_save_model", EventArgs.Empty);

            Assert.Contains(TestHost.Dialogs, d => d.Contains("Model saved to: " + model));
            Assert.True(new FileInfo(model).Length > 0);
            vegas.DockForm.Close();
        }
    }
}
