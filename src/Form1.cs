/*
 * Downloads a new launcher installer to the temp folder, then replaces the installed launcher and
 * starts it, reporting each stage on the form. Form1_Load drives the whole sequence: download
 * progress events feed OnDownloadProgressChanged, then a thread-pool task stops running launcher
 * processes, runs the existing uninstaller, runs the installer and launches the result. Code
 * running off the UI thread reaches controls through Invoke or BeginInvoke. The total bar moves in
 * thirds: the download maps to 0–33, installing sets 67, and completion sets 100. Closing the
 * window is always cancelled, so the process ends through Environment.Exit.
 */
using Downloader;
using System.Diagnostics;

namespace LantaLin
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Starts at -1 so the first progress event never matches it and always passes the
        /// throttle.
        /// </summary>
        private int _lastProgressValue = -1;
        private DateTime _lastProgressUpdate = DateTime.MinValue;
        /// <summary>
        /// The throttle drops an event only when its value equals the last one and it arrives
        /// within this window.
        /// </summary>
        private readonly TimeSpan _progressThrottle = TimeSpan.FromMilliseconds(1);
        public Form1()
        {
            InitializeComponent();
        }

        private async void Form1_Load(object sender, EventArgs e)
        {
            var downloader = new DownloadService(new DownloadConfiguration
            {
                ChunkCount = 8,
                ParallelDownload = true,
                ClearPackageOnCompletionWithFailure = true
            });
            downloader.DownloadProgressChanged += OnDownloadProgressChanged;
            // Removes any file left from an earlier run, so the existence check after the download
            // reflects this download only.
            File.Delete(Path.GetTempPath() + "\\GalratixUpdate.exe");
            // The LANTALIN_UPDATE_URL environment variable, when set, overrides the built-in
            // download address.
            await downloader.DownloadFileTaskAsync(Environment.GetEnvironmentVariable("LANTALIN_UPDATE_URL") ?? "https://downloads.example/releases/Launcher%20Setup%200.1.7.exe", Path.GetTempPath() + "\\GalratixUpdate.exe");

            // A missing file is the only download failure checked here; the app shows an error and
            // exits with code 1.
            if (!File.Exists(Path.GetTempPath() + "\\GalratixUpdate.exe"))
            {
                MessageBox.Show("The updated launcher did not download successfully. Please check your internet connection, or update manually.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(1);
                return;
            }

            this.download_progress_label.Text = "Uninstalling previous version...";
            this.download_progress_bar.Value = 0;
            this.download_progress_bar.Style = ProgressBarStyle.Marquee;

            // kill launcher if its open
            Process[] procs = Process.GetProcessesByName("torilauncher");
            foreach (Process p in procs)
                p.Kill();
            // wait for all processes to end
            foreach (Process p in procs)
            {
                // Kill does not wait for the process to end, so each process is awaited before the
                // uninstaller touches its files.
                p.WaitForExit();
                p.Dispose();
            }

            // Runs on a thread-pool thread, so WaitForExit and Thread.Sleep do not freeze the
            // form; Invoke blocks until the UI thread has run each delegate.
            await Task.Run(() =>
            {
                var uninstallerPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "GalratixLauncher");

                // If the folder is missing, the uninstall is skipped but the installer below still
                // runs.
                if (Directory.Exists(uninstallerPath))
                {
                    var psi = new ProcessStartInfo
                    {
                        FileName = Path.Combine(uninstallerPath, "Update.exe"),
                        Arguments = "--uninstall \"" + uninstallerPath + "\"",
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };

                    try
                    {
                        using (Process proc = Process.Start(psi))
                        {
                            // The null-conditional call skips the wait if Start returns no
                            // process.
                            proc?.WaitForExit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The dialog is shown on the UI thread, and because Invoke blocks, Exit(1)
                        // runs only after it is dismissed.
                        this.Invoke(() =>
                        MessageBox.Show($"Something went wrong while installing the update:\n\n{ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error));
                        Environment.Exit(1);
                        return;
                    }
                }
                else
                {
                    // not installed
                    this.Invoke(() => download_progress_label.Text = "GalratixLauncher is not installed!");
                }

                this.Invoke(() =>
                {
                    this.download_progress_label.Text = "Installing update...";
                    this.download_progress_bar.Style = ProgressBarStyle.Marquee;
                    this.total_progress_bar.Value = 67;
                });

                // Runs the downloaded file with the /S argument and waits for it to exit before
                // the countdown starts.
                var newpsi = new ProcessStartInfo()
                {
                    FileName = Path.GetTempPath() + "\\GalratixUpdate.exe",
                    Arguments = "/S",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                try
                {
                    using Process proc = Process.Start(newpsi);
                    proc?.WaitForExit();
                }
                catch (Exception ex)
                {
                    this.Invoke(() =>
                        MessageBox.Show($"Something went wrong while installing the update:\n\n{ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error));
                    Environment.Exit(1);
                    return;
                }

                this.Invoke(new Action(() =>
                {
                    this.download_progress_label.Text = $"Update complete! Launching in 3 seconds...";
                    this.download_progress_bar.Style = ProgressBarStyle.Continuous;
                    this.download_progress_bar.Value = 100;
                    this.total_progress_bar.Value = 100;
                }));
                // The countdown is three one-second sleeps on the worker thread, each followed by
                // a label update.
                Thread.Sleep(1000);
                this.Invoke(new Action(() =>
                {
                    this.download_progress_label.Text = $"Update complete! Launching in 2 seconds...";
                }));
                Thread.Sleep(1000);
                this.Invoke(new Action(() =>
                {
                    this.download_progress_label.Text = $"Update complete! Launching in 1 seconds...";
                }));
                Thread.Sleep(1000);

                // Starts the launcher from its folder under LocalApplicationData and does not wait
                // for it.
                var startProcess = new ProcessStartInfo
                {
                    FileName = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Programs", "Galratix Launcher", "Galratix Launcher.exe"),
                    UseShellExecute = true,
                };
                Process.Start(startProcess);
                this.Invoke(new Action(() =>
                {
                    this.download_progress_label.Text = $"Update complete! Launching in 0 seconds...";
                    // Exits with code 0 from inside the UI-thread callback, right after setting
                    // the final label.
                    Environment.Exit(0);
                }));
            });
        }

        /// <summary>
        /// May run off the UI thread, so all control access goes through the local UpdateUi
        /// function.
        /// </summary>
        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // DownloadProgressChangedEventHandler runs in another thread (Async) not in UI thread
            double raw = e.ProgressPercentage;
            int value;
            // Readings of 1.0 or less are taken as fractions: 0.42 becomes 42, while 57.6 is
            // rounded to 58.
            if (raw <= 1.0)
            {
                // Fraction (0.0 - 1.0)
                value = (int)Math.Round(raw * 100.0);
            }
            else
            {
                // Already a percentage (0 - 100, maybe fractional)
                value = (int)Math.Round(raw);
            }

            // Clamps to the 0–100 range a ProgressBar with default bounds accepts, so setting
            // Value cannot throw.
            value = Math.Max(0, Math.Min(value, 100));

            // cheap throttle to avoid excessive UI updates
            var now = DateTime.UtcNow;
            if (value == _lastProgressValue && (now - _lastProgressUpdate) < _progressThrottle)
                return;
            _lastProgressValue = value;
            _lastProgressUpdate = now;

            // Invoke only when necessary (if this callback is off the UI thread)
            if (download_progress_bar.InvokeRequired)
            {
                // BeginInvoke queues the update without blocking the downloader thread.
                download_progress_bar.BeginInvoke(new Action(UpdateUi));
            }
            else
            {
                UpdateUi();
            }

            // UI-safe update
            void UpdateUi()
            {
                // Updates are ignored until some value above 90 has been seen; after that every
                // value is shown. For example, 40 is skipped, 95 sets the flag and shows 95, and
                // 100 shows "Verifying file...".
                if (value > 90)
                    _firstspike = true;
                if (!_firstspike)
                    return;
                download_progress_bar.Value = value;
                // Integer division keeps the download in the first third of the total bar: 100
                // gives 33 and 50 gives 16.
                total_progress_bar.Value = value / 3;
                download_progress_label.Text = $"Downloading... {value}%";
                if (value == 100)
                    download_progress_label.Text = "Verifying file...";
            }
        }

        /// <summary>
        /// Set by UpdateUi on the UI thread and never cleared.
        /// </summary>
        private bool _firstspike = false;

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // prevent the user from closing the form while the update runs
            e.Cancel = true;
        }
    }
}
