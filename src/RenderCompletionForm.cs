/*
 * Builds a fixed dialog that reports where a finished render was written. The path sits in a
 * read-only text box so it can be selected and copied. An OK button closes the dialog on a click,
 * Enter or Escape.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Presto
{
    /// <summary>
    /// Tells where the rendered video was written.
    /// </summary>
    public class RenderCompletionForm : Form
    {
        private Label MessageLabel = new Label();
        private TextBox PathTextBox = new TextBox();
        private Button OKButton = new Button();

        public RenderCompletionForm(string renderedFilePath)
        {
            Text = "Presto: Make Video";
            ClientSize = new Size(420, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;

            MessageLabel.Name = "MessageLabel";
            MessageLabel.Text = "The video was rendered to:";
            MessageLabel.SetBounds(12, 12, 396, 20);

            PathTextBox.Name = "PathTextBox";
            PathTextBox.ReadOnly = true;
            PathTextBox.Text = renderedFilePath;
            // This is a single-line box 396 pixels wide, so a longer path scrolls inside it rather
            // than wrapping.
            PathTextBox.SetBounds(12, 36, 396, 20);

            OKButton.Name = "OKButton";
            OKButton.Text = "OK";
            OKButton.DialogResult = DialogResult.OK;
            OKButton.SetBounds(333, 66, 75, 26);

            Controls.AddRange(new Control[] { MessageLabel, PathTextBox, OKButton });
            AcceptButton = CancelButton = OKButton;
        }
    }
}
