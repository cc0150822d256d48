/*
 * Event handlers for the wizard panel's layout-sequence editor, output-format picker, render
 * button, help links and save button. The layout handlers edit LayoutSequence, which maps a
 * Timecode to a LayoutItem. They locate entries with ElementAt using the same index as the row in
 * LayoutSequenceView, so they depend on the collection's enumeration order matching the view's row
 * order. After a structural change, each calls RefreshLayoutSequenceView and then
 * SlideLayoutChanged, in that order. The format radio buttons store a base template name in
 * m_render_template_name, and RenderVideoButton_Click completes that name from the host's version
 * or the project frame rate before rendering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;

using Sony.Vegas;
using COM = System.Runtime.InteropServices;

namespace Presto
{
    public partial class PrestoWizard : UserControl
    {
        /// <summary>
        /// Acts only when exactly one row is selected. It re-keys that item to the transport cursor
        /// position, and any other item already at the cursor is discarded. For example, with items
        /// at 0s, 5s and 10s, selecting 5s and moving it to a cursor at 10s leaves two items: 0s
        /// and the moved item at 10s.
        /// </summary>
        private void MoveToCursorButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(MoveToCursorButton);

            ListView.SelectedIndexCollection selection = LayoutSequenceView.SelectedIndices;
            if (selection.Count != 1)
                return;

            // Both the key and the item must be read before the removal below, because removing
            // shifts every later ElementAt position.
            int index = selection[0];

            Timecode key = LayoutSequence.ElementAt(index).Key;
            LayoutItem li = LayoutSequence.ElementAt(index).Value;

            // Removing the old key first means a cursor sitting on the item's own key just re-adds
            // it, instead of the ContainsKey branch deleting it.
            LayoutSequence.Remove(key);

            Timecode cursorTC = m_vegas.Transport.CursorPosition;

            // Clearing the cursor slot first means the Add below never meets an existing key.
            if (LayoutSequence.ContainsKey(cursorTC))
                LayoutSequence.Remove(cursorTC);

            LayoutSequence.Add(cursorTC, li);

            RefreshLayoutSequenceView();
            SlideLayoutChanged(this, null);
            // This reselects the row at the old index, not the moved item's new row; the last row
            // when the move dropped an item and the old index is past the end.
            index = Math.Min(index, LayoutSequenceView.Items.Count - 1);
            LayoutSequenceView.Items[index].Selected = true;
            LayoutSequenceView.Items[index].EnsureVisible();
        }

        /// <summary>
        /// Removes every selected item except the one keyed at TimeZero. A selection that includes
        /// row 0 therefore still deletes the other selected rows.
        /// </summary>
        private void DeleteLayoutItemButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(DeleteLayoutItemButton);

            ListView.SelectedIndexCollection selection = LayoutSequenceView.SelectedIndices;
            // Keys are gathered first and removed afterwards, because removing during the loop
            // would shift the indices that ElementAt resolves for the remaining selected rows.
            List<Timecode> deleteList = new List<Timecode>();
            foreach (int index in selection)
            {
                Timecode key = LayoutSequence.ElementAt(index).Key;
                if (key != TimecodeExt.TimeZero)  // can't delete the first layout item
                    deleteList.Add(key);
            }

            foreach (Timecode tc in deleteList)
                LayoutSequence.Remove(tc);

            RefreshLayoutSequenceView();
            SlideLayoutChanged(this, null);
        }

        /// <summary>
        /// Inserts the currently chosen template and effect at the play cursor or at the start of
        /// the time selection. With a selection, it also restores the earlier layout at the
        /// selection's end, so the change covers only that region.
        /// </summary>
        private void AddAtCursorButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(AddAtCursorButton);

            // abs() lets a backward drag, which gives a negative length, count as a selection too.
            bool selection = m_vegas.Transport.SelectionLength.abs() > TimecodeExt.TimeZero;

            Timecode start;
            Timecode end = null;

            if (selection)
            {
                // Normalises the selection so that start is always less than end. For example,
                // SelectionStart 10s with length -4s gives start 6s and end 10s.
                if (m_vegas.Transport.SelectionLength > TimecodeExt.TimeZero) {
                    start = m_vegas.Transport.SelectionStart;
                    end = start + m_vegas.Transport.SelectionLength;
                }
                else {
                    end = m_vegas.Transport.SelectionStart;
                    start = end + m_vegas.Transport.SelectionLength;
                }
            }
            else
                start = m_vegas.Transport.PlayCursorPosition;


            if (LayoutSequence.ContainsKey(start)) {
                Util.ShowError("There is already a layout sequence item at the current cursor position.\n\nTo replace that item, select it and double click the desired layout template.");
                return;
            }

            if (selection) {
                // Both ends are inclusive, so an existing item exactly at end also blocks the
                // insert.
                int count = LayoutSequence.Where(kvp => (kvp.Key >= start) && (kvp.Key <= end)).Count();
                if (count > 0) {
                    Util.ShowError("You cannot apply a layout change to a selected region if that region already contains layout sequence items.\n\nIf you don't want those layout sequence items within the region, you have to delete or move them first.");
                    return;
                }
            }

            // The new item captures the effect radio state and the template shown in the picker at
            // the moment of the click.
            LayoutSequence.Add(start, new LayoutItem(GetLayoutEffectSelection(), m_layouts[m_selected_layout_index]));

            if (selection) {
                if (LayoutSequence.Count > 0) {
                    KeyValuePair<Timecode, LayoutItem> first = LayoutSequence.First();
                    // Only adds the closing item when some item precedes start. Example: template
                    // A at 0s, selection 6s–10s with template B gives B at 6s and A again at 10s.
                    // The closing item takes the current effect selection, not the prior item's
                    // effect.
                    if (first.Key < start) {
                        // The predicate picks the last key before start in enumeration order. The
                        // check above guarantees that one exists, so prior.Value is a real item.
                        KeyValuePair<Timecode, LayoutItem> prior = LayoutSequence.LastOrDefault(kvp => kvp.Key < start);
                        LayoutSequence.Add(end, new LayoutItem(GetLayoutEffectSelection(), prior.Value.Layout));
                    }
                }
            }

            RefreshLayoutSequenceView();

            // Finds the row of the newly added item so it can be selected. If no key matches, the
            // loop ends with index equal to Count, and the guard below skips the selection.
            int index;
            for (index = 0; index < LayoutSequence.Count; index++) {
                if (LayoutSequence.ElementAt(index).Key == start)
                    break;
            }
            if (index < LayoutSequence.Count) {
                LayoutSequenceView.Items[index].Selected = true;
                LayoutSequenceView.Items[index].EnsureVisible();
                LayoutSequenceView.Focus();
            }

            SlideLayoutChanged(this, null);
        }


        /// <summary>
        /// Backing delegate for ResetLayout. The reset itself is done entirely by subscribers; this
        /// panel only redraws afterwards.
        /// </summary>
        private EventHandler m_reset_layout;
        public event EventHandler ResetLayout
        {
            add { m_reset_layout += value; }
            remove { m_reset_layout -= value; }
        }

        private void ResetLayoutButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(ResetLayoutButton);

            // Subscribers run before the refresh calls, so the view and slides reflect the
            // sequence as the subscribers left it.
            m_reset_layout(this, null);
            RefreshLayoutSequenceView();
            SlideLayoutChanged(this, null);
        }

        /// <summary>
        /// Double-clicking the template preview applies that template to every selected row. All
        /// selected indices go into sliderefresh, but SlideLayoutRefresh runs only if at least one
        /// item actually had a different template.
        /// </summary>
        private void LayoutPictureBox_DoubleClick(object sender, EventArgs e)
        {
            Util.LogControlDoubleClick(LayoutPictureBox);

            bool changed = false;
            ListView.SelectedIndexCollection selection = LayoutSequenceView.SelectedIndices;
            List<int> sliderefresh = new List<int>();
            Layout layout = m_layouts[m_selected_layout_index];

            foreach (int index in selection)
            {
                Timecode key = LayoutSequence.ElementAt(index).Key;
                if (LayoutSequence[key].Layout != layout) {
                    changed = true;
                    LayoutSequence[key].Layout = layout;
                }

                sliderefresh.Add(index);
            }
            if (changed)
                SlideLayoutRefresh(sliderefresh);
        }

        /// <summary>
        /// Same pattern as the template double-click, but for the effect radio buttons. Selected
        /// items take the newly chosen effect, and the slides are refreshed only when some effect
        /// really changed.
        /// </summary>
        private void EffectRadioButton_Click(object sender, EventArgs e)
        {
            Util.LogRadioButton(sender as RadioButton);

            bool changed = false;
            ListView.SelectedIndexCollection selection = LayoutSequenceView.SelectedIndices;
            List<int> sliderefresh = new List<int>();
            LayoutItem.LayoutEffect effect = GetLayoutEffectSelection();

            foreach (int index in selection) {
                Timecode key = LayoutSequence.ElementAt(index).Key;
                if (LayoutSequence[key].Effect != effect) {
                    changed = true;
                    LayoutSequence[key].Effect = effect;
                }

                sliderefresh.Add(index);
            }
            if (changed)
                SlideLayoutRefresh(sliderefresh);
        }

        private void LogoPictureBox_Click(object sender, EventArgs e)
        {
            Util.LogControlClick(LogoPictureBox);

            using (AboutBox box = new AboutBox())
                box.ShowDialog();
        }

        /// <summary>
        /// Steps the template picker back by one. Range handling for index -1 is left to
        /// SetLayoutTemplateIndex, and focus returns to the preview.
        /// </summary>
        private void PreviousLayoutButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(PreviousLayoutButton);

            SetLayoutTemplateIndex(m_selected_layout_index - 1);
            LayoutPictureBox.Focus();
        }

        /// <summary>
        /// Steps the template picker forward by one. Bounds are left to SetLayoutTemplateIndex.
        /// </summary>
        private void NextLayoutButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(NextLayoutButton);

            SetLayoutTemplateIndex(m_selected_layout_index + 1);
            LayoutPictureBox.Focus();
        }

        /// <summary>
        /// CheckedChanged fires both for the button losing the check and for the one gaining it, so
        /// only the newly checked button updates the description and template name. The name is a
        /// base: for MP4 the render step appends a frame rate, e.g. "Presto MP4 640x480p" becomes
        /// "Presto MP4 640x480p29.97".
        /// </summary>
        private void iPodStdRB_CheckedChanged(object sender, EventArgs e)
        {
            Util.LogRadioButton(iPodStdRB);

            if ((sender as RadioButton).Checked) {
                FormatTextBox.Text = "Video: 640x480, Progressive, 1 Mbps, Pixel Aspect Ratio: 1.0, H.264 (MPEG-4 AVC)\n\nAudio: 128 Kbps, 44.1 KHz, 24 Bit, Stereo, AAC";
                SetVideoProperties(sender as RadioButton);
                m_render_template_name = "Presto MP4 640x480p";
            }
        }

        private void YouTubeStdRB_CheckedChanged(object sender, EventArgs e)
        {
            Util.LogRadioButton(YouTubeStdRB);

            if ((sender as RadioButton).Checked)
            {
                FormatTextBox.Text = "Video: 640x360, Progressive, 1 Mbps, Pixel Aspect Ratio: 1.0, H.264 (MPEG-4 AVC)\n\nAudio: 128 Kbps, 44.1 KHz, 24 Bit, Stereo, AAC";
                SetVideoProperties(sender as RadioButton);
                m_render_template_name = "Presto MP4 640x360p";
            }
        }

        private void YouTubeBestRB_CheckedChanged(object sender, EventArgs e)
        {
            Util.LogRadioButton(YouTubeBestRB);

            if ((sender as RadioButton).Checked) {
                FormatTextBox.Text = "Video: 1280x720, Progressive, 2 Mbps, Pixel Aspect Ratio: 1.0, H.264 (MPEG-4 AVC)\n\nAudio: 160 Kbps, 48 KHz, 24 Bit, Stereo, AAC";
                SetVideoProperties(sender as RadioButton);
                m_render_template_name = "Presto MP4 1280x720p";
            }
        }

        /// <summary>
        /// The DVD base names begin with "Presto DVD", and that prefix is what
        /// RenderVideoButton_Click tests to choose the MPEG-2 path and file extension.
        /// </summary>
        private void DVD_NTSC_StdRB_CheckedChanged(object sender, EventArgs e)
        {
            Util.LogRadioButton(DVD_NTSC_StdRB);

            if ((sender as RadioButton).Checked)
            {
                FormatTextBox.Text = "Video: 720x480, Lower field first, 6 Mbps, 29.970 fps, Pixel Aspect Ratio: 0.909, MPEG-2\n\nAudio: 224 Kbps, 48,000 Hz, 16 Bit, Stereo, MPEG";
                SetVideoProperties(sender as RadioButton);
                m_render_template_name = "Presto DVD NTSC 4:3";
            }
        }

        private void DVD_NTSC_WideRB_CheckedChanged(object sender, EventArgs e)
        {
            Util.LogRadioButton(DVD_NTSC_WideRB);

            if ((sender as RadioButton).Checked)
            {
                FormatTextBox.Text = "Video: 720x480, Lower field first, 6 Mbps, 29.970 fps, Pixel Aspect Ratio: 1.212, MPEG-2\n\nAudio: 224 Kbps, 48,000 Hz, 16 Bit, Stereo, MPEG";
                SetVideoProperties(sender as RadioButton);
                m_render_template_name = "Presto DVD NTSC 16:9";
            }
        }

        private void DVD_PAL_StdRB_CheckedChanged(object sender, EventArgs e)
        {
            Util.LogRadioButton(DVD_PAL_StdRB);

            if ((sender as RadioButton).Checked)
            {
                FormatTextBox.Text = "Video: 720x576, Lower field first, 6 Mbps, 25 fps, Pixel Aspect Ratio: 1.093, MPEG-2\n\nAudio: 224 Kbps, 48,000 Hz, 16 Bit, Stereo, MPEG";
                SetVideoProperties(sender as RadioButton);
                m_render_template_name = "Presto DVD PAL 4:3";
            }
        }

        private void DVD_PAL_WideRB_CheckedChanged(object sender, EventArgs e)
        {
            Util.LogRadioButton(DVD_PAL_WideRB);

            if ((sender as RadioButton).Checked)
            {
                FormatTextBox.Text = "Video: 720x576, Lower field first, 6 Mbps, 25 fps, Pixel Aspect Ratio: 1.457, MPEG-2\n\nAudio: 224 Kbps, 48,000 Hz, 16 Bit, Stereo, MPEG";
                SetVideoProperties(sender as RadioButton);
                m_render_template_name = "Presto DVD PAL 16:9";
            }
        }


        /// <summary>
        /// Validates the loop-region option, asks for an output file, then resolves a renderer and
        /// a full template name from m_render_template_name. It renders either the loop region or
        /// the whole project. All failures are collected into errorMessage and shown once at the
        /// end.
        /// </summary>
        private void RenderVideoButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(RenderVideoButton);

            // This check runs before the save dialog, so the user is not asked for a file name
            // that could not be used.
            if (RenderLoopRegionCheckBox.Checked && (m_vegas.Transport.LoopRegionLength == TimecodeExt.TimeZero)) {
                Util.ShowError("The 'Render loop region only' checkbox is checked, but the loop region is empty.");
                return;
            }

            bool isDVD = m_render_template_name.StartsWith("Presto DVD");
            SaveFileDialog sfd = new SaveFileDialog();
            string rendererName = null;
            if (isDVD) {
                sfd.DefaultExt = "mpg";
                sfd.Filter = "MPEG-2 video (*.mpg)|*.mpg";
                rendererName = "MainConcept MPEG-2";
            }
            else {
                sfd.DefaultExt = "mp4";
                sfd.Filter = "MP4 video (*.mp4)|*.mp4";
                rendererName = "MainConcept AVC/AAC";
            }
            sfd.AddExtension = true;
            sfd.Title = "Brightfield Media Presto: Make Video";
            // The suggested file name is the project file's name without its extension.
            sfd.FileName = Path.GetFileNameWithoutExtension(m_vegas.Project.FilePath);
            DialogResult dr = sfd.ShowDialog();

            if (dr != DialogResult.OK)
                return;

            Renderer selected_renderer = m_vegas.Renderers.FindByName(rendererName);
            string errorMessage = null;

            if (selected_renderer == null)
                errorMessage = "Unable to find renderer plugin \"" + rendererName + "\"";
            else if (m_render_template_name == null)
                errorMessage = "Select a video format";
            else
            {
                string templateName = m_render_template_name;
                if (isDVD) {
                    // The major version is read from the host's version string. A major number
                    // above 9 selects the template with the " v10" suffix; otherwise the base name
                    // is used unchanged.
                    Match m = Regex.Match(m_vegas.Version, @"Version (\d+)");
                    if (m.Groups.Count > 1) {
                        int major = Int32.Parse(m.Groups[1].Value);
                        if (major > 9)
                            templateName += " v10";  // v10 template suffix currently applies to all versions > 9, including v11
                    }
                }
                else {
                    // Any frame rate within 0.01 of 29.97 picks the "29.97" template. Every other
                    // rate, for example 25 fps, falls back to "30".
                    if (Math.Abs(m_vegas.Project.Video.FrameRate - 29.97) < 0.01)
                        templateName += "29.97";
                    else
                        templateName += "30";
                }



                RenderTemplate selected_template = selected_renderer.Templates.FindByName(templateName);
                if (selected_template == null)
                    errorMessage = "Unable to find render template \"" + templateName + "\"";
                else
                {
                    Util.LogStringWithTimestamp("Start render with template: " + templateName);
                    RenderStatus rs;
                    // With the loop-region option, RenderArgs carries the loop region's start and
                    // length explicitly, and UseSelection is false. Without the option, the
                    // overload taking only a file and template is used.
                    if (RenderLoopRegionCheckBox.Checked) {
                        RenderArgs ra = new RenderArgs();
                        ra.Start = m_vegas.Transport.LoopRegionStart;
                        ra.Length = m_vegas.Transport.LoopRegionLength;
                        ra.OutputFile = sfd.FileName;
                        ra.UseSelection = false;
                        ra.StretchToFill = true;
                        ra.RenderTemplate = selected_template;
                        rs = m_vegas.Render(ra);
                    }
                    else
                        rs = m_vegas.Render(sfd.FileName, selected_template);

                    Util.LogStringWithTimestamp("Render completed with status " + rs);

                    // A cancelled render is not reported as an error. The completion form appears
                    // only for a finished render.
                    if ((rs != RenderStatus.Complete) && (rs != RenderStatus.Canceled))
                        errorMessage = "Render failed with status: " + rs;

                    if (rs == RenderStatus.Complete) {
                        using (RenderCompletionForm rcf = new RenderCompletionForm(sfd.FileName))
                            rcf.ShowDialog();
                    }
                }
            }

            // This is the single point where errors are shown, covering a missing renderer, a
            // missing template, and a failed render.
            if (errorMessage != null)
                Util.ShowError(errorMessage);
        }

        /// <summary>
        /// Each help handler opens one page name through Util.ShowWebPage, which is given both the
        /// web and the local help roots.
        /// </summary>
        private void Help1_Click(object sender, EventArgs e)
        {
            Util.LogControlClick(Help1);

            Util.ShowWebPage(m_web_help_root, m_local_help_root, "howto_presto_vegas_step1.html");
        }

        private void NoteLink1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Util.LogLinkClicked(NoteLink1);

            Util.ShowWebPage(m_web_help_root, m_local_help_root, "howto_presto_tips_record.html");
        }

        private void NoteLink2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Util.LogLinkClicked(NoteLink2);

            Util.ShowWebPage(m_web_help_root, m_local_help_root, "howto_presto_tips_convert.html");
        }

        private void Help2_Click(object sender, EventArgs e)
        {
            Util.LogControlClick(Help2);

            Util.ShowWebPage(m_web_help_root, m_local_help_root, "howto_presto_vegas_step2.html");
        }

        private void Help3_Click(object sender, EventArgs e)
        {
            Util.LogControlClick(Help3);

            Util.ShowWebPage(m_web_help_root, m_local_help_root, "howto_presto_vegas_step3.html");
        }

        private void NoteLink4_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Util.LogLinkClicked(NoteLink4);

            Util.ShowWebPage(m_web_help_root, m_local_help_root, "howto_presto_tips_edit.html");
        }

        private void Help4_Click(object sender, EventArgs e)
        {
            Util.LogControlClick(Help4);

            Util.ShowWebPage(m_web_help_root, m_local_help_root, "howto_presto_vegas_step4.html");
        }

        private void Help5_Click(object sender, EventArgs e)
        {
            Util.LogControlClick(Help5);

            Util.ShowWebPage(m_web_help_root, m_local_help_root, "howto_presto_vegas_step5.html");
        }


        /// <summary>
        /// Backing delegate for SaveModel. The save is performed by subscribers; the button only
        /// logs and raises the event.
        /// </summary>
        private EventHandler m_save_model;
        public event EventHandler SaveModel
        {
            add { m_save_model += value; }
            remove { m_save_model -= value; }
        }

        private void SaveModelButton_Click(object sender, EventArgs e)
        {
            Util.LogButtonPress(SaveModelButton);

            m_save_model(this, null);
        }

        /// <summary>
        /// With disposing true, it releases designer components and detaches the five host handlers
        /// before calling base.Dispose. On the finalizer path (disposing false), no managed objects
        /// are touched.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            // The host outlives the panel: its events no longer reach the disposed wizard.
            if (disposing && m_vegas != null) {
                // A freshly created EventHandler removes the earlier subscription, because
                // delegates compare equal when they have the same target and method.
                m_vegas.ProjectClosed -= new EventHandler(OnProjectClose);
                m_vegas.TrackCountChanged -= new EventHandler(OnTracksChanged);
                m_vegas.TrackEventCountChanged -= new EventHandler(OnTrackEventCountChanged);
                m_vegas.MediaPoolChanged -= new EventHandler(OnMediaPoolChanged);
                m_vegas.MarkersChanged -= new EventHandler(OnMarkersChanged);
            }
            base.Dispose(disposing);
        }
    }
}
