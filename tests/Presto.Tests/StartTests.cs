/*
 * Checks what happens when the host runs the extension's command. The panel docks with processing
 * disabled, a missing install key stops the command, the update check shows release notes only for
 * a newer build, and help and the logo open the right targets. The update test serves its own
 * appcast through a local HttpListener and reads the log file the panel writes. The help test puts
 * a recording opener script first on PATH. PumpUntil keeps the message loop running while these
 * background results arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Sony.Vegas;
using Xunit;

namespace Presto.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheCommandDocksThePanelWithProcessingDisabled()
        {
            var vegas = new Vegas();
            TestHost.Dialogs.Clear();
            PrestoControl control = TestHost.StartPanel(vegas);
            PrestoWizard wizard = TestHost.Wizard(control);

            // Without an activated license the wizard starts with processing off, and the start
            // dialog shows the machine id.
            Assert.False(wizard.EnableProcessing);
            Assert.Contains(TestHost.Dialogs, d => d.Contains("Machine id") && d.Contains("Continue") && d.Contains("processing is disabled"));
            // All five wizard tabs are present even with processing disabled.
            Assert.Equal(5, TestHost.Field<TabControl>(wizard, "WizardTabs").TabCount);
            Assert.Equal("*** Presto license is not activated ***", TestHost.Field<Label>(wizard, "StageInfoLabel").Text);
            vegas.DockForm.Close();
        }

        [Fact]
        public void AMissingRegistryKeyStopsTheCommand()
        {
            // Passing false means no exception is thrown when the key is already absent.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\TeldaLia\Presto", false);
            try
            {
                var module = new PrestoCommandModule();
                module.InitializeModule(new Vegas());
                CustomCommand command = module.GetCustomCommands().Cast<CustomCommand>().Single();
                // The missing key surfaces only when the command runs, not when the module is
                // initialised.
                Assert.Throws<RegKeyMissingException>(() => command.DoInvoke());
            }
            finally
            {
                // Reinstalling in finally keeps the key for the other tests even when the
                // assertion fails.
                TestMedia.InstallRegistryKey();
            }
        }

        const string Notes = "http://www.brightfield.example/presto/notes.html";
        /// <summary>
        /// The appcast text the listener serves; CheckForUpdates sets it before each panel start.
        /// </summary>
        static string s_appcast;

        [Fact]
        public void TheUpdateCheckShowsReleaseNotesOnlyForANewerBuild()
        {
            // The appcast address is the code's own: its host name is pointed at this machine, which serves it.
            string hosts = File.ReadAllText("/etc/hosts");
            // Pointing the appcast host name at this machine lets the listener on port 80 answer
            // the panel's request; the original hosts text is written back in finally.
            File.AppendAllText("/etc/hosts", "127.0.0.1 www.brightfield.example\n");
            var listener = new HttpListener();
            listener.Prefixes.Add("http://+:80/presto/");
            listener.Start();
            AsyncCallback serve = null;
            // Each request gets s_appcast, and the callback then re-arms itself for the next
            // request; after Close, EndGetContext throws and the catch ends the chain.
            serve = ar => {
                try
                {
                    HttpListenerContext c = listener.EndGetContext(ar);
                    byte[] body = Encoding.UTF8.GetBytes(s_appcast);
                    c.Response.OutputStream.Write(body, 0, body.Length);
                    c.Response.Close();
                    listener.BeginGetContext(serve, null);
                }
                catch (Exception) { }   // the listener was closed
            };
            listener.BeginGetContext(serve, null);
            try
            {
                // n runs from 1 to 2799, which gives a newer version from 3835 to 6633 and an
                // older one from 1035 to 3833; for example, n = 100 gives 3934 and 3734.
                int n = new Random().Next(1, 2800);
                string[] log;
                Assert.Contains(CheckForUpdates((3834 + n).ToString(), out log), d => d.StartsWith("Presto Update") && d.Contains(Notes));
                // 3834 itself gets no update dialog, so only a strictly greater version counts as
                // newer.
                foreach (string older in new[] { "3834", (3834 - n).ToString() })
                    Assert.DoesNotContain(CheckForUpdates(older, out log), d => d.StartsWith("Presto Update"));
                // A non-numeric version such as x100 gives no dialog and logs a FormatException
                // instead.
                Assert.DoesNotContain(CheckForUpdates("x" + n, out log), d => d.StartsWith("Presto Update"));
                Assert.Contains(log, l => l.StartsWith("Check for updates: AppCast Error: System.FormatException"));
            }
            finally
            {
                listener.Close();
                File.WriteAllText("/etc/hosts", hosts);
            }
        }

        /// <summary>Starts the panel with the appcast giving this build; returns the dialogs and the log lines of its check.</summary>
        static List<string> CheckForUpdates(string version, out string[] log)
        {
            s_appcast = "<rss version=\"2.0\" xmlns:appcast=\"http://www.brightfield.example/xmlns/appcast\"><channel><item>" +
                "<title>Presto</title><releaseNotesLink>" + Notes + "</releaseNotesLink><enclosure url=\"http://www.brightfield.example/presto/Presto.msi\"" +
                " appcast:version=\"" + version + "\" type=\"application/octet-stream\" /></item></channel></rss>";
            string path = Path.GetTempPath() + "Presto.log";
            // The log may hold earlier runs, so reading starts at its present length.
            long start = File.Exists(path) ? new FileInfo(path).Length : 0;
            TestHost.Dialogs.Clear();
            var vegas = new Vegas();
            TestHost.StartPanel(vegas);
            string[] lines = null;
            // Opening with ReadWrite sharing lets the test read the file while the panel may still
            // be writing it; lines before this run's version line are skipped.
            Func<string[]> read = () => {
                using (var f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var r = new StreamReader(f))
                {
                    f.Seek(start, SeekOrigin.Begin);
                    return r.ReadToEnd().Split('\n').SkipWhile(l => l != "Check for updates: AppCast version: " + version).ToArray();
                }
            };
            // Waits at most 20 s for this check's finish line and fails if it never appears.
            Assert.True(PumpUntil(() => (lines = read()).Any(l => l.EndsWith("Check for updates: finish")), 20));
            vegas.DockForm.Close();
            log = lines;
            return TestHost.Dialogs.ToList();
        }

        [Fact]
        public void HelpOpensTheLocalPageElseTheWebPageAndTheLogoTheAboutBox()
        {
            // The system's opener is a script that records what it is asked to open.
            string bin = TestMedia.NewFolder("opener"), opened = Path.Combine(bin, "opened.txt"), path = Environment.GetEnvironmentVariable("PATH");
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
            TestMedia.Run("chmod", "+x " + Path.Combine(bin, "xdg-open"));
            string doc = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "doc"), page = Path.Combine(doc, "howto_presto_vegas_step1.html");
            var vegas = new Vegas();
            PrestoWizard wizard = TestHost.Wizard(TestHost.StartPanel(vegas));
            Func<int, bool> openedCount = n => PumpUntil(() => File.Exists(opened) && File.ReadAllLines(opened).Length == n, 10);
            // Putting the folder first on PATH makes the panel's call find the recording script
            // before any system opener.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                // Without the local page, help opens the web page.
                Click(wizard, "Help1_Click");
                Assert.True(openedCount(1));
                Directory.CreateDirectory(doc);
                File.WriteAllText(page, "<html></html>");
                // Once the local file exists, help opens it instead, so the second recorded line
                // is its path.
                Click(wizard, "Help1_Click");
                Assert.True(openedCount(2));
                Assert.Equal(new[] { "http://www.vendor-help.example/help/presto/howto_presto_vegas_step1.html", page }, File.ReadAllLines(opened));

                TestHost.Dialogs.Clear();
                Click(wizard, "LogoPictureBox_Click");
                Assert.Contains(TestHost.Dialogs, d => d.StartsWith("About Presto") && d.Contains("Version "));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                // The doc folder is made by this test, so it is removed again.
                if (Directory.Exists(doc))
                    Directory.Delete(doc, true);
                vegas.DockForm.Close();
            }
        }

        static void Click(object target, string handler)
        {
            // Calls a private instance handler by its exact name with a null sender.
            target.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { null, EventArgs.Empty });
        }

        /// <summary>Runs the message loop until the condition holds, at most the given seconds.</summary>
        static bool PumpUntil(Func<bool> done, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            // Checking once more lets a condition that became true right at the deadline still
            // count.
            return done();
        }
    }
}
