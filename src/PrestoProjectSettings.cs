/*
 * Keeps a project's Presto options, and which tracks fill which roles, in the host's custom data
 * stores under fixed GUID keys. A caller builds the object to get defaults, calls LoadSettings to
 * overwrite whatever the project has stored, edits the properties, then calls SaveSettings to
 * write them back. Tracks are not stored by reference. SaveSettings tags the chosen track with a
 * small byte marker under a role GUID, and LoadSettings finds it again by scanning every track for
 * that marker. Per-track result strings live in the presenter and screen video tracks' own custom
 * data, so they move only while those tracks are set.
 */
using System;
using System.Text;
using Sony.Vegas;
using System.Drawing;

namespace Presto
{
    public class PrestoProjectSettings
    {
        /// <summary>
        /// Project whose CustomData holds the settings and whose Tracks are scanned and tagged for
        /// roles; set once by the constructor.
        /// </summary>
        private Project m_project;
        /// <summary>
        /// Keys under which each value is stored; changing one leaves data saved under the old key
        /// unread.
        /// </summary>
        private static Guid PresenterOnLeftId = new Guid("{BA798DA5-82FF-446a-8D78-5A2281DC9CF9}");
        private static Guid ShadowEffectId = new Guid("{0D624CAC-2994-429a-A8D8-F8F0FD64A31A}");
        private static Guid SpotlightEffectId = new Guid("{8E9F0CDD-67D4-4d82-AC59-519BEC698BB1}");
        private static Guid SlideMarkersId = new Guid("{F2945E78-A353-47f8-821A-B772C4BB9334}");
        private static Guid TransitionTimeId = new Guid("{73B7359C-AA0A-4d88-909C-4AE5BE062F51}");
        private static Guid TransitionPluginNameId = new Guid("{348F5DB2-CF46-4793-951C-DF692D52F731}");
        private static Guid TransitionPresetNameId = new Guid("{FE42C638-EF39-4225-9783-71733FA2F462}");
        /// <summary>
        /// The track role keys are public so other code can pass them to FindTrack or MarkTrack
        /// directly.
        /// </summary>
        public static Guid PresenterVideoTrackId = new Guid("{4BC27B9B-D327-4c59-A72C-C439311AD223}");
        public static Guid PresenterAudioTrackId = new Guid("{C81D691E-AB0D-4446-B2BE-FFED7C33725B}");
        public static Guid ScreenVideoTrackId = new Guid("{E321288B-C371-44f0-971D-24A078E35AD4}");
        public static Guid ScreenAudioTrackId = new Guid("{F80A9485-D575-4b16-86A2-FB7924791A7C}");
        public static Guid PrimaryAudioTrackId = new Guid("{D1488448-F285-4155-96DE-3E84985933B8}");
        private static Guid MixAudioId = new Guid("{0A1711CE-CE5E-48d4-A5FD-4CE92872FA9D}");
        public static Guid SlideTrackId = new Guid("{2B7E5443-B327-4186-BBA9-3E6730E10766}");
        private static Guid MaskTrackId = new Guid("{5B9B5AAC-2723-4f0a-9E99-4B14BEF2D801}");
        private static Guid PresenterSizeId = new Guid("{6DBF4822-59ED-413a-92F7-7AF15B266765}");
        private static Guid TrackingResultsId = new Guid("{5D4CE543-C7D3-4415-8907-2E0A262F0FC6}");
        private static Guid SlideSyncResultsId = new Guid("{7E3350CA-AB0B-4cb7-9A7E-18C109F0A64A}");
        private static Guid LayoutSequenceId = new Guid("{37289A90-3150-4276-B142-96935E61A4C4}");
        private static Guid NoSlidesId = new Guid("{2A09D92E-F3AA-4020-BBF7-D825FA77B4B2}");
        private static Guid TracksSyncedId = new Guid("{5638FE9B-6E61-491b-BBD3-3ABC2299519F}");
        private static Guid AutoTrackingId = new Guid("{EBE71F57-B178-4f92-B1E8-67623184B98E}");
        private static Guid AutoSlideSyncId = new Guid("{A3C08032-390A-4604-B6CD-38099A92A7DA}");
        private static Guid BuildAtSaveId = new Guid("{F55544E6-E273-4506-BCC9-4FFC0E1985F3}");
        private static Guid SlideFileNamesStringId = new Guid("{03D3AC98-C211-4573-8628-436E30C8AC59}");
        private static Guid AllMediaTrackingDataStringId = new Guid("{24167C61-A6C4-4e54-A4E2-A1EDD8FC6201}");


        /// <summary>
        /// Null means no side has been chosen; SaveSettings then deletes the stored entry instead
        /// of writing a value.
        /// </summary>
        public bool? PresenterOnLeft { get; set; }
        public bool ShadowEffect { get; set; }
        public bool SpotlightEffect { get; set; }
        public bool SlideMarkers { get; set; }
        public decimal TransitionTime { get; set; }
        public string TransitionPlugInName { get; set; }
        public string TransitionPresetName { get; set; }
        /// <summary>
        /// Track roles: LoadSettings resolves each from the project's marker tags and SaveSettings
        /// writes each back as a tag. A null role leaves no track tagged for it.
        /// </summary>
        public VideoTrack PresenterVideoTrack { get; set; }
        public AudioTrack PresenterAudioTrack { get; set; }
        public VideoTrack ScreenVideoTrack { get; set; }
        public AudioTrack ScreenAudioTrack { get; set; }
        public VideoTrack SlideTrack { get; set; }
        public VideoTrack MaskTrack { get; set; }
        public AudioTrack PrimaryAudioTrack { get; set; }
        public bool MixAudio { get; set; }
        /// <summary>
        /// Builds a new rectangle on every call; the constructor uses it as the starting
        /// PresenterSize.
        /// </summary>
        public static RectangleF DefaultPresenterSize
        {
            get { return new RectangleF(0.0f, 1.0f, 4.85f, 5.43f); }
        }
        public RectangleF PresenterSize { get; set; }
        /// <summary>
        /// Stored on the presenter video track rather than on the project, so it is saved and
        /// loaded only while that track is set.
        /// </summary>
        public string TrackingResultsString { get; set; }
        /// <summary>
        /// Stored on the screen video track, with the same condition as TrackingResultsString.
        /// </summary>
        public string SlideSyncResultsString { get; set; }
        public string LayoutSequenceString { get; set; }
        public bool NoSlides { get; set; }
        public bool TracksSynced { get; set; }
        public bool AutoTracking { get; set; }
        public bool AutoSlideSync { get; set; }
        /// <summary>
        /// LoadSettings compares this number with 3132 to decide whether the locale-sensitive
        /// strings may be read.
        /// </summary>
        public int BuildAtSave { get; set; }
        public string SlideFileNamesString { get; set; }
        public string AllMediaTrackingDataString { get; set; }

        /// <summary>
        /// Properties not set here keep their type defaults: ShadowEffect, NoSlides and MixAudio
        /// are false, and SlideFileNamesString, AllMediaTrackingDataString and both results strings
        /// are null.
        /// </summary>
        public PrestoProjectSettings(Project project)
        {
            m_project = project;
            SpotlightEffect = true;
            SlideMarkers = true;
            TransitionTime = 1.0M;
            TransitionPlugInName = "";
            TransitionPresetName = "";
            PresenterSize = DefaultPresenterSize;
            LayoutSequenceString = "";
            PresenterOnLeft = null;
            TracksSynced = false;
            AutoTracking = true;
            AutoSlideSync = true;
            // Starting value for a new project. LoadSettings replaces it with the stored value, or
            // with 2945 when nothing is stored but a presenter track is tagged.
            BuildAtSave = 3834;
        }
        /// <summary>
        /// Writes the project-level values first, then the per-track result strings, then the role
        /// tags. A null string deletes its entry through SaveObject, so clearing
        /// SlideFileNamesString removes the saved copy as well.
        /// </summary>
        public void SaveSettings()
        {
            // project settings
            SaveNullableBool(m_project.CustomData, PresenterOnLeftId, PresenterOnLeft);
            SaveObject(m_project.CustomData, ShadowEffectId, ShadowEffect);
            SaveObject(m_project.CustomData, SpotlightEffectId, SpotlightEffect);
            SaveObject(m_project.CustomData, SlideMarkersId, SlideMarkers);
            SaveObject(m_project.CustomData, TransitionTimeId, TransitionTime);
            SaveObject(m_project.CustomData, TransitionPluginNameId, TransitionPlugInName);
            SaveObject(m_project.CustomData, TransitionPresetNameId, TransitionPresetName);
            SaveObject(m_project.CustomData, PresenterSizeId, PresenterSize);
            SaveObject(m_project.CustomData, MixAudioId, MixAudio);
            SaveObject(m_project.CustomData, LayoutSequenceId, LayoutSequenceString);
            SaveObject(m_project.CustomData, NoSlidesId, NoSlides);
            SaveObject(m_project.CustomData, TracksSyncedId, TracksSynced);
            SaveObject(m_project.CustomData, AutoTrackingId, AutoTracking);
            SaveObject(m_project.CustomData, AutoSlideSyncId, AutoSlideSync);
            SaveObject(m_project.CustomData, BuildAtSaveId, BuildAtSave);
            SaveObject(m_project.CustomData, SlideFileNamesStringId, SlideFileNamesString);
            SaveObject(m_project.CustomData, AllMediaTrackingDataStringId, AllMediaTrackingDataString);
            // track settings
            if (PresenterVideoTrack != null)
            {
                // Skipped when there is no presenter track, in which case results saved earlier
                // stay on whichever track held them.
                SaveObject(PresenterVideoTrack.CustomData, TrackingResultsId, TrackingResultsString);
            }
            if (ScreenVideoTrack != null)
            {
                SaveObject(ScreenVideoTrack.CustomData, SlideSyncResultsId, SlideSyncResultsString);
            }
            // MarkTrack removes each role tag from every project track before tagging the new one,
            // so a role ends up on at most the given track, and a null property only removes the
            // tag.
            MarkTrack(m_project, PresenterVideoTrack, PresenterVideoTrackId);
            MarkTrack(m_project, PresenterAudioTrack, PresenterAudioTrackId);
            MarkTrack(m_project, ScreenVideoTrack, ScreenVideoTrackId);
            MarkTrack(m_project, ScreenAudioTrack, ScreenAudioTrackId);
            MarkTrack(m_project, SlideTrack, SlideTrackId);
            MarkTrack(m_project, MaskTrack, MaskTrackId);
            MarkTrack(m_project, PrimaryAudioTrack, PrimaryAudioTrackId);
        }
        /// <summary>
        /// Each value is overwritten only when its key exists, so missing keys keep the constructor
        /// defaults. The value casts expect the types SaveSettings wrote and throw
        /// InvalidCastException on any other type, while the string reads use as and yield null
        /// instead.
        /// </summary>
        public void LoadSettings()
        {
            // project presenter/screen settings
            object custom_data = m_project.CustomData.GetObject(MixAudioId);
            if (custom_data != null)
                MixAudio = (bool)custom_data;
            custom_data = m_project.CustomData.GetObject(PresenterOnLeftId);
            if (custom_data != null)
                PresenterOnLeft = (bool)custom_data;
            custom_data = m_project.CustomData.GetObject(ShadowEffectId);
            if (custom_data != null)
                ShadowEffect = (bool)custom_data;
            custom_data = m_project.CustomData.GetObject(SpotlightEffectId);
            if (custom_data != null)
                SpotlightEffect = (bool)custom_data;
            custom_data = m_project.CustomData.GetObject(SlideMarkersId);
            if (custom_data != null)
                SlideMarkers = (bool)custom_data;
            // project transition settings
            custom_data = m_project.CustomData.GetObject(TransitionTimeId);
            if (custom_data != null)
                TransitionTime = (decimal)custom_data;
            custom_data = m_project.CustomData.GetObject(TransitionPluginNameId);
            if (custom_data != null)
                TransitionPlugInName = custom_data as string;
            custom_data = m_project.CustomData.GetObject(TransitionPresetNameId);
            if (custom_data != null)
                TransitionPresetName = custom_data as string;
            // project presenter size settings
            custom_data = m_project.CustomData.GetObject(PresenterSizeId);
            if (custom_data != null)
                PresenterSize = (RectangleF)custom_data;
            // layout settings
            custom_data = m_project.CustomData.GetObject(NoSlidesId);
            if (custom_data != null)
                NoSlides = (bool)custom_data;
            // tracks settings
            custom_data = m_project.CustomData.GetObject(TracksSyncedId);
            if (custom_data != null)
                TracksSynced = (bool)custom_data;
            custom_data = m_project.CustomData.GetObject(AutoTrackingId);
            if (custom_data != null)
                AutoTracking = (bool)custom_data;
            custom_data = m_project.CustomData.GetObject(AutoSlideSyncId);
            if (custom_data != null)
                AutoSlideSync = (bool)custom_data;
            custom_data = m_project.CustomData.GetObject(SlideFileNamesStringId);
            if (custom_data != null)
                SlideFileNamesString = custom_data as string;
            custom_data = m_project.CustomData.GetObject(AllMediaTrackingDataStringId);
            if (custom_data != null)
                AllMediaTrackingDataString = custom_data as string;
            // Roles are always reassigned. A role becomes null when no track carries its marker,
            // or when the tagged track is of the other media kind.
            PresenterVideoTrack = FindTrack(m_project, PresenterVideoTrackId) as VideoTrack;
            PresenterAudioTrack = FindTrack(m_project, PresenterAudioTrackId) as AudioTrack;
            ScreenVideoTrack = FindTrack(m_project, ScreenVideoTrackId) as VideoTrack;
            ScreenAudioTrack = FindTrack(m_project, ScreenAudioTrackId) as AudioTrack;
            SlideTrack = FindTrack(m_project, SlideTrackId) as VideoTrack;
            MaskTrack = FindTrack(m_project, MaskTrackId) as VideoTrack;
            PrimaryAudioTrack = FindTrack(m_project, PrimaryAudioTrackId) as AudioTrack;
            // A stored value wins. Failing that, a project that already has a tagged presenter
            // track gets 2945, and a project with neither keeps 3834 from the constructor.
            custom_data = m_project.CustomData.GetObject(BuildAtSaveId);
            if (custom_data != null)
                BuildAtSave = (int)custom_data;
            else if (PresenterVideoTrack != null)
                BuildAtSave = 2945;
            // track settings that will not be read correctly if the decimal separator has changed.
            // these settings should only be applied with the existing settings if the system locale has not changed.
            if (BuildAtSave > 3132 || System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ".")
            {
                // project layout settings
                custom_data = m_project.CustomData.GetObject(LayoutSequenceId);
                if (custom_data != null)
                    LayoutSequenceString = custom_data as string;
                // track tracking settings
                if (PresenterVideoTrack != null)
                {
                    custom_data = PresenterVideoTrack.CustomData.GetObject(TrackingResultsId);
                    if (custom_data != null)
                        TrackingResultsString = custom_data as string;
                }
                // track slide synchronization settings
                if (ScreenVideoTrack != null)
                {
                    custom_data = ScreenVideoTrack.CustomData.GetObject(SlideSyncResultsId);
                    if (custom_data != null)
                        SlideSyncResultsString = custom_data as string;
                }
            }
        }

        /// <summary>
        /// A null value deletes the key instead of storing it, so a later LoadSettings finds
        /// nothing and keeps its default. Value types such as bool and decimal arrive boxed, so
        /// only reference values reach the delete branch.
        /// </summary>
        public static void SaveObject(CustomDataContainer container, Guid id, object data)
        {
            if (data != null)
                container.SetObject(id, data);
            else
                container.DeleteData(id);
        }
        /// <summary>
        /// An empty bool? deletes the key, and one with a value is stored as a plain bool, which
        /// LoadSettings unboxes back into the nullable property.
        /// </summary>
        public static void SaveNullableBool(CustomDataContainer container, Guid id, bool? data)
        {
            if (data.HasValue)
                container.SetObject(id, data.Value);
            else
                container.DeleteData(id);
        }
        /// <summary>
        /// Clears the id from every track in the project first, then writes a four-byte zero array
        /// on the given track. FindTrack only checks that bytes exist, not what they hold. A null
        /// project skips the clearing step.
        /// </summary>
        public static void MarkTrack(Project project, Track track, Guid id)
        {
            if (project != null)
            {
                foreach (Track t in project.Tracks)
                {
                    t.CustomData.DeleteData(id);
                }
            }
            if (track != null)
            {
                byte[] id_data = new byte[4];
                track.CustomData.SetBytes(id, id_data);
            }
        }
        /// <summary>
        /// Returns the first track in project order that has any bytes under id, or null when none
        /// has. Unlike MarkTrack, it does not check project for null.
        /// </summary>
        public static Track FindTrack(Project project, Guid id)
        {
            foreach (Track t in project.Tracks)
            {
                byte[] data = t.CustomData.GetBytes(id);
                if (data != null)
                    return t;
            }
            return null;
        }
    }
}
