// Stand-in for the video site the program is named after, which is gone: an HTTP server on 127.0.0.1
// that serves, for each .flv file in a folder, a page in the site's manner (title, player taking the
// URL-encoded videoUrl= address, play length from the file's onMetaData duration) and the file itself,
// honouring Range requests. Usage: mono VideoSite.exe <folder> <port> [KB/s limit]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace GVDownloader.Stubs {
    public class VideoSite {
        private String Folder;
        private int Limit;
        private HttpListener Listener = new HttpListener();

        public VideoSite(String Folder, int Port, int Limit) {
            this.Folder = Folder;
            this.Limit = Limit;
            this.Listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", Port));
        }

        public static void Main(String[] args) {
            VideoSite Site = new VideoSite(args[0], int.Parse(args[1]), args.Length > 2 ? int.Parse(args[2]) : 0);
            Site.Start();
            foreach(String File in Directory.GetFiles(args[0], "*.flv")) {
                Console.WriteLine("http://127.0.0.1:{0}/videoplay?docid={1}", args[1], Uri.EscapeDataString(Path.GetFileNameWithoutExtension(File)));
            }
            Console.WriteLine("Serving; Ctrl+C stops.");
        }

        public void Start() {
            this.Listener.Start();
            new Thread(new ThreadStart(Listen)).Start();
        }

        public void Stop() {
            this.Listener.Close();
        }

        private void Listen() {
            try {
                while(true) {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(Serve), this.Listener.GetContext());
                }
            } catch(Exception) {
                // the listener was closed
            }
        }

        private void Serve(Object State) {
            HttpListenerContext Context = (HttpListenerContext)State;
            try {
                String PathName = Context.Request.Url.AbsolutePath;
                if(PathName == "/videoplay") {
                    ServePage(Context, Context.Request.QueryString["docid"]);
                } else if(PathName.StartsWith("/videos/")) {
                    ServeFile(Context, Path.Combine(this.Folder, Path.GetFileName(Uri.UnescapeDataString(PathName.Substring(8)))));
                } else {
                    Context.Response.StatusCode = 404;
                }
                Context.Response.Close();
            } catch(Exception) {
                Context.Response.Abort();
            }
        }

        private void ServePage(HttpListenerContext Context, String Id) {
            String File = Path.Combine(this.Folder, Path.GetFileName(Id + ".flv"));
            String Page;
            if(Id == null || !System.IO.File.Exists(File)) {
                Page = "<html><head><title>Video not found - Google Video</title></head><body>This video is not available.</body></html>";
            } else {
                String Video = Context.Request.Url.GetLeftPart(UriPartial.Authority) + "/videos/" + Uri.EscapeDataString(Id + ".flv");
                TimeSpan Length = TimeSpan.FromSeconds(Math.Round(Duration(File)));
                Page = String.Format("<html><head><title>{0} - Google Video</title></head><body>\n"
                    + "<embed type=\"application/x-shockwave-flash\" src=\"/player.swf?videoUrl={1}&amp;autoPlay=true\" width=\"400\" height=\"326\"></embed>\n"
                    + "<div>{0} - <span id=\"duration\">{2:00}:{3:00}:{4:00}</span></div></body></html>",
                    WebUtility.HtmlEncode(Id), Uri.EscapeDataString(Video), (int)Length.TotalHours, Length.Minutes, Length.Seconds);
            }
            byte[] Body = Encoding.UTF8.GetBytes(Page);
            Context.Response.ContentType = "text/html; charset=utf-8";
            Context.Response.ContentLength64 = Body.Length;
            Context.Response.OutputStream.Write(Body, 0, Body.Length);
        }

        private void ServeFile(HttpListenerContext Context, String File) {
            if(!System.IO.File.Exists(File)) {
                Context.Response.StatusCode = 404;
                return;
            }
            using(FileStream Input = System.IO.File.OpenRead(File)) {
                long Offset = 0;
                String Range = Context.Request.Headers["Range"];
                // Only an open-ended range of the form bytes=N- is honoured. Other forms, such as
                // bytes=0-99, a suffix range or several ranges, get the whole file with 200,
                // whereas HTTP range rules send just the part asked for.
                if(Range != null && Range.StartsWith("bytes=") && Range.EndsWith("-")) {
                    Offset = long.Parse(Range.Substring(6, Range.Length - 7));
                    if(Offset >= Input.Length) {
                        Context.Response.StatusCode = 416;
                        return;
                    }
                    Context.Response.StatusCode = 206;
                    Context.Response.AddHeader("Content-Range", String.Format("bytes {0}-{1}/{2}", Offset, Input.Length - 1, Input.Length));
                }
                Context.Response.ContentType = "video/x-flv";
                Context.Response.ContentLength64 = Input.Length - Offset;
                Input.Seek(Offset, SeekOrigin.Begin);
                byte[] Buffer = new byte[8192];
                int Read;
                while((Read = Input.Read(Buffer, 0, Buffer.Length)) > 0) {
                    Context.Response.OutputStream.Write(Buffer, 0, Read);
                    if(this.Limit > 0) {
                        Thread.Sleep(Read * 1000 / (this.Limit * 1024));
                    }
                }
            }
        }

        // The AMF0 number after the "duration" key of the FLV's onMetaData tag, in seconds.
        private static double Duration(String File) {
            byte[] Head = new byte[65536];
            int Length;
            using(FileStream Input = System.IO.File.OpenRead(File)) {
                Length = Input.Read(Head, 0, Head.Length);
            }
            byte[] Key = Encoding.ASCII.GetBytes("duration");
            for(int i = 0; i + Key.Length + 9 <= Length; i++) {
                int k = 0;
                while(k < Key.Length && Head[i + k] == Key[k]) {
                    k++;
                }
                // The byte after the key must be AMF0's number marker 0, followed by a big-endian
                // double. Only the first 64 KB are searched, unlike a full FLV reader, and a file
                // without the key gives 0.
                if(k == Key.Length && Head[i + k] == 0) {
                    byte[] Number = new byte[8];
                    Array.Copy(Head, i + k + 1, Number, 0, 8);
                    Array.Reverse(Number);
                    return BitConverter.ToDouble(Number, 0);
                }
            }
            return 0;
        }
    }
}
