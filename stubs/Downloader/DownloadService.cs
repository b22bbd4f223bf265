// Stand-in for the Downloader package's DownloadService, which no registry here serves: it
// downloads the file for real in one request.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Downloader
{
    public class DownloadService
    {
        private readonly DownloadConfiguration _configuration;
        private volatile bool _cancelled;
        private volatile WebRequest _request;

        public DownloadService() : this(new DownloadConfiguration())
        {
        }

        public DownloadService(DownloadConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Raised once on every outcome: Error is set on failure, Cancelled after CancelAsync.
        /// </summary>
        public event AsyncCompletedEventHandler DownloadFileCompleted;

        /// <summary>
        /// Tries once and then MaxTryAgainOnFailover times more; never throws at the caller.
        /// </summary>
        public Task DownloadFileTaskAsync(string url, string fileName)
        {
            return Task.Run(() =>
            {
                Exception error = null;
                for (var attempt = 0; attempt <= _configuration.MaxTryAgainOnFailover && !_cancelled; attempt++)
                {
                    try
                    {
                        Download(url, fileName);
                        error = null;
                        break;
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                }

                DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(_cancelled ? null : error, _cancelled, null));
            });
        }

        public void CancelAsync()
        {
            _cancelled = true;
            _request?.Abort();
        }

        private void Download(string url, string fileName)
        {
            // Fetches the whole file in one request, without using ChunkCount, ParallelDownload or
            // RangeDownload. The Downloader package instead splits a download into ranged chunk
            // requests when the server supports them.
            var request = WebRequest.Create(url);
            request.Timeout = _configuration.Timeout;
            if (request is HttpWebRequest httpRequest)
            {
                httpRequest.ReadWriteTimeout = _configuration.Timeout;
            }
            _request = request;

            using (var response = request.GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(fileName))
            {
                var buffer = new byte[_configuration.BufferBlockSize];
                int read;
                while (!_cancelled && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                }
            }
        }
    }
}
