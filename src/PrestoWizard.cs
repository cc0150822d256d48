/*
 * Holds the state and control logic of a tabbed wizard UserControl that works against the Sony
 * Vegas scripting API to choose presenter, screen and audio tracks, slides, a transition and an
 * output format. Init stores the Vegas object, subscribes to project events, builds the sorted
 * transition list and selects the first layout. After that, ManageTabCompletion recomputes which
 * tabs are complete and passes each result to TabComplete, which limits how far the user may
 * advance and refreshes the Back and Next buttons. Track choices move through combo boxes as
 * display strings built by TrackText, so finding a track and selecting it both depend on that one
 * format. While m_presto_processing is set, navigation is disabled and the Progress tab's state is
 * left untouched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Security.Cryptography;
using Sony.Vegas;
using Presto.Properties;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Presto
{
	public partial class PrestoWizard : UserControl
	{
		#region Constants

		private const float m_face_diameter = 82;

		#endregion

		#region Private Member Variables

		private bool m_debug = false;

		/// <summary>
		/// Tracks chosen for each role. They stay null until chosen, so every availability check
		/// below tests for null before reading Events.
		/// </summary>
		VideoTrack m_presenter_video_track;
		VideoTrack m_screen_video_track;
		AudioTrack m_presenter_audio_track;
		AudioTrack m_screen_audio_track;
		AudioTrack m_primary_audio_track;

		/// <summary>
		/// Number of consecutive complete tabs counted from index 0. Next is enabled only while the
		/// selected tab index is below this value.
		/// </summary>
		int m_valid_tab_range;
		ReadOnlyCollection<Layout> m_layouts;
		/// <summary>
		/// One completion flag per wizard tab, indexed by casting a WTID value. The constructor
		/// sizes it from the tab count.
		/// </summary>
		bool[] m_tab_complete;

		bool m_settings_changed = false;
		bool m_loading_settings = false;
		/// <summary>
		/// Backing values for PresenterSize. Only the aspect ratio and height are kept, not the
		/// width, so the getter rebuilds the width as aspect times height.
		/// </summary>
		float m_size_LR;
		float m_size_UD;
		float m_size_aspect;
		float m_size_height;
		Point m_face_center = new Point(113, 49);

		Vegas m_vegas;
		bool m_pluraleyes_running = false;
		bool m_presto_processing = false;
		bool m_project_changing = false;

		string m_current_image_path;

		Point m_mouse_down_image_pt;
		Point m_mouse_down_image_location;
		Point m_mouse_down_size_pt;

		int m_selected_layout_index = 0;

		/// <summary>
		/// Created at most once, when the project is still untitled and the slides tab is complete.
		/// The null check in ManageTabCompletion stops a second timer from being started.
		/// </summary>
		Timer m_project_save_timer = null;

		/// <summary>
		/// Maps each supported output size and pixel aspect ratio to its radio button.
		/// ManageFormatButtons looks up the project's own video settings here.
		/// </summary>
		Dictionary<RenderSpecs, RadioButton> m_render_options;
		string m_render_template_name;

		string m_local_help_root;
		const string m_web_help_root = "http://www.vendor-help.example/help/presto";

		#endregion

		#region Public Properties

		public bool EnableProcessing { get; set; }

		public VideoTrack PresenterVideoTrack { get { return m_presenter_video_track; } }

		public AudioTrack PresenterAudioTrack { get { return m_presenter_audio_track; } }

		public VideoTrack ScreenVideoTrack { get { return m_screen_video_track; } }

		public AudioTrack ScreenAudioTrack { get { return m_screen_audio_track; } }

		public AudioTrack PrimaryAudioTrack { get { return m_primary_audio_track; } }

		public VideoTrack SlideTrack { get; set; }

		public VideoTrack MaskTrack { get; set; }

		public bool MixAudio { get; set; }

		public string TrackingResultsString { get; set; }

		public string SlideSyncResultsString { get; set; }

		public List<string> SlideFileNames { get; private set; }

		public List<string> SlidePaths { get; private set; }

		public List<string> UsedSlideList { get; private set; }

		public bool? PresenterOnLeft { get; private set; }

		public SortedDictionary<Timecode, LayoutItem> LayoutSequence { get; set; }

		public int BuildAtSave { get; private set; }

		public RectangleF PresenterSize
		{
			get
			{
				// For example, setting a rectangle of 10, 20, 160, 90 stores an aspect of 160/90,
				// so reading it back gives width 160 again with height 90.
				return new RectangleF(m_size_LR, m_size_UD,
														m_size_aspect * m_size_height, m_size_height);
			}
			set
			{
				m_size_LR = value.X;
				m_size_UD = value.Y;
				m_size_aspect = value.Width / value.Height;
				m_size_height = value.Height;
			}
		}

		public double PanCropAspectRatio { get { return m_size_aspect; } }

		public Timecode TransitionTime
		{
			get
			{
				// Converts the control's seconds into frames and then rounds down to an even
				// count, so 31 frames becomes 30 while 30 stays 30.
				long frame_count = TimecodeExt.FromSeconds((double)TransitionTimeControl.Value).FrameCount;
				// if the count is odd, make it even
				return Timecode.FromFrames((frame_count / 2) * 2);
			}
		}

		// the transition list

		List<PlugInNode> m_transition_list = new List<PlugInNode>();

		public PlugInNode Transition
		{
			get
			{
				// if the standard fade is selected, no transition is used
				if (TransitionComboBox.SelectedIndex == 0)
				{
					return null;
				}
				// otherwise, return the selected transition
				else
				{
					// Combo item 0 is the standard fade, and the other items were added in the
					// same sorted order as m_transition_list, so the list index is the combo index
					// minus one.
					return m_transition_list[TransitionComboBox.SelectedIndex - 1];
				}
			}
		}

		public EffectPreset Preset
		{
			get
			{
				if (TransitionComboBox.SelectedIndex == 0)
				{
					return null;
				}
				else
				{
					// A plugin without presets leaves TransitionSubSelectionBox with no selection.
					if (TransitionSubSelectionBox.SelectedIndex < 0)
						return null;
					// Uses the same minus-one offset as Transition, then indexes the chosen
					// plug-in's Presets by the sub-selection index.
					return m_transition_list[TransitionComboBox.SelectedIndex - 1].Presets[TransitionSubSelectionBox.SelectedIndex];
				}
			}
		}

		public bool SlideMarkerOptionChecked { get { return SlideMarkerCheckBox.Checked; } }

		public string ModelPath { get; private set; }

		#endregion

		#region Events

		public event LayoutUpdateEventHandler PresenterOptionsChanged;
		public event LayoutUpdateEventHandler SlideOptionsChanged;
		public event LayoutUpdateEventHandler SlideLayoutChanged;

		#endregion

		#region Constructor

		/// <summary>
		///  Constructor
		/// </summary>

		public PrestoWizard()
		{
			m_debug = false;

			InitializeComponent();

			// Every tab starts incomplete except the defaults entry, which is marked complete up
			// front.
			m_tab_complete = new bool[WizardTabs.TabCount];
			m_tab_complete[(int)WTID.DEFAULTS] = true;
			SlidePaths = new List<string>();
			UsedSlideList = new List<string>();
			LayoutSequence = new SortedDictionary<Timecode, LayoutItem>();
			PresenterOnLeft = null;
			PresenterSizePicture.Image = Resources.Man;

			// initialize dictionary of render options

			m_render_options = new Dictionary<RenderSpecs, RadioButton>();
			// A key combines output width, height and pixel aspect ratio. A lookup succeeds only
			// when the project's settings produce a key equal to one of these under RenderSpecs
			// equality.
			m_render_options.Add(new RenderSpecs(640, 480, 1.0), iPodStdRB);
			m_render_options.Add(new RenderSpecs(640, 360, 1.0), YouTubeStdRB);
			m_render_options.Add(new RenderSpecs(1280, 720, 1.0), YouTubeBestRB);
			m_render_options.Add(new RenderSpecs(720, 480, 40.0 / 44.0), DVD_NTSC_StdRB);
			m_render_options.Add(new RenderSpecs(720, 480, 160.0 / 132.0), DVD_NTSC_WideRB);
			m_render_options.Add(new RenderSpecs(720, 576, 118.0 / 108.0), DVD_PAL_StdRB);
			m_render_options.Add(new RenderSpecs(720, 576, 118.0 / 81.0), DVD_PAL_WideRB);
		}

		#endregion

		#region Public Methods

		public bool Debugging()
		{
			return m_debug;
		}

		// Initialize the Presto objects and then the Presto user interface.

		public void Init(Vegas vegas, string appDir, ReadOnlyCollection<Layout> layouts)
		{
			// The Vegas object must be stored before the transition list is built below, because
			// that step reads m_vegas.Transitions. The help root is formed by appending "doc"
			// directly to appDir, so appDir is expected to end with a path separator.
			m_vegas = vegas;

			// save app directory for finding local help

			m_local_help_root = appDir + "doc";

			// add event handlers for Vegas events that affect Presto operations

			m_vegas.ProjectClosed += new EventHandler(OnProjectClose);
			// These handlers let the wizard react when tracks, events, media or markers in the
			// open project change.
			m_vegas.TrackCountChanged += new EventHandler(OnTracksChanged);
			m_vegas.TrackEventCountChanged += new EventHandler(OnTrackEventCountChanged);
			m_vegas.MediaPoolChanged += new EventHandler(OnMediaPoolChanged);
			m_vegas.MarkersChanged += new EventHandler(OnMarkersChanged);

			// store the list of layout templates

			m_layouts = layouts;

			// construct the transition list

			GetSlideTransitionEffectsList();

			// select the first layout template

			SetLayoutTemplateIndex(0);

			// set the path to the ML model

			ModelPath = appDir + "\\data\\Presto_model_v1_0_2.txt";

			// display the Save Model Button only in Debug mode

			SaveModelButton.Visible = m_debug;
		}

		// read effects list, sorted by name, together with a zero item noting standard fade

		void GetSlideTransitionEffectsList()
		{
			// Clearing first means a repeated call rebuilds the list instead of appending
			// duplicates.
			m_transition_list.Clear();

			// Top-level nodes may be folders; AddTransitionNode flattens them into the list.
			foreach (PlugInNode node in m_vegas.Transitions)
			{
				AddTransitionNode(node);
			}

			// order the list by name
			m_transition_list.Sort(PlugInNameCompare);

			// transfer names from the sorted list to the listbox

			TransitionComboBox.Items.Clear();
			// Added before the plug-in names so that combo index 0 means no plug-in. Transition
			// and Preset both rely on this offset.
			TransitionComboBox.Items.Add("Standard Cross Fade");

			foreach (PlugInNode node in m_transition_list)
			{
				TransitionComboBox.Items.Add(node.Name);
			}

			// select the first item

			TransitionComboBox.SelectedIndex = 0;
		}

		// If this is a leaf item, add it to the list.
		// Otherwise, iterate over the items in this container.
		void AddTransitionNode(PlugInNode node)
		{
			// Recurses depth-first through containers, so only leaf plug-ins reach the list,
			// however deeply they are nested.
			if (node.IsContainer)
			{
				foreach (PlugInNode subnode in node)
				{
					AddTransitionNode(subnode);
				}
			}
			else
			{
				m_transition_list.Add(node);
			}
		}

		// comparison function for sorting the transition list
		static int PlugInNameCompare(PlugInNode x, PlugInNode y)
		{
			// The ordinal comparison is case-sensitive and ignores culture, so names beginning
			// with uppercase letters sort before lowercase ones.
			return string.Compare(x.Name, y.Name, StringComparison.Ordinal);
		}

		void ManageBrowseButtons()
		{
			// A track counts as available only when it is set and holds at least one event.
			bool presenter_video_available =
								(m_presenter_video_track != null) &&
								(m_presenter_video_track.Events.Count > 0);

			bool screen_video_available =
								(m_screen_video_track != null) &&
								(m_screen_video_track.Events.Count > 0);

			// Screen browsing opens only once presenter video is present, and audio browsing only
			// once screen video is present, which gives the choices a fixed order.
			ScreenBrowseButton.Enabled = presenter_video_available;

			AudioBrowseButton.Enabled = screen_video_available
					&& !MixAudio && ((m_primary_audio_track == null) || (m_primary_audio_track.Name != null && m_primary_audio_track.Name.StartsWith("Independent")));
		}

		public void StartProjectChange()
		{
			// Callers pair this with EndProjectChange; the flag and the wait cursor stay in place
			// until that call.
			m_project_changing = true;
			Cursor = Cursors.WaitCursor;
		}

		public void EndProjectChange()
		{
			m_project_changing = false;
			Cursor = Cursors.Default;
		}

		// Set/clear tab completion contingent on project conditions.
		// Activate/deactivate controls corresponding to current conditions.

		void ManageTabCompletion()
		{
			bool presenter_available =
								(m_presenter_video_track != null) &&
								(m_presenter_video_track.Events.Count > 0);

			bool screen_available =
								(m_screen_video_track != null) &&
								(m_screen_video_track.Events.Count > 0);

			// Because && binds tighter than ||, audio counts as available either when the primary
			// track has events or when MixAudio is set, whatever the track's state.
			bool audio_available = (m_primary_audio_track != null) &&
															(m_primary_audio_track.Events.Count > 0) || MixAudio;

			bool face_positioned = PresenterLeftRadioButton.Checked || PresenterRightRadioButton.Checked;

			ManageBrowseButtons();

			bool defaults_complete =
							presenter_available && screen_available && audio_available
								&& face_positioned;

			// The tracks tab completes only when presenter video, screen video, audio and a
			// presenter side are all in place.
			TabComplete((int)WTID.TRACKS, defaults_complete);

			// activate add slides button unless no slides are wanted
			
			bool slides_available = (SlidePaths.Count > 0);

			AddSlideFilesButton.Enabled = !NoSlidesCheckBox.Checked;
			// Checking the no-slides box completes the slides tab without any slide files.
			TabComplete((int)WTID.SLIDES, slides_available || NoSlidesCheckBox.Checked);

			// While processing runs, this block is skipped, so the Progress tab's image, buttons
			// and status text are left untouched.
			if (!m_presto_processing)
			{
				// manage the image shown in the Progress tab

				if (slides_available)
				{
					ProgressPictureBox.Image = Util.GetImage(SlidePaths[0]);
				}
				else
				{
					ProgressPictureBox.Image = Resources.Singular_fish_320_180;
				}

				// enable the Progress tab if the project has been saved,
				// the tracks are synchronized and no processing is pending
				bool project_ok = !m_vegas.Project.IsUntitled;

				// Progress counts as complete only when tracks are synced and the project is
				// saved. Also, no requested step may lack its result: tracking is pending when its
				// box is checked and TrackingResultsString is null, and slide sync is pending in
				// the same way.
				bool processing_complete = TrackSyncCheckBox.Checked &&
					!((TrackingResultsString == null && TrackPresenterCheckBox.Checked)||
					(SlideSyncResultsString == null && SlideSyncCheckBox.Checked))
					 && project_ok;

				TabComplete((int)WTID.PROGRESS, processing_complete);

				CancelButton.Enabled = false;
				ClearTrackingButton.Enabled = (TrackingResultsString != null);
				TrackPresenterCheckBox.Enabled = !ClearTrackingButton.Enabled;
				SaveModelButton.Enabled = ClearTrackingButton.Enabled;

				// Clearing slide sync is offered only when results exist and the slide track is a
				// different track from the screen video track.
				ClearSlideSyncButton.Enabled = (SlideSyncResultsString != null) && (SlideTrack != m_screen_video_track);
				SlideSyncCheckBox.Enabled = !ClearSlideSyncButton.Enabled && !NoSlidesCheckBox.Checked;

				PluralEyesButton.Enabled = !TrackSyncCheckBox.Checked;

				if (processing_complete)
				{
					ProcessButton.Enabled = false;

					// Because && binds tighter, this reads as: tracking results are present, or
					// slide sync results are present together with a separate slide track.
					if (TrackingResultsString != null || SlideSyncResultsString != null && SlideTrack != m_screen_video_track)
					{
						StageInfoLabel.Text = "Processing completed";
					}
					else
					{
						StageInfoLabel.Text = "No processing is required";
					}

					SetProgress(100);
				}
				else // processing not yet complete
				{
					toolTip1.SetToolTip(ProcessButton, "Click to start Presto's processing of your presentation");

					if (project_ok)
					{
						if (TrackSyncCheckBox.Checked)
						{
							bool tracking_needed = TrackPresenterCheckBox.Checked && (TrackingResultsString == null);
							bool sync_needed = SlideSyncCheckBox.Checked && (SlideSyncResultsString == null);

							ProcessButton.Enabled = EnableProcessing && (tracking_needed || sync_needed);
							if (tracking_needed && sync_needed)
							{
								StageInfoLabel.Text = "Presto is ready to process your presentation";
							}
							else if (tracking_needed)
							{
								StageInfoLabel.Text = "Presto is ready to track the presenter";
							}
							else if (sync_needed)
							{
								StageInfoLabel.Text = "Presto is ready to synchronize the slides";
							}
						}
						else
						{
							ProcessButton.Enabled = false;
							StageInfoLabel.Text = "Tracks need to be synchronized";
						}
					}
					else
					{
						ProcessButton.Enabled = false;
						StageInfoLabel.Text = "Please save your project before proceeding";

						// The timer ticks once per second through OnCheckProjectSaved. It is
						// started only after the slides tab is complete and only if none exists
						// yet.
						if (m_project_save_timer == null && m_tab_complete[(int)WTID.SLIDES])
						{
							m_project_save_timer = new Timer();
							m_project_save_timer.Interval = 1000; // check every second
							m_project_save_timer.Tick += new EventHandler(OnCheckProjectSaved);
							m_project_save_timer.Start();
						}
					}

					SetProgress(0);
				}

				// report when the license is not activated
				if (!EnableProcessing)
				{
					// Replaces whichever stage message was set above.
					StageInfoLabel.Text = "*** Presto license is not activated ***";
				}
			}

			// These buttons are refreshed even while processing runs, because they sit outside the
			// processing guard.
			RefreshLayoutButton.Enabled = (LayoutSequence.Count > 0);
			ZoomPlusButton.Enabled = (TrackingResultsString != null);
			ZoomMinusButton.Enabled = (TrackingResultsString != null);
			RestoreKeyframesButton.Enabled = (TrackingResultsString != null);

			// enable mouse actions in the presenter image based on presence of tracking results

			if (TrackingResultsString != null)
			{
				PresenterSizePicture.Cursor = Cursors.SizeAll;
			}
			else
			{
				PresenterSizePicture.Cursor = Cursors.Default;
			}
		}

		void TabComplete(int index, bool complete)
		{
			// An index past the last tab is ignored.
			if (index >= WizardTabs.TabCount)
				return;

			m_tab_complete[index] = complete;

			// The range is recounted from zero on every call, so clearing an early tab also cuts
			// off later completed ones. For flags T, T, F, T the range is 2, and a selected index
			// of 3 is pulled back to 2.
			m_valid_tab_range = 0;
			while (m_valid_tab_range < WizardTabs.TabCount && m_tab_complete[m_valid_tab_range])
				m_valid_tab_range++;

			// if selected tab is too far ahead, drag it back to end of the valid range

			if (m_valid_tab_range < WizardTabs.SelectedIndex)
				WizardTabs.SelectedIndex = m_valid_tab_range;

			// enable and disable buttons as appropriate

			ManageBackNextButtons();
		}

		void ManageBackNextButtons()
		{
			int selected = WizardTabs.SelectedIndex;

			// Back is hidden on the tracks tab and disabled during processing.
			BackButton.Visible = (selected != (int)WTID.TRACKS);
			BackButton.Enabled = (selected > (int)WTID.TRACKS) && !m_presto_processing;

			// Next is hidden on the last tab.
			NextButton.Visible = (selected < WizardTabs.TabCount - 1);
			NextButton.Enabled = (WizardTabs.SelectedIndex < m_valid_tab_range) && !m_presto_processing;
		}

		// activate/deactivate renderspec buttons depending on project state

		void ManageFormatButtons()
		{
			// if the Output tab has been selected, enable and display renderspec options
			if (WizardTabs.SelectedIndex == WizardTabs.TabCount - 1)
			{
				// This runs only when the last tab is selected. The project's width, height and
				// pixel aspect ratio form the lookup key.
				RenderSpecs pixel_specs = new RenderSpecs(m_vegas.Project.Video.Width,
																									m_vegas.Project.Video.Height,
																									m_vegas.Project.Video.PixelAspectRatio);

				if (m_render_options.Keys.Contains(pixel_specs))
				{
					m_render_options[pixel_specs].Checked = true;
					RenderVideoButton.Enabled = true;
				}
				else
				{
					// With no matching format, every button is cleared and rendering stays blocked
					// until the project format matches one of the entries.
					foreach (RadioButton button in m_render_options.Values)
					{
						button.Checked = false;
					}

					FormatTextBox.Text = "No format selected.";
					RenderVideoButton.Enabled = false;
				}
			}
		}

		// enable and disable buttons based on neighboring layouts

		void ManageLayoutButtons()
		{
			// manage Previous button

			PreviousLayoutButton.Enabled = (m_selected_layout_index > 0);

			// manage Next button

			NextLayoutButton.Enabled = (m_selected_layout_index < m_layouts.Count - 1);
		}

		Track GetTrackFromSelection(ComboBox selector)
		{
			string selection = (string)selector.SelectedItem;

			// SelectedIndex is tested first, so a missing selection returns null before StartsWith
			// is called on the item. Entries that do not begin with Track also yield null.
			if (selector.SelectedIndex < 0 || !selection.StartsWith("Track"))
				return null;

			// Tracks are matched by their full display text, so when two tracks give the same text
			// the first one wins, and a track renamed after the list was filled is no longer
			// found.
			Track trk = m_vegas.Project.Tracks
														.FirstOrDefault(t => TrackText(t) == selection);

			return trk;
		}

		string TrackText (Track track)
		{
			// For example, a track with display index 3 named Cam yields "Track 3: Cam", and an
			// unnamed one yields "Track 3". The number is formatted with the current culture.
			string track_text = "Track " + track.DisplayIndex.ToString(CultureInfo.CurrentCulture);
			if (track.Name != null)
				track_text += ": " + track.Name;

			return track_text;
		}

		int GetSelectionIndexFromTrack(Track track, ComboBox selector)
		{
			// A null track, or one whose text is not in the list, selects item 0.
			if (track == null)
				return 0;

			string track_text = TrackText(track);

			for (int i = 0; i < selector.Items.Count; i++)
			{
				if ((string)selector.Items[i] == track_text)
				{
					return i;
				}
			}

			return 0;
		}

		#endregion // Methods
	}
}
