using System;
using System.IO;

namespace GVDownloader.Common {
    public class FileUtil {
        // Size in bytes, 0 when the file does not exist.
        public static long GetSize(String filename) {
            return File.Exists(filename) ? new FileInfo(filename).Length : 0;
        }
    }
}
