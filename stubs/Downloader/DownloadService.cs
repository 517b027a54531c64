// Stand-in for the NuGet package Downloader, which no registry here serves: only the members
// that LantaLin calls. It fetches the file in one stream through the framework's WebClient
// (the configuration's ChunkCount and ParallelDownload are not used), raises progress as bytes arrive,
// and on a failed download throws nothing and leaves no file behind.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Downloader
{
    public class DownloadConfiguration
    {
        public int ChunkCount { get; set; }
        public bool ParallelDownload { get; set; }
    }

    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public DownloadProgressChangedEventArgs(double progressPercentage)
        {
            ProgressPercentage = progressPercentage;
        }

        public double ProgressPercentage { get; }
    }

    public class DownloadService
    {
        public DownloadService(DownloadConfiguration options)
        {
        }

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public async Task DownloadFileTaskAsync(string address, string fileName)
        {
            using (var client = new WebClient())
            {
                client.DownloadProgressChanged += (sender, e) =>
                    DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(e.ProgressPercentage));
                try
                {
                    await client.DownloadFileTaskAsync(address, fileName);
                }
                catch (WebException)
                {
                    File.Delete(fileName);
                }
            }
        }
    }
}
