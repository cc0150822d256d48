/*
 * Runs each processing stage on generated clips outside the wizard: analysis renders, face
 * learning and tracking, slide preparation, registration and sync, and layout masks. SavedProject
 * builds a saved project with one video track per clip. Track and Synced wire an algorithm's
 * events into a string list and call its steps in processing order, so tests can assert which
 * events fired, in what order and how often. Dialog answers are set around the calls that ask
 * questions and put back to Cancel in finally blocks, so a failing assertion cannot leave OK or
 * Ignore in place for later tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sony.Vegas;
using Xunit;

namespace Presto.Tests
{
    /// <summary>
    /// The processing stages on generated media, driven as PrestoControl.OnProcessPresentation drives
    /// them: analysis renders, face tracking, slide sync and the layout's masks.
    /// </summary>
    public class ProcessingTests
    {
        /// <summary>
        /// Base directory with exactly one trailing backslash, whichever separator it ended with,
        /// so file names can be appended.
        /// </summary>
        static readonly string AppDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + "\\";

        /// <summary>
        /// A saved project (renders and masks go to the temp folder beside the project file) with
        /// each clip on a video track of its own, from 0 for the clip's length.
        /// </summary>
        static Vegas SavedProject(string dir, params string[] clips)
        {
            TestHost.CloseDialogs();
            var vegas = new Vegas();
            foreach (string clip in clips)
            {
                // The index is the current track count, so tracks follow clip order and each is
                // named after its file.
                var track = new VideoTrack(vegas.Project.Tracks.Count, Path.GetFileNameWithoutExtension(clip));
                vegas.Project.Tracks.Add(track);
                MediaStream stream = vegas.Project.MediaPool.AddMedia(clip).GetVideoStreamByIndex(0);
                // One event per track from time 0 for the full stream length, with the clip's
                // first video stream as its take.
                track.AddVideoEvent(new Timecode(0), stream.Length).AddTake(stream);
            }
            // Saving gives the project a folder; renders and masks are written under it, as the
            // layout test's mask path shows.
            vegas.SaveProjectAs(Path.Combine(dir, "talk.veg"));
            return vegas;
        }

        /// <summary>
        /// Tracking as stage 0 and 2 of processing set it up: model loaded, results cleared over the
        /// track, each event rendered at 320 lines, then Track. Raised events are noted in `raised`.
        /// </summary>
        static FaceTrackingAlgo Track(Vegas vegas, List<string> raised, Action<RenderedVideo> before_tracking)
        {
            // Only the first track is tracked; projects here put the presenter there.
            var track = (VideoTrack)vegas.Project.Tracks[0];
            var algo = new FaceTrackingAlgo(vegas, AppDir);
            algo.TrackingProgress += (s, e) => raised.Add("progress " + e.Progress);
            algo.TrackingSuccess += (s, e) => raised.Add("success");
            algo.TrackingFailed += (s, e) => raised.Add("failed");
            // A run that does not end is cancelled, so that it fails its test rather than hangs.
            algo.TrackingProgress += (s, e) => { if (raised.Count > 500) algo.OnTrackingCancelled(s, e); };
            algo.LoadModel(AppDir + "\\data\\Presto_model_v1_0_2.txt", false);
            // Clears results across the whole span, from the first event's start to the last
            // event's end.
            algo.ClearTrackingResults(track, track.Events[0].Start, track.Events.Last().End);
            // One analysis render per event, 320 lines high and sampled at the tracking period.
            var videos = track.Events.Select(e => new RenderedVideo(vegas, track, 320, algo.TrackingData.TrackingPeriod, "P", (VideoEvent)e)).ToList();
            // Runs on the first render before tracking, so a test can replace the file, for
            // example with unreadable data.
            before_tracking(videos[0]);
            // Progress runs from 0 to 100, which is why a finished run reports "progress 100".
            algo.Track(videos, PrestoProjectSettings.DefaultPresenterSize, 0, 100, false);
            return algo;
        }

        [Fact]
        public void AnEventRenderIsReusedByNameUntilTheEventChanges()
        {
            string dir = TestMedia.NewFolder("render");
            Vegas vegas = SavedProject(dir, TestMedia.FaceClip(dir, "presenter", 6, 0.5, 0.5, 2));
            var track = (VideoTrack)vegas.Project.Tracks[0];
            var ev = (VideoEvent)track.Events[0];
            // With a 1 s take offset and a 4 s length, the render's name carries 10 and 40. A
            // changed length therefore gives a new file rather than reusing the old one.
            ev.ActiveTake.Offset = new Timecode(1000);
            ev.Length = new Timecode(4000);

            var first = new RenderedVideo(vegas, track, 320, new Timecode(1000), "P", ev);
            Assert.True(first.RenderSuccess);
            // 4 s at one sample per 1000 ms gives 4 frames, which ffprobe confirms by counting the
            // decoded frames.
            Assert.Equal(4, first.Frames);
            string probe = TestMedia.Run("ffprobe", "-v error -count_frames -show_entries stream=height,nb_read_frames -of default=nw=1 \"" + first.RenderedMediaPath + "\"");
            Assert.Contains("height=320", probe);
            Assert.Contains("nb_read_frames=4", probe);
            Assert.Contains("_10_40_", Path.GetFileName(first.RenderedMediaPath));

            // Same track, event and settings give the same path, so the render is reused.
            var again = new RenderedVideo(vegas, track, 320, new Timecode(1000), "P", ev);
            Assert.Equal(first.RenderedMediaPath, again.RenderedMediaPath);

            ev.Length = new Timecode(5000);
            var changed = new RenderedVideo(vegas, track, 320, new Timecode(1000), "P", ev);
            Assert.True(changed.RenderSuccess);
            Assert.NotEqual(first.RenderedMediaPath, changed.RenderedMediaPath);
            // The earlier render stays on disk beside the new one.
            Assert.Equal(2, Directory.GetFiles(Path.GetDirectoryName(first.RenderedMediaPath), "*.mov").Length);
        }

        [Fact]
        public void TrackingLearnsTheFaceAndFollowsItFromLeftToRight()
        {
            string dir = TestMedia.NewFolder("track");
            // A 12 s face clip at 2 fps, moving from 0.2 to 0.8 of the width, which gives 24
            // frames to track.
            Vegas vegas = SavedProject(dir, TestMedia.FaceClip(dir, "presenter", 12, 0.2, 0.8, 2));
            var raised = new List<string>();
            FaceTrackingAlgo algo = Track(vegas, raised, v => { });

            Assert.Equal("success", raised.Last());
            Assert.Contains("progress 100", raised);
            Assert.Equal("media", algo.SaveTrackingResults());
            Media media = vegas.Project.Tracks[0].Events[0].ActiveTake.Media;
            // Custom data holds "seconds,detection" records separated by ";"; records with zero
            // width are frames where no face was found.
            var records = ((string)media.CustomData.GetObject(TrackingResults.TrackingDataGuid)).Split(';')
                .Select(r => r.Split(',')).Select(r => new { Seconds = double.Parse(r[0], System.Globalization.CultureInfo.InvariantCulture), Info = new DetectionInfo(r[1]) })
                .Where(r => r.Info.Width > 0).ToList();
            // At least 10 of the 24 frames must hold a face.
            Assert.True(records.Count >= 10, records.Count + " faces");
            // The clip's face is at 0.2 + 0.6 t / 11.5 of the width at t s; records sit 0.2 s after their frame.
            foreach (var r in records)
                Assert.InRange(r.Info.X, 0.2 + 0.6 * (r.Seconds - 0.2) / 11.5 - 0.05, 0.2 + 0.6 * (r.Seconds - 0.2) / 11.5 + 0.05);
            // The detector's sizes are face widths in pixels of the 568-pixel analysis frame.
            Assert.InRange(records.Last().Info.Running_Mean_Size / (records.Average(r => r.Info.Width) * 568), 0.9, 1.1);
            // The minimum detection size is 95% of the final running mean size, checked to six
            // decimals.
            Assert.Equal(records.Last().Info.Running_Mean_Size * 0.95, algo.MinObjectSize, 6);
            // The detection image is saved at the analysis size, 568 × 320.
            using (var picture = Image.FromFile(algo.DetectionImagePath))
                Assert.Equal(new Size(568, 320), picture.Size);
        }

        [Fact]
        public void AfterAnUnconfidentPresenterTheUserMayContinueWithTheNextPresenter()
        {
            string dir = TestMedia.NewFolder("nobody");
            // No face anywhere; presenter markers p1 and p2 split the clip.
            Vegas vegas = SavedProject(dir, TestMedia.ScreenClip(dir, "nobody", new[] { TestMedia.Slide(dir, "wall", 1) }, 6, 2));
            vegas.Project.Markers.Add(new Marker(new Timecode(0), "p1"));
            vegas.Project.Markers.Add(new Marker(new Timecode(3000), "p2"));
            var raised = new List<string>();
            TestHost.Dialogs.Clear();
            // OK continues past each low-confidence question; the finally block restores Cancel
            // even if tracking throws.
            TestHost.Answer = f => DialogResult.OK;
            try
            {
                Track(vegas, raised, v => { });
            }
            finally
            {
                TestHost.Answer = f => DialogResult.Cancel;
            }

            // Both presenters are learned as far as they go and tracking runs to its end, which finds no face.
            Assert.Contains("failed", raised);
            Assert.Contains(TestHost.Dialogs, d => d.Contains("Insufficient tracking results"));
            // The question is asked once for each presenter marker.
            Assert.Equal(2, TestHost.Dialogs.Count(d => d.Contains("Presto is not confident that it can reliably track the presenter")));
        }

        [Fact]
        public void AnUnreadableVideoEndsTrackingThroughTrackingFailed()
        {
            string dir = TestMedia.NewFolder("unreadable");
            Vegas vegas = SavedProject(dir, TestMedia.FaceClip(dir, "presenter", 2, 0.5, 0.5, 2));
            var raised = new List<string>();
            TestHost.Dialogs.Clear();
            // Replacing the first render with text makes opening it fail; "failed" must then be
            // the only event raised, with no progress or success.
            Track(vegas, raised, v => File.WriteAllText(v.RenderedMediaPath, "not a video"));

            Assert.Equal(new[] { "failed" }, raised);
            Assert.Contains(TestHost.Dialogs, d => d.Contains("Unable to open video file"));
        }

        /// <summary>
        /// Slide sync as stages 1, 3, 4 and 5 of processing run it: the screen track (showing each of `shown`
        /// for 5 s) rendered, the slides prepared and registered, then synced. Raised events are noted in `raised`.
        /// </summary>
        static SlideSyncAlgo Synced(string dir, string[] slides, string[] shown, List<string> raised, out VideoTrack screen_track, out RenderedVideo screen)
        {
            // Each shown image fills 5 s of the screen clip at 2 fps, and the slide files are
            // added to the media pool.
            Vegas vegas = SavedProject(dir, TestMedia.ScreenClip(dir, "screen", shown, 5, 2));
            foreach (string slide in slides)
                vegas.Project.MediaPool.AddMedia(slide);
            screen_track = (VideoTrack)vegas.Project.Tracks[0];
            var sync = new SlideSyncAlgo(vegas);
            sync.SlideSyncProgress += (s, e) => { };
            sync.SlideSyncSuccess += (s, e) => raised.Add("success");
            sync.SlideSyncFailure += (s, e) => raised.Add("failed");

            // The screen render is 270 lines high, sampled at the sync algorithm's own period.
            screen = new RenderedVideo(vegas, screen_track, 270, sync.SlideSamplePeriod, "s", null);
            var paths = slides.ToList();
            // The slides are prepared at the screen render's 270 lines, with progress from 0 to
            // 10; slides that fail can be removed from paths, which is why a copy is passed.
            sync.PrepareSlides(paths, 270, 0, 10);
            // Registration must succeed before sync runs; sync then reports progress from 20 to
            // 80.
            Assert.True(sync.AutoRegister(screen, new ReadOnlyCollection<string>(paths), 10, 10));
            sync.SlideSync(screen_track, 20, 80);
            return sync;
        }

        [Fact]
        public void SlideSyncNamesEachSlideFromWhenItAppears()
        {
            string dir = TestMedia.NewFolder("slides");
            string[] slides = { TestMedia.Slide(dir, "intro", 1), TestMedia.Slide(dir, "method", 2), TestMedia.Slide(dir, "results", 3) };
            var raised = new List<string>();
            SlideSyncAlgo sync = Synced(dir, slides, slides, raised, out _, out _);

            Assert.Equal(new[] { "success" }, raised);
            // Each run starts half a frame before its first frame; the closing entry is the render end.
            Assert.Equal("0.00:0:intro.png|4.50:1:method.png|9.50:2:results.png|15.00:-1:", sync.GetSlideSyncDataString());
            Assert.True(File.Exists(sync.RegistrationImagePath));
        }

        [Fact]
        public void SlideSyncEndsWithTheRunOfUnmatchedFrames_AndAFailedSyncFailsOnce()
        {
            string dir = TestMedia.NewFolder("slides");
            string[] slides = { TestMedia.Slide(dir, "intro", 1), TestMedia.Slide(dir, "method", 2) };
            var raised = new List<string>();
            // The screen ends with a slide that is not in the list.
            SlideSyncAlgo sync = Synced(dir, slides, slides.Concat(new[] { TestMedia.Slide(dir, "other", 3) }).ToArray(), raised,
                                        out VideoTrack screen_track, out RenderedVideo screen);
            // The unlisted third slide's run gets index -1 and an empty name.
            Assert.Equal("0.00:0:intro.png|4.50:1:method.png|9.50:-1:|15.00:-1:", sync.GetSlideSyncDataString());

            // Syncing again from a render replaced with text adds exactly one "failed" after the
            // earlier "success".
            File.WriteAllText(screen.RenderedMediaPath, "not a video");
            TestHost.Dialogs.Clear();
            sync.SlideSync(screen_track, 20, 80);
            Assert.Equal(new[] { "success", "failed" }, raised);
            Assert.Contains(TestHost.Dialogs, d => d.Contains("Unable to open video file"));
        }

        [Fact]
        public void AnUnreadableSlideAsksAbortRetryIgnore()
        {
            string dir = TestMedia.NewFolder("badslide");
            Vegas vegas = SavedProject(dir);
            var paths = new List<string> { TestMedia.Slide(dir, "broken", 1), TestMedia.Slide(dir, "fine", 2) };
            foreach (string slide in paths)
                vegas.Project.MediaPool.AddMedia(slide);
            // The first slide is overwritten so it cannot be read as an image; "fine" stays valid.
            File.WriteAllText(paths[0], "not an image");
            var sync = new SlideSyncAlgo(vegas);
            sync.SlideSyncProgress += (s, e) => { };
            TestHost.Dialogs.Clear();
            // Ignore skips the broken slide; Cancel is restored even if preparation throws.
            TestHost.Answer = f => DialogResult.Ignore;
            try
            {
                sync.PrepareSlides(paths, 270, 0, 10);
            }
            finally
            {
                TestHost.Answer = f => DialogResult.Cancel;
            }

            string question = Assert.Single(TestHost.Dialogs);
            Assert.Contains("problem processing slide " + Path.Combine(dir, "broken.png") + "\n(Unable to open slide image file)", question);
            Assert.Contains("Abort", question);
            Assert.Contains("Retry", question);
            Assert.Contains("Ignore", question);
            // The ignored slide is removed from the caller's list, leaving only the readable one.
            Assert.Equal(new[] { Path.Combine(dir, "fine.png") }, paths);
        }

        [Fact]
        public void ApplyLayoutWithSpotlightMakesItsMasksThroughMakeMask()
        {
            string dir = TestMedia.NewFolder("layout");
            Vegas vegas = SavedProject(dir, TestMedia.FaceClip(dir, "presenter", 4, 0.3, 0.3, 2), TestMedia.Slide(dir, "slide", 1));
            var presenter = (VideoTrack)vegas.Project.Tracks[0];
            var slides = (VideoTrack)vegas.Project.Tracks[1];
            // An empty screen track is added as the third track.
            var screen = new VideoTrack(2, "Screen");
            vegas.Project.Tracks.Add(screen);
            var layout = new LayoutAlgo(vegas);
            RectangleF size = PrestoProjectSettings.DefaultPresenterSize;
            Timecode transition = new Timecode(1000);
            var sequence = layout.GetDefaultLayoutSequence(true, null, null, transition, screen, presenter, slides, new List<TimeInterval>());
            VideoTrack mask_track = null;

            // The aspect ratio is the default presenter size's width over height. mask_track
            // starts null and is filled by ApplyLayout.
            Assert.True(layout.ApplyLayout(sequence, true, transition, size.Width / size.Height, true, true, screen, presenter, slides, ref mask_track));

            Assert.True(mask_track.ParentTrackMotion.ShadowEnabled);
            var masks = mask_track.Events.Select(e => e.ActiveTake.MediaPath).Distinct().ToList();
            // The fourth "_" part of each mask name starts with its kind; the distinct masks come
            // in the order M, then L.
            Assert.Equal(new[] { "M", "L" }, masks.Select(m => Path.GetFileName(m).Split('_')[3].Substring(0, 1)));
            // Names follow Mask_width_height_kind_Presto.png inside the Presto folder beside the
            // project.
            Assert.Equal(Path.Combine(dir, "Presto", "Mask_568_320_M2_Presto.png"), masks[0]);
            // The width and height in each mask's name must match the image's actual size.
            foreach (string mask in masks)
            {
                string[] name = Path.GetFileName(mask).Split('_');
                using (var image = Image.FromFile(mask))
                    Assert.Equal(new Size(int.Parse(name[1]), int.Parse(name[2])), image.Size);
            }
        }
    }
}
