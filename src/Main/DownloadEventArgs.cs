/*
 * Event data for the four notices a VideoDownloader raises. Each carries the downloader and the
 * TransferStatistics current when the notice was built, and the error notice adds the exception.
 */
using System;

namespace GVDownloader.Main {
    public class DownloadEventArgs : EventArgs {
        public VideoDownloader Download;
        public TransferStatistics Statistics;

        public DownloadEventArgs(VideoDownloader Download, TransferStatistics Statistics) {
            this.Download = Download;
            this.Statistics = Statistics;
        }
    }

    public class DownloadStartEventArgs : DownloadEventArgs {
        /// <summary>
        /// This reads Statistics at construction time. DownloadVideo replaces that object before
        /// starting, so a start notice carries the new transfer's counters.
        /// </summary>
        public DownloadStartEventArgs(VideoDownloader Download) : base(Download, Download.Statistics) {
        }
    }

    public class DownloadStopEventArgs : DownloadEventArgs {
        public DownloadStopEventArgs(VideoDownloader Download, TransferStatistics Statistics) : base(Download, Statistics) {
        }
    }

    public class DownloadProgressEventArgs : DownloadEventArgs {
        public DownloadProgressEventArgs(VideoDownloader Download, TransferStatistics Statistics) : base(Download, Statistics) {
        }
    }

    public class DownloadErrorEventArgs : DownloadEventArgs {
        public Exception e;

        /// <summary>
        /// The argument order differs from the base: exception, then statistics, then downloader.
        /// </summary>
        public DownloadErrorEventArgs(Exception e, TransferStatistics Statistics, VideoDownloader Download) : base(Download, Statistics) {
            this.e = e;
        }
    }
}
