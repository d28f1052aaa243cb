/*
 * Runs the launcher's main form end to end against a temporary game folder and a Python HTTP
 * server that serves a sibling web folder. Each test builds a Game, which creates both folders,
 * makes the game folder the current directory, starts the server and points the WebRoot setting at
 * it. Tests then write files on either side and call Show so the form reads them again. They click
 * buttons and poll with Wait until the expected files or list items appear. The current directory
 * and settings are process-wide, so parallel runs are turned off for the assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BZRebuildDevLauncher.Tests
{
    /// <summary>
    /// A game folder as the current directory, and the web-root stand-in serving a web folder beside it.
    /// </summary>
    public sealed class Game : IDisposable
    {
        /// <summary>
        /// Climbs from the test binary folder to the first folder holding "stubs"; the server
        /// script and the 7za.exe and bzone.exe copies come from there.
        /// </summary>
        public static readonly string Top = FindTop(AppDomain.CurrentDomain.BaseDirectory);
        /// <summary>
        /// A fresh name per Game keeps tests from sharing folders; Web is this path plus "-web", a
        /// sibling rather than a subfolder, so served files stay outside the game's BZRDL tree.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "bzrdl-" + Guid.NewGuid().ToString("N"));
        public readonly string Web;
        readonly Process server;
        frmMain form;

        public Game()
        {
            Web = Dir + "-web";
            Directory.CreateDirectory(Dir);
            Directory.CreateDirectory(Web + "/packages");
            Directory.CreateDirectory(Web + "/launches");
            // The form's relative BZRDL paths and the tests' relative asserts all resolve against
            // this directory.
            Directory.SetCurrentDirectory(Dir);
            // Port 0 is passed as the server's port argument, and the next line reads the port
            // back from the server's first output line.
            server = Process.Start(new ProcessStartInfo("python3", "\"" + Top + "/stubs/webroot.py\" \"" + Web + "\" 0") { UseShellExecute = false, RedirectStandardOutput = true });
            // ReadLine blocks until the server prints, so WebRoot holds a live URL before any form
            // is shown.
            Properties.Settings.Default["WebRoot"] = "http://127.0.0.1:" + server.StandardOutput.ReadLine();
        }

        static string FindTop(string dir)
        {
            // TrimEnd makes each call move up one real folder instead of only dropping a trailing
            // slash; there is no stop at the root, so a tree without stubs ends in an exception.
            return Directory.Exists(Path.Combine(dir, "stubs")) ? dir : FindTop(Path.GetDirectoryName(dir.TrimEnd('/')));
        }

        public void Show()
        {
            // Only one form exists at a time; each Show builds a new one so the form reads the
            // folders and the web again.
            if (form != null) { form.Dispose(); }
            form = new frmMain();
            form.Show();
            // Returns once both local lists are bound; lstWeb is not awaited here, so tests that
            // need it wait on its item count themselves.
            Wait(() => List("lstLocal").DataSource != null && List("lstLaunch").DataSource != null);
        }

        public ListBox List(string name)
        {
            // Finds only direct children of the form by name.
            return (ListBox)form.Controls[name];
        }

        public string[] Items(string name)
        {
            // Sorting the item texts makes comparisons independent of list order; the texts come
            // from each item's ToString, which is why Listed builds expected values the same way.
            return List(name).Items.Cast<object>().Select(item => item.ToString()).OrderBy(text => text).ToArray();
        }

        public void Click(string name)
        {
            ((Button)form.Controls[name]).PerformClick();
        }

        public int Progress()
        {
            return ((ProgressBar)form.Controls["pbDownload"]).Value;
        }

        public static void Wait(Func<bool> done)
        {
            // Polls every 20 ms for up to 30 seconds, pumping messages so the form's handlers and
            // timers run on this thread; the final assert turns a timeout into a failure.
            for (DateTime until = DateTime.Now.AddSeconds(30); !done() && DateTime.Now < until; Thread.Sleep(20))
            {
                Application.DoEvents();
            }
            Assert.True(done());
        }

        public void Dispose()
        {
            if (form != null) { form.Dispose(); }
            server.Kill();
        }
    }

    public class LauncherTests
    {
        static string Launch(string name)
        {
            // Only the name varies; every launch needs packages a.7z and b.zip and mission m1.bzn.
            return "{\"name\":\"" + name + "\",\"packages\":[\"a.7z\",\"b.zip\"],\"mission\":\"m1.bzn\"}";
        }

        static string Listed(string file, int date, string name)
        {
            // Expected texts come from the same types the form lists, so the assert compares field
            // values rather than a hand-written format.
            return new BZRDL_PackageLaunch { file = file, date = date, launchData = new BZRDL_Launch { name = name, packages = new[] { "a.7z", "b.zip" }.ToList(), mission = "m1.bzn" } }.ToString();
        }

        static string Listed(string file, int date)
        {
            return new BZRDL_Package { file = file, date = date }.ToString();
        }

        [Fact]
        public void StartCreatesFoldersAndListsLocalPackagesAndLaunches()
        {
            using (Game game = new Game())
            {
                game.Show();
                // Showing the form alone creates these three folders.
                Assert.True(Directory.Exists("BZRDL/files") && Directory.Exists("BZRDL/packages") && Directory.Exists("BZRDL/launches"));

                // A launch is a JSON file plus a sibling ".date" file; an installed package is
                // only a ".date" file and an unpacked folder under files.
                File.WriteAllText("BZRDL/launches/m1", Launch("First"));
                File.WriteAllText("BZRDL/launches/m1.date", "1000");
                File.WriteAllText("BZRDL/launches/m2", Launch("Second"));
                File.WriteAllText("BZRDL/launches/m2.date", "2000");
                File.WriteAllText("BZRDL/packages/a.7z.date", "3000");
                File.WriteAllText("BZRDL/packages/b.zip.date", "4000");
                Directory.CreateDirectory("BZRDL/files/a.7z");
                Directory.CreateDirectory("BZRDL/files/b.zip");
                game.Show();

                Assert.Equal(new[] { Listed("m1", 1000, "First"), Listed("m2", 2000, "Second") }.OrderBy(text => text), game.Items("lstLaunch"));
                Assert.Equal(new[] { Listed("a.7z", 3000), Listed("b.zip", 4000) }.OrderBy(text => text), game.Items("lstLocal"));
            }
        }

        [Fact]
        public void StartListsTheWebPackages()
        {
            using (Game game = new Game())
            {
                File.WriteAllText(game.Web + "/packages/a.7z", "a");
                File.WriteAllText(game.Web + "/packages/b.zip", "b");
                // Expected dates 1546300800 and 1577836800 are the Unix seconds of these 2019 and
                // 2020 UTC times, so web dates come from file modification times.
                File.SetLastWriteTimeUtc(game.Web + "/packages/a.7z", new DateTime(2019, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                File.SetLastWriteTimeUtc(game.Web + "/packages/b.zip", new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                game.Show();
                Game.Wait(() => game.List("lstWeb").Items.Count == 2);

                Assert.Equal(new[] { Listed("a.7z", 1546300800), Listed("b.zip", 1577836800) }.OrderBy(text => text), game.Items("lstWeb"));

                // a failed fetch is shown in a message box and empties the progress bar
                bool shown = false;
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
                {
                    // The timer ticks on the UI thread during Wait's message pumping and closes
                    // any modal dialog, which would otherwise block the test.
                    timer.Tick += (sender, e) => { foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList()) { shown = true; dialog.Close(); } };
                    timer.Start();
                    // Appending a path sends every fetch to a location the server lacks, so the
                    // fetch fails.
                    Properties.Settings.Default["WebRoot"] += "/missing";
                    game.Show();
                    Game.Wait(() => shown && game.Progress() == 0);
                }
            }
        }

        [Fact]
        public void UpdateFetchesAndUnpacksWhatIsMissingOrChanged()
        {
            using (Game game = new Game())
            {
                Directory.CreateDirectory(game.Dir + "/BZRDL");
                // The update unpacks with this copy; building the archives below uses 7za from the
                // PATH.
                File.Copy(Game.Top + "/stubs/7za.exe", game.Dir + "/BZRDL/7za.exe");
                Directory.CreateDirectory(game.Web + "/src/sub");
                File.WriteAllText(game.Web + "/src/x.txt", "x");
                File.WriteAllText(game.Web + "/src/sub/y.txt", "y");
                foreach (string package in new[] { "a.7z", "b.zip" })
                {
                    // Both archives hold the same x.txt and sub/y.txt, added from src into the web
                    // packages folder.
                    using (Process zip = Process.Start(new ProcessStartInfo("7za", "a ../packages/" + package + " x.txt sub") { WorkingDirectory = game.Web + "/src", UseShellExecute = false, RedirectStandardOutput = true }))
                    {
                        // Output is drained before waiting, so a full pipe cannot stall 7za.
                        zip.StandardOutput.ReadToEnd();
                        zip.WaitForExit();
                    }
                }
                File.WriteAllText(game.Web + "/launches/m1", Launch("First"));
                File.WriteAllText(game.Web + "/launches/m2", Launch("Second"));

                game.Show();
                Game.Wait(() => game.List("lstWeb").Items.Count == 2);
                game.Click("btnUpdate");
                // a second click while the update runs is ignored
                game.Click("btnUpdate");
                Game.Wait(() => game.List("lstLocal").Items.Count == 2 && game.List("lstLaunch").Items.Count == 2);

                // Each launch keeps its ".date" file, while packages keep only ".date" files once
                // the archives are unpacked.
                Assert.Equal(new[] { "m1", "m1.date", "m2", "m2.date" }, Directory.GetFiles("BZRDL/launches").Select(Path.GetFileName).OrderBy(name => name));
                Assert.Equal(new[] { "a.7z.date", "b.zip.date" }, Directory.GetFiles("BZRDL/packages").Select(Path.GetFileName).OrderBy(name => name));
                Assert.True(File.Exists("BZRDL/files/a.7z/x.txt") && File.Exists("BZRDL/files/a.7z/sub/y.txt") && File.Exists("BZRDL/files/b.zip/sub/y.txt"));

                // only the package whose date changed on the web is fetched again
                File.WriteAllText("BZRDL/files/a.7z/kept.txt", "");
                // These marker files show which package folder gets replaced.
                File.WriteAllText("BZRDL/files/b.zip/kept.txt", "");
                // Only b.zip gets a new date; a.7z keeps the date recorded by the first update.
                File.SetLastWriteTimeUtc(game.Web + "/packages/b.zip", new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                game.Show();
                Game.Wait(() => game.List("lstWeb").Items.Count == 2);
                game.Click("btnUpdate");
                // Done when b.zip's stored date is the new Unix seconds and its downloaded archive
                // is gone.
                Game.Wait(() => File.ReadAllText("BZRDL/packages/b.zip.date") == "1577836800" && !File.Exists("BZRDL/packages/b.zip"));

                Assert.True(File.Exists("BZRDL/files/a.7z/kept.txt"));
                // The changed package's folder is rebuilt from scratch, dropping the marker, while
                // the unchanged one is left alone.
                Assert.False(File.Exists("BZRDL/files/b.zip/kept.txt"));
                Assert.True(File.Exists("BZRDL/files/b.zip/x.txt"));
            }
        }

        [Fact]
        public void StartTestWritesTheConfigAndStartsTheGame()
        {
            using (Game game = new Game())
            {
                Directory.CreateDirectory(game.Dir + "/BZRDL");
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + "/BZRDL/bzone.cfg", game.Dir + "/BZRDL/bzone.cfg");
                // The copied bzone.exe writes bzone.log, which the asserts below compare against
                // the command line and config.
                File.Copy(Game.Top + "/stubs/bzone.exe", game.Dir + "/bzone.exe");

                // with no launch listed, nothing is written or started
                game.Show();
                game.Click("btnStart");
                // Clicking Start with no launch selected writes no config and starts nothing.
                Assert.False(File.Exists("bzrdl.cfg") || File.Exists("bzone.log"));

                File.WriteAllText("BZRDL/launches/m1", Launch("First"));
                File.WriteAllText("BZRDL/launches/m1.date", "1000");
                game.Show();
                game.List("lstLaunch").SelectedIndex = 0;
                game.Click("btnStart");
                Game.Wait(() => File.Exists("bzone.log"));

                string config = File.ReadAllText("bzrdl.cfg");
                // The folders appear in reverse of the launch's package order, b.zip before a.7z,
                // with tab indents and CRLF line ends.
                Assert.Contains("\t\tAddDirRecurse(\"@rootdir\\BZRDL\\files\\b.zip\");\r\n\t\tAddDirRecurse(\"@rootdir\\BZRDL\\files\\a.7z\");", config);
                // bzone.log may exist before it is fully written, so the test waits for the config
                // text in it.
                Game.Wait(() => File.ReadAllText("bzone.log").Contains("a.7z"));
                // The log holds the arguments "/config bzrdl.cfg", the mission and two flags, then
                // a newline and the whole config.
                Assert.Equal("/config bzrdl.cfg m1.bzn /win /nointro\n" + config, File.ReadAllText("bzone.log"));
            }
        }
    }
}
