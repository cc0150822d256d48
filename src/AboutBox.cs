/*
 * Builds a fixed-size About dialog in code. The constructor sets up the window, then places a
 * logo, the product name, a version line and one button at absolute pixel positions. It adds all
 * four controls and makes the button answer Enter and Escape.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Presto
{
    public class AboutBox : Form
    {
        private PictureBox LogoPictureBox = new PictureBox();
        private Label ProductLabel = new Label();
        private Label VersionLabel = new Label();
        private Button OKButton = new Button();

        public AboutBox()
        {
            Text = "About Presto";
            ClientSize = new Size(300, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;

            LogoPictureBox.Name = "LogoPictureBox";
            // The logo comes from the assembly's embedded resources. Zoom keeps its aspect ratio
            // inside the 180 by 62 box.
            LogoPictureBox.Image = Properties.Resources.Presto_logo_4c_180;
            LogoPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            LogoPictureBox.SetBounds(12, 12, 180, 62);

            ProductLabel.Name = "ProductLabel";
            ProductLabel.Text = "Presto";
            ProductLabel.SetBounds(12, 86, 276, 20);

            VersionLabel.Name = "VersionLabel";
            VersionLabel.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
            VersionLabel.SetBounds(12, 108, 276, 20);

            OKButton.Name = "OKButton";
            OKButton.Text = "OK";
            // Setting a DialogResult makes a click close a modal dialog with OK, without a Click
            // handler.
            OKButton.DialogResult = DialogResult.OK;
            OKButton.SetBounds(213, 144, 75, 26);

            Controls.AddRange(new Control[] { LogoPictureBox, ProductLabel, VersionLabel, OKButton });
            AcceptButton = CancelButton = OKButton;
        }
    }
}
