/*
 * Builds a fixed dialog that shows a registration id and the process bitness, with Continue on
 * Enter and Close on Escape. A caller can call disableContinue after construction to turn it into
 * a blocked notice. That greys out Continue, removes the Enter mapping and changes the status
 * text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Presto
{
    /// <summary>
    /// Shown when the licence check reports a trial: the registration id, Continue and Close.
    /// </summary>
    public class TrialManagerForm : Form
    {
        private Label StatusLabel = new Label();
        private TextBox RegIdTextBox = new TextBox();
        private Button ContinueButton = new Button();
        private Button CloseButton = new Button();

        public TrialManagerForm(string regId, bool is32Bit, bool isWoW64)
        {
            Text = "Presto Trial";
            ClientSize = new Size(420, 190);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;

            StatusLabel.Name = "StatusLabel";
            StatusLabel.Text = "Presto is running as a trial. Registration id:";
            StatusLabel.SetBounds(12, 12, 396, 36);

            RegIdTextBox.Name = "RegIdTextBox";
            RegIdTextBox.ReadOnly = true;
            // Multiline, so the id and the bitness line appear on separate lines.
            RegIdTextBox.Multiline = true;
            // regId must not be null. Trailing NUL characters are trimmed from it. The second line
            // reads, for example, "32-bit (WoW64)" when both flags are true, or "64-bit" when both
            // are false.
            RegIdTextBox.Text = regId.TrimEnd('\0') + Environment.NewLine + (is32Bit ? "32-bit" : "64-bit") + (isWoW64 ? " (WoW64)" : "");
            RegIdTextBox.SetBounds(12, 52, 396, 90);

            ContinueButton.Name = "ContinueButton";
            ContinueButton.Text = "Continue";
            ContinueButton.DialogResult = DialogResult.OK;
            ContinueButton.SetBounds(252, 152, 75, 26);

            CloseButton.Name = "CloseButton";
            CloseButton.Text = "Close";
            CloseButton.DialogResult = DialogResult.Cancel;
            CloseButton.SetBounds(333, 152, 75, 26);

            Controls.AddRange(new Control[] { StatusLabel, RegIdTextBox, ContinueButton, CloseButton });
            AcceptButton = ContinueButton;
            CancelButton = CloseButton;
        }

        public void disableContinue()
        {
            ContinueButton.Enabled = false;
            // With no AcceptButton, Enter no longer maps to the disabled Continue. Escape still
            // maps to Close, so the dialog can still be dismissed.
            AcceptButton = null;
            StatusLabel.Text = "The Presto licence or trial is not active: processing is disabled. Registration id:";
        }
    }
}
