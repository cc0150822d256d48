/*
 * Writes test media to disk: presenter clips of a drawn face sliding across a grey frame, PNG
 * slides with a title, shapes and text, and screen clips that show slides in turn with pixel
 * noise. FaceClip and ScreenClip both draw numbered PNG frames into a name-frames folder. They
 * pass the frames to Encode, which runs ffmpeg through Run to make an MJPEG .mov, and WithSound
 * can then add a tone track. The random generators are seeded, so the same arguments give the same
 * pictures. InstallRegistryKey writes the install key that the extension's command needs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Win32;

namespace Presto.Tests
{
    /// <summary>
    /// Media the tests make for themselves: a drawn face moving across the frame, slides drawn with
    /// text and shapes, and a screen clip that shows slides in turn. ffmpeg turns frames into clips.
    /// </summary>
    static class TestMedia
    {
        public static string NewFolder(string name)
        {
            // The first 8 hex digits of a new GUID keep the folders of repeated calls with the
            // same name apart.
            string dir = Path.Combine(Path.GetTempPath(), "presto-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>The install step: AppDir names the folder that holds data\ (the test output).</summary>
        public static void InstallRegistryKey()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\TeldaLia\Presto"))
                key.SetValue("AppDir", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
        }

        /// <summary>Runs a tool and returns what it wrote to its standard output.</summary>
        public static string Run(string exe, string args)
        {
            var psi = new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true, CreateNoWindow = true };
            using (Process p = Process.Start(psi))
            {
                // Standard error is read asynchronously while standard output is read to its end,
                // so neither pipe can fill up and stall the tool.
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // A non-zero exit throws and includes the tool's error text.
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(exe + " " + args + " failed: " + err.Result);
                return output;
            }
        }

        static void DrawFace(Graphics g, float cx, float cy, float h)
        {
            // The face is three quarters as wide as it is tall; for h = 100 that is 75 px.
            float w = h * 0.75f;
            using (var skin = new SolidBrush(Color.FromArgb(230, 190, 160)))
            using (var dark = new SolidBrush(Color.FromArgb(40, 30, 25)))
            using (var pen = new Pen(Color.FromArgb(60, 40, 30), h / 30))
            {
                // The dark hair ellipse is drawn first and the skin oval over it, starting h / 12
                // lower, so the hair shows only at the top.
                g.FillEllipse(dark, cx - w / 2 - h / 30, cy - h / 2 - h / 20, w + h / 15, h * 0.5f);
                g.FillEllipse(skin, cx - w / 2, cy - h / 2 + h / 12, w, h - h / 12);
                // Eyes, brows, nose and mouth are placed as fractions of w and h around the
                // centre.
                g.FillEllipse(dark, cx - w * 0.28f, cy - h * 0.08f, w * 0.18f, h * 0.08f);
                g.FillEllipse(dark, cx + w * 0.10f, cy - h * 0.08f, w * 0.18f, h * 0.08f);
                g.DrawLine(pen, cx - w * 0.30f, cy - h * 0.15f, cx - w * 0.08f, cy - h * 0.16f);
                g.DrawLine(pen, cx + w * 0.08f, cy - h * 0.16f, cx + w * 0.30f, cy - h * 0.15f);
                g.DrawLine(pen, cx, cy - h * 0.02f, cx, cy + h * 0.14f);
                g.DrawLine(pen, cx - w * 0.18f, cy + h * 0.28f, cx + w * 0.18f, cy + h * 0.28f);
            }
        }

        /// <summary>A presenter clip: a face 100 px tall moving from x0 to x1 (fractions of the width).</summary>
        public static string FaceClip(string dir, string name, int seconds, double x0, double x1, int fps = 10)
        {
            const int width = 568, height = 320;
            string frames = Path.Combine(dir, name + "-frames");
            Directory.CreateDirectory(frames);
            // For example, 2 s at 10 fps gives 20 frames, named f0000 to f0019.
            int count = seconds * fps;
            for (int i = 0; i < count; i++)
            {
                using (var bmp = new Bitmap(width, height))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.Clear(Color.FromArgb(128, 128, 128));
                    // x moves linearly from x0 on the first frame to x1 on the last: with 20
                    // frames, frame 19 gives x0 + (x1 - x0) * 19 / 19 = x1. Math.Max keeps a
                    // one-frame clip from dividing by zero.
                    double x = x0 + (x1 - x0) * i / Math.Max(1, count - 1);
                    // The fraction times the width gives the face centre in pixels, at half the
                    // frame height.
                    DrawFace(g, (float)(x * width), height / 2f, 100);
                    bmp.Save(Path.Combine(frames, string.Format("f{0:D4}.png", i)), ImageFormat.Png);
                }
            }
            return Encode(frames, dir, name, fps);
        }

        static string Encode(string frames, string dir, string name, int fps)
        {
            string clip = Path.Combine(dir, name + ".mov");
            // The f%04d pattern matches the frame names, so ffmpeg reads the frames in numbered
            // order.
            Run("ffmpeg", string.Format("-loglevel error -y -framerate {0} -i \"{1}\" -c:v mjpeg -q:v 3 -pix_fmt yuvj420p \"{2}\"",
                                        fps, Path.Combine(frames, "f%04d.png"), clip));
            return clip;
        }

        /// <summary>The clip with a tone as its sound, as a presenter recording has.</summary>
        public static string WithSound(string clip)
        {
            // talk.mov becomes talk.sound.mov next to it.
            string path = Path.ChangeExtension(clip, ".sound.mov");
            // -shortest ends the endless sine when the video ends; the video is copied unchanged
            // and the sound is stored as 16-bit PCM.
            Run("ffmpeg", "-loglevel error -y -i \"" + clip + "\" -f lavfi -i sine=frequency=440 -shortest -c:v copy -c:a pcm_s16le \"" + path + "\"");
            return path;
        }

        /// <summary>A slide: a title, a coloured shape and lines of text that differ from slide to slide.</summary>
        public static string Slide(string dir, string name, int n)
        {
            string path = Path.Combine(dir, name + ".png");
            // Seeding with n makes a given slide number always draw the same shapes and text,
            // while different numbers give different slides.
            var rnd = new Random(n * 7919);
            using (var bmp = new Bitmap(1024, 768))
            using (Graphics g = Graphics.FromImage(bmp))
            using (var title = new Font(FontFamily.GenericSansSerif, 48, FontStyle.Bold))
            using (var body = new Font(FontFamily.GenericSerif, 24))
            {
                g.Clear(Color.White);
                g.DrawString("Slide " + n + ": " + name, title, Brushes.Navy, 40, 30);
                for (int i = 0; i < 12; i++)
                {
                    using (var brush = new SolidBrush(Color.FromArgb(rnd.Next(200), rnd.Next(200), rnd.Next(200))))
                    {
                        int x = rnd.Next(40, 900), y = rnd.Next(150, 650), s = rnd.Next(30, 120);
                        // Even steps draw circles; odd steps draw rectangles half as tall as they
                        // are wide.
                        if (i % 2 == 0) g.FillEllipse(brush, x, y, s, s);
                        else g.FillRectangle(brush, x, y, s, s / 2);
                    }
                    // Text lines start at y = 150 and are 45 px apart.
                    g.DrawString("Point " + (n * 100 + rnd.Next(1000)) + " of slide " + n, body, Brushes.Black, 60 + rnd.Next(300), 150 + i * 45);
                }
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>A screen clip showing each slide in turn for secondsEach, scaled into the frame, with noise.</summary>
        public static string ScreenClip(string dir, string name, string[] slides, int secondsEach, int fps = 5)
        {
            const int width = 568, height = 320;
            string frames = Path.Combine(dir, name + "-frames");
            Directory.CreateDirectory(frames);
            // The fixed seed keeps the noise the same from run to run.
            var rnd = new Random(1);
            // i numbers frames across all slides, so two slides at 1 s and 5 fps give frames f0000
            // to f0009.
            int i = 0;
            foreach (string slide in slides)
            {
                using (var img = Image.FromFile(slide))
                {
                    for (int k = 0; k < secondsEach * fps; k++, i++)
                    {
                        using (var bmp = new Bitmap(width, height))
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            g.Clear(Color.Black);
                            // A 426 x 300 image at 71 px from the left and 10 px from the top
                            // leaves equal margins in the 568 x 320 frame.
                            g.DrawImage(img, 71, 10, 426, 300);
                            // 300 random pixels per frame make consecutive frames of the same
                            // slide differ slightly.
                            for (int d = 0; d < 300; d++)
                                bmp.SetPixel(rnd.Next(width), rnd.Next(height), Color.FromArgb(rnd.Next(256), rnd.Next(256), rnd.Next(256)));
                            bmp.Save(Path.Combine(frames, string.Format("f{0:D4}.png", i)), ImageFormat.Png);
                        }
                    }
                }
            }
            return Encode(frames, dir, name, fps);
        }
    }
}
