using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Presto
{
    /// <summary>
    /// Logging through the native library's log file, message boxes, images, paths and hashes.
    /// </summary>
    public static class Util
    {
        private static bool m_logging_initialized = false;

        public static void LogString(string s)
        {
            if (!m_logging_initialized)
            {
                m_logging_initialized = true;
                FaceDetectDLL.InitLogging(Path.GetTempPath() + "Presto.log");
            }
            FaceDetectDLL.LogString(Encoding.UTF8.GetBytes(s + "\0"));
        }

        public static void LogStringWithTimestamp(string s)
        {
            LogString(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + s);
        }

        public static void LogButtonPress(Button b) { LogString("Button: " + b.Name); }
        public static void LogTabSelection(TabControl t) { LogString("Tab: " + t.Name + " " + t.SelectedIndex); }
        public static void LogControlClick(Control c) { LogString("Click: " + c.Name); }
        public static void LogControlDoubleClick(Control c) { LogString("Double click: " + c.Name); }
        public static void LogRadioButton(RadioButton r) { LogString("Radio button: " + r.Name + " " + r.Checked); }
        public static void LogComboBoxSelection(ComboBox c) { LogString("Combo box: " + c.Name + " " + c.SelectedItem); }
        public static void LogCheckBox(CheckBox c) { LogString("Check box: " + c.Name + " " + c.Checked); }
        public static void LogLinkClicked(LinkLabel l) { LogString("Link: " + l.Name); }
        public static void LogNumericUpDown(NumericUpDown n) { LogString("Numeric: " + n.Name + " " + n.Value.ToString(CultureInfo.InvariantCulture)); }
        public static void LogListViewItemChecked(ListView v, ListViewItem i) { LogString("List item checked: " + v.Name + " " + i.Text + " " + i.Checked); }
        public static void LogListViewSelectionChanged(ListView v) { LogString("List selection: " + v.Name + " " + string.Join(",", v.SelectedIndices.Cast<int>())); }

        public static void ShowError(string message)
        {
            MessageBox.Show(message, "Presto", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static bool IsWoW64()
        {
            return Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
        }

        /// <summary>
        /// FNV-1a over the UTF-8 bytes: the same value in every run, unlike string.GetHashCode.
        /// </summary>
        public static int StringHash(string s)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (byte b in Encoding.UTF8.GetBytes(s))
                    hash = (hash ^ b) * 16777619;
                return (int)hash;
            }
        }

        /// <summary>
        /// The image is copied, so the file is not kept open. Returns null if it cannot be read.
        /// </summary>
        public static Image GetImage(string path)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(path)))
                using (Image image = Image.FromStream(ms))
                    return new Bitmap(image);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Natural order: digit runs compare by value, so slide2 comes before slide10.
        /// </summary>
        public static int ComparePath(string a, string b)
        {
            Func<string, string> pad = s => Regex.Replace(s, @"\d+", m => m.Value.PadLeft(20, '0'));
            return string.Compare(pad(a), pad(b), StringComparison.OrdinalIgnoreCase);
        }

        public static void MomentaryDisable(Button button)
        {
            if (button == null)
                return;
            button.Enabled = false;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 500;
            timer.Tick += (s, e) => { timer.Dispose(); button.Enabled = true; };
            timer.Start();
        }

        /// <summary>
        /// Opens the local copy of the page if there is one, else the page on the web.
        /// </summary>
        public static void ShowWebPage(string webRoot, string localRoot, string page)
        {
            string local = Path.Combine(localRoot, page).Replace('\\', Path.DirectorySeparatorChar);
            string target = File.Exists(local) ? local : webRoot + "/" + page;
            try
            {
                OpenWithSystem(target);
            }
            catch (Exception e)
            {
                LogString("Unable to show web page " + target + ": " + e.Message);
            }
        }

        /// <summary>
        /// Opens a file or address with the system's opener. Mono's shell execute does not reach
        /// xdg-open, so on Unix it is started by name.
        /// </summary>
        public static void OpenWithSystem(string target)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + target + "\"") { UseShellExecute = false });
            else
                Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
        }

        /// <summary>
        /// The text up to the first NUL.
        /// </summary>
        public static string BytesToString(byte[] bytes)
        {
            int length = Array.IndexOf(bytes, (byte)0);
            return Encoding.UTF8.GetString(bytes, 0, length < 0 ? bytes.Length : length);
        }
    }
}
