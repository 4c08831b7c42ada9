/*
 * Reads a video page's HTML for the player's videoUrl= parameter and builds a FileDownload from
 * it. The FileDownload holds the decoded address, a file name made from the page title and, if the
 * page shows it, the play length. A page without the parameter gives a FileDownload whose URL is
 * empty.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace GVDownloader.Main {
    // The plug-in for the site the program is named after: its player takes the video file's address as videoUrl=.
    public class GoogleVideoDownloader : VideoDownloader {
        public GoogleVideoDownloader() {
            this.Name = "Google Video";
            this.SearchString = "video.google.com";
        }

        protected override FileDownload FindVideo(String Page) {
            FileDownload Video = new FileDownload();
            // The value stops at &, a quote or whitespace, so it ends before the next player
            // parameter. It is URL-encoded in the page.
            Match Address = Regex.Match(Page, "videoUrl=([^&\"'\\s]+)");
            if(!Address.Success) {
                return Video;
            }
            Video.URL = Uri.UnescapeDataString(Address.Groups[1].Value);
            // The site's title suffix is dropped. A page with no title gives an empty string, and
            // the name then falls back to "video".
            String Title = WebUtility.HtmlDecode(Regex.Match(Page, "<title>(.*?)( - Google Video)?</title>", RegexOptions.Singleline).Groups[1].Value.Trim());
            // Characters that file systems reject become underscores, so "a: b" becomes "a_ b".
            foreach(char Unsafe in "\\/:*?\"<>|") {
                Title = Title.Replace(Unsafe, '_');
            }
            // A path such as /videos/a%3A%20b.flv gives ".flv". An address with no extension also
            // gets ".flv".
            String Extension = Path.GetExtension(new Uri(Video.URL).AbsolutePath);
            Video.Filename = (Title == "" ? "video" : Title) + (Extension == "" ? ".flv" : Extension);
            Match Duration = Regex.Match(Page, "<span id=\"duration\">([0-9:]+)</span>");
            if(Duration.Success) {
                Video.Duration = TimeSpan.Parse(Duration.Groups[1].Value);
            }
            return Video;
        }
    }
}
