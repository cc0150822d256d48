using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sony.Vegas;

namespace Presto {
    public partial class PrestoWizard : UserControl {

        #region InitializeComponent

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.BackButton = new System.Windows.Forms.Button();
            this.NextButton = new System.Windows.Forms.Button();
            this.WizardTabs = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.pictureBox5 = new System.Windows.Forms.PictureBox();
            this.Help1 = new System.Windows.Forms.PictureBox();
            this.PresenterRightImage = new System.Windows.Forms.PictureBox();
            this.PresenterLeftImage = new System.Windows.Forms.PictureBox();
            this.PresenterRightRadioButton = new System.Windows.Forms.RadioButton();
            this.PresenterLeftRadioButton = new System.Windows.Forms.RadioButton();
            this.label7 = new System.Windows.Forms.Label();
            this.AudioTrackBox = new System.Windows.Forms.ComboBox();
            this.ScreenTrackBox = new System.Windows.Forms.ComboBox();
            this.AudioBrowseButton = new System.Windows.Forms.Button();
            this.ScreenBrowseButton = new System.Windows.Forms.Button();
            this.PresenterBrowseButton = new System.Windows.Forms.Button();
            this.PresenterTrackBox = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.NoteLink1 = new System.Windows.Forms.LinkLabel();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.ClearAllSlidesButton = new System.Windows.Forms.Button();
            this.SelectAllSlidesButton = new System.Windows.Forms.Button();
            this.pictureBox6 = new System.Windows.Forms.PictureBox();
            this.Help2 = new System.Windows.Forms.PictureBox();
            this.NoSlidesCheckBox = new System.Windows.Forms.CheckBox();
            this.NoteLink2 = new System.Windows.Forms.LinkLabel();
            this.SlideListView = new System.Windows.Forms.ListView();
            this.SlideImageList = new System.Windows.Forms.ImageList(this.components);
            this.RemoveSlideFilesButton = new System.Windows.Forms.Button();
            this.AddSlideFilesButton = new System.Windows.Forms.Button();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.Help3 = new System.Windows.Forms.PictureBox();
            this.ProcessingTabControl = new System.Windows.Forms.TabControl();
            this.tabPage9 = new System.Windows.Forms.TabPage();
            this.LearnPluralEyesLink = new System.Windows.Forms.LinkLabel();
            this.SlideSyncCheckBox = new System.Windows.Forms.CheckBox();
            this.ClearSlideSyncButton = new System.Windows.Forms.Button();
            this.SaveModelButton = new System.Windows.Forms.Button();
            this.ClearTrackingButton = new System.Windows.Forms.Button();
            this.TrackPresenterCheckBox = new System.Windows.Forms.CheckBox();
            this.PluralEyesButton = new System.Windows.Forms.Button();
            this.TrackSyncCheckBox = new System.Windows.Forms.CheckBox();
            this.tabPage10 = new System.Windows.Forms.TabPage();
            this.ProgressPictureBox = new System.Windows.Forms.PictureBox();
            this.ProgressBar = new System.Windows.Forms.ProgressBar();
            this.ProgressLabel = new System.Windows.Forms.Label();
            this.StageInfoLabel = new System.Windows.Forms.Label();
            this.CancelButton = new System.Windows.Forms.Button();
            this.ProcessButton = new System.Windows.Forms.Button();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.NoteLink4 = new System.Windows.Forms.LinkLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.Help4 = new System.Windows.Forms.PictureBox();
            this.OptionsTabs = new System.Windows.Forms.TabControl();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.CutRadioButton = new System.Windows.Forms.RadioButton();
            this.TransitionRadioButton = new System.Windows.Forms.RadioButton();
            this.label12 = new System.Windows.Forms.Label();
            this.ResetLayoutButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.LayoutTextBox = new System.Windows.Forms.TextBox();
            this.NextLayoutButton = new System.Windows.Forms.Button();
            this.PreviousLayoutButton = new System.Windows.Forms.Button();
            this.LayoutPictureBox = new System.Windows.Forms.PictureBox();
            this.label5 = new System.Windows.Forms.Label();
            this.LayoutSequenceView = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.Effect = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.DeleteLayoutItemButton = new System.Windows.Forms.Button();
            this.AddAtCursorButton = new System.Windows.Forms.Button();
            this.RefreshLayoutButton = new System.Windows.Forms.Button();
            this.MoveToCursorButton = new System.Windows.Forms.Button();
            this.tabPage7 = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.ResizeLabel = new System.Windows.Forms.Label();
            this.ResizePanel = new System.Windows.Forms.Panel();
            this.ResetSizeButton = new System.Windows.Forms.Button();
            this.ZoomMinusButton = new System.Windows.Forms.Button();
            this.PresenterImagePanel = new System.Windows.Forms.Panel();
            this.PresenterSizePicture = new System.Windows.Forms.PictureBox();
            this.ZoomPlusButton = new System.Windows.Forms.Button();
            this.RestoreKeyframesButton = new System.Windows.Forms.Button();
            this.SpotlightCheckBox = new System.Windows.Forms.CheckBox();
            this.ShadowCheckBox = new System.Windows.Forms.CheckBox();
            this.tabPage8 = new System.Windows.Forms.TabPage();
            this.TransitionLabel = new System.Windows.Forms.Label();
            this.SlideMarkerCheckBox = new System.Windows.Forms.CheckBox();
            this.TransitionTimeControl = new System.Windows.Forms.NumericUpDown();
            this.TransitionUnitsLabel = new System.Windows.Forms.Label();
            this.TransitionSubSelectionBox = new System.Windows.Forms.ComboBox();
            this.TransitionComboBox = new System.Windows.Forms.ComboBox();
            this.TransitionEffectLabel = new System.Windows.Forms.Label();
            this.EffectPresetLabel = new System.Windows.Forms.Label();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.Help5 = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.RenderLoopRegionCheckBox = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.DVD_PAL_WideRB = new System.Windows.Forms.RadioButton();
            this.DVD_PAL_StdRB = new System.Windows.Forms.RadioButton();
            this.DVD_NTSC_WideRB = new System.Windows.Forms.RadioButton();
            this.DVD_NTSC_StdRB = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.RenderVideoButton = new System.Windows.Forms.Button();
            this.FormatTextBox = new System.Windows.Forms.RichTextBox();
            this.YouTubeStdRB = new System.Windows.Forms.RadioButton();
            this.YouTubeBestRB = new System.Windows.Forms.RadioButton();
            this.iPodStdRB = new System.Windows.Forms.RadioButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.LogoPictureBox = new System.Windows.Forms.PictureBox();
            this.WizardTabs.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Help1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PresenterRightImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PresenterLeftImage)).BeginInit();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Help2)).BeginInit();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Help3)).BeginInit();
            this.ProcessingTabControl.SuspendLayout();
            this.tabPage9.SuspendLayout();
            this.tabPage10.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ProgressPictureBox)).BeginInit();
            this.tabPage4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Help4)).BeginInit();
            this.OptionsTabs.SuspendLayout();
            this.tabPage6.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LayoutPictureBox)).BeginInit();
            this.tabPage7.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.PresenterImagePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PresenterSizePicture)).BeginInit();
            this.tabPage8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TransitionTimeControl)).BeginInit();
            this.tabPage5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Help5)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LogoPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // BackButton
            // 
            this.BackButton.Enabled = false;
            this.BackButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.BackButton.Location = new System.Drawing.Point(197, 358);
            this.BackButton.Name = "BackButton";
            this.BackButton.Size = new System.Drawing.Size(75, 23);
            this.BackButton.TabIndex = 0;
            this.BackButton.Text = "< Back";
            this.BackButton.UseVisualStyleBackColor = true;
            this.BackButton.Click += new System.EventHandler(this.BackButton_Click);
            // 
            // NextButton
            // 
            this.NextButton.Enabled = false;
            this.NextButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.NextButton.Location = new System.Drawing.Point(288, 358);
            this.NextButton.Name = "NextButton";
            this.NextButton.Size = new System.Drawing.Size(75, 23);
            this.NextButton.TabIndex = 0;
            this.NextButton.Text = "Next >";
            this.NextButton.UseVisualStyleBackColor = true;
            this.NextButton.Click += new System.EventHandler(this.NextButton_Click);
            // 
            // WizardTabs
            // 
            this.WizardTabs.Controls.Add(this.tabPage1);
            this.WizardTabs.Controls.Add(this.tabPage2);
            this.WizardTabs.Controls.Add(this.tabPage3);
            this.WizardTabs.Controls.Add(this.tabPage4);
            this.WizardTabs.Controls.Add(this.tabPage5);
            this.WizardTabs.HotTrack = true;
            this.WizardTabs.Location = new System.Drawing.Point(0, 0);
            this.WizardTabs.Name = "WizardTabs";
            this.WizardTabs.SelectedIndex = 0;
            this.WizardTabs.ShowToolTips = true;
            this.WizardTabs.Size = new System.Drawing.Size(371, 335);
            this.WizardTabs.TabIndex = 2;
            this.WizardTabs.SelectedIndexChanged += new System.EventHandler(this.TabControl_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.Color.DarkGray;
            this.tabPage1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tabPage1.Controls.Add(this.pictureBox5);
            this.tabPage1.Controls.Add(this.Help1);
            this.tabPage1.Controls.Add(this.PresenterRightImage);
            this.tabPage1.Controls.Add(this.PresenterLeftImage);
            this.tabPage1.Controls.Add(this.PresenterRightRadioButton);
            this.tabPage1.Controls.Add(this.PresenterLeftRadioButton);
            this.tabPage1.Controls.Add(this.label7);
            this.tabPage1.Controls.Add(this.AudioTrackBox);
            this.tabPage1.Controls.Add(this.ScreenTrackBox);
            this.tabPage1.Controls.Add(this.AudioBrowseButton);
            this.tabPage1.Controls.Add(this.ScreenBrowseButton);
            this.tabPage1.Controls.Add(this.PresenterBrowseButton);
            this.tabPage1.Controls.Add(this.PresenterTrackBox);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.NoteLink1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(363, 309);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "1. Get Video";
            this.tabPage1.ToolTipText = "In this first step you collect the media that you recorded during the presentatio" +
                "n, and set the basic layout of your video";
            // 
            // pictureBox5
            // 
            this.pictureBox5.Image = global::Presto.Properties.Resources.LightBulb;
            this.pictureBox5.Location = new System.Drawing.Point(7, 4);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.Size = new System.Drawing.Size(24, 24);
            this.pictureBox5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox5.TabIndex = 9;
            this.pictureBox5.TabStop = false;
            // 
            // Help1
            // 
            this.Help1.Image = global::Presto.Properties.Resources.HelpIcon;
            this.Help1.Location = new System.Drawing.Point(339, 9);
            this.Help1.Name = "Help1";
            this.Help1.Size = new System.Drawing.Size(16, 16);
            this.Help1.TabIndex = 8;
            this.Help1.TabStop = false;
            this.toolTip1.SetToolTip(this.Help1, "Get help on this step");
            this.Help1.Click += new System.EventHandler(this.Help1_Click);
            // 
            // PresenterRightImage
            // 
            this.PresenterRightImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PresenterRightImage.Cursor = System.Windows.Forms.Cursors.Hand;
            this.PresenterRightImage.Image = global::Presto.Properties.Resources.Spkr_Right_Slide_Slant_Small;
            this.PresenterRightImage.Location = new System.Drawing.Point(195, 209);
            this.PresenterRightImage.Name = "PresenterRightImage";
            this.PresenterRightImage.Size = new System.Drawing.Size(160, 90);
            this.PresenterRightImage.TabIndex = 7;
            this.PresenterRightImage.TabStop = false;
            this.toolTip1.SetToolTip(this.PresenterRightImage, "When selected, places the presenter on the right of the slides; you can fine tune" +
                    " this layout later");
            this.PresenterRightImage.Click += new System.EventHandler(this.PresenterRightImage_Click);
            // 
            // PresenterLeftImage
            // 
            this.PresenterLeftImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PresenterLeftImage.Cursor = System.Windows.Forms.Cursors.Hand;
            this.PresenterLeftImage.Image = global::Presto.Properties.Resources.Spkr_Left_Slide_Slant_Small;
            this.PresenterLeftImage.Location = new System.Drawing.Point(21, 209);
            this.PresenterLeftImage.Name = "PresenterLeftImage";
            this.PresenterLeftImage.Size = new System.Drawing.Size(160, 90);
            this.PresenterLeftImage.TabIndex = 7;
            this.PresenterLeftImage.TabStop = false;
            this.toolTip1.SetToolTip(this.PresenterLeftImage, "When selected, places the presenter on the left of the slides; you can fine tune " +
                    "this layout later");
            this.PresenterLeftImage.Click += new System.EventHandler(this.PresenterLeftImage_Click);
            // 
            // PresenterRightRadioButton
            // 
            this.PresenterRightRadioButton.AutoSize = true;
            this.PresenterRightRadioButton.BackColor = System.Drawing.Color.Gray;
            this.PresenterRightRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.PresenterRightRadioButton.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.PresenterRightRadioButton.Location = new System.Drawing.Point(247, 188);
            this.PresenterRightRadioButton.Name = "PresenterRightRadioButton";
            this.PresenterRightRadioButton.Size = new System.Drawing.Size(56, 18);
            this.PresenterRightRadioButton.TabIndex = 6;
            this.PresenterRightRadioButton.Text = "Right";
            this.toolTip1.SetToolTip(this.PresenterRightRadioButton, "When selected, places the presenter on the right of the slides; you can fine tune" +
                    " this layout later");
            this.PresenterRightRadioButton.UseVisualStyleBackColor = false;
            this.PresenterRightRadioButton.CheckedChanged += new System.EventHandler(this.PresenterRadioButton_CheckedChanged);
            // 
            // PresenterLeftRadioButton
            // 
            this.PresenterLeftRadioButton.AutoSize = true;
            this.PresenterLeftRadioButton.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.PresenterLeftRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.PresenterLeftRadioButton.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.PresenterLeftRadioButton.Location = new System.Drawing.Point(73, 188);
            this.PresenterLeftRadioButton.Name = "PresenterLeftRadioButton";
            this.PresenterLeftRadioButton.Size = new System.Drawing.Size(49, 18);
            this.PresenterLeftRadioButton.TabIndex = 5;
            this.PresenterLeftRadioButton.Text = "Left";
            this.toolTip1.SetToolTip(this.PresenterLeftRadioButton, "When selected, places the presenter on the left of the slides; you can fine tune " +
                    "this layout later");
            this.PresenterLeftRadioButton.UseVisualStyleBackColor = true;
            this.PresenterLeftRadioButton.CheckedChanged += new System.EventHandler(this.PresenterRadioButton_CheckedChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(4, 169);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(264, 13);
            this.label7.TabIndex = 4;
            this.label7.Text = "4. Presenter\'s position relative to the projection screen:";
            // 
            // AudioTrackBox
            // 
            this.AudioTrackBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.AudioTrackBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.AudioTrackBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AudioTrackBox.FormattingEnabled = true;
            this.AudioTrackBox.Items.AddRange(new object[] {
            "<Screen video track>"});
            this.AudioTrackBox.Location = new System.Drawing.Point(115, 125);
            this.AudioTrackBox.Name = "AudioTrackBox";
            this.AudioTrackBox.Size = new System.Drawing.Size(155, 21);
            this.AudioTrackBox.TabIndex = 2;
            this.toolTip1.SetToolTip(this.AudioTrackBox, "Choose the audio track with the best quality, or \"New Track\" if you have independ" +
                    "ent audio to add, or \"Mix\" if you want to use them all");
            this.AudioTrackBox.SelectedIndexChanged += new System.EventHandler(this.AudioTrackBox_SelectedIndexChanged);
            // 
            // ScreenTrackBox
            // 
            this.ScreenTrackBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ScreenTrackBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ScreenTrackBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ScreenTrackBox.FormattingEnabled = true;
            this.ScreenTrackBox.Items.AddRange(new object[] {
            "<Screen video track>"});
            this.ScreenTrackBox.Location = new System.Drawing.Point(115, 85);
            this.ScreenTrackBox.Name = "ScreenTrackBox";
            this.ScreenTrackBox.Size = new System.Drawing.Size(155, 21);
            this.ScreenTrackBox.TabIndex = 2;
            this.toolTip1.SetToolTip(this.ScreenTrackBox, "Selects the track containing your projection screen video");
            this.ScreenTrackBox.SelectedIndexChanged += new System.EventHandler(this.ScreenTrackBox_SelectedIndexChanged);
            // 
            // AudioBrowseButton
            // 
            this.AudioBrowseButton.Enabled = false;
            this.AudioBrowseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.AudioBrowseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AudioBrowseButton.Location = new System.Drawing.Point(276, 124);
            this.AudioBrowseButton.Name = "AudioBrowseButton";
            this.AudioBrowseButton.Size = new System.Drawing.Size(79, 23);
            this.AudioBrowseButton.TabIndex = 3;
            this.AudioBrowseButton.Text = "Add Media...";
            this.toolTip1.SetToolTip(this.AudioBrowseButton, "If you have independent audio recording(s) add that now, otherwise select an exis" +
                    "ting audio track from the drop-down on the left. ");
            this.AudioBrowseButton.UseVisualStyleBackColor = true;
            this.AudioBrowseButton.Click += new System.EventHandler(this.AudioBrowseButton_Click);
            // 
            // ScreenBrowseButton
            // 
            this.ScreenBrowseButton.Enabled = false;
            this.ScreenBrowseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ScreenBrowseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ScreenBrowseButton.Location = new System.Drawing.Point(276, 84);
            this.ScreenBrowseButton.Name = "ScreenBrowseButton";
            this.ScreenBrowseButton.Size = new System.Drawing.Size(79, 23);
            this.ScreenBrowseButton.TabIndex = 3;
            this.ScreenBrowseButton.Text = "Add Media...";
            this.toolTip1.SetToolTip(this.ScreenBrowseButton, "Browse for your projection screen video and Presto will add it to the screen trac" +
                    "k.");
            this.ScreenBrowseButton.UseVisualStyleBackColor = true;
            this.ScreenBrowseButton.Click += new System.EventHandler(this.ScreenBrowseButton_Click);
            // 
            // PresenterBrowseButton
            // 
            this.PresenterBrowseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.PresenterBrowseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PresenterBrowseButton.Location = new System.Drawing.Point(276, 44);
            this.PresenterBrowseButton.Name = "PresenterBrowseButton";
            this.PresenterBrowseButton.Size = new System.Drawing.Size(79, 23);
            this.PresenterBrowseButton.TabIndex = 3;
            this.PresenterBrowseButton.Text = "Add Media...";
            this.toolTip1.SetToolTip(this.PresenterBrowseButton, "Browse for your presenter video media, and Presto will add it to the presenter tr" +
                    "ack.");
            this.PresenterBrowseButton.UseVisualStyleBackColor = true;
            this.PresenterBrowseButton.Click += new System.EventHandler(this.PresenterBrowseButton_Click);
            // 
            // PresenterTrackBox
            // 
            this.PresenterTrackBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PresenterTrackBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.PresenterTrackBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PresenterTrackBox.FormattingEnabled = true;
            this.PresenterTrackBox.Items.AddRange(new object[] {
            "<Presenter video track>"});
            this.PresenterTrackBox.Location = new System.Drawing.Point(115, 45);
            this.PresenterTrackBox.Name = "PresenterTrackBox";
            this.PresenterTrackBox.Size = new System.Drawing.Size(155, 21);
            this.PresenterTrackBox.TabIndex = 2;
            this.toolTip1.SetToolTip(this.PresenterTrackBox, "Selects the track containing your presenter video.");
            this.PresenterTrackBox.SelectedIndexChanged += new System.EventHandler(this.PresenterTrackBox_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(4, 129);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(99, 13);
            this.label3.TabIndex = 1;
            this.label3.Text = "3. Best audio track:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(4, 89);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "2. Video of screen:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(4, 49);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(108, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "1. Video of presenter:";
            // 
            // NoteLink1
            // 
            this.NoteLink1.AutoSize = true;
            this.NoteLink1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NoteLink1.LinkColor = System.Drawing.Color.Blue;
            this.NoteLink1.Location = new System.Drawing.Point(34, 9);
            this.NoteLink1.Name = "NoteLink1";
            this.NoteLink1.Size = new System.Drawing.Size(202, 13);
            this.NoteLink1.TabIndex = 0;
            this.NoteLink1.TabStop = true;
            this.NoteLink1.Text = "Guidelines for recording your presentation";
            this.NoteLink1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.NoteLink1_LinkClicked);
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.Color.DarkGray;
            this.tabPage2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tabPage2.Controls.Add(this.ClearAllSlidesButton);
            this.tabPage2.Controls.Add(this.SelectAllSlidesButton);
            this.tabPage2.Controls.Add(this.pictureBox6);
            this.tabPage2.Controls.Add(this.Help2);
            this.tabPage2.Controls.Add(this.NoSlidesCheckBox);
            this.tabPage2.Controls.Add(this.NoteLink2);
            this.tabPage2.Controls.Add(this.SlideListView);
            this.tabPage2.Controls.Add(this.RemoveSlideFilesButton);
            this.tabPage2.Controls.Add(this.AddSlideFilesButton);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(363, 309);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "2. Get Slides";
            this.tabPage2.ToolTipText = "In this step you add the slide image files to the project";
            // 
            // ClearAllSlidesButton
            // 
            this.ClearAllSlidesButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ClearAllSlidesButton.Location = new System.Drawing.Point(217, 42);
            this.ClearAllSlidesButton.Name = "ClearAllSlidesButton";
            this.ClearAllSlidesButton.Size = new System.Drawing.Size(60, 23);
            this.ClearAllSlidesButton.TabIndex = 11;
            this.ClearAllSlidesButton.Text = "Clear All";
            this.toolTip1.SetToolTip(this.ClearAllSlidesButton, "Clears all slide selections");
            this.ClearAllSlidesButton.UseVisualStyleBackColor = true;
            this.ClearAllSlidesButton.Click += new System.EventHandler(this.ClearAllSlidesButton_Click);
            // 
            // SelectAllSlidesButton
            // 
            this.SelectAllSlidesButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.SelectAllSlidesButton.Location = new System.Drawing.Point(151, 42);
            this.SelectAllSlidesButton.Name = "SelectAllSlidesButton";
            this.SelectAllSlidesButton.Size = new System.Drawing.Size(60, 23);
            this.SelectAllSlidesButton.TabIndex = 11;
            this.SelectAllSlidesButton.Text = "Select All";
            this.toolTip1.SetToolTip(this.SelectAllSlidesButton, "Selects all slides");
            this.SelectAllSlidesButton.UseVisualStyleBackColor = true;
            this.SelectAllSlidesButton.Click += new System.EventHandler(this.SelectAllSlidesButton_Click);
            // 
            // pictureBox6
            // 
            this.pictureBox6.Image = global::Presto.Properties.Resources.LightBulb;
            this.pictureBox6.Location = new System.Drawing.Point(7, 4);
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.Size = new System.Drawing.Size(24, 24);
            this.pictureBox6.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox6.TabIndex = 10;
            this.pictureBox6.TabStop = false;
            // 
            // Help2
            // 
            this.Help2.Image = global::Presto.Properties.Resources.HelpIcon;
            this.Help2.Location = new System.Drawing.Point(339, 9);
            this.Help2.Name = "Help2";
            this.Help2.Size = new System.Drawing.Size(16, 16);
            this.Help2.TabIndex = 9;
            this.Help2.TabStop = false;
            this.toolTip1.SetToolTip(this.Help2, "Get help on this step");
            this.Help2.Click += new System.EventHandler(this.Help2_Click);
            // 
            // NoSlidesCheckBox
            // 
            this.NoSlidesCheckBox.AutoSize = true;
            this.NoSlidesCheckBox.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.NoSlidesCheckBox.Location = new System.Drawing.Point(37, 94);
            this.NoSlidesCheckBox.Name = "NoSlidesCheckBox";
            this.NoSlidesCheckBox.Size = new System.Drawing.Size(206, 17);
            this.NoSlidesCheckBox.TabIndex = 3;
            this.NoSlidesCheckBox.Text = "I don\'t have slides for this presentation";
            this.toolTip1.SetToolTip(this.NoSlidesCheckBox, "If you don\'t have slide image files for this presentation, Presto will just use yo" +
                    "ur screen video. ");
            this.NoSlidesCheckBox.UseVisualStyleBackColor = false;
            this.NoSlidesCheckBox.CheckedChanged += new System.EventHandler(this.NoSlidesCheckBox_CheckedChanged);
            // 
            // NoteLink2
            // 
            this.NoteLink2.AutoSize = true;
            this.NoteLink2.LinkColor = System.Drawing.Color.Blue;
            this.NoteLink2.Location = new System.Drawing.Point(34, 9);
            this.NoteLink2.Name = "NoteLink2";
            this.NoteLink2.Size = new System.Drawing.Size(231, 13);
            this.NoteLink2.TabIndex = 2;
            this.NoteLink2.TabStop = true;
            this.NoteLink2.Text = "How to convert a PPT or Keynote file to images";
            this.NoteLink2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.NoteLink2_LinkClicked);
            // 
            // SlideListView
            // 
            this.SlideListView.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.SlideListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SlideListView.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.SlideListView.CheckBoxes = true;
            this.SlideListView.FullRowSelect = true;
            this.SlideListView.LargeImageList = this.SlideImageList;
            this.SlideListView.Location = new System.Drawing.Point(21, 75);
            this.SlideListView.Name = "SlideListView";
            this.SlideListView.Size = new System.Drawing.Size(320, 226);
            this.SlideListView.TabIndex = 1;
            this.toolTip1.SetToolTip(this.SlideListView, "Lists the slide files currently in your project.");
            this.SlideListView.UseCompatibleStateImageBehavior = false;
            this.SlideListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.SlideListView_ItemChecked);
            // 
            // SlideImageList
            // 
            this.SlideImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.SlideImageList.ImageSize = new System.Drawing.Size(180, 135);
            this.SlideImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // RemoveSlideFilesButton
            // 
            this.RemoveSlideFilesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.RemoveSlideFilesButton.Enabled = false;
            this.RemoveSlideFilesButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.RemoveSlideFilesButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RemoveSlideFilesButton.Location = new System.Drawing.Point(283, 42);
            this.RemoveSlideFilesButton.Name = "RemoveSlideFilesButton";
            this.RemoveSlideFilesButton.Size = new System.Drawing.Size(60, 23);
            this.RemoveSlideFilesButton.TabIndex = 0;
            this.RemoveSlideFilesButton.Text = "Remove";
            this.toolTip1.SetToolTip(this.RemoveSlideFilesButton, "Removes the checked items from your project");
            this.RemoveSlideFilesButton.UseVisualStyleBackColor = true;
            this.RemoveSlideFilesButton.Click += new System.EventHandler(this.RemoveSlideFilesButton_Click);
            // 
            // AddSlideFilesButton
            // 
            this.AddSlideFilesButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.AddSlideFilesButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AddSlideFilesButton.Location = new System.Drawing.Point(21, 42);
            this.AddSlideFilesButton.Name = "AddSlideFilesButton";
            this.AddSlideFilesButton.Size = new System.Drawing.Size(104, 23);
            this.AddSlideFilesButton.TabIndex = 0;
            this.AddSlideFilesButton.Text = "Add Slide Files...";
            this.toolTip1.SetToolTip(this.AddSlideFilesButton, "Browse for slide image files to add to your project");
            this.AddSlideFilesButton.UseVisualStyleBackColor = true;
            this.AddSlideFilesButton.Click += new System.EventHandler(this.AddSlideFilesButton_Click);
            // 
            // tabPage3
            // 
            this.tabPage3.BackColor = System.Drawing.Color.DarkGray;
            this.tabPage3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tabPage3.Controls.Add(this.Help3);
            this.tabPage3.Controls.Add(this.ProcessingTabControl);
            this.tabPage3.Controls.Add(this.ProgressBar);
            this.tabPage3.Controls.Add(this.ProgressLabel);
            this.tabPage3.Controls.Add(this.StageInfoLabel);
            this.tabPage3.Controls.Add(this.CancelButton);
            this.tabPage3.Controls.Add(this.ProcessButton);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(363, 309);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "3. Process";
            this.tabPage3.ToolTipText = "In this step Presto analyzes your media to automagically track the presenter, syn" +
                "chronize your slides with the screen video, and layout the presentation";
            // 
            // Help3
            // 
            this.Help3.Image = global::Presto.Properties.Resources.HelpIcon;
            this.Help3.Location = new System.Drawing.Point(339, 9);
            this.Help3.Name = "Help3";
            this.Help3.Size = new System.Drawing.Size(16, 16);
            this.Help3.TabIndex = 10;
            this.Help3.TabStop = false;
            this.toolTip1.SetToolTip(this.Help3, "Get help on this step");
            this.Help3.Click += new System.EventHandler(this.Help3_Click);
            // 
            // ProcessingTabControl
            // 
            this.ProcessingTabControl.Controls.Add(this.tabPage9);
            this.ProcessingTabControl.Controls.Add(this.tabPage10);
            this.ProcessingTabControl.Location = new System.Drawing.Point(9, 17);
            this.ProcessingTabControl.Name = "ProcessingTabControl";
            this.ProcessingTabControl.SelectedIndex = 0;
            this.ProcessingTabControl.Size = new System.Drawing.Size(340, 215);
            this.ProcessingTabControl.TabIndex = 11;
            // 
            // tabPage9
            // 
            this.tabPage9.BackColor = System.Drawing.Color.LightGray;
            this.tabPage9.Controls.Add(this.LearnPluralEyesLink);
            this.tabPage9.Controls.Add(this.SlideSyncCheckBox);
            this.tabPage9.Controls.Add(this.ClearSlideSyncButton);
            this.tabPage9.Controls.Add(this.SaveModelButton);
            this.tabPage9.Controls.Add(this.ClearTrackingButton);
            this.tabPage9.Controls.Add(this.TrackPresenterCheckBox);
            this.tabPage9.Controls.Add(this.PluralEyesButton);
            this.tabPage9.Controls.Add(this.TrackSyncCheckBox);
            this.tabPage9.Location = new System.Drawing.Point(4, 22);
            this.tabPage9.Name = "tabPage9";
            this.tabPage9.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage9.Size = new System.Drawing.Size(332, 189);
            this.tabPage9.TabIndex = 0;
            this.tabPage9.Text = "Processing Options";
            // 
            // LearnPluralEyesLink
            // 
            this.LearnPluralEyesLink.AutoSize = true;
            this.LearnPluralEyesLink.Location = new System.Drawing.Point(23, 44);
            this.LearnPluralEyesLink.Name = "LearnPluralEyesLink";
            this.LearnPluralEyesLink.Size = new System.Drawing.Size(87, 13);
            this.LearnPluralEyesLink.TabIndex = 5;
            this.LearnPluralEyesLink.TabStop = true;
            this.LearnPluralEyesLink.Text = "About PluralEyes";
            this.LearnPluralEyesLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.PluralEyesLinkLabel_LinkClicked);
            // 
            // SlideSyncCheckBox
            // 
            this.SlideSyncCheckBox.AutoSize = true;
            this.SlideSyncCheckBox.Checked = true;
            this.SlideSyncCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.SlideSyncCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.SlideSyncCheckBox.Location = new System.Drawing.Point(7, 150);
            this.SlideSyncCheckBox.Name = "SlideSyncCheckBox";
            this.SlideSyncCheckBox.Size = new System.Drawing.Size(182, 18);
            this.SlideSyncCheckBox.TabIndex = 4;
            this.SlideSyncCheckBox.Text = "Automatically synchronize slides";
            this.SlideSyncCheckBox.UseVisualStyleBackColor = true;
            this.SlideSyncCheckBox.CheckedChanged += new System.EventHandler(this.SlideSyncCheckBox_CheckedChanged);
            // 
            // ClearSlideSyncButton
            // 
            this.ClearSlideSyncButton.Enabled = false;
            this.ClearSlideSyncButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ClearSlideSyncButton.Location = new System.Drawing.Point(221, 146);
            this.ClearSlideSyncButton.Name = "ClearSlideSyncButton";
            this.ClearSlideSyncButton.Size = new System.Drawing.Size(105, 23);
            this.ClearSlideSyncButton.TabIndex = 3;
            this.ClearSlideSyncButton.Text = "Clear Slide Sync";
            this.toolTip1.SetToolTip(this.ClearSlideSyncButton, "Clears the slide synchronization results");
            this.ClearSlideSyncButton.UseVisualStyleBackColor = true;
            this.ClearSlideSyncButton.Click += new System.EventHandler(this.ClearSlideSyncButton_Click);
            // 
            // SaveModelButton
            // 
            this.SaveModelButton.Enabled = false;
            this.SaveModelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.SaveModelButton.Location = new System.Drawing.Point(221, 110);
            this.SaveModelButton.Name = "SaveModelButton";
            this.SaveModelButton.Size = new System.Drawing.Size(105, 23);
            this.SaveModelButton.TabIndex = 3;
            this.SaveModelButton.Text = "Save Model";
            this.SaveModelButton.UseVisualStyleBackColor = true;
            this.SaveModelButton.Visible = false;
            this.SaveModelButton.Click += new System.EventHandler(this.SaveModelButton_Click);
            // 
            // ClearTrackingButton
            // 
            this.ClearTrackingButton.Enabled = false;
            this.ClearTrackingButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ClearTrackingButton.Location = new System.Drawing.Point(221, 81);
            this.ClearTrackingButton.Name = "ClearTrackingButton";
            this.ClearTrackingButton.Size = new System.Drawing.Size(105, 23);
            this.ClearTrackingButton.TabIndex = 3;
            this.ClearTrackingButton.Text = "Clear Tracking";
            this.toolTip1.SetToolTip(this.ClearTrackingButton, "Clears the presenter tracking results");
            this.ClearTrackingButton.UseVisualStyleBackColor = true;
            this.ClearTrackingButton.Click += new System.EventHandler(this.ClearTrackingButton_Click);
            // 
            // TrackPresenterCheckBox
            // 
            this.TrackPresenterCheckBox.AutoSize = true;
            this.TrackPresenterCheckBox.Checked = true;
            this.TrackPresenterCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.TrackPresenterCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.TrackPresenterCheckBox.Location = new System.Drawing.Point(7, 85);
            this.TrackPresenterCheckBox.Name = "TrackPresenterCheckBox";
            this.TrackPresenterCheckBox.Size = new System.Drawing.Size(168, 18);
            this.TrackPresenterCheckBox.TabIndex = 2;
            this.TrackPresenterCheckBox.Text = "Automatically track presenter";
            this.TrackPresenterCheckBox.UseVisualStyleBackColor = true;
            this.TrackPresenterCheckBox.CheckedChanged += new System.EventHandler(this.TrackPresenterCheckBox_CheckedChanged);
            // 
            // PluralEyesButton
            // 
            this.PluralEyesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.PluralEyesButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.PluralEyesButton.Location = new System.Drawing.Point(221, 16);
            this.PluralEyesButton.Name = "PluralEyesButton";
            this.PluralEyesButton.Size = new System.Drawing.Size(105, 23);
            this.PluralEyesButton.TabIndex = 1;
            this.PluralEyesButton.Text = "Run PluralEyes...";
            this.toolTip1.SetToolTip(this.PluralEyesButton, "Run PluralEyes to synchronize your tracks automatically");
            this.PluralEyesButton.UseVisualStyleBackColor = true;
            this.PluralEyesButton.Click += new System.EventHandler(this.PluralEyesButton_Click);
            // 
            // TrackSyncCheckBox
            // 
            this.TrackSyncCheckBox.AutoSize = true;
            this.TrackSyncCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.TrackSyncCheckBox.Location = new System.Drawing.Point(7, 20);
            this.TrackSyncCheckBox.Name = "TrackSyncCheckBox";
            this.TrackSyncCheckBox.Size = new System.Drawing.Size(148, 18);
            this.TrackSyncCheckBox.TabIndex = 0;
            this.TrackSyncCheckBox.Text = "Tracks are synchronized";
            this.TrackSyncCheckBox.UseVisualStyleBackColor = true;
            this.TrackSyncCheckBox.CheckedChanged += new System.EventHandler(this.TrackSyncCheckBox_CheckedChanged);
            // 
            // tabPage10
            // 
            this.tabPage10.BackColor = System.Drawing.Color.LightGray;
            this.tabPage10.Controls.Add(this.ProgressPictureBox);
            this.tabPage10.Location = new System.Drawing.Point(4, 22);
            this.tabPage10.Name = "tabPage10";
            this.tabPage10.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage10.Size = new System.Drawing.Size(332, 189);
            this.tabPage10.TabIndex = 1;
            this.tabPage10.Text = "Processing Monitor";
            // 
            // ProgressPictureBox
            // 
            this.ProgressPictureBox.BackColor = System.Drawing.Color.DarkGray;
            this.ProgressPictureBox.Image = global::Presto.Properties.Resources.Singular_fish_320_180;
            this.ProgressPictureBox.Location = new System.Drawing.Point(6, 4);
            this.ProgressPictureBox.Name = "ProgressPictureBox";
            this.ProgressPictureBox.Size = new System.Drawing.Size(320, 180);
            this.ProgressPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.ProgressPictureBox.TabIndex = 5;
            this.ProgressPictureBox.TabStop = false;
            this.toolTip1.SetToolTip(this.ProgressPictureBox, "Watch this space to see Presto at work during processing");
            // 
            // ProgressBar
            // 
            this.ProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ProgressBar.Location = new System.Drawing.Point(48, 277);
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new System.Drawing.Size(211, 23);
            this.ProgressBar.TabIndex = 9;
            // 
            // ProgressLabel
            // 
            this.ProgressLabel.AutoSize = true;
            this.ProgressLabel.Location = new System.Drawing.Point(6, 282);
            this.ProgressLabel.Name = "ProgressLabel";
            this.ProgressLabel.Size = new System.Drawing.Size(21, 13);
            this.ProgressLabel.TabIndex = 8;
            this.ProgressLabel.Text = "0%";
            // 
            // StageInfoLabel
            // 
            this.StageInfoLabel.AutoSize = true;
            this.StageInfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StageInfoLabel.Location = new System.Drawing.Point(6, 251);
            this.StageInfoLabel.Name = "StageInfoLabel";
            this.StageInfoLabel.Size = new System.Drawing.Size(256, 13);
            this.StageInfoLabel.TabIndex = 7;
            this.StageInfoLabel.Text = "Presto is ready to process your presentation";
            // 
            // CancelButton
            // 
            this.CancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelButton.Enabled = false;
            this.CancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.CancelButton.Location = new System.Drawing.Point(274, 277);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(75, 23);
            this.CancelButton.TabIndex = 2;
            this.CancelButton.Text = "Cancel";
            this.CancelButton.UseVisualStyleBackColor = true;
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // ProcessButton
            // 
            this.ProcessButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ProcessButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ProcessButton.Location = new System.Drawing.Point(274, 246);
            this.ProcessButton.Name = "ProcessButton";
            this.ProcessButton.Size = new System.Drawing.Size(75, 23);
            this.ProcessButton.TabIndex = 2;
            this.ProcessButton.Text = "Process";
            this.toolTip1.SetToolTip(this.ProcessButton, "Automatically prepares yours presentation video");
            this.ProcessButton.UseVisualStyleBackColor = true;
            this.ProcessButton.Click += new System.EventHandler(this.ProcessButton_Click);
            // 
            // tabPage4
            // 
            this.tabPage4.BackColor = System.Drawing.Color.DarkGray;
            this.tabPage4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tabPage4.Controls.Add(this.NoteLink4);
            this.tabPage4.Controls.Add(this.pictureBox1);
            this.tabPage4.Controls.Add(this.Help4);
            this.tabPage4.Controls.Add(this.OptionsTabs);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(363, 309);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "4. Adjust";
            this.tabPage4.ToolTipText = "Fine-tune your presentation, or just use the default settings";
            // 
            // NoteLink4
            // 
            this.NoteLink4.AutoSize = true;
            this.NoteLink4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NoteLink4.LinkColor = System.Drawing.Color.Blue;
            this.NoteLink4.Location = new System.Drawing.Point(34, 9);
            this.NoteLink4.Name = "NoteLink4";
            this.NoteLink4.Size = new System.Drawing.Size(196, 13);
            this.NoteLink4.TabIndex = 12;
            this.NoteLink4.TabStop = true;
            this.NoteLink4.Text = "Guidelines for editing your Presto project";
            this.NoteLink4.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.NoteLink4_LinkClicked);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Presto.Properties.Resources.LightBulb;
            this.pictureBox1.Location = new System.Drawing.Point(7, 4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(24, 24);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 11;
            this.pictureBox1.TabStop = false;
            // 
            // Help4
            // 
            this.Help4.Image = global::Presto.Properties.Resources.HelpIcon;
            this.Help4.Location = new System.Drawing.Point(339, 9);
            this.Help4.Name = "Help4";
            this.Help4.Size = new System.Drawing.Size(16, 16);
            this.Help4.TabIndex = 9;
            this.Help4.TabStop = false;
            this.toolTip1.SetToolTip(this.Help4, "Get help on this step");
            this.Help4.Click += new System.EventHandler(this.Help4_Click);
            // 
            // OptionsTabs
            // 
            this.OptionsTabs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.OptionsTabs.Controls.Add(this.tabPage6);
            this.OptionsTabs.Controls.Add(this.tabPage7);
            this.OptionsTabs.Controls.Add(this.tabPage8);
            this.OptionsTabs.Location = new System.Drawing.Point(15, 36);
            this.OptionsTabs.Name = "OptionsTabs";
            this.OptionsTabs.SelectedIndex = 0;
            this.OptionsTabs.Size = new System.Drawing.Size(331, 267);
            this.OptionsTabs.TabIndex = 0;
            this.OptionsTabs.SelectedIndexChanged += new System.EventHandler(this.OptionsTabs_SelectedIndexChanged);
            // 
            // tabPage6
            // 
            this.tabPage6.BackColor = System.Drawing.Color.LightGray;
            this.tabPage6.Controls.Add(this.CutRadioButton);
            this.tabPage6.Controls.Add(this.TransitionRadioButton);
            this.tabPage6.Controls.Add(this.label12);
            this.tabPage6.Controls.Add(this.ResetLayoutButton);
            this.tabPage6.Controls.Add(this.panel1);
            this.tabPage6.Controls.Add(this.label5);
            this.tabPage6.Controls.Add(this.LayoutSequenceView);
            this.tabPage6.Controls.Add(this.DeleteLayoutItemButton);
            this.tabPage6.Controls.Add(this.AddAtCursorButton);
            this.tabPage6.Controls.Add(this.RefreshLayoutButton);
            this.tabPage6.Controls.Add(this.MoveToCursorButton);
            this.tabPage6.Location = new System.Drawing.Point(4, 22);
            this.tabPage6.Name = "tabPage6";
            this.tabPage6.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage6.Size = new System.Drawing.Size(323, 241);
            this.tabPage6.TabIndex = 0;
            this.tabPage6.Text = "Layout Sequence";
            // 
            // CutRadioButton
            // 
            this.CutRadioButton.AutoSize = true;
            this.CutRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.CutRadioButton.Location = new System.Drawing.Point(243, 215);
            this.CutRadioButton.Name = "CutRadioButton";
            this.CutRadioButton.Size = new System.Drawing.Size(47, 18);
            this.CutRadioButton.TabIndex = 11;
            this.CutRadioButton.Text = "Cut";
            this.toolTip1.SetToolTip(this.CutRadioButton, "Cut directly to layout");
            this.CutRadioButton.UseVisualStyleBackColor = true;
            this.CutRadioButton.Click += new System.EventHandler(this.EffectRadioButton_Click);
            // 
            // TransitionRadioButton
            // 
            this.TransitionRadioButton.AutoSize = true;
            this.TransitionRadioButton.Checked = true;
            this.TransitionRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.TransitionRadioButton.Location = new System.Drawing.Point(243, 196);
            this.TransitionRadioButton.Name = "TransitionRadioButton";
            this.TransitionRadioButton.Size = new System.Drawing.Size(77, 18);
            this.TransitionRadioButton.TabIndex = 10;
            this.TransitionRadioButton.TabStop = true;
            this.TransitionRadioButton.Text = "Transition";
            this.toolTip1.SetToolTip(this.TransitionRadioButton, "Transition smoothly to layout");
            this.TransitionRadioButton.UseVisualStyleBackColor = true;
            this.TransitionRadioButton.Click += new System.EventHandler(this.EffectRadioButton_Click);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(229, 181);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(38, 13);
            this.label12.TabIndex = 9;
            this.label12.Text = "Effect:";
            // 
            // ResetLayoutButton
            // 
            this.ResetLayoutButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ResetLayoutButton.Location = new System.Drawing.Point(229, 105);
            this.ResetLayoutButton.Name = "ResetLayoutButton";
            this.ResetLayoutButton.Size = new System.Drawing.Size(90, 23);
            this.ResetLayoutButton.TabIndex = 8;
            this.ResetLayoutButton.Text = "Reset";
            this.toolTip1.SetToolTip(this.ResetLayoutButton, "Restore the layout sequence to Presto\'s default");
            this.ResetLayoutButton.UseVisualStyleBackColor = true;
            this.ResetLayoutButton.Click += new System.EventHandler(this.ResetLayoutButton_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Info;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.LayoutTextBox);
            this.panel1.Controls.Add(this.NextLayoutButton);
            this.panel1.Controls.Add(this.PreviousLayoutButton);
            this.panel1.Controls.Add(this.LayoutPictureBox);
            this.panel1.ForeColor = System.Drawing.SystemColors.Info;
            this.panel1.Location = new System.Drawing.Point(7, 154);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(216, 76);
            this.panel1.TabIndex = 7;
            this.toolTip1.SetToolTip(this.panel1, "Double click a layout to change the selected item(s)");
            // 
            // LayoutTextBox
            // 
            this.LayoutTextBox.BackColor = System.Drawing.SystemColors.Info;
            this.LayoutTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.LayoutTextBox.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.LayoutTextBox.Location = new System.Drawing.Point(134, 23);
            this.LayoutTextBox.Multiline = true;
            this.LayoutTextBox.Name = "LayoutTextBox";
            this.LayoutTextBox.ReadOnly = true;
            this.LayoutTextBox.Size = new System.Drawing.Size(49, 29);
            this.LayoutTextBox.TabIndex = 7;
            this.toolTip1.SetToolTip(this.LayoutTextBox, "Double click a layout to change the selected item(s)");
            this.LayoutTextBox.DoubleClick += new System.EventHandler(this.LayoutPictureBox_DoubleClick);
            // 
            // NextLayoutButton
            // 
            this.NextLayoutButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.NextLayoutButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.NextLayoutButton.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NextLayoutButton.ForeColor = System.Drawing.SystemColors.GrayText;
            this.NextLayoutButton.Location = new System.Drawing.Point(194, 51);
            this.NextLayoutButton.Name = "NextLayoutButton";
            this.NextLayoutButton.Size = new System.Drawing.Size(20, 23);
            this.NextLayoutButton.TabIndex = 6;
            this.NextLayoutButton.Text = "▼";
            this.NextLayoutButton.UseVisualStyleBackColor = true;
            this.NextLayoutButton.Click += new System.EventHandler(this.NextLayoutButton_Click);
            // 
            // PreviousLayoutButton
            // 
            this.PreviousLayoutButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.PreviousLayoutButton.BackColor = System.Drawing.Color.Silver;
            this.PreviousLayoutButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.PreviousLayoutButton.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PreviousLayoutButton.ForeColor = System.Drawing.SystemColors.GrayText;
            this.PreviousLayoutButton.Location = new System.Drawing.Point(194, 0);
            this.PreviousLayoutButton.Name = "PreviousLayoutButton";
            this.PreviousLayoutButton.Size = new System.Drawing.Size(20, 23);
            this.PreviousLayoutButton.TabIndex = 6;
            this.PreviousLayoutButton.Text = "▲";
            this.PreviousLayoutButton.UseVisualStyleBackColor = false;
            this.PreviousLayoutButton.Click += new System.EventHandler(this.PreviousLayoutButton_Click);
            // 
            // LayoutPictureBox
            // 
            this.LayoutPictureBox.Location = new System.Drawing.Point(1, 1);
            this.LayoutPictureBox.Name = "LayoutPictureBox";
            this.LayoutPictureBox.Size = new System.Drawing.Size(128, 72);
            this.LayoutPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.LayoutPictureBox.TabIndex = 5;
            this.LayoutPictureBox.TabStop = false;
            this.toolTip1.SetToolTip(this.LayoutPictureBox, "Double click a layout to change the selected item(s)");
            this.LayoutPictureBox.DoubleClick += new System.EventHandler(this.LayoutPictureBox_DoubleClick);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(7, 138);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(91, 13);
            this.label5.TabIndex = 4;
            this.label5.Text = "Layout Templates";
            // 
            // LayoutSequenceView
            // 
            this.LayoutSequenceView.BackColor = System.Drawing.SystemColors.Info;
            this.LayoutSequenceView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.Effect});
            this.LayoutSequenceView.FullRowSelect = true;
            this.LayoutSequenceView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.LayoutSequenceView.HideSelection = false;
            this.LayoutSequenceView.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            ((System.Windows.Forms.ListViewItem)(new System.Windows.Forms.ListViewItem(new string[] {
            "00:00:00",
            "Slides only",
            "Cut"}, -1))),
            ((System.Windows.Forms.ListViewItem)(new System.Windows.Forms.ListViewItem(new string[] {
            "00:00:05",
            "Right; slant",
            "Transition"}, -1))),
            ((System.Windows.Forms.ListViewItem)(new System.Windows.Forms.ListViewItem(new string[] {
            "00:05:33",
            "Presenter only",
            "Transition"}, -1)))});
            this.LayoutSequenceView.Location = new System.Drawing.Point(7, 6);
            this.LayoutSequenceView.Name = "LayoutSequenceView";
            this.LayoutSequenceView.Size = new System.Drawing.Size(216, 120);
            this.LayoutSequenceView.TabIndex = 3;
            this.LayoutSequenceView.UseCompatibleStateImageBehavior = false;
            this.LayoutSequenceView.View = System.Windows.Forms.View.Details;
            this.LayoutSequenceView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.LayoutSequenceView_MouseDoubleClick);
            this.LayoutSequenceView.SelectedIndexChanged += new System.EventHandler(this.LayoutSequenceView_SelectedIndexChanged);
            this.LayoutSequenceView.Click += new System.EventHandler(this.LayoutSequenceView_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Time";
            this.columnHeader1.Width = 50;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Layout";
            this.columnHeader2.Width = 80;
            // 
            // Effect
            // 
            this.Effect.Text = "Effect";
            this.Effect.Width = 58;
            // 
            // DeleteLayoutItemButton
            // 
            this.DeleteLayoutItemButton.Enabled = false;
            this.DeleteLayoutItemButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.DeleteLayoutItemButton.Location = new System.Drawing.Point(229, 72);
            this.DeleteLayoutItemButton.Name = "DeleteLayoutItemButton";
            this.DeleteLayoutItemButton.Size = new System.Drawing.Size(90, 23);
            this.DeleteLayoutItemButton.TabIndex = 2;
            this.DeleteLayoutItemButton.Text = "Delete";
            this.toolTip1.SetToolTip(this.DeleteLayoutItemButton, "Deletes the selected item(s).  You cannot delete the first item in the sequence.");
            this.DeleteLayoutItemButton.UseVisualStyleBackColor = true;
            this.DeleteLayoutItemButton.Click += new System.EventHandler(this.DeleteLayoutItemButton_Click);
            // 
            // AddAtCursorButton
            // 
            this.AddAtCursorButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.AddAtCursorButton.Location = new System.Drawing.Point(229, 153);
            this.AddAtCursorButton.Name = "AddAtCursorButton";
            this.AddAtCursorButton.Size = new System.Drawing.Size(90, 23);
            this.AddAtCursorButton.TabIndex = 2;
            this.AddAtCursorButton.Text = "Add At Cursor";
            this.toolTip1.SetToolTip(this.AddAtCursorButton, "Add the selected layout at the current cursor position");
            this.AddAtCursorButton.UseVisualStyleBackColor = true;
            this.AddAtCursorButton.Click += new System.EventHandler(this.AddAtCursorButton_Click);
            // 
            // RefreshLayoutButton
            // 
            this.RefreshLayoutButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.RefreshLayoutButton.Location = new System.Drawing.Point(229, 6);
            this.RefreshLayoutButton.Name = "RefreshLayoutButton";
            this.RefreshLayoutButton.Size = new System.Drawing.Size(90, 23);
            this.RefreshLayoutButton.TabIndex = 2;
            this.RefreshLayoutButton.Text = "Refresh";
            this.toolTip1.SetToolTip(this.RefreshLayoutButton, "Refresh the layout to stay in sync with manual changes on the timeline");
            this.RefreshLayoutButton.UseVisualStyleBackColor = true;
            this.RefreshLayoutButton.Click += new System.EventHandler(this.RefreshLayoutButton_Click);
            // 
            // MoveToCursorButton
            // 
            this.MoveToCursorButton.Enabled = false;
            this.MoveToCursorButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.MoveToCursorButton.Location = new System.Drawing.Point(229, 39);
            this.MoveToCursorButton.Name = "MoveToCursorButton";
            this.MoveToCursorButton.Size = new System.Drawing.Size(90, 23);
            this.MoveToCursorButton.TabIndex = 2;
            this.MoveToCursorButton.Text = "Move To Cursor";
            this.toolTip1.SetToolTip(this.MoveToCursorButton, "Set the time of the selected item to the current cursor position.  You cannot mov" +
                    "e the first item.");
            this.MoveToCursorButton.UseVisualStyleBackColor = true;
            this.MoveToCursorButton.Click += new System.EventHandler(this.MoveToCursorButton_Click);
            // 
            // tabPage7
            // 
            this.tabPage7.BackColor = System.Drawing.Color.LightGray;
            this.tabPage7.Controls.Add(this.groupBox2);
            this.tabPage7.Controls.Add(this.RestoreKeyframesButton);
            this.tabPage7.Controls.Add(this.SpotlightCheckBox);
            this.tabPage7.Controls.Add(this.ShadowCheckBox);
            this.tabPage7.Location = new System.Drawing.Point(4, 22);
            this.tabPage7.Name = "tabPage7";
            this.tabPage7.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage7.Size = new System.Drawing.Size(323, 241);
            this.tabPage7.TabIndex = 1;
            this.tabPage7.Text = "Presenter Options";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.ResizeLabel);
            this.groupBox2.Controls.Add(this.ResizePanel);
            this.groupBox2.Controls.Add(this.ResetSizeButton);
            this.groupBox2.Controls.Add(this.ZoomMinusButton);
            this.groupBox2.Controls.Add(this.PresenterImagePanel);
            this.groupBox2.Controls.Add(this.ZoomPlusButton);
            this.groupBox2.Location = new System.Drawing.Point(132, 6);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(186, 216);
            this.groupBox2.TabIndex = 32;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Presenter Size and Position";
            // 
            // ResizeLabel
            // 
            this.ResizeLabel.AutoSize = true;
            this.ResizeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ResizeLabel.Location = new System.Drawing.Point(42, 69);
            this.ResizeLabel.Name = "ResizeLabel";
            this.ResizeLabel.Size = new System.Drawing.Size(14, 17);
            this.ResizeLabel.TabIndex = 32;
            this.ResizeLabel.Text = "↕";
            this.ResizeLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ResizePanel
            // 
            this.ResizePanel.BackColor = System.Drawing.Color.Gray;
            this.ResizePanel.Cursor = System.Windows.Forms.Cursors.SizeNS;
            this.ResizePanel.Location = new System.Drawing.Point(60, 71);
            this.ResizePanel.Name = "ResizePanel";
            this.ResizePanel.Size = new System.Drawing.Size(117, 12);
            this.ResizePanel.TabIndex = 26;
            this.toolTip1.SetToolTip(this.ResizePanel, "Drag this up or down to adjust the height of the presenter region");
            this.ResizePanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ResizePanel_MouseMove);
            this.ResizePanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ResizePanel_MouseDown);
            this.ResizePanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ResizePanel_MouseUp);
            // 
            // ResetSizeButton
            // 
            this.ResetSizeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ResetSizeButton.Location = new System.Drawing.Point(6, 187);
            this.ResetSizeButton.Name = "ResetSizeButton";
            this.ResetSizeButton.Size = new System.Drawing.Size(48, 23);
            this.ResetSizeButton.TabIndex = 31;
            this.ResetSizeButton.Text = "Reset";
            this.toolTip1.SetToolTip(this.ResetSizeButton, "Reset size and position to default");
            this.ResetSizeButton.UseVisualStyleBackColor = true;
            this.ResetSizeButton.Click += new System.EventHandler(this.ResetSizeButton_Click);
            // 
            // ZoomMinusButton
            // 
            this.ZoomMinusButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ZoomMinusButton.Location = new System.Drawing.Point(17, 147);
            this.ZoomMinusButton.Name = "ZoomMinusButton";
            this.ZoomMinusButton.Size = new System.Drawing.Size(27, 23);
            this.ZoomMinusButton.TabIndex = 31;
            this.ZoomMinusButton.Text = "-";
            this.toolTip1.SetToolTip(this.ZoomMinusButton, "Zoom out (make the presenter smaller)");
            this.ZoomMinusButton.UseVisualStyleBackColor = true;
            this.ZoomMinusButton.Click += new System.EventHandler(this.ZoomMinusButton_Click);
            // 
            // PresenterImagePanel
            // 
            this.PresenterImagePanel.BackColor = System.Drawing.Color.Black;
            this.PresenterImagePanel.Controls.Add(this.PresenterSizePicture);
            this.PresenterImagePanel.Location = new System.Drawing.Point(60, 83);
            this.PresenterImagePanel.MaximumSize = new System.Drawing.Size(117, 176);
            this.PresenterImagePanel.MinimumSize = new System.Drawing.Size(117, 117);
            this.PresenterImagePanel.Name = "PresenterImagePanel";
            this.PresenterImagePanel.Size = new System.Drawing.Size(117, 127);
            this.PresenterImagePanel.TabIndex = 29;
            // 
            // PresenterSizePicture
            // 
            this.PresenterSizePicture.BackColor = System.Drawing.Color.Black;
            this.PresenterSizePicture.Cursor = System.Windows.Forms.Cursors.SizeAll;
            this.PresenterSizePicture.Location = new System.Drawing.Point(3, 2);
            this.PresenterSizePicture.Name = "PresenterSizePicture";
            this.PresenterSizePicture.Size = new System.Drawing.Size(111, 153);
            this.PresenterSizePicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.PresenterSizePicture.TabIndex = 22;
            this.PresenterSizePicture.TabStop = false;
            this.toolTip1.SetToolTip(this.PresenterSizePicture, "Drag to adjust the position of the presenter");
            this.PresenterSizePicture.MouseMove += new System.Windows.Forms.MouseEventHandler(this.PresenterSizePicture_MouseMove);
            this.PresenterSizePicture.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PresenterSizePicture_MouseDown);
            this.PresenterSizePicture.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PresenterSizePicture_MouseUp);
            // 
            // ZoomPlusButton
            // 
            this.ZoomPlusButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ZoomPlusButton.Location = new System.Drawing.Point(17, 118);
            this.ZoomPlusButton.Name = "ZoomPlusButton";
            this.ZoomPlusButton.Size = new System.Drawing.Size(27, 23);
            this.ZoomPlusButton.TabIndex = 31;
            this.ZoomPlusButton.Text = "+";
            this.toolTip1.SetToolTip(this.ZoomPlusButton, "Zoom in (make the presenter bigger)");
            this.ZoomPlusButton.UseVisualStyleBackColor = true;
            this.ZoomPlusButton.Click += new System.EventHandler(this.ZoomPlusButton_Click);
            // 
            // RestoreKeyframesButton
            // 
            this.RestoreKeyframesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.RestoreKeyframesButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.RestoreKeyframesButton.Location = new System.Drawing.Point(6, 199);
            this.RestoreKeyframesButton.Name = "RestoreKeyframesButton";
            this.RestoreKeyframesButton.Size = new System.Drawing.Size(108, 23);
            this.RestoreKeyframesButton.TabIndex = 30;
            this.RestoreKeyframesButton.Text = "Restore Keyframes";
            this.toolTip1.SetToolTip(this.RestoreKeyframesButton, "Restores Presto\'s pan-crop keyframes that have been manually deleted or have becom" +
                    "e misalligned due to editing.");
            this.RestoreKeyframesButton.UseVisualStyleBackColor = true;
            this.RestoreKeyframesButton.Click += new System.EventHandler(this.RestoreKeyframesButton_Click);
            // 
            // SpotlightCheckBox
            // 
            this.SpotlightCheckBox.AutoSize = true;
            this.SpotlightCheckBox.Checked = true;
            this.SpotlightCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.SpotlightCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.SpotlightCheckBox.Location = new System.Drawing.Point(8, 16);
            this.SpotlightCheckBox.Name = "SpotlightCheckBox";
            this.SpotlightCheckBox.Size = new System.Drawing.Size(104, 18);
            this.SpotlightCheckBox.TabIndex = 28;
            this.SpotlightCheckBox.Text = "Spotlight Effect";
            this.toolTip1.SetToolTip(this.SpotlightCheckBox, "Applies a mask to the presenter region to create a spotlight effect");
            this.SpotlightCheckBox.UseVisualStyleBackColor = true;
            this.SpotlightCheckBox.CheckedChanged += new System.EventHandler(this.PresenterCheckBoxChanged);
            // 
            // ShadowCheckBox
            // 
            this.ShadowCheckBox.AutoSize = true;
            this.ShadowCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ShadowCheckBox.Location = new System.Drawing.Point(8, 40);
            this.ShadowCheckBox.Name = "ShadowCheckBox";
            this.ShadowCheckBox.Size = new System.Drawing.Size(102, 18);
            this.ShadowCheckBox.TabIndex = 27;
            this.ShadowCheckBox.Text = "Shadow Effect";
            this.toolTip1.SetToolTip(this.ShadowCheckBox, "Casts a shadow on the edge of the slide next to the presenter");
            this.ShadowCheckBox.UseVisualStyleBackColor = true;
            this.ShadowCheckBox.CheckedChanged += new System.EventHandler(this.PresenterCheckBoxChanged);
            // 
            // tabPage8
            // 
            this.tabPage8.BackColor = System.Drawing.Color.LightGray;
            this.tabPage8.Controls.Add(this.TransitionLabel);
            this.tabPage8.Controls.Add(this.SlideMarkerCheckBox);
            this.tabPage8.Controls.Add(this.TransitionTimeControl);
            this.tabPage8.Controls.Add(this.TransitionUnitsLabel);
            this.tabPage8.Controls.Add(this.TransitionSubSelectionBox);
            this.tabPage8.Controls.Add(this.TransitionComboBox);
            this.tabPage8.Controls.Add(this.TransitionEffectLabel);
            this.tabPage8.Controls.Add(this.EffectPresetLabel);
            this.tabPage8.Location = new System.Drawing.Point(4, 22);
            this.tabPage8.Name = "tabPage8";
            this.tabPage8.Size = new System.Drawing.Size(323, 241);
            this.tabPage8.TabIndex = 2;
            this.tabPage8.Text = "Slide Options";
            // 
            // TransitionLabel
            // 
            this.TransitionLabel.AutoSize = true;
            this.TransitionLabel.Location = new System.Drawing.Point(9, 21);
            this.TransitionLabel.Name = "TransitionLabel";
            this.TransitionLabel.Size = new System.Drawing.Size(82, 13);
            this.TransitionLabel.TabIndex = 1;
            this.TransitionLabel.Text = "Transition Time:";
            this.toolTip1.SetToolTip(this.TransitionLabel, "Determines the length of time for the transition from one slide to the next");
            // 
            // SlideMarkerCheckBox
            // 
            this.SlideMarkerCheckBox.AutoSize = true;
            this.SlideMarkerCheckBox.Checked = true;
            this.SlideMarkerCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.SlideMarkerCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.SlideMarkerCheckBox.Location = new System.Drawing.Point(12, 138);
            this.SlideMarkerCheckBox.Name = "SlideMarkerCheckBox";
            this.SlideMarkerCheckBox.Size = new System.Drawing.Size(266, 18);
            this.SlideMarkerCheckBox.TabIndex = 10;
            this.SlideMarkerCheckBox.Text = "Include a chapter marker at the start of each slide";
            this.toolTip1.SetToolTip(this.SlideMarkerCheckBox, "Places a marker at the start of each slide making it easy to navigate your presen" +
                    "tation");
            this.SlideMarkerCheckBox.UseVisualStyleBackColor = true;
            this.SlideMarkerCheckBox.CheckedChanged += new System.EventHandler(this.SlideMarkerCheckBox_Changed);
            // 
            // TransitionTimeControl
            // 
            this.TransitionTimeControl.DecimalPlaces = 1;
            this.TransitionTimeControl.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.TransitionTimeControl.Location = new System.Drawing.Point(102, 19);
            this.TransitionTimeControl.Maximum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.TransitionTimeControl.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.TransitionTimeControl.Name = "TransitionTimeControl";
            this.TransitionTimeControl.Size = new System.Drawing.Size(41, 20);
            this.TransitionTimeControl.TabIndex = 0;
            this.toolTip1.SetToolTip(this.TransitionTimeControl, "Determines the length of time for the transition from one slide to the next");
            this.TransitionTimeControl.Value = new decimal(new int[] {
            10,
            0,
            0,
            65536});
            this.TransitionTimeControl.ValueChanged += new System.EventHandler(this.TransitionTimeControl_ValueChanged);
            // 
            // TransitionUnitsLabel
            // 
            this.TransitionUnitsLabel.AutoSize = true;
            this.TransitionUnitsLabel.Location = new System.Drawing.Point(149, 21);
            this.TransitionUnitsLabel.Name = "TransitionUnitsLabel";
            this.TransitionUnitsLabel.Size = new System.Drawing.Size(47, 13);
            this.TransitionUnitsLabel.TabIndex = 1;
            this.TransitionUnitsLabel.Text = "seconds";
            this.toolTip1.SetToolTip(this.TransitionUnitsLabel, "Determines the length of time for the transition from one slide to the next");
            // 
            // TransitionSubSelectionBox
            // 
            this.TransitionSubSelectionBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TransitionSubSelectionBox.Enabled = false;
            this.TransitionSubSelectionBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.TransitionSubSelectionBox.FormattingEnabled = true;
            this.TransitionSubSelectionBox.Location = new System.Drawing.Point(113, 91);
            this.TransitionSubSelectionBox.Name = "TransitionSubSelectionBox";
            this.TransitionSubSelectionBox.Size = new System.Drawing.Size(182, 21);
            this.TransitionSubSelectionBox.TabIndex = 6;
            this.toolTip1.SetToolTip(this.TransitionSubSelectionBox, "Shows the default preset for the transition effect");
            // 
            // TransitionComboBox
            // 
            this.TransitionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TransitionComboBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.TransitionComboBox.FormattingEnabled = true;
            this.TransitionComboBox.Location = new System.Drawing.Point(101, 64);
            this.TransitionComboBox.Name = "TransitionComboBox";
            this.TransitionComboBox.Size = new System.Drawing.Size(182, 21);
            this.TransitionComboBox.TabIndex = 5;
            this.toolTip1.SetToolTip(this.TransitionComboBox, "Selects the type of transition effect applied between slides");
            this.TransitionComboBox.SelectedIndexChanged += new System.EventHandler(this.TransitionComboBox_SelectedIndexChanged);
            // 
            // TransitionEffectLabel
            // 
            this.TransitionEffectLabel.AutoSize = true;
            this.TransitionEffectLabel.Location = new System.Drawing.Point(9, 67);
            this.TransitionEffectLabel.Name = "TransitionEffectLabel";
            this.TransitionEffectLabel.Size = new System.Drawing.Size(87, 13);
            this.TransitionEffectLabel.TabIndex = 1;
            this.TransitionEffectLabel.Text = "Transition Effect:";
            // 
            // EffectPresetLabel
            // 
            this.EffectPresetLabel.AutoSize = true;
            this.EffectPresetLabel.Location = new System.Drawing.Point(35, 94);
            this.EffectPresetLabel.Name = "EffectPresetLabel";
            this.EffectPresetLabel.Size = new System.Drawing.Size(71, 13);
            this.EffectPresetLabel.TabIndex = 1;
            this.EffectPresetLabel.Text = "Effect Preset:";
            // 
            // tabPage5
            // 
            this.tabPage5.BackColor = System.Drawing.Color.DarkGray;
            this.tabPage5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tabPage5.Controls.Add(this.Help5);
            this.tabPage5.Controls.Add(this.groupBox1);
            this.tabPage5.Location = new System.Drawing.Point(4, 22);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Size = new System.Drawing.Size(363, 309);
            this.tabPage5.TabIndex = 4;
            this.tabPage5.Text = "5. Make Video";
            this.tabPage5.ToolTipText = "In this last step you can create your output video in several common formats, or" +
                " use the full set of custom render options supported by Vegas Pro";
            // 
            // Help5
            // 
            this.Help5.Image = global::Presto.Properties.Resources.HelpIcon;
            this.Help5.Location = new System.Drawing.Point(339, 9);
            this.Help5.Name = "Help5";
            this.Help5.Size = new System.Drawing.Size(16, 16);
            this.Help5.TabIndex = 9;
            this.Help5.TabStop = false;
            this.toolTip1.SetToolTip(this.Help5, "Get help on this step");
            this.Help5.Click += new System.EventHandler(this.Help5_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.RenderLoopRegionCheckBox);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.DVD_PAL_WideRB);
            this.groupBox1.Controls.Add(this.DVD_PAL_StdRB);
            this.groupBox1.Controls.Add(this.DVD_NTSC_WideRB);
            this.groupBox1.Controls.Add(this.DVD_NTSC_StdRB);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.RenderVideoButton);
            this.groupBox1.Controls.Add(this.FormatTextBox);
            this.groupBox1.Controls.Add(this.YouTubeStdRB);
            this.groupBox1.Controls.Add(this.YouTubeBestRB);
            this.groupBox1.Controls.Add(this.iPodStdRB);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(12, 28);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(336, 268);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Video File Output";
            this.toolTip1.SetToolTip(this.groupBox1, "Select from a pre-defined format, or select menu File > Render in Vegas Pro for c" +
                    "ustomized rendering");
            // 
            // RenderLoopRegionCheckBox
            // 
            this.RenderLoopRegionCheckBox.AutoSize = true;
            this.RenderLoopRegionCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.RenderLoopRegionCheckBox.Location = new System.Drawing.Point(10, 242);
            this.RenderLoopRegionCheckBox.Name = "RenderLoopRegionCheckBox";
            this.RenderLoopRegionCheckBox.Size = new System.Drawing.Size(144, 18);
            this.RenderLoopRegionCheckBox.TabIndex = 8;
            this.RenderLoopRegionCheckBox.Text = "Render loop region only";
            this.toolTip1.SetToolTip(this.RenderLoopRegionCheckBox, "Render only the selected region of the project");
            this.RenderLoopRegionCheckBox.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(163, 21);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(33, 13);
            this.label8.TabIndex = 7;
            this.label8.Text = "DVD:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(7, 21);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(33, 13);
            this.label6.TabIndex = 7;
            this.label6.Text = "Web:";
            // 
            // DVD_PAL_WideRB
            // 
            this.DVD_PAL_WideRB.AutoSize = true;
            this.DVD_PAL_WideRB.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.DVD_PAL_WideRB.Location = new System.Drawing.Point(174, 108);
            this.DVD_PAL_WideRB.Name = "DVD_PAL_WideRB";
            this.DVD_PAL_WideRB.Size = new System.Drawing.Size(108, 18);
            this.DVD_PAL_WideRB.TabIndex = 6;
            this.DVD_PAL_WideRB.TabStop = true;
            this.DVD_PAL_WideRB.Text = "PAL widescreen";
            this.DVD_PAL_WideRB.UseVisualStyleBackColor = true;
            this.DVD_PAL_WideRB.CheckedChanged += new System.EventHandler(this.DVD_PAL_WideRB_CheckedChanged);
            // 
            // DVD_PAL_StdRB
            // 
            this.DVD_PAL_StdRB.AutoSize = true;
            this.DVD_PAL_StdRB.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.DVD_PAL_StdRB.Location = new System.Drawing.Point(174, 85);
            this.DVD_PAL_StdRB.Name = "DVD_PAL_StdRB";
            this.DVD_PAL_StdRB.Size = new System.Drawing.Size(95, 18);
            this.DVD_PAL_StdRB.TabIndex = 6;
            this.DVD_PAL_StdRB.TabStop = true;
            this.DVD_PAL_StdRB.Text = "PAL standard";
            this.DVD_PAL_StdRB.UseVisualStyleBackColor = true;
            this.DVD_PAL_StdRB.CheckedChanged += new System.EventHandler(this.DVD_PAL_StdRB_CheckedChanged);
            // 
            // DVD_NTSC_WideRB
            // 
            this.DVD_NTSC_WideRB.AutoSize = true;
            this.DVD_NTSC_WideRB.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.DVD_NTSC_WideRB.Location = new System.Drawing.Point(174, 62);
            this.DVD_NTSC_WideRB.Name = "DVD_NTSC_WideRB";
            this.DVD_NTSC_WideRB.Size = new System.Drawing.Size(117, 18);
            this.DVD_NTSC_WideRB.TabIndex = 6;
            this.DVD_NTSC_WideRB.TabStop = true;
            this.DVD_NTSC_WideRB.Text = "NTSC widescreen";
            this.DVD_NTSC_WideRB.UseVisualStyleBackColor = true;
            this.DVD_NTSC_WideRB.CheckedChanged += new System.EventHandler(this.DVD_NTSC_WideRB_CheckedChanged);
            // 
            // DVD_NTSC_StdRB
            // 
            this.DVD_NTSC_StdRB.AutoSize = true;
            this.DVD_NTSC_StdRB.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.DVD_NTSC_StdRB.Location = new System.Drawing.Point(174, 39);
            this.DVD_NTSC_StdRB.Name = "DVD_NTSC_StdRB";
            this.DVD_NTSC_StdRB.Size = new System.Drawing.Size(104, 18);
            this.DVD_NTSC_StdRB.TabIndex = 6;
            this.DVD_NTSC_StdRB.TabStop = true;
            this.DVD_NTSC_StdRB.Text = "NTSC standard";
            this.DVD_NTSC_StdRB.UseVisualStyleBackColor = true;
            this.DVD_NTSC_StdRB.CheckedChanged += new System.EventHandler(this.DVD_NTSC_StdRB_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 140);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(137, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Details for Selected Format:";
            // 
            // RenderVideoButton
            // 
            this.RenderVideoButton.Enabled = false;
            this.RenderVideoButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.RenderVideoButton.Location = new System.Drawing.Point(232, 239);
            this.RenderVideoButton.Name = "RenderVideoButton";
            this.RenderVideoButton.Size = new System.Drawing.Size(98, 23);
            this.RenderVideoButton.TabIndex = 1;
            this.RenderVideoButton.Text = "Render Video...";
            this.toolTip1.SetToolTip(this.RenderVideoButton, "Renders your project to a video file using the selected format");
            this.RenderVideoButton.UseVisualStyleBackColor = true;
            this.RenderVideoButton.Click += new System.EventHandler(this.RenderVideoButton_Click);
            // 
            // FormatTextBox
            // 
            this.FormatTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.FormatTextBox.BackColor = System.Drawing.SystemColors.Info;
            this.FormatTextBox.Location = new System.Drawing.Point(9, 156);
            this.FormatTextBox.Name = "FormatTextBox";
            this.FormatTextBox.ReadOnly = true;
            this.FormatTextBox.Size = new System.Drawing.Size(318, 63);
            this.FormatTextBox.TabIndex = 3;
            this.FormatTextBox.Text = "No format selected.";
            // 
            // YouTubeStdRB
            // 
            this.YouTubeStdRB.Location = new System.Drawing.Point(18, 62);
            this.YouTubeStdRB.Name = "YouTubeStdRB";
            this.YouTubeStdRB.Size = new System.Drawing.Size(120, 17);
            this.YouTubeStdRB.TabIndex = 5;
            this.YouTubeStdRB.Text = "YouTube standard";
            this.YouTubeStdRB.UseVisualStyleBackColor = true;
            this.YouTubeStdRB.CheckedChanged += new System.EventHandler(this.YouTubeStdRB_CheckedChanged);
            // 
            // YouTubeBestRB
            // 
            this.YouTubeBestRB.AutoSize = true;
            this.YouTubeBestRB.Location = new System.Drawing.Point(18, 85);
            this.YouTubeBestRB.Name = "YouTubeBestRB";
            this.YouTubeBestRB.Size = new System.Drawing.Size(124, 17);
            this.YouTubeBestRB.TabIndex = 5;
            this.YouTubeBestRB.Text = "YouTube or iPad HD";
            this.YouTubeBestRB.UseVisualStyleBackColor = true;
            this.YouTubeBestRB.CheckedChanged += new System.EventHandler(this.YouTubeBestRB_CheckedChanged);
            // 
            // iPodStdRB
            // 
            this.iPodStdRB.AutoSize = true;
            this.iPodStdRB.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.iPodStdRB.Location = new System.Drawing.Point(18, 39);
            this.iPodStdRB.Name = "iPodStdRB";
            this.iPodStdRB.Size = new System.Drawing.Size(46, 17);
            this.iPodStdRB.TabIndex = 5;
            this.iPodStdRB.Text = "iPod";
            this.iPodStdRB.UseVisualStyleBackColor = true;
            this.iPodStdRB.CheckedChanged += new System.EventHandler(this.iPodStdRB_CheckedChanged);
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 8000;
            this.toolTip1.InitialDelay = 500;
            this.toolTip1.IsBalloon = true;
            this.toolTip1.ReshowDelay = 100;
            this.toolTip1.ShowAlways = true;
            // 
            // LogoPictureBox
            // 
            this.LogoPictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.LogoPictureBox.Image = global::Presto.Properties.Resources.Presto_logo_4c_180;
            this.LogoPictureBox.Location = new System.Drawing.Point(0, 336);
            this.LogoPictureBox.Name = "LogoPictureBox";
            this.LogoPictureBox.Size = new System.Drawing.Size(180, 63);
            this.LogoPictureBox.TabIndex = 4;
            this.LogoPictureBox.TabStop = false;
            this.toolTip1.SetToolTip(this.LogoPictureBox, "Click logo for About...");
            this.LogoPictureBox.Click += new System.EventHandler(this.LogoPictureBox_Click);
            // 
            // PrestoWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.LogoPictureBox);
            this.Controls.Add(this.WizardTabs);
            this.Controls.Add(this.NextButton);
            this.Controls.Add(this.BackButton);
            this.MinimumSize = new System.Drawing.Size(370, 401);
            this.Name = "PrestoWizard";
            this.Size = new System.Drawing.Size(370, 401);
            this.WizardTabs.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Help1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PresenterRightImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PresenterLeftImage)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Help2)).EndInit();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Help3)).EndInit();
            this.ProcessingTabControl.ResumeLayout(false);
            this.tabPage9.ResumeLayout(false);
            this.tabPage9.PerformLayout();
            this.tabPage10.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ProgressPictureBox)).EndInit();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Help4)).EndInit();
            this.OptionsTabs.ResumeLayout(false);
            this.tabPage6.ResumeLayout(false);
            this.tabPage6.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LayoutPictureBox)).EndInit();
            this.tabPage7.ResumeLayout(false);
            this.tabPage7.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.PresenterImagePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PresenterSizePicture)).EndInit();
            this.tabPage8.ResumeLayout(false);
            this.tabPage8.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TransitionTimeControl)).EndInit();
            this.tabPage5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Help5)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LogoPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button BackButton;
        private System.Windows.Forms.Button NextButton;
        private System.Windows.Forms.TabControl WizardTabs;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.PictureBox pictureBox5;
        private System.Windows.Forms.PictureBox Help1;
        private System.Windows.Forms.PictureBox PresenterRightImage;
        private System.Windows.Forms.PictureBox PresenterLeftImage;
        private System.Windows.Forms.RadioButton PresenterRightRadioButton;
        private System.Windows.Forms.RadioButton PresenterLeftRadioButton;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox AudioTrackBox;
        private System.Windows.Forms.ComboBox ScreenTrackBox;
        private System.Windows.Forms.Button AudioBrowseButton;
        private System.Windows.Forms.Button ScreenBrowseButton;
        private System.Windows.Forms.Button PresenterBrowseButton;
        private System.Windows.Forms.ComboBox PresenterTrackBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel NoteLink1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Button ClearAllSlidesButton;
        private System.Windows.Forms.Button SelectAllSlidesButton;
        private System.Windows.Forms.PictureBox pictureBox6;
        private System.Windows.Forms.PictureBox Help2;
        internal System.Windows.Forms.CheckBox NoSlidesCheckBox;
        private System.Windows.Forms.LinkLabel NoteLink2;
        private System.Windows.Forms.ListView SlideListView;
        private System.Windows.Forms.ImageList SlideImageList;
        private System.Windows.Forms.Button RemoveSlideFilesButton;
        private System.Windows.Forms.Button AddSlideFilesButton;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.PictureBox Help3;
        private System.Windows.Forms.TabControl ProcessingTabControl;
        private System.Windows.Forms.TabPage tabPage9;
        private System.Windows.Forms.LinkLabel LearnPluralEyesLink;
        internal System.Windows.Forms.CheckBox SlideSyncCheckBox;
        private System.Windows.Forms.Button ClearSlideSyncButton;
        private System.Windows.Forms.Button SaveModelButton;
        private System.Windows.Forms.Button ClearTrackingButton;
        internal System.Windows.Forms.CheckBox TrackPresenterCheckBox;
        private System.Windows.Forms.Button PluralEyesButton;
        private System.Windows.Forms.CheckBox TrackSyncCheckBox;
        private System.Windows.Forms.TabPage tabPage10;
        private System.Windows.Forms.PictureBox ProgressPictureBox;
        private System.Windows.Forms.ProgressBar ProgressBar;
        private System.Windows.Forms.Label ProgressLabel;
        private System.Windows.Forms.Label StageInfoLabel;
        private System.Windows.Forms.Button CancelButton;
        private System.Windows.Forms.Button ProcessButton;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.LinkLabel NoteLink4;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox Help4;
        private System.Windows.Forms.TabControl OptionsTabs;
        private System.Windows.Forms.TabPage tabPage6;
        private System.Windows.Forms.RadioButton CutRadioButton;
        private System.Windows.Forms.RadioButton TransitionRadioButton;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Button ResetLayoutButton;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox LayoutTextBox;
        private System.Windows.Forms.Button NextLayoutButton;
        private System.Windows.Forms.Button PreviousLayoutButton;
        private System.Windows.Forms.PictureBox LayoutPictureBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ListView LayoutSequenceView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader Effect;
        private System.Windows.Forms.Button DeleteLayoutItemButton;
        private System.Windows.Forms.Button AddAtCursorButton;
        private System.Windows.Forms.Button RefreshLayoutButton;
        private System.Windows.Forms.Button MoveToCursorButton;
        private System.Windows.Forms.TabPage tabPage7;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label ResizeLabel;
        private System.Windows.Forms.Panel ResizePanel;
        private System.Windows.Forms.Button ResetSizeButton;
        private System.Windows.Forms.Button ZoomMinusButton;
        private System.Windows.Forms.Panel PresenterImagePanel;
        private System.Windows.Forms.PictureBox PresenterSizePicture;
        private System.Windows.Forms.Button ZoomPlusButton;
        private System.Windows.Forms.Button RestoreKeyframesButton;
        internal System.Windows.Forms.CheckBox SpotlightCheckBox;
        internal System.Windows.Forms.CheckBox ShadowCheckBox;
        private System.Windows.Forms.TabPage tabPage8;
        private System.Windows.Forms.Label TransitionLabel;
        private System.Windows.Forms.CheckBox SlideMarkerCheckBox;
        private System.Windows.Forms.NumericUpDown TransitionTimeControl;
        private System.Windows.Forms.Label TransitionUnitsLabel;
        private System.Windows.Forms.ComboBox TransitionSubSelectionBox;
        private System.Windows.Forms.ComboBox TransitionComboBox;
        private System.Windows.Forms.Label TransitionEffectLabel;
        private System.Windows.Forms.Label EffectPresetLabel;
        private System.Windows.Forms.TabPage tabPage5;
        private System.Windows.Forms.PictureBox Help5;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox RenderLoopRegionCheckBox;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.RadioButton DVD_PAL_WideRB;
        private System.Windows.Forms.RadioButton DVD_PAL_StdRB;
        private System.Windows.Forms.RadioButton DVD_NTSC_WideRB;
        private System.Windows.Forms.RadioButton DVD_NTSC_StdRB;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button RenderVideoButton;
        private System.Windows.Forms.RichTextBox FormatTextBox;
        private System.Windows.Forms.RadioButton YouTubeStdRB;
        private System.Windows.Forms.RadioButton YouTubeBestRB;
        private System.Windows.Forms.RadioButton iPodStdRB;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.PictureBox LogoPictureBox;
    }
}
