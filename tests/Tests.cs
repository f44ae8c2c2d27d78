/*
 * Runs the Unzipper program in-process and checks its extraction, its start of the application and
 * its argument checks, and checks that BusyBar draws through its painter. Unzipper is reached by
 * reflection on its non-public static Main, and its console output is captured and compared
 * against expected messages.
 */
namespace Tests
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using Common;
    using Ionic.Zip;
    using Xunit;

    public class Tests
    {
        /// <summary>
        /// Console.Out is swapped for a buffer while Main runs and restored in finally, even if
        /// Main throws; the captured text is returned.
        /// </summary>
        private static string Unzipper(params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Assembly.Load("Unzipper").GetType("Unzipper.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }

            return output.ToString();
        }

        [Fact]
        public void UnzipperFillsTargetAndStartsApp()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string target = Directory.CreateDirectory(Path.Combine(root, "target")).FullName;
            string zipFile = Path.Combine(root, "update.zip");
            string app = Path.Combine(root, "app.sh");
            File.WriteAllText(Path.Combine(target, "old.txt"), "old");
            // When run, the script creates "<its own path>.ran", which is the evidence that the
            // app was started.
            File.WriteAllText(app, "#!/bin/sh\ntouch \"$0.ran\"\n");
            // Relies on chmod, so this test assumes a Unix-like system.
            Process.Start("chmod", "+x " + app).WaitForExit();
            using (var zip = new ZipFile())
            {
                zip.AddEntry("sub/a.txt", "a");
                zip.AddEntry("old.txt", "new");
                // The entry climbs out of the target, so no evil.txt may appear anywhere under
                // root.
                zip.AddEntry("../evil.txt", "evil");
                zip.Save(zipFile);
            }

            string output = Unzipper(zipFile, target, app);

            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "sub", "a.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "old.txt")));
            Assert.Contains("zip entry \"../evil.txt\" lies outside the target directory", output);
            Assert.Empty(Directory.GetFiles(root, "evil.txt", SearchOption.AllDirectories));
            // The app starts asynchronously, so the test polls for the marker up to 100 times at
            // 100 ms, about 10 seconds.
            for (int i = 0; i < 100 && !File.Exists(app + ".ran"); i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(File.Exists(app + ".ran"));
        }

        [Fact]
        public void UnzipperRefusesWhatIsMissing()
        {
            string file = typeof(Tests).Assembly.Location;
            string directory = Path.GetDirectoryName(file);
            // Two arguments instead of three; the message must match exactly, including its
            // newline.
            Assert.Equal("count of parameters not valid\n", Unzipper(file, directory));
            // Each call makes one argument missing, using this test assembly as an existing file
            // and its folder as an existing directory.
            Assert.StartsWith("zip file \"no.zip\" does not exist", Unzipper("no.zip", directory, file));
            Assert.StartsWith("Directory \"no\" does not exist", Unzipper(file, "no", file));
            Assert.StartsWith("Application file \"no\" does not exist", Unzipper(file, directory, "no"));
        }

        [Fact]
        public void BusyBarPaintsThroughItsPainter()
        {
            var painter = new Painter();
            using (var bar = new BusyBar { Width = 40, Height = 10, Painter = painter })
            using (var bitmap = new Bitmap(40, 10))
            {
                Assert.Same(bar, painter.BusyBar);
                // Assigning Painter in the initializer resets it exactly once.
                Assert.Equal(1, painter.Resets);
                bar.DrawToBitmap(bitmap, bar.ClientRectangle);
                // The painter fills the whole region red, so a red centre pixel shows OnPaint
                // delegated to it.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(20, 5).ToArgb());
            }
        }

        /// <summary>
        /// A fake painter that counts resets and returns itself from CreateCopy.
        /// </summary>
        private class Painter : IPainter
        {
            public int Resets;

            public BusyBar BusyBar { get; set; }

            public object Clone() => MemberwiseClone();

            public IPainter CreateCopy() => this;

            public void Reset() => Resets++;

            public void Paint(Graphics g, Region r) => g.FillRegion(Brushes.Red, r);
        }
    }
}
