/*
 * Base for site plug-ins. GetVideo reads the page at URL and stores what FindVideo makes of it;
 * DownloadVideo then appends that video's bytes to a file. Each job runs on its own background
 * thread. Start is raised on the calling thread before the worker starts, Progress after each
 * block, then Stop or Error from the worker. DownloadVideo reads FileDownload, so GetVideo must
 * have finished first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using GVDownloader.Settings;

namespace GVDownloader.Main {
    public abstract class VideoDownloader : ICloneable {
        public delegate void StartProcess(DownloadStartEventArgs e);
        public delegate void StopProcess(DownloadStopEventArgs e);
        public delegate void ErrorProcess(DownloadErrorEventArgs e);
        public delegate void ProgressNotification(DownloadProgressEventArgs e);

        public event StartProcess Start;
        public event StopProcess Stop;
        public event ErrorProcess Error;
        public event ProgressNotification Progress;

        public String Name = null;
        public String SearchString = null;
        public String URL = null;
        public ProxySettings ProxySettings = null;
        /// <summary>
        /// Replaced by each DownloadVideo; clones get their own.
        /// </summary>
        public TransferStatistics Statistics = new TransferStatistics(0);
        public FileDownload FileDownload = null;

        private ThreadStart Job = null;
        private String Filename = null;
        /// <summary>
        /// Written by Cancel on another thread and polled by the worker between reads.
        /// </summary>
        private volatile bool Cancelled = false;
        /// <summary>
        /// Kept so that Cancel can abort a response wait or a read that is blocking.
        /// </summary>
        private HttpWebRequest Request = null;

        // Finds the video in the page read from URL; an empty URL when there is none.
        protected abstract FileDownload FindVideo(String Page);

        /// <summary>
        /// The copy shares the event subscribers, name and settings, but gets new statistics and no
        /// found video, so it can run its own job beside the original.
        /// </summary>
        public Object Clone() {
            VideoDownloader Copy = (VideoDownloader)this.MemberwiseClone();
            Copy.Statistics = new TransferStatistics(0);
            Copy.FileDownload = null;
            return Copy;
        }

        public override String ToString() {
            return this.Name;
        }

        public void GetVideo() {
            Begin(new ThreadStart(Locate));
        }

        /// <summary>
        /// The offset only seeds the statistics. The Range start is the file's length when Fetch
        /// opens it, so to start over the file must be emptied first.
        /// </summary>
        public void DownloadVideo(String filename, long offset) {
            this.Filename = filename;
            this.Statistics = new TransferStatistics(offset);
            Begin(new ThreadStart(Fetch));
        }

        public void Cancel() {
            this.Cancelled = true;
            HttpWebRequest Current = this.Request;
            if(Current != null) {
                Current.Abort();
            }
        }

        /// <summary>
        /// Cancelled is cleared before Start is raised, so a Cancel from a Start handler still
        /// stops the job at Transfer's first check.
        /// </summary>
        private void Begin(ThreadStart Work) {
            this.Job = Work;
            this.Cancelled = false;
            Raise(Start, new DownloadStartEventArgs(this));
            Thread Worker = new Thread(new ThreadStart(Run));
            Worker.IsBackground = true;
            Worker.Start();
        }

        private void Run() {
            try {
                this.Job();
                // A Stop handler that throws turns the finished job into an Error notice.
                Raise(Stop, new DownloadStopEventArgs(this, this.Statistics));
            } catch(Exception e) {
                // After a Cancel, any exception is reported as Cancelled, for example the
                // WebException that an aborted request raises.
                Raise(Error, new DownloadErrorEventArgs(this.Cancelled ? new Exception("Cancelled.") : e, this.Statistics, this));
            }
        }

        // A handler on a window runs on the window's thread: Mono's controls are not to be touched from the work thread.
        // A window already closed is not told.
        private void Raise(Delegate Handlers, EventArgs e) {
            if(Handlers == null) {
                return;
            }
            foreach(Delegate Handler in Handlers.GetInvocationList()) {
                ISynchronizeInvoke Target = Handler.Target as ISynchronizeInvoke;
                System.Windows.Forms.Control Window = Target as System.Windows.Forms.Control;
                if(Window != null && Window.InvokeRequired && !Window.IsHandleCreated) {
                    continue;
                }
                try {
                    if(Target != null && Target.InvokeRequired) {
                        // Invoke blocks the worker until the window's thread has run the handler.
                        Target.Invoke(Handler, new Object[] { e });
                    } else {
                        Handler.DynamicInvoke(new Object[] { e });
                    }
                } catch(TargetInvocationException Failure) {
                    // DynamicInvoke wraps a handler's exception. The unwrapped exception reaches
                    // Run and becomes the Error notice.
                    throw Failure.InnerException;
                }
            }
        }

        private void Locate() {
            MemoryStream Page = new MemoryStream();
            Transfer(this.URL, 0, Page);
            this.FileDownload = FindVideo(Encoding.UTF8.GetString(Page.ToArray()));
        }

        private void Fetch() {
            // Append creates the file or positions at its end, so File.Length is the count of
            // bytes already there.
            using(FileStream File = new FileStream(this.Filename, FileMode.Append, FileAccess.Write)) {
                Transfer(this.FileDownload.URL, File.Length, File);
            }
        }

        private void Transfer(String Address, long Offset, Stream Output) {
            this.Request = (HttpWebRequest)WebRequest.Create(Address);
            if(this.ProxySettings != null) {
                this.Request.Proxy = new WebProxy(this.ProxySettings.Host, this.ProxySettings.Port);
            }
            if(Offset > 0) {
                this.Request.AddRange(Offset);
            }
            if(this.Cancelled) {
                throw new Exception("Cancelled.");
            }
            using(WebResponse Response = this.Request.GetResponse()) {
                // ContentLength counts only the part sent, so 300 bytes on disk plus 700 sent
                // gives a size of 1000. An unknown length (-1) leaves Size unchanged.
                if(this.FileDownload != null && Response.ContentLength > 0) {
                    this.FileDownload.Size = Offset + Response.ContentLength;
                }
                Stream Input = Response.GetResponseStream();
                byte[] Buffer = new byte[16384];
                int Read;
                // Checked before each read, so a cancel ends the loop after the current block.
                while(!this.Cancelled && (Read = Input.Read(Buffer, 0, Buffer.Length)) > 0) {
                    Output.Write(Buffer, 0, Read);
                    this.Statistics.Add(Read);
                    Raise(Progress, new DownloadProgressEventArgs(this, this.Statistics));
                }
            }
            // A loop that ended by cancelling still throws, so Run raises Error, not Stop.
            if(this.Cancelled) {
                throw new Exception("Cancelled.");
            }
        }
    }
}
