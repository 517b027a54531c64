// Stand-in for the NuGet package Downloader, which no registry here serves: only the members
// that LantaLin calls. It fetches the file in one stream through the framework's WebClient
// (the configuration's ChunkCount and ParallelDownload are not used) and raises progress as bytes arrive.
// A failed download (an error answer, or a body shorter than its Content-Length) throws nothing;
// its file is deleted only when ClearPackageOnCompletionWithFailure is set.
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
        public bool ClearPackageOnCompletionWithFailure { get; set; }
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
        private readonly DownloadConfiguration _options;

        public DownloadService(DownloadConfiguration options)
        {
            _options = options;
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
                    if (long.TryParse(client.ResponseHeaders[HttpResponseHeader.ContentLength], out var length) && new FileInfo(fileName).Length < length)
                        throw new WebException("The download ended before its Content-Length.");
                }
                catch (WebException)
                {
                    if (_options.ClearPackageOnCompletionWithFailure)
                        File.Delete(fileName);
                }
            }
        }
    }
}
