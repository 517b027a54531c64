/*
 * Runs the built program under Mono in a throwaway home folder, with a local HTTP listener serving
 * the download and StandInProgram.exe acting as uninstaller, installer and launcher. The
 * end-to-end tests then check the exit code, the temp folder and the order of the lines that
 * StandInProgram.exe appends to its log. RunProgram does the set-up and the waiting for every one
 * of them. The last two tests instead build the form in this process and call its private handlers
 * through reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DownloadProgressChangedEventArgs = Downloader.DownloadProgressChangedEventArgs;
using Xunit;

namespace LantaLin.Tests
{
    public class UpdateTests
    {
        private static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string StandIn = Path.Combine(Output, "StandInProgram.exe");
        /// <summary>
        /// Installer holds the bytes of StandInProgram.exe, so running it writes a log line;
        /// NotAProgram is plain text that cannot be started as a program.
        /// </summary>
        private static readonly byte[] Installer = File.ReadAllBytes(StandIn), NotAProgram = Encoding.ASCII.GetBytes("not a program");

        private class Run
        {
            public int ExitCode;
            public string Temp, LocalAppData;
            public string[] Log;
        }

        // Places the previous version's uninstaller (none for null) and an installer left from an earlier
        // run, serves the installer (a 404 for null) on 127.0.0.1, runs LantaLin.exe as a user does in
        // fresh HOME and TMPDIR folders, and reads the stand-in's log once it has logLines lines.
        private static Run RunProgram(byte[] uninstaller, byte[] installer, bool answerDialog, int logLines)
        {
            // A new Guid folder per call keeps runs apart, so one test's log or leftover files
            // cannot satisfy another's asserts.
            var home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // With XDG_DATA_HOME removed below, Mono resolves LocalApplicationData to
            // HOME/.local/share, which is why LocalAppData is built this way.
            var run = new Run { Temp = Path.Combine(home, "tmp"), LocalAppData = Path.Combine(home, ".local", "share") };
            Directory.CreateDirectory(run.Temp);
            // The leftover text file lets the tests check that a good download overwrites it and a
            // failed one leaves the folder empty.
            File.WriteAllBytes(Path.Combine(run.Temp, "GalratixUpdate.exe"), NotAProgram);
            if (uninstaller != null)
            {
                Directory.CreateDirectory(Path.Combine(run.LocalAppData, "GalratixLauncher"));
                File.WriteAllBytes(Path.Combine(run.LocalAppData, "GalratixLauncher", "Update.exe"), uninstaller);
            }

            // Binding to port 0 makes the system pick a free port; stopping the socket frees that
            // port for the HttpListener.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Only one request is answered, and its path is never checked, so any address
                // under the prefix gets the installer or the 404.
                listener.GetContextAsync().ContinueWith(request =>
                {
                    var response = request.Result.Response;
                    if (installer != null)
                        response.OutputStream.Write(installer, 0, installer.Length);
                    else
                        response.StatusCode = 404;
                    response.Close();
                });

                // UseShellExecute must be false for the EnvironmentVariables below to reach the
                // child process.
                var start = new ProcessStartInfo("mono", $"\"{Path.Combine(Output, "LantaLin.exe")}\"") { UseShellExecute = false };
                start.EnvironmentVariables["HOME"] = home;
                start.EnvironmentVariables["TMPDIR"] = run.Temp;
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                start.EnvironmentVariables["LANTALIN_UPDATE_URL"] = url + "Launcher%20Setup.exe";
                // Without this, an XDG_DATA_HOME set in the test environment would move
                // LocalApplicationData away from run.LocalAppData.
                start.EnvironmentVariables.Remove("XDG_DATA_HOME");
                using (var program = Process.Start(start))
                {
                    // Waits up to 60 one-second slices; when answerDialog is set, each slice the
                    // program is still running sends Return through xdotool to dismiss a dialog. A
                    // program that exits after 3 s gets at most three key presses.
                    for (var i = 0; i < 60 && !program.WaitForExit(1000); i++)
                        if (answerDialog)
                            Process.Start("xdotool", "key Return").WaitForExit();
                    Assert.True(program.HasExited);
                    run.ExitCode = program.ExitCode;
                }
            }

            var log = Path.Combine(run.LocalAppData, "standin.log");
            // Polls up to 100 times, 100 ms apart, because the log may still be growing after the
            // program exits; with logLines 0 the first read ends the loop, and a missing log reads
            // as empty.
            for (var i = 0; (run.Log = File.Exists(log) ? File.ReadAllLines(log) : new string[0]).Length < logLines && i < 100; i++)
                Thread.Sleep(100);
            return run;
        }

        [Fact]
        public void UpdateClosesTheLauncherUninstallsInstallsAndStartsTheNewLauncher()
        {
            // A copy of /bin/sleep named torilauncher gives a process of that name that only the
            // program under test can end early.
            var sleep = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "torilauncher");
            Directory.CreateDirectory(Path.GetDirectoryName(sleep));
            File.Copy("/bin/sleep", sleep);
            using (var launcher = Process.Start(sleep, "60"))
            {
                var run = RunProgram(Installer, Installer, answerDialog: false, logLines: 3);

                Assert.Equal(0, run.ExitCode);
                Assert.Equal(Installer, File.ReadAllBytes(Path.Combine(run.Temp, "GalratixUpdate.exe")));
                Assert.True(launcher.WaitForExit(5000));
                var uninstallFolder = Path.Combine(run.LocalAppData, "GalratixLauncher");
                Assert.Equal(3, run.Log.Length);
                // The line order proves the sequence: the uninstaller runs first, then the
                // installer, then the launcher that the /S run copied into place.
                Assert.Equal(Path.Combine(uninstallFolder, "Update.exe") + " --uninstall " + uninstallFolder, run.Log[0]);
                Assert.EndsWith("GalratixUpdate.exe /S", run.Log[1]);
                // StartsWith, because a log line is the path, a space and the joined arguments,
                // which leaves a trailing space when there are none.
                Assert.StartsWith(Path.Combine(run.LocalAppData, "Programs", "Galratix Launcher", "Galratix Launcher.exe"), run.Log[2]);
            }
        }

        [Fact]
        public void UpdateWithoutAPreviousVersionStillInstallsAndStartsTheLauncher()
        {
            var run = RunProgram(null, Installer, answerDialog: false, logLines: 2);

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(2, run.Log.Length);
            Assert.EndsWith("GalratixUpdate.exe /S", run.Log[0]);
            Assert.Contains("Galratix Launcher.exe", run.Log[1]);
        }

        [Fact]
        public void FailedDownloadShowsTheErrorAndExitsWithOne()
        {
            // The 404 must end with exit code 1, with no file left in the temp folder (not even
            // the leftover) and no program run.
            var run = RunProgram(Installer, null, answerDialog: true, logLines: 0);

            Assert.Equal(1, run.ExitCode);
            Assert.Empty(Directory.GetFiles(run.Temp));
            Assert.Empty(run.Log);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnUninstallerOrInstallerThatCannotStartShowsTheErrorAndExitsWithOne(bool uninstaller)
        {
            // true serves a good installer but places a text file as uninstaller; false places no
            // uninstaller and serves the text file as installer.
            var run = RunProgram(uninstaller ? NotAProgram : null, uninstaller ? Installer : NotAProgram, answerDialog: true, logLines: 0);

            Assert.Equal(1, run.ExitCode);
            Assert.Empty(run.Log);
        }

        private static T Member<T>(Form1 form, string name) =>
            (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>
        /// Handlers take (sender, e), so the form itself is passed as sender.
        /// </summary>
        private static void Call(Form1 form, string method, object e) =>
            typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new[] { form, e });

        [Fact]
        public void ProgressShowsOnlyOnceTheDownloadPassesNinetyPercent()
        {
            using (var form = new Form1())
            {
                var label = Member<Label>(form, "download_progress_label");
                // At 50% the label keeps its start text, since progress appears only past 90%.
                Call(form, "OnDownloadProgressChanged", new DownloadProgressChangedEventArgs(50));
                Assert.Equal("Starting download...", label.Text);

                Call(form, "OnDownloadProgressChanged", new DownloadProgressChangedEventArgs(95));
                Assert.Equal(95, Member<ProgressBar>(form, "download_progress_bar").Value);
                Assert.Equal(31, Member<ProgressBar>(form, "total_progress_bar").Value);
                Assert.Equal("Downloading... 95%", label.Text);

                Call(form, "OnDownloadProgressChanged", new DownloadProgressChangedEventArgs(100));
                Assert.Equal("Verifying file...", label.Text);
            }
        }

        [Fact]
        public void WindowRefusesToClose()
        {
            using (var form = new Form1())
            {
                // Cancel starts false, so a true value afterwards can only come from the handler.
                var closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
                Call(form, "Form1_FormClosing", closing);
                Assert.True(closing.Cancel);
            }
        }
    }
}
