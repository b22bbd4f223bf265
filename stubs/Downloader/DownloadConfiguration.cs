// Stand-in for the Downloader package's DownloadConfiguration, which no registry here serves.
// DownloadService reads BufferBlockSize, MaxTryAgainOnFailover and Timeout; it downloads in one
// request, so the chunking and parallel settings are kept only for their callers.
namespace Downloader
{
    public class DownloadConfiguration
    {
        public int BufferBlockSize { get; set; } = 8192;

        public int ChunkCount { get; set; } = 1;

        public int MaxTryAgainOnFailover { get; set; }

        public bool ParallelDownload { get; set; }

        public int ParallelCount { get; set; } = 1;

        /// <summary>
        /// Milliseconds allowed for connecting and for each read, not for the whole file.
        /// </summary>
        public int Timeout { get; set; } = 100000;

        public bool RangeDownload { get; set; }

        public long MinimumSizeOfChunking { get; set; }

        public bool ReserveStorageSpaceBeforeStartingDownload { get; set; }
    }
}
