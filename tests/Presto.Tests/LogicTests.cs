/*
 * Checks the rules the wizard's jobs rely on with small hand-made inputs: the median filters,
 * tracking results read from legacy text or from media custom data, slide sync text, layout
 * sequence text, render spec equality, the default layout sequence and the track hash. Rec formats
 * legacy tracking records, Png writes 32×32 stills, and AddTrack lays their media out as events on
 * a new project track. Host sets the frame rate to 25, so one frame is 40 ms. Most tests turn
 * their results back into text (ToString, Written, Describe) and compare it with the expected
 * string, traced in the comments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using Sony.Vegas;
using Xunit;

namespace Presto.Tests
{
    /// <summary>The rules the jobs rest on, through the first commit's own code.</summary>
    public class LogicTests
    {
        /// <summary>
        /// Decimals must be written with '.' whatever the machine's locale, as the record and
        /// description texts expect.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // ---------- Filter1D ----------

        [Fact]
        public void Median_ClampsTheWindowAtBothEnds()
        {
            // With a width of 5, the first output takes the window 3, 3, 3, 9, 1 (clamped at the
            // start), whose median is 3; the middle takes 3, 9, 1, 7, 5, whose median is 5.
            Assert.Equal(new double[] { 3, 3, 5, 5, 5 }, Filter1D.median(new double[] { 3, 9, 1, 7, 5 }, 5));
            // A window wider than the data repeats the first and last samples.
            Assert.Equal(new double[] { 1, 8 }, Filter1D.median(new double[] { 1, 8 }, 5));
        }

        [Theory]
        [InlineData(5.01, 0)]   // |median - sample| = 10 < 2 * 5.01: the median is taken
        [InlineData(5.0, 10)]   // 10 is not below 2 * 5: the sample stays
        public void LimitedMedian_TakesTheMedianOnlyWithinWidthTimesScale(double scale, double expectedMiddle)
        {
            // Each sample has its own width: 0 at the ends, 2 in the middle.
            double[] result = Filter1D.limited_median(new double[] { 0, 10, 0 }, 3, new double[] { 0, 2, 0 }, scale);
            Assert.Equal(new double[] { 0, expectedMiddle, 0 }, result);
        }

        // ---------- TrackingResults ----------

        static VideoTrack PresenterTrack()
        {
            // One 60 s event, long enough for every record time used with this track.
            var track = new VideoTrack(0, "Presenter");
            track.AddVideoEvent(new Timecode(0), new Timecode(60000));
            return track;
        }

        /// <summary>A legacy record "seconds,faces x y w h size cor xf yf wf hf keep presenter_only state".</summary>
        static string Rec(double t, double x, double y, double w, double h, double cor, int keep = 1)
        {
            // The same box serves as both raw and filtered values, with one face, size 10, then
            // keep, presenter_only 0 and state 0. For example, Rec(3, 0.5, 0.5, 0.2, 0.2, 50)
            // gives "3.000,1 0.5 0.5 0.2 0.2 10 50 0.5 0.5 0.2 0.2 1 0 0".
            return string.Format(Inv, "{0:F3},1 {1} {2} {3} {4} 10 {5} {1} {2} {3} {4} {6} 0 0", t, x, y, w, h, cor, keep);
        }

        static TrackingResults Legacy(IEnumerable<string> records)
        {
            // Hash 7 before the slash and no project, so the records are taken from the text
            // itself.
            return new TrackingResults(null, PresenterTrack(), "7/" + string.Join(";", records));
        }

        /// <summary>The records as the legacy text form writes them back.</summary>
        static DetectionInfo[] Written(TrackingResults results)
        {
            // Drops the hash up to '/', splits the records at ';' and parses each one after its
            // time and comma.
            string s = results.ToString();
            return s.Substring(s.IndexOf('/') + 1).Split(';').Select(r => new DetectionInfo(r.Substring(r.IndexOf(',') + 1))).ToArray();
        }

        /// <summary>
        /// RecA's filtered box differs from its raw box, and its keep and state differ from RecB's,
        /// so every field must come back unchanged.
        /// </summary>
        const string RecA = "0.500,1 0.5 0.4 0.2 0.3 10 50 0.51 0.41 0.21 0.31 1 0 1";
        const string RecB = "1.250,1 0.6 0.4 0.2 0.3 10 60 0.6 0.4 0.2 0.3 0 1 2";

        [Theory]
        [InlineData("1234/" + RecA + ";" + RecB, "1234/" + RecA + ";" + RecB)]
        [InlineData(RecA + ";" + RecB, "0/" + RecA + ";" + RecB)]   // no slash: hash 0
        public void LegacyText_RoundTripsThroughTheConstructor(string input, string expected)
        {
            Assert.Equal(expected, new TrackingResults(null, PresenterTrack(), input).ToString());
        }

        [Fact]
        public void LegacyText_LaterRecordWinsItsTime_InvalidDropped_ParsingStopsAtARecordWithoutComma()
        {
            // RecA shares 0.500 with the first record and, being later, is the one kept. "not a
            // record" is dropped, and "nocomma" stops parsing, so the 3 s record after it is never
            // read.
            string input = "0/0.500,1 0.1 0.4 0.2 0.3 10 50;" + RecA + ";1.000,not a record;" + RecB + ";nocomma;" + Rec(3, 0.5, 0.5, 0.2, 0.2, 50);
            Assert.Equal("0/" + RecA + ";" + RecB, new TrackingResults(null, PresenterTrack(), input).ToString());
        }

        [Fact]
        public void MediaData_RecordsAtTheSameMillisecondAreShiftedBy1ms()
        {
            // Three records at 1.000 s differing only in x: 0.1, 0.2 and 0.3, in both the raw and
            // the filtered box.
            string dir = TestMedia.NewFolder("logic");
            var vegas = new Vegas();
            Media media = vegas.Project.MediaPool.AddMedia(Png(dir, "p"));
            string a = "1 0.1 0.5 0.2 0.2 10 50 0.1 0.5 0.2 0.2 1 0 0", b = a.Replace("0.1 ", "0.2 "), c = a.Replace("0.1 ", "0.3 ");
            media.CustomData.SetObject(TrackingResults.TrackingDataGuid, "1.000," + a + ";1.000," + b + ";1.000," + c);

            // The text "media" reads the records from the custom data of the project's media
            // instead of from the text.
            var results = new TrackingResults(vegas.Project, PresenterTrack(), "media");

            // ToString keeps the text "media" and writes the records back into the media's custom
            // data, where the duplicates now stand at 1.001 and 1.002.
            Assert.Equal("media", results.ToString());
            Assert.Equal("1.000," + a + ";1.001," + b + ";1.002," + c, media.CustomData.GetObject(TrackingResults.TrackingDataGuid));
        }

        [Fact]
        public void MediaData_EmptyDataOfOneMediaLeavesTheOthersLoaded_AndClearedDataIsNotWrittenBack()
        {
            Vegas vegas = Host();
            Media emptied = vegas.Project.MediaPool.AddMedia(Png(TestMedia.NewFolder("logic"), "all_removed"));
            VideoTrack presenter = AddTrack(vegas.Project, "presenter", 0, 0, 5);
            Media media = presenter.Events[0].ActiveTake.Media;
            // One media holds an empty record text, the presenter's media holds one record.
            emptied.CustomData.SetObject(TrackingResults.TrackingDataGuid, "");
            media.CustomData.SetObject(TrackingResults.TrackingDataGuid, Rec(1, 0.5, 0.5, 0.2, 0.2, 50));

            var results = new TrackingResults(vegas.Project, presenter, "media");
            // The empty data does not keep the presenter's record from loading.
            Assert.True(results.CheckResultsOK());

            // After ClearData, ToString removes the entry from the media's custom data instead of
            // writing anything back.
            results.ClearData();
            Assert.Equal("media", results.ToString());
            Assert.Null(media.CustomData.GetObject(TrackingResults.TrackingDataGuid));
        }

        /// <summary>
        /// A sequence holding one item: the named layout as a cut at 0.
        /// </summary>
        static SortedDictionary<Timecode, LayoutItem> OneLayout(Vegas vegas, string label)
        {
            return new SortedDictionary<Timecode, LayoutItem> {
                { new Timecode(0), new LayoutItem(LayoutItem.LayoutEffect.Cut, new LayoutAlgo(vegas).Layouts.First(l => l.Label == label)) } };
        }

        [Fact]
        public void PanCrop_LegacyDataMakesKeyframesFromItsOwnRecords()
        {
            Vegas vegas = Host();
            VideoTrack presenter = AddTrack(vegas.Project, "presenter", 0, 0, 5);
            // Hash 0 and five equal boxes at 0 to 4 s.
            var results = new TrackingResults(vegas.Project, presenter, "0/" + string.Join(";", Enumerable.Range(0, 5).Select(i => Rec(i, 0.5, 0.5, 0.2, 0.2, 50))));

            Assert.True(results.ApplyPanCrop(PrestoProjectSettings.DefaultPresenterSize, OneLayout(vegas, "LS"), false, new Timecode(1000), false));

            // Cull keeps the first record and the last of a straight line.
            Assert.Equal(new double[] { 0, 4000 }, ((VideoEvent)presenter.Events[0]).VideoMotion.Keyframes.Select(k => k.Position.ToMilliseconds()));
        }

        [Fact]
        public void PanCrop_WithDeletionsPreserved_FindsEachEventsKeyframesBeforeAnyCropIsMade()
        {
            // Two events of media of their own, each with a record and a pan-crop keyframe every second.
            Vegas vegas = Host();
            // The second event, from 5 to 9 s, takes the still of another track's media, so each
            // event has custom data of its own.
            VideoTrack presenter = AddTrack(vegas.Project, "presenter", 0, 0, 4);
            Media second = AddTrack(vegas.Project, "second", 0, 0, 4).Events[0].ActiveTake.Media;
            presenter.AddVideoEvent(new Timecode(5000), new Timecode(4000)).AddTake(second.GetVideoStreamByIndex(0));
            foreach (TrackEvent e in presenter.Events)
            {
                // Four records at 0 to 3 s for each event's media, and keyframes added at 1, 2 and
                // 3 s.
                e.ActiveTake.Media.CustomData.SetObject(TrackingResults.TrackingDataGuid, string.Join(";", Enumerable.Range(0, 4).Select(i => Rec(i, 0.5, 0.5, 0.2, 0.2, 50))));
                for (int i = 1; i < 4; i++)
                    ((VideoEvent)e).VideoMotion.Keyframes.Add(new VideoMotionKeyframe(new Timecode(i * 1000)));
            }
            var results = new TrackingResults(vegas.Project, presenter, "media");

            // Presenter only: no crop is made, each record with a keyframe is culled, one without is deleted.
            Assert.True(results.ApplyPanCrop(PrestoProjectSettings.DefaultPresenterSize, OneLayout(vegas, "Presenter"), true, new Timecode(1000), false));

            // Called only to write the records back to the media's custom data.
            results.ToString();
            // Every record of the second event's media is written with the Culled state.
            var states = ((string)second.CustomData.GetObject(TrackingResults.TrackingDataGuid)).Split(';').Select(r => new DetectionInfo(r.Substring(r.IndexOf(',') + 1)).State);
            Assert.All(states, s => Assert.Equal(DetectionInfo.KeyframeState.Culled, s));
        }

        [Fact]
        public void Filter_WithoutAnyFace_ReturnsFalse()
        {
            // Every record has a zero box and a CorMax of 0; the presenter rectangle is 6 wide and
            // 1 high.
            Assert.False(Legacy(new[] { Rec(0, 0, 0, 0, 0, 0), Rec(1, 0, 0, 0, 0, 0) }).Filter(new RectangleF(0, 0, 6, 1)));
        }

        [Fact]
        public void Filter_ZeroWidthRecordsTakeTheLastFaceWidth_AndHeightsFollowTheFirstFaceAspect()
        {
            // Heights are 0 where the width is 0, 0.4 for the 0.2 face and 0.5 for the 0.3 face.
            double[] widths = { 0, 0, 0.2, 0, 0.3 };
            var results = Legacy(widths.Select((w, i) => Rec(i, 0.5, 0.5, w, w == 0.2 ? 0.4 : w == 0 ? 0 : 0.5, 50)));

            Assert.True(results.Filter(new RectangleF(0, 0, 6, 1)));

            DetectionInfo[] r = Written(results);
            // Zero widths become 0.2, the face width before them or, at the start, the first
            // face's width. Heights use that first face's aspect of 0.4 / 0.2 = 2, so the 0.3 face
            // gets 0.6 and not its own 0.5.
            Assert.Equal(new[] { 0.2, 0.2, 0.2, 0.2, 0.3 }, r.Select(d => Math.Round(d.Width_filtered, 5)));
            Assert.Equal(new[] { 0.4, 0.4, 0.4, 0.4, 0.6 }, r.Select(d => Math.Round(d.Height_filtered, 5)));
        }

        [Theory]
        [InlineData(0.6, 4, 0.5)]   // threshold floor 0.75: 0.1 < 0.2 * 0.75, the median is taken
        [InlineData(0.8, 4, 0.8)]   // 0.3 >= 0.2 * 0.75: the outlier stays
        [InlineData(0.8, 8, 0.5)]   // presenter width 8: threshold 8 / 2 - 2 = 2, 0.3 < 0.4
        public void Filter_SmoothsY_AndReplacesXOnlyWithinFaceWidthTimesThreshold(double outlierX, float presenterWidth, double expectedX)
        {
            // Four records at (0.5, 0.5) and a middle one at outlierX, y 0.9, all with face width
            // 0.2.
            var results = Legacy(Enumerable.Range(0, 5).Select(i => Rec(i, i == 2 ? outlierX : 0.5, i == 2 ? 0.9 : 0.5, 0.2, 0.2, 50)));

            Assert.True(results.Filter(new RectangleF(0, 0, presenterWidth, 1)));

            DetectionInfo middle = Written(results)[2];
            Assert.Equal(expectedX, middle.X_filtered, 5);
            // Y is always smoothed: the median of 0.5, 0.5, 0.9, 0.5, 0.5 is 0.5.
            Assert.Equal(0.5, middle.Y_filtered, 5);
        }

        static bool[] Kept(TrackingResults results)
        {
            // The keep flags as Cull wrote them back.
            return Written(results).Select(d => d.Keep).ToArray();
        }

        [Fact]
        public void Cull_DropsRecordsOnAStraightLine_AndRecordsWithWeakCorrelation()
        {
            // Steps 0.02, 0.02, 0.16, -0.10: record 1 continues the line (change 0 < 0.1 * 0.3).
            // Record 3 has CorMax 3, below 20% of the running average (20.84).
            double[] x = { 0.40, 0.42, 0.44, 0.60, 0.50 };
            double[] cor = { 50, 50, 50, 3, 50 };
            var results = Legacy(x.Select((xi, i) => Rec(i, xi, 0.5, 0.3, 0.3, cor[i])));

            results.Cull();

            // Records 0, 2 and 4 are kept.
            Assert.Equal(new[] { true, false, true, false, true }, Kept(results));
        }

        [Fact]
        public void Cull_NeverTestsTheLastRecord_AndKeepsEveryTenth()
        {
            // All on one line; the first and the last have CorMax 0.
            var results = Legacy(Enumerable.Range(0, 12).Select(i => Rec(i, 0.1 + 0.01 * i, 0.5, 0.3, 0.3, i == 0 || i == 11 ? 0 : 50)));

            results.Cull();

            bool[] kept = Kept(results);
            // Records 1 to 9 sit on the line and are dropped. Record 10 is kept as the tenth,
            // record 11 is kept despite its CorMax of 0, and record 0 is kept as well.
            Assert.Equal(new[] { 0, 10, 11 }, Enumerable.Range(0, 12).Where(i => kept[i]));
        }

        [Fact]
        public void Cull_WithFewerThanThreeRecords_ChangesNothing()
        {
            // Both records start with keep 0; with only two of them, neither flag is set.
            var results = Legacy(new[] { Rec(0, 0.1, 0.5, 0.3, 0.3, 0, 0), Rec(1, 0.2, 0.5, 0.3, 0.3, 0, 0) });

            results.Cull();

            Assert.Equal(new[] { false, false }, Kept(results));
        }

        // ---------- SlideSyncResults ----------

        [Fact]
        public void SlideSyncText_RoundTripsInTimeOrder_WithSecondsToTwoDecimals()
        {
            // Entries are "seconds:index:file"; the -1 entry has an empty file name. Output is
            // sorted by time.
            var results = new SlideSyncResults("20.00:-1:|9.98:2:b.png");
            Assert.Equal("9.98:2:b.png|20.00:-1:", results.ToString());

            // 5004 ms is written as 5.00, with two decimals.
            results.Add(new Timecode(5004), new SlideInfo(0, "a.png"));
            Assert.Equal("5.00:0:a.png|9.98:2:b.png|20.00:-1:", results.ToString());
            Assert.Equal("5.00:0:a.png|9.98:2:b.png|20.00:-1:", new SlideSyncResults(results.ToString()).ToString());
            // A failed sync leaves no results, which are saved as an empty text.
            Assert.Equal("", new SlideSyncResults(new SlideSyncResults(null).ToString()).ToString());
        }

        // ---------- Layout sequence text ----------

        static Vegas Host()
        {
            var vegas = new Vegas();
            // At 25 fps a frame lasts 40 ms, the grid the sequence text snaps its times to.
            vegas.Project.Video.FrameRate = 25;
            return vegas;
        }

        [Fact]
        public void LayoutSequenceText_RoundTrips()
        {
            var layouts = new LayoutAlgo(Host()).Layouts;
            Func<string, Layout> L = label => layouts.First(l => l.Label == label);
            var sequence = new SortedDictionary<Timecode, LayoutItem> {
                { new Timecode(0), new LayoutItem(LayoutItem.LayoutEffect.Cut, L("Slide")) },
                { new Timecode(2000), new LayoutItem(LayoutItem.LayoutEffect.Transition, L("LS")) },
                { new Timecode(61040), new LayoutItem(LayoutItem.LayoutEffect.Transition, L("Presenter")) } };

            string text = PrestoWizard.LayoutSequenceToString(sequence);
            // Times are written in milliseconds; 61040 lies on a frame (1526 × 40), so it comes
            // back unchanged.
            Assert.Equal("0,1,Slide;2000,0,LS;61040,0,Presenter", text);

            var back = PrestoWizard.LayoutSequenceFromString(text, layouts);
            Assert.Equal(sequence.Keys, back.Keys);
            Assert.Equal(sequence.Values.Select(i => i.Layout), back.Values.Select(i => i.Layout));
            Assert.Equal(sequence.Values.Select(i => i.Effect), back.Values.Select(i => i.Effect));
        }

        [Fact]
        public void LayoutSequenceText_DropsUnknownLabelsAndShortEntries_AndSnapsTimesToFrames()
        {
            var layouts = new LayoutAlgo(Host()).Layouts;

            // 1010 ms snaps to 1000 ms. "Nope" is not a layout, "3000,1" has only two fields and
            // the empty entry is skipped, so LS and RF remain; RF is read as a cut.
            var sequence = PrestoWizard.LayoutSequenceFromString("1010,0,LS;2000,0,Nope;3000,1;;4000,1,RF", layouts);

            Assert.Equal("1:LS:Transition 4:RF:Cut", Describe(sequence));
            Assert.Empty(PrestoWizard.LayoutSequenceFromString("", layouts));
        }

        // ---------- RenderSpecs ----------

        [Theory]
        [InlineData(640, 480, 1.0009, true)]
        [InlineData(640, 480, 1.002, false)]
        [InlineData(640, 360, 1.0, false)]
        public void RenderSpecs_EqualWhenSizeMatchesAndAspectIsWithin0001(int width, int height, double aspect, bool expected)
        {
            // 1.0009 is 0.0009 from 1.0 and counts as equal; 1.002 is 0.002 away and does not;
            // 640×360 fails on its size.
            RenderSpecs a = new RenderSpecs(640, 480, 1.0), b = new RenderSpecs(width, height, aspect);
            Assert.Equal(expected, a == b);
            Assert.Equal(!expected, a != b);
            Assert.Equal(expected, a.Equals((object)b));
        }

        [Fact]
        public void RenderSpecs_ComparedWithNull_OnlyNullIsEqual()
        {
            // Neither operator throws on a null side, and a null spec equals only null.
            RenderSpecs a = new RenderSpecs(640, 480, 1.0), none = null;
            Assert.False(a == none);
            Assert.False(none == a);
            Assert.True(a != none);
            Assert.True(none == null);
            Assert.False(a.Equals(none));
        }

        [Fact]
        public void RenderSpecs_AnEqualSpecFindsTheFormatKey()
        {
            // The wizard looks the project's format up in a dictionary keyed by RenderSpecs (PAL wide: 118/81).
            var formats = new Dictionary<RenderSpecs, string> { { new RenderSpecs(720, 576, 118.0 / 81.0), "PAL wide" } };
            // 118 / 81 is about 1.45679, about 0.0008 from 1.456.
            var project = new RenderSpecs(720, 576, 1.456);

            Assert.True(formats.Keys.First().Equals(project));
            Assert.True(formats.Keys.Contains(project));   // as PrestoWizard.ManageFormatButtons asks
        }

        // ---------- LayoutAlgo.GetDefaultLayoutSequence ----------

        static string Png(string dir, string name)
        {
            // A blank 32×32 PNG.
            string path = Path.Combine(dir, name + ".png");
            using (var bmp = new Bitmap(32, 32))
                bmp.Save(path, ImageFormat.Png);
            return path;
        }

        /// <summary>A track whose events (start, end in seconds) show one 5 s still of its own.</summary>
        static VideoTrack AddTrack(Project project, string name, double offset, params double[] startEnd)
        {
            // The new track takes the next index and is added to the project; its still is
            // imported into the pool.
            var track = new VideoTrack(project.Tracks.Count, name);
            project.Tracks.Add(track);
            Media media = project.MediaPool.AddMedia(Png(TestMedia.NewFolder("logic"), name));
            // Each start–end pair becomes one event showing the media's first video stream, with
            // the given take offset.
            for (int i = 0; i < startEnd.Length; i += 2)
                track.AddVideoEvent(new Timecode(startEnd[i] * 1000), new Timecode((startEnd[i + 1] - startEnd[i]) * 1000))
                     .AddTake(media.GetVideoStreamByIndex(0)).Offset = new Timecode(offset * 1000);
            return track;
        }

        static string Describe(SortedDictionary<Timecode, LayoutItem> sequence)
        {
            // Each item as "seconds:label:effect": 60600 ms gives "60.6" and 2000 ms gives "2".
            return string.Join(" ", sequence.Select(kv => (kv.Key.ToMilliseconds() / 1000).ToString("0.##", Inv) + ":" + kv.Value.Layout.Label + ":" + kv.Value.Effect));
        }

        static string DefaultSequence(Vegas vegas, bool left, VideoTrack screen, VideoTrack presenter, VideoTrack slides, params double[] regions)
        {
            // Each pair of seconds becomes one interval without tracking.
            var no_tracking = new List<TimeInterval>();
            for (int i = 0; i < regions.Length; i += 2)
                no_tracking.Add(new TimeInterval(new Timecode(regions[i] * 1000), new Timecode(regions[i + 1] * 1000)));
            return Describe(new LayoutAlgo(vegas).GetDefaultLayoutSequence(left, null, null, new Timecode(1000), screen, presenter, slides, no_tracking));
        }

        /// <summary>
        /// Slides 0–60 s on their own track with the presenter at 10–40 s give a Slide cut at 0, RS
        /// 1 s after the presenter starts and Slide again at its end. With left set and the slides
        /// on the screen track at 20–30 s, Presenter runs around an LF stretch from 21 to 30 s.
        /// Without slides, only Presenter at the presenter's start remains.
        /// </summary>
        [Theory]
        [InlineData(false, "own", 0, 60, 10, 40, "0:Slide:Cut 11:RS:Transition 40:Slide:Transition")]
        [InlineData(true, "screen", 20, 30, 0, 60, "0:Presenter:Cut 21:LF:Transition 30:Presenter:Transition")]
        [InlineData(false, "own", 0, 60, 0, 60, "0:Slide:Cut 2:RS:Transition")]   // the main layout waits until 2 s
        [InlineData(true, "none", 0, 60, 10, 40, "10:Presenter:Transition")]
        public void DefaultSequence_FollowsWhereSlidesAndPresenterStartAndEnd(bool left, string slides, double slideStart, double slideEnd,
                                                                             double presenterStart, double presenterEnd, string expected)
        {
            Vegas vegas = Host();
            VideoTrack screen = AddTrack(vegas.Project, "screen", 0, slideStart, slideEnd);
            VideoTrack presenter = AddTrack(vegas.Project, "presenter", 0, presenterStart, presenterEnd);
            // "screen" puts the slides on the screen track itself.
            VideoTrack slide = slides == "own" ? AddTrack(vegas.Project, "slides", 0, slideStart, slideEnd) : slides == "screen" ? screen : null;

            Assert.Equal(expected, DefaultSequence(vegas, left, screen, presenter, slide));
        }

        [Fact]
        public void DefaultSequence_MediaMarkersWithLayoutLabelsSwitchLayoutAtTheirTimelineTime()
        {
            Vegas vegas = Host();
            VideoTrack screen = AddTrack(vegas.Project, "screen", 0, 0, 70);
            VideoTrack slides = AddTrack(vegas.Project, "slides", 0, 0, 70);
            // Media time t appears at 60 + t − 1 s on the timeline, so the marker at 3 s lands at
            // 62 s.
            VideoTrack presenter = AddTrack(vegas.Project, "presenter", 1, 60, 65);   // take offset 1 s
            var markers = presenter.Events[0].ActiveTake.Media.Markers;
            markers.Add(new MediaMarker(new Timecode(1600), "Main"));    // 60.6 s; the default RS at 61 s then repeats it
            markers.Add(new MediaMarker(new Timecode(2000), "Intro"));   // not a layout
            markers.Add(new MediaMarker(new Timecode(3000), "LF"));      // 62 s
            markers.Add(new MediaMarker(new Timecode(500), "LS"));       // before the take offset
            markers.Add(new MediaMarker(new Timecode(6500), "RF"));      // past the media's 5 s

            Assert.Equal("0:Slide:Cut 60.6:RS:Transition 62:LF:Transition 65:Slide:Transition", DefaultSequence(vegas, false, screen, presenter, slides));
        }

        [Fact]
        public void DefaultSequence_AMediaMarkerPastATrimmedEventsEndChangesNoLayout()
        {
            Vegas vegas = Host();
            VideoTrack screen = AddTrack(vegas.Project, "screen", 0, 0, 70);
            VideoTrack slides = AddTrack(vegas.Project, "slides", 0, 0, 70);
            // Only media seconds 0 to 3 are shown, so a marker at 4 s lies past the event's end.
            VideoTrack presenter = AddTrack(vegas.Project, "presenter", 0, 60, 63);   // 3 s of the 5 s still
            presenter.Events[0].ActiveTake.Media.Markers.Add(new MediaMarker(new Timecode(4000), "LF"));

            Assert.DoesNotContain("LF", DefaultSequence(vegas, false, screen, presenter, slides));
        }

        // ---------- VideoTrackHash ----------

        [Fact]
        public void TrackHash_ChangesWhenTwoEventsOfOneMediaSwapTheirOffsets()
        {
            Vegas vegas = Host();
            // Two 2 s events of one media; their offsets are 0 and 1 s, then swapped.
            VideoTrack screen = AddTrack(vegas.Project, "screen", 0, 0, 2, 2, 4);
            Func<int> hash = () => VideoTrackHash.FullTrackHash(screen, new Timecode(1000), 270);
            screen.Events[1].ActiveTake.Offset = new Timecode(1000);
            int before = hash();

            screen.Events[0].ActiveTake.Offset = new Timecode(1000);
            screen.Events[1].ActiveTake.Offset = new Timecode(0);

            // The hash depends on which event holds which offset, not only on the set of offsets.
            Assert.NotEqual(before, hash());
        }

        [Fact]
        public void DefaultSequence_NoTrackingRegionsShowSlidesAndMovePresenterStartAndEnd()
        {
            Vegas vegas = Host();
            // Regions: 5–12, 30–32, 50–70 and 85–95 s. The presenter's start at 10 s falls inside
            // the first region, so RS comes at 13 s, 1 s after the moved start of 12 s.
            VideoTrack screen = AddTrack(vegas.Project, "screen", 0, 0, 100);
            VideoTrack slides = AddTrack(vegas.Project, "slides", 0, 0, 100);
            VideoTrack presenter = AddTrack(vegas.Project, "presenter", 0, 10, 90);

            // Start 10 s moves to 12 s, end 90 s to 85 s; a 2 s region restores RS after 5 s, a 20 s one at its end.
            Assert.Equal("0:Slide:Cut 13:RS:Transition 30:Slide:Transition 35:RS:Transition 50:Slide:Transition 70:RS:Transition 85:Slide:Transition",
                         DefaultSequence(vegas, false, screen, presenter, slides, 5, 12, 30, 32, 50, 70, 85, 95));
        }

        [Fact]
        public void DefaultSequence_GapsLongerThanAFrameShowTheOtherElement()
        {
            // Slide events at 0–64 and 66–70 s leave a 2 s slide gap.
            Vegas vegas = Host();
            VideoTrack screen = AddTrack(vegas.Project, "screen", 0, 0, 70);
            VideoTrack slides = AddTrack(vegas.Project, "slides", 0, 0, 64, 66, 70);
            // Gaps: 2 s (restored 5 s after it starts), one frame (ignored), 10 s (restored at the next event).
            VideoTrack presenter = AddTrack(vegas.Project, "presenter", 0, 10, 20, 22, 30, 30.04, 40, 50, 60);

            // Presenter gaps: 20–22 s, restored at 25 s; 30–30.04 s, one 40 ms frame, with no
            // change; 40–50 s, restored at 50 s. The slide gap at 64 s shows Presenter until 69 s,
            // 5 s after it starts, and Slide follows again.
            Assert.Equal("0:Slide:Cut 11:RS:Transition 20:Slide:Transition 25:RS:Transition 40:Slide:Transition 50:RS:Transition "
                         + "60:Slide:Transition 64:Presenter:Transition 69:Slide:Transition", DefaultSequence(vegas, false, screen, presenter, slides));
        }
    }
}
