// Stand-in for the outside programs that LantaLin runs, not the real ones: the downloaded
// installer (/S), the previous version's uninstaller (Update.exe --uninstall <its folder>)
// and the launcher. Each call appends a line, its own path and its arguments, to
// standin.log under LocalApplicationData; with /S it copies itself to the path that
// LantaLin starts the launcher from.
using System;
using System.IO;

namespace StandInProgram
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var self = typeof(Program).Assembly.Location;
            Directory.CreateDirectory(localAppData);
            File.AppendAllText(Path.Combine(localAppData, "standin.log"), self + " " + string.Join(" ", args) + Environment.NewLine);

            if (args.Length > 0 && args[0] == "/S")
            {
                var launcher = Path.Combine(localAppData, "Programs", "Galratix Launcher", "Galratix Launcher.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(launcher));
                File.Copy(self, launcher, true);
            }
        }
    }
}
