/*
 * Keeps a local copy of the game packages and launch definitions listed at a web root, and starts
 * the game with a config built for one launch. On load, backgroundWorker1 reads data.php into
 * WebData and fills lstWeb, while backgroundWorker2 scans the local launches, packages and files
 * folders into MainData and fills lstLocal and lstLaunch. Update runs backgroundWorker3, which
 * matches WebData against MainData by file name and date, downloads new or changed entries,
 * unpacks packages with 7za, and then reruns both scans. Start Test writes bzrdl.cfg from the
 * bzone.cfg template and starts bzone.exe.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Data;
using System.Threading;

using System.Runtime.Serialization;

namespace BZRebuildDevLauncher
{
    /// <summary>
    /// Root JSON shape, both as parsed from data.php and as rebuilt from disk by backgroundWorker2.
    /// </summary>
    [DataContract]
    public class BZRDL_Data
    {
        [DataMember]
        public List<BZRDL_Package> packages { get; set; }

        [DataMember]
        public List<BZRDL_PackageLaunch> launches { get; set; }
    }
    [DataContract]
    public class BZRDL_Package
    {
        [DataMember]
        public String file { get; set; }

        /// <summary>
        /// Unix time in seconds; it is also written to the name + ".date" sidecar, and only
        /// equality with the web value decides whether a download is skipped.
        /// </summary>
        [DataMember]
        public int date { get; set; }

        public override string ToString()
        {
            // A DateTime built this way has Kind Unspecified, and ToLocalTime treats that as UTC,
            // so date 86400 is 1970/01/02 00:00:00 UTC and is shown shifted to the local zone.
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dtDateTime = dtDateTime.AddSeconds(date);
            return dtDateTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss") + " - " + file;
        }
    }
    /// <summary>
    /// Inherits file and date so launches go through the same compare and download logic as
    /// packages.
    /// </summary>
    [DataContract]
    public class BZRDL_PackageLaunch : BZRDL_Package
    {
        [DataMember]
        public BZRDL_Launch launchData { get; set; }

        public override string ToString()
        {
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dtDateTime = dtDateTime.AddSeconds(date);
            return dtDateTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss") + " - " + file + " - " + launchData.ToString();
        }
    }
    /// <summary>
    /// Contents of one downloaded launch file: packages are folder names under BZRDL/files, and
    /// mission is passed to the game on its command line.
    /// </summary>
    [DataContract]
    public class BZRDL_Launch
    {
        [DataMember]
        public String name { get; set; }

        [DataMember]
        public List<String> packages { get; set; }

        [DataMember]
        public String mission { get; set; }

        public override string ToString()
        {
            return name + " - [" + String.Join(",", packages) + "] - \"" + mission + "\"";
        }
    }

    public partial class frmMain : Form
    {
        /// <summary>
        /// Base URL for data.php and the launches/ and packages/ downloads, read from the
        /// application-scoped setting.
        /// </summary>
        string WebRoot = Properties.Settings.Default.WebRoot;

        String LocalDir;
        String DataDir;
        String FileDir;
        String PackageDir;
        String LaunchDir;

        /// <summary>
        /// MainData is rebuilt by backgroundWorker2 and WebData by backgroundWorker1;
        /// backgroundWorker3 reads both, so it must run after both scans.
        /// </summary>
        BZRDL_Data MainData;
        BZRDL_Data WebData;

        public frmMain()
        {
            InitializeComponent();
        }


        private void frmMain_Load(object sender, EventArgs e)
        {
            // Local Directorys
            this.LocalDir = Directory.GetCurrentDirectory();
            // Paths are joined with "/", which Windows file APIs accept alongside "\".
            this.DataDir = LocalDir + "/BZRDL";
            this.FileDir = DataDir + "/files";
            this.PackageDir = DataDir + "/packages";
            this.LaunchDir = DataDir + "/launches";

            // create dirs
            if (!Directory.Exists(DataDir)) { Directory.CreateDirectory(DataDir); }
            // The folders must exist before backgroundWorker2 starts, because Directory.GetFiles
            // and GetDirectories throw on a missing folder.
            if (!Directory.Exists(FileDir)) { Directory.CreateDirectory(FileDir); }
            if (!Directory.Exists(PackageDir)) { Directory.CreateDirectory(PackageDir); }
            if (!Directory.Exists(LaunchDir)) { Directory.CreateDirectory(LaunchDir); }

            // start the web data udpate
            backgroundWorker1.RunWorkerAsync();

            // start the local data update
            backgroundWorker2.RunWorkerAsync();
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // Ignored while an update runs or before the first web fetch has set WebData, since
            // backgroundWorker3 walks WebData.launches.
            if (backgroundWorker3.IsBusy || this.WebData == null) { return; }
            backgroundWorker3.RunWorkerAsync();
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // DoWork runs on a pool thread, so every control change goes through Invoke onto the
            // UI thread.
            pbDownload.Invoke((MethodInvoker)delegate
            {
                pbDownload.Value = 50;
            });

            // fetch data shtuff
            string url = WebRoot + "/data.php";

            // Network or JSON errors escape DoWork and reach backgroundWorker_RunWorkerCompleted
            // as e.Error.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Method = "GET";
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                Stream receiveStream = response.GetResponseStream();
                this.WebData = SerializationExtensions.LoadJson<BZRDL_Data>(receiveStream);
            }
            
            lstWeb.Invoke((MethodInvoker)delegate
            {
                // Binding the list shows each entry through its ToString override.
                lstWeb.DataSource = this.WebData.packages;
                lstWeb.Refresh();
            });

            pbDownload.Invoke((MethodInvoker)delegate
            {
                pbDownload.Value = 100;
            });
            System.Threading.Thread.Sleep(1000);
            pbDownload.Invoke((MethodInvoker)delegate
            {
                pbDownload.Value = 0;
            });
        }

        /// <summary>
        /// Shared completion handler for backgroundWorker1 and backgroundWorker3; it only acts when
        /// DoWork threw, resetting the bar and showing the message.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null) { return; }
            pbDownload.Invoke((MethodInvoker)delegate
            {
                pbDownload.Value = 0;
                MessageBox.Show(e.Error.Message);
            });
        }

        private void backgroundWorker2_DoWork(object sender, DoWorkEventArgs e)
        {
            this.MainData = new BZRDL_Data();
            this.MainData.packages = new List<BZRDL_Package>();
            this.MainData.launches = new List<BZRDL_PackageLaunch>();

            // local launches shtuff
            string[] files = Directory.GetFiles(LaunchDir);

            // Entries are grouped by the name without its last extension, so the downloaded
            // "alpha" and its sidecar "alpha.date" both land in key "alpha".
            Dictionary<string, BZRDL_PackageLaunch> launches = new Dictionary<string, BZRDL_PackageLaunch>();

            foreach (string file in files)
            {
                string f = Path.GetFileName(file);
                string fn = Path.GetFileNameWithoutExtension(f);
                string fe = Path.GetExtension(f);

                if (fe == ".date")
                {
                    if (!launches.ContainsKey(fn)) { launches[fn] = new BZRDL_PackageLaunch(); }
                    // Int32.Parse throws on a malformed sidecar, which ends the whole scan.
                    launches[fn].date = Int32.Parse(File.ReadAllText(file));
                }
                else
                {
                    if (!launches.ContainsKey(fn)) { launches[fn] = new BZRDL_PackageLaunch(); }
                    launches[fn].file = fn;
                    // The file is reopened by its key, so the JSON is read only when the launch
                    // file's own name has no extension.
                    using (StreamReader reader = File.OpenText(LaunchDir + "/" + fn))
                    {
                        launches[fn].launchData = SerializationExtensions.LoadJson<BZRDL_Launch>(reader.BaseStream);
                    }
                }
            }

            this.MainData.launches = launches.Values.ToList();

            // local packages shtuff
            files = Directory.GetFiles(PackageDir);

            // A package takes its date from the sidecar in PackageDir and its file from the
            // unpacked folder in FileDir, because the archive is deleted after extraction;
            // "pkg.7z.date" and folder "pkg.7z" both give key "pkg.7z". A folder without a sidecar
            // keeps date 0.
            Dictionary<string, BZRDL_Package> packages = new Dictionary<string, BZRDL_Package>();

            foreach (string file in files)
            {
                string f = Path.GetFileName(file);
                string fn = Path.GetFileNameWithoutExtension(f);
                string fe = Path.GetExtension(f);

                if (fe == ".date")
                {
                    if (!packages.ContainsKey(fn)) { packages[fn] = new BZRDL_Package(); }
                    packages[fn].date = Int32.Parse(File.ReadAllText(file));
                }
            }

            files = Directory.GetDirectories(FileDir);
            foreach (string dir in files)
            {
                string d = Path.GetFileName(dir);

                if (!packages.ContainsKey(d)) { packages[d] = new BZRDL_Package(); }
                packages[d].file = d;
            }

            this.MainData.packages = packages.Values.ToList();

            lstLocal.Invoke((MethodInvoker)delegate
            {
                lstLocal.DataSource = this.MainData.packages;
                lstLocal.Refresh();
            });

            lstLaunch.Invoke((MethodInvoker)delegate
            {
                lstLaunch.DataSource = this.MainData.launches;
                lstLaunch.Refresh();
            });
        }

        private void backgroundWorker3_DoWork(object sender, DoWorkEventArgs e)
        {
            Queue<BZRDL_Package> queue = new Queue<BZRDL_Package>();

            // loop through missing launches
            foreach (BZRDL_PackageLaunch infoWeb in this.WebData.launches)
            {
                // Linear search by file name; an entry is queued when no local match exists or the
                // dates differ, so an older web date is downloaded too.
                bool found = false;

                foreach (BZRDL_PackageLaunch infoLocal in this.MainData.launches)
                {
                    if (infoWeb.file == infoLocal.file)
                    {
                        if (infoWeb.date != infoLocal.date)
                        {
                            queue.Enqueue(infoWeb);
                        }
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    queue.Enqueue(infoWeb);
                }
            }

            // download missing of old
            using (WebClient client = new WebClient())
            {
                // Count is captured before the loop because Dequeue shrinks the queue.
                int countItems = queue.Count;

                for (int i = 0; i < countItems; i++)
                {
                    BZRDL_Package data = queue.Dequeue();

                    // only plain file names may reach the file system
                    if (String.IsNullOrEmpty(data.file) || data.file.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || data.file.Trim('.').Length == 0) { continue; }

                    String fileLocation = LaunchDir + "/" + data.file;

                    // Removing the old file and its sidecar first means a failed download leaves
                    // neither, so the next Update treats the entry as missing and retries it.
                    if (File.Exists(fileLocation)) { File.Delete(fileLocation); }
                    if (File.Exists(fileLocation + ".date")) { File.Delete(fileLocation + ".date"); }

                    client.DownloadFile(WebRoot + "/launches/" + data.file, fileLocation);

                    // The sidecar is written only after the download returns, recording the web
                    // date so the next comparison matches.
                    StreamWriter date = File.CreateText(fileLocation + ".date");
                    date.Write(data.date.ToString());
                    date.Close();

                    pbDownload.Invoke((MethodInvoker)delegate
                    {
                        // Integer division: with 3 launches the step is 100/4 = 25, giving 50, 75
                        // and 100 after each item.
                        pbDownload.Value = (100 / (countItems + 1)) * (i + 2); ;
                    });
                }





                // loop through missing packages
                queue = new Queue<BZRDL_Package>();
                foreach (BZRDL_Package infoWeb in this.WebData.packages)
                {
                    bool found = false;

                    foreach (BZRDL_Package infoLocal in this.MainData.packages)
                    {
                        if (infoWeb.file == infoLocal.file)
                        {
                            if (infoWeb.date != infoLocal.date)
                            {
                                queue.Enqueue(infoWeb);
                            }
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        queue.Enqueue(infoWeb);
                    }
                }


                // download missing of old
                countItems = queue.Count;

                pbDownload.Invoke((MethodInvoker)delegate
                {
                    // Each package counts as two steps, download and unpack; with 2 packages the
                    // step is 100/5 = 20, so the bar starts at 20, then goes 40 and 60 for the
                    // first package and 60 and 80 for the second.
                    pbDownload.Value = (100 / (countItems*2 + 1));
                });

                for (int i = 0; i < countItems; i++)
                {
                    BZRDL_Package data = queue.Dequeue();

                    // only plain file names may reach the file system and the unpacker
                    if (String.IsNullOrEmpty(data.file) || data.file.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || data.file.Trim('.').Length == 0) { continue; }

                    String fileLocation = PackageDir + "/" + data.file;

                    if (File.Exists(fileLocation)) { File.Delete(fileLocation); }
                    if (File.Exists(fileLocation + ".date")) { File.Delete(fileLocation + ".date"); }

                    client.DownloadFile(WebRoot + "/packages/" + data.file, fileLocation);

                    StreamWriter date = File.CreateText(fileLocation + ".date");
                    date.Write(data.date.ToString());
                    date.Close();

                    pbDownload.Invoke((MethodInvoker)delegate
                    {
                        pbDownload.Value = (100 / (countItems*2 + 1)) * (i + 2); ;
                    });


                    // The target folder is cleared and recreated so files absent from the new
                    // archive do not linger.
                    if (Directory.Exists(FileDir + "/" + data.file)) { Directory.Delete(FileDir + "/" + data.file, true); }
                    Directory.CreateDirectory(FileDir + "/" + data.file);
                    // 7za.exe must sit in DataDir; it runs in PackageDir so the archive is named
                    // bare and "..\files\name" resolves to FileDir. Here x extracts with paths, -o
                    // sets the output folder and -y answers prompts. Extraction finishes before
                    // the next package starts.
                    using (Process process = Process.Start(new ProcessStartInfo()
                    {
                        Arguments = "x \"" + data.file + "\" -o\"..\\files\\" + data.file + "\" *.* -r -y",
                        FileName = DataDir + "/7za.exe",
                        WorkingDirectory = PackageDir,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true,
                    }))
                    {
                        process.WaitForExit();
                    }

                    // Only the sidecar and the unpacked folder stay, which is exactly what
                    // backgroundWorker2 reads back.
                    if (File.Exists(fileLocation)) { File.Delete(fileLocation); }

                    pbDownload.Invoke((MethodInvoker)delegate
                    {
                        pbDownload.Value = (100 / (countItems*2 + 1)) * (i + 3); ;
                    });
                }

                // After a one-second pause the bar resets and both scans rerun, so the lists show
                // the new state; backgroundWorker3 is still busy meanwhile, so Update stays
                // blocked until this method returns.
                System.Threading.Thread.Sleep(1000);
                pbDownload.Invoke((MethodInvoker)delegate
                {
                    pbDownload.Value = 0;
                });







                // start the web data udpate
                backgroundWorker1.RunWorkerAsync();

                // start the local data update
                backgroundWorker2.RunWorkerAsync();
            }
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // The selected item is the bound object from MainData.launches, so no lookup is
            // needed.
            BZRDL_PackageLaunch launch = (BZRDL_PackageLaunch)lstLaunch.SelectedItem;

            if (launch == null) { return; }

            String config = this.LocalDir + "/bzrdl.cfg";
            if (File.Exists(config)) { File.Delete(config); }

            // The template in DataDir must contain the "<PACKS HERE>" marker, which is replaced
            // with one line per package.
            String dataStr = File.ReadAllText(DataDir + "/bzone.cfg");

            // Packages are emitted in reverse order: ["a","b"] gives the line for b, then CRLF,
            // then the line for a, each as AddDirRecurse("@rootdir\BZRDL\files\name"); with two
            // leading tabs.
            dataStr = dataStr.Replace("<PACKS HERE>", String.Join("\r\n", launch.launchData.packages.Select(dr => "\t\tAddDirRecurse(\"@rootdir\\BZRDL\\files\\" + dr + "\");").Reverse()));

            StreamWriter cfg = File.CreateText(config);
            cfg.Write(dataStr);
            cfg.Close();

            ProcessStartInfo startInfo = new ProcessStartInfo();
            // The config name is relative to the working directory set below; mission and the text
            // box are appended unquoted, so mission "m01" with the default text gives "/config
            // bzrdl.cfg m01 /win /nointro".
            startInfo.Arguments = "/config bzrdl.cfg " + launch.launchData.mission + " " + txtArgs.Text;
            startInfo.FileName = LocalDir + "/bzone.exe";
            startInfo.WorkingDirectory = LocalDir;
            startInfo.CreateNoWindow = false;

            // Disposing only releases the process handle; the game keeps running and the launcher
            // does not wait for it.
            using (Process exeProcess = Process.Start(startInfo))
            {
            }
        }
    }
}
