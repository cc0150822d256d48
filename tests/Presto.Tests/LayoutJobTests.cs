/*
 * Drives the wizard's Adjust and Output tabs after processing by calling its private handlers
 * through reflection, as a user's clicks, drags and edits would. Processed builds the media and a
 * saved project, fills the first tabs and raises processing; every test must call it first,
 * because the helpers read the fields it sets. Most actions run inside Reapplied, which proves the
 * layout was applied again by checking that the mask track was replaced. Checks compare the layout
 * sequence text, the presenter's pan-crop keyframes, markers, slide transitions, the project
 * format and the rendered file, and host dialogs are gathered in TestHost.Dialogs. Each test ends
 * by closing the docked form.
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
    /// <summary>Jobs 9-12: the Adjust and Output tabs after processing.</summary>
    public class LayoutJobTests
    {
        /// <summary>
        /// Finds instance handlers whether public or not, since the wizard's event handlers are
        /// reached by name.
        /// </summary>
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        /// <summary>
        /// Set by Processed; every helper below dereferences this wizard, so Processed must run
        /// first.
        /// </summary>
        PrestoWizard w;
        Vegas vegas;
        string dir;

        /// <summary>
        /// A saved project with presenter and screen media and three slides added in the wizard,
        /// processed by raising ProcessProject as the Process button would (the licence keeps it disabled).
        /// </summary>
        void Processed()
        {
            // The slides, the clips and the project file are all written under this folder.
            dir = TestMedia.NewFolder("layout");
            // Three slide images, slide1 to slide3, each made with its own number.
            string[] slides = Enumerable.Range(1, 3).Select(n => TestMedia.Slide(dir, "slide" + n, n)).ToArray();
            string presenter = TestMedia.WithSound(TestMedia.FaceClip(dir, "face", 18, 0.3, 0.7));
            string screen = TestMedia.ScreenClip(dir, "screen", slides, 6);
            vegas = new Vegas();
            vegas.SaveProjectAs(Path.Combine(dir, "talk.veg"));
            w = TestHost.Wizard(TestHost.StartPanel(vegas));
            // The file dialog each handler opens is answered with the paths passed here: one clip
            // for each browse button, then all three slides at once.
            Click("PresenterBrowseButton", presenter);
            Click("ScreenBrowseButton", screen);
            Click("AddSlideFilesButton", slides);
            Get<RadioButton>("PresenterLeftRadioButton").Checked = true;
            Get<CheckBox>("TrackSyncCheckBox").Checked = true;
            // Two Next clicks reach the tab where processing starts.
            Click("NextButton");
            Click("NextButton");
            TestHost.Raise(w, "ProcessProject", EventArgs.Empty);
            // Processing leaves the wizard on tab 3 with both the tracking and the slide sync
            // results filled in.
            Assert.Equal(3, Get<TabControl>("WizardTabs").SelectedIndex);
            Assert.NotNull(w.TrackingResultsString);
            Assert.NotNull(w.SlideSyncResultsString);
            // Dialogs shown during processing are dropped, so each test's checks on Dialogs see
            // only its own messages.
            TestHost.Dialogs.Clear();
        }

        /// <summary>
        /// Reads a wizard field by name, such as a control that is not public.
        /// </summary>
        T Get<T>(string name) { return TestHost.Field<T>(w, name); }

        /// <summary>A user action on the wizard: its handler runs; a host file dialog it opens is answered with these files.</summary>
        void Click(string handler, params string[] files) { Call(handler.Contains("_") ? handler : handler + "_Click", null, EventArgs.Empty, files); }

        /// <summary>
        /// Runs a handler with the given sender and arguments. A misspelled name makes GetMethod
        /// return null, and the test then fails with a NullReferenceException.
        /// </summary>
        void Call(string handler, object sender, EventArgs args, params string[] files)
        {
            // Set again before every call, so a dialog the handler opens gets this call's files
            // and never those of an earlier action.
            TestHost.Answer = f => {
                return TestHost.PickFiles(f, files);
            };
            // Reflection wraps an exception thrown inside the handler in a
            // TargetInvocationException.
            w.GetType().GetMethod(handler, Any).Invoke(w, new object[] { sender, args });
        }

        /// <summary>
        /// A left-button drag: Down at (0, 0), then Move and Up at (x, y). For example,
        /// Mouse("ResizePanel", 0, -30) drags 30 pixels upward.
        /// </summary>
        void Mouse(string control, int x, int y)
        {
            foreach (string what in new[] { "Down", "Move", "Up" })
                Call(control + "_Mouse" + what, null, new MouseEventArgs(MouseButtons.Left, 1, what == "Down" ? 0 : x, what == "Down" ? 0 : y, 0));
        }

        /// <summary>
        /// Timecode takes milliseconds, so S(8) is new Timecode(8000).
        /// </summary>
        static Timecode S(double seconds) { return new Timecode(seconds * 1000); }

        /// <summary>Runs the action and checks that the layout was applied again: ApplyLayout always makes a new mask track.</summary>
        void Reapplied(Action action)
        {
            // The mask track from before the action; ApplyLayout replaces it with a new one.
            VideoTrack mask = w.MaskTrack;
            action();
            Assert.NotSame(mask, w.MaskTrack);
            Assert.Contains(w.MaskTrack, vegas.Project.Tracks);
        }

        /// <summary>
        /// Selects each row whose sequence time, in seconds, is listed and clears every other row.
        /// This relies on the rows standing in the same time order as LayoutSequence.
        /// </summary>
        void SelectRows(params double[] seconds)
        {
            ListView view = Get<ListView>("LayoutSequenceView");
            for (int i = 0; i < view.Items.Count; i++)
                view.Items[i].Selected = seconds.Contains(w.LayoutSequence.ElementAt(i).Key.ToSeconds());
        }

        void Template(int index)
        {
            // Six Previous clicks come back to the first template from any template up to six
            // steps away; the Next clicks then move to the given index.
            for (int i = 0; i < 6; i++)
                Click("PreviousLayoutButton");
            for (int i = 0; i < index; i++)
                Click("NextLayoutButton");
        }

        /// <summary>The presenter's crop at its last pan-crop keyframe: left edge and width.</summary>
        float[] Crop()
        {
            // The last keyframe of the presenter's first event. It returns its left edge and its
            // width, both in the keyframe's own coordinates.
            VideoMotionBounds b = ((VideoEvent)w.PresenterVideoTrack.Events[0]).VideoMotion.Keyframes.Last().Bounds;
            return new[] { b.TopLeft.X, b.BottomRight.X - b.TopLeft.X };
        }

        /// <summary>The presenter's pan-crop keyframes: position and corners of each.</summary>
        string PanCrop()
        {
            // Each keyframe as "ms:left,top,right,bottom", joined by spaces, so two whole sets of
            // keyframes compare as one string.
            return string.Join(" ", ((VideoEvent)w.PresenterVideoTrack.Events[0]).VideoMotion.Keyframes.Select(k =>
                k.Position.ToMilliseconds() + ":" + k.Bounds.TopLeft.X + "," + k.Bounds.TopLeft.Y + "," + k.Bounds.BottomRight.X + "," + k.Bounds.BottomRight.Y));
        }

        /// <summary>
        /// The mask events' media file names, used to check whether a "_L2_" mask is present.
        /// </summary>
        string Masks() { return string.Join(",", w.MaskTrack.Events.Select(e => Path.GetFileName(e.ActiveTake.MediaPath))); }

        /// <summary>
        /// Entries are "ms,effect,label", joined by ';'; a cut is written as 1 and a transition as
        /// 0.
        /// </summary>
        string Sequence() { return PrestoWizard.LayoutSequenceToString(w.LayoutSequence); }

        [Fact]
        public void LayoutSequenceEditsApplyTheLayout()
        {
            Processed();
            // After processing, the default sequence is a Slide cut at 0 and an LS transition at 2
            // s.
            Assert.Equal("0,1,Slide;2000,0,LS", Sequence());

            // With the cursor at 8 s and template 1 chosen, Add puts a Presenter transition at
            // 8000 ms and a slide-track motion keyframe at 8 s.
            vegas.Transport.CursorPosition = S(8);
            Template(1);
            Reapplied(() => Click("AddAtCursorButton"));
            Assert.Equal("0,1,Slide;2000,0,LS;8000,0,Presenter", Sequence());
            Assert.Contains(w.SlideTrack.TrackMotion.MotionKeyframes, k => k.Position == S(8));

            // A 10–12 s selection puts the chosen Slide template at 10 s and Presenter at 12 s, so
            // Presenter, the layout that held before the region, resumes after it.
            vegas.Transport.SelectionStart = S(10);
            vegas.Transport.SelectionLength = S(2);
            Template(0);
            Reapplied(() => Click("AddAtCursorButton"));
            Assert.Equal("0,1,Slide;2000,0,LS;8000,0,Presenter;10000,0,Slide;12000,0,Presenter", Sequence());
            // With the selection cleared, the actions that follow work at the cursor.
            vegas.Transport.SelectionLength = S(0);

            // Deleting the 8 s row also removes its keyframe from the slide track.
            SelectRows(8);
            Reapplied(() => Click("DeleteLayoutItemButton"));
            Assert.DoesNotContain(w.SlideTrack.TrackMotion.MotionKeyframes, k => k.Position == S(8));
            // Moving the 10 s item to a cursor at 9 s gives "9000,0,Slide".
            SelectRows(10);
            vegas.Transport.CursorPosition = S(9);
            Reapplied(() => Click("MoveToCursorButton"));
            Assert.Equal("0,1,Slide;2000,0,LS;9000,0,Slide;12000,0,Presenter", Sequence());

            // The double-click and the effect change below must leave the wizard on this same tab.
            int tab = Get<TabControl>("WizardTabs").SelectedIndex;
            SelectRows(9);
            // A double-click on the picture gives the selected 9 s row template 5 (RF). Checking
            // Cut and running its handler with that button as sender turns the row's effect to 1.
            Template(5);
            Reapplied(() => Click("LayoutPictureBox_DoubleClick"));
            RadioButton cut = Get<RadioButton>("CutRadioButton");
            cut.Checked = true;
            Reapplied(() => Call("EffectRadioButton_Click", cut, EventArgs.Empty));
            Assert.Equal("0,1,Slide;2000,0,LS;9000,1,RF;12000,0,Presenter", Sequence());
            Assert.Equal(tab, Get<TabControl>("WizardTabs").SelectedIndex);

            // Reset returns to the default sequence of two items.
            Reapplied(() => Click("ResetLayoutButton"));
            Assert.Equal("0,1,Slide;2000,0,LS", Sequence());
            // The last item moved onto the item at the cursor takes its place.
            SelectRows(2);
            vegas.Transport.CursorPosition = S(0);
            Reapplied(() => Click("MoveToCursorButton"));
            Assert.Equal("0,0,LS", Sequence());
            // Refresh applies the layout again; no dialog appeared in the whole test.
            Reapplied(() => Click("RefreshLayoutButton"));
            Assert.Empty(TestHost.Dialogs);
            // Closing the form raises the panel's Closed event.
            vegas.DockForm.Close();
        }

        [Fact]
        public void LayoutSequenceRefusesAnItemWhereOneStandsAndKeepsTheFirst()
        {
            Processed();
            // The cursor is at 0, where the Slide item stands, so the first dialog is shown.
            Click("AddAtCursorButton");
            // The 1–3 s region holds the LS item at 2 s, so the second dialog is shown.
            vegas.Transport.SelectionStart = S(1);
            vegas.Transport.SelectionLength = S(2);
            Click("AddAtCursorButton");
            // Both rows are selected, yet only the 2 s item is removed and the item at 0 stays,
            // with no dialog about it.
            SelectRows(0, 2);
            Click("DeleteLayoutItemButton");
            Assert.Equal("0,1,Slide", Sequence());
            Assert.Contains("There is already a layout sequence item at the current cursor position", TestHost.Dialogs[0]);
            Assert.Contains("You cannot apply a layout change to a selected region if that region already contains layout sequence items", TestHost.Dialogs[1]);
            Assert.Equal(2, TestHost.Dialogs.Count);
            vegas.DockForm.Close();
        }

        [Fact]
        public void PresenterOptionsApplyPanCropAndLayout()
        {
            Processed();
            // The starting crop, keyframe collection, count and pan-crop text, for the comparisons
            // below.
            float[] crop = Crop();
            VideoMotionKeyframes keys = ((VideoEvent)w.PresenterVideoTrack.Events[0]).VideoMotion.Keyframes;
            int count = keys.Count;
            string panCrop = PanCrop();
            // Turning the shadow on enables it on the mask track's parent motion; the mask events
            // then include a "_L2_" file, and turning the spotlight off removes that file.
            Reapplied(() => w.ShadowCheckBox.Checked = true);
            Assert.True(w.MaskTrack.ParentTrackMotion.ShadowEnabled);
            Assert.Contains("_L2_", Masks());
            Reapplied(() => w.SpotlightCheckBox.Checked = false);
            Assert.DoesNotContain("_L2_", Masks());

            // The crop is as tall as the frame until the presenter is zoomed in a good deal.
            for (int i = 0; i < 12; i++)
                Reapplied(() => Click("ZoomPlusButton"));
            // After twelve zoom-ins the crop is narrower than at the start; one zoom-out widens it
            // again.
            Assert.True(Crop()[1] < crop[1]);
            float zoomed = Crop()[1];
            Reapplied(() => Click("ZoomMinusButton"));
            Assert.True(Crop()[1] > zoomed);
            // Reset brings the presenter size back to the default, and the pan-crop text returns
            // to its starting value as well.
            Reapplied(() => Click("ResetSizeButton"));
            Assert.Equal(PrestoProjectSettings.DefaultPresenterSize, w.PresenterSize);
            // Each re-apply sets the keyframe at each position again: none is added beside it.
            Assert.Equal(panCrop, PanCrop());

            // Dragging on the size picture by (20, 10) moves the crop's left edge and gives the
            // presenter a nonzero X.
            Reapplied(() => Mouse("PresenterSizePicture", 20, 10));
            Assert.NotEqual(crop[0], Crop()[0]);
            Assert.NotEqual(0f, w.PresenterSize.X);
            double aspect = w.PanCropAspectRatio;
            // Dragging the resize panel 30 pixels up changes the aspect ratio and the crop width.
            Reapplied(() => Mouse("ResizePanel", 0, -30));
            Assert.NotEqual(aspect, w.PanCropAspectRatio);
            Assert.NotEqual(crop[1], Crop()[1]);

            // The keyframe is removed from the event's own collection, so the count check sees
            // what Restore put back.
            keys.RemoveAt(keys.Count - 1);
            Reapplied(() => Click("RestoreKeyframesButton"));
            Assert.Equal(count, keys.Count);
            Assert.Empty(TestHost.Dialogs);
            vegas.DockForm.Close();
        }

        [Fact]
        public void SlideOptionsRefreshTheSlidesAndApplyTheLayout()
        {
            Processed();
            CheckBox markers = Get<CheckBox>("SlideMarkerCheckBox");
            // One "Slide " marker for each of the three slides; unchecking the box removes every
            // marker.
            Assert.Equal(3, vegas.Project.Markers.Count(m => m.Label.StartsWith("Slide ")));
            Reapplied(() => markers.Checked = false);
            Assert.Empty(vegas.Project.Markers);

            // Consecutive slide events overlap by the transition time: 1 s at first, then 2 s once
            // the control is set to 2.
            Assert.Equal(1, (w.SlideTrack.Events[0].End - w.SlideTrack.Events[1].Start).ToSeconds());
            Reapplied(() => Get<NumericUpDown>("TransitionTimeControl").Value = 2);
            Assert.Equal(2, (w.SlideTrack.Events[0].End - w.SlideTrack.Events[1].Start).ToSeconds());

            ComboBox transition = Get<ComboBox>("TransitionComboBox");
            Reapplied(() => transition.SelectedIndex = transition.Items.IndexOf("Dissolve"));
            // Every slide event fades in with the Dissolve plug-in.
            Assert.All(w.SlideTrack.Events, e => Assert.Equal("Dissolve", e.FadeIn.Transition.PlugIn.Name));
            // A transition without presets: the slides keep the standard cross fade.
            Reapplied(() => transition.SelectedIndex = transition.Items.IndexOf("Flash"));
            Assert.All(w.SlideTrack.Events, e => Assert.Null(e.FadeIn.Transition));
            Assert.Empty(TestHost.Dialogs);
            vegas.DockForm.Close();
        }

        [Fact]
        public void OutputFormatSetsTheProjectAndMakeVideoRendersTheLoopRegion()
        {
            Processed();
            // Next moves to the output tab, where the project is still 1280 wide.
            Click("NextButton");
            Assert.Equal(1280, vegas.Project.Video.Width);
            // The iPod standard format sets the project to 640×480 and keeps the wizard on tab 4.
            Reapplied(() => Get<RadioButton>("iPodStdRB").Checked = true);
            Assert.Equal(new[] { 640, 480 }, new[] { vegas.Project.Video.Width, vegas.Project.Video.Height });
            Assert.Equal(4, Get<TabControl>("WizardTabs").SelectedIndex);

            // Loop region from 2 s to 6 s; the render's file dialog is answered with the output
            // path.
            Get<CheckBox>("RenderLoopRegionCheckBox").Checked = true;
            vegas.Transport.LoopRegionStart = S(2);
            vegas.Transport.LoopRegionLength = S(4);
            string output = Path.Combine(dir, "talk.mp4");
            Click("RenderVideoButton", output);
            // The last dialog reports the rendered file's path.
            Assert.Contains("Presto: Make Video\nThe video was rendered to:\n" + output, TestHost.Dialogs.Last());
            // "Presto MP4 640x480p30": the project runs at the presenter's 10 fps, not 29.97.
            VideoStream video = vegas.Project.MediaPool.AddMedia(output).GetVideoStreamByIndex(0);
            // The output is imported back to read its stream: 640×480 at a rounded 30 fps.
            Assert.Equal(new[] { 640, 480, 30 }, new[] { video.Width, video.Height, (int)Math.Round(video.FrameRate) });
            // Four seconds, the loop region's length, checked to one decimal place.
            Assert.Equal(4, video.Length.ToSeconds(), 1);
            vegas.DockForm.Close();
        }

        [Fact]
        public void MakeVideoRefusesAnEmptyLoopRegion()
        {
            Processed();
            Click("NextButton");
            // The transport's loop region is still the zero length it was created with.
            Get<CheckBox>("RenderLoopRegionCheckBox").Checked = true;
            Click("RenderVideoButton", Path.Combine(dir, "talk.mp4"));
            // The only dialog is the empty-region message, and no file is written.
            Assert.Equal(new[] { "Presto\nThe 'Render loop region only' checkbox is checked, but the loop region is empty.\nOK" }, TestHost.Dialogs);
            Assert.False(File.Exists(Path.Combine(dir, "talk.mp4")));
            vegas.DockForm.Close();
        }
    }
}
