/*
 * Builds a small fixed dialog that announces a newer release. It shows a message, the release
 * notes address as a link, and a Close button that also answers Enter and Escape. Clicking the
 * link logs the click, then asks the system to open the address. If opening fails, it writes a log
 * line instead of throwing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Presto
{
    /// <summary>
    /// Tells of a newer build and links to its release notes.
    /// </summary>
    public class ReleaseNotesForm : Form
    {
        private Label MessageLabel = new Label();
        private LinkLabel LinkLabel = new LinkLabel();
        private Button CloseButton = new Button();

        public ReleaseNotesForm(string releaseNotesUrl)
        {
            Text = "Presto Update";
            ClientSize = new Size(420, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;

            MessageLabel.Name = "MessageLabel";
            MessageLabel.Text = "A new version of Presto is available. Release notes:";
            MessageLabel.SetBounds(12, 12, 396, 20);

            LinkLabel.Name = "LinkLabel";
            LinkLabel.Text = releaseNotesUrl;
            LinkLabel.SetBounds(12, 40, 396, 36);
            // The handler captures releaseNotesUrl, not LinkLabel.Text, so it opens the address
            // the form was built with.
            LinkLabel.LinkClicked += (s, e) =>
            {
                Util.LogLinkClicked(LinkLabel);
                // Any exception from starting the opener is caught here, so a failed launch inside
                // the click event only leaves a log line with the address and the message.
                try
                {
                    Util.OpenWithSystem(releaseNotesUrl);
                }
                catch (Exception ex)
                {
                    Util.LogString("Unable to open release notes " + releaseNotesUrl + ": " + ex.Message);
                }
            };

            CloseButton.Name = "CloseButton";
            CloseButton.Text = "Close";
            // Cancel makes the modal dialog close on a click and report that nothing was chosen.
            CloseButton.DialogResult = DialogResult.Cancel;
            CloseButton.SetBounds(333, 84, 75, 26);

            Controls.AddRange(new Control[] { MessageLabel, LinkLabel, CloseButton });
            AcceptButton = CancelButton = CloseButton;
        }
    }
}
