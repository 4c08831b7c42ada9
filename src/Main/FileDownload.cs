/*
 * A video found on a page: its address, a file name, its byte size and its play length.
 */
using System;

namespace GVDownloader.Main {
    public class FileDownload {
        public String Filename = null;
        public String URL = "";
        public long Size = 0;
        public TimeSpan Duration = TimeSpan.Zero;
    }
}
