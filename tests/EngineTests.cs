/*
 * Drives the plug-in through GetVideo against addresses built by Env and waits for its Stop
 * notice. It also checks TransferStatistics' arithmetic and formatting directly.
 */
using System;
using System.Globalization;
using System.Threading;
using GVDownloader.Main;
using Xunit;

// The plug-in's reading of the stand-in's pages, and the statistics' rules.
public class EngineTests {
    static FileDownload Find(string Page) {
        VideoDownloader Plugin = (VideoDownloader)new GoogleVideoDownloader().Clone();
        Plugin.URL = Page;
        ManualResetEvent Stopped = new ManualResetEvent(false);
        Plugin.Stop += e => Stopped.Set();
        Plugin.GetVideo();
        // Only Stop releases the wait. An Error notice leaves it unset, so a failed fetch fails
        // this assert after 10 seconds instead of hanging.
        Assert.True(Stopped.WaitOne(10000));
        return Plugin.FileDownload;
    }

    [Fact]
    public void PluginFindsAddressNameAndLengthOrNothing() {
        FileDownload Video = Find(Env.Page(Env.Site, "a: b"));
        Assert.Equal(Env.Site + "videos/a%3A%20b.flv", Video.URL);
        Assert.Equal("a_ b.flv", Video.Filename);
        Assert.Equal(TimeSpan.FromSeconds(3725), Video.Duration);
        // When no video is found, the FileDownload keeps its empty default URL.
        Assert.Equal("", Find(Env.Page(Env.Site, "missing")).URL);
    }

    [Fact]
    public void StatisticsCountResumedBytesAndFormat() {
        // The invariant culture pins the decimal point used by DataLength and ToKBS.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        TransferStatistics Resumed = new TransferStatistics(300);
        Assert.Equal(0, Resumed.Progress(0));
        // The offset of 300 already counts, so 300 of 1000 is 30 percent before any Add.
        Assert.Equal(30, Resumed.Progress(1000));
        Resumed.Add(700);
        Assert.Equal(1000, Resumed.TransferSize);
        Assert.Equal(100, Resumed.Progress(1000));
        Assert.Equal("0 KB", TransferStatistics.DataLength(0));
        Assert.Equal("1.5 MB", TransferStatistics.DataLength(1.5 * 1024 * 1024));
        Assert.Equal("01:02:05", TransferStatistics.ToTimeString(TimeSpan.FromSeconds(3725)));
        Assert.Equal("12.35", TransferStatistics.ToKBS(12.345));
    }
}
