/*
 * Drives the main window end to end through its own handlers against the local video servers from
 * Env. It covers startup from stored settings, the options dialog and proxy, locating pages,
 * downloading with resume, overwrite and cancel, the clipboard, and remoting. Each test builds a
 * window, arms Env.Answer before any handler that opens a modal dialog, and waits on the status
 * log through Env.WaitFor. The constructor clears stored settings first, so no test sees another
 * test's choices.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GVDownloader.Common;
using GVDownloader.Main;
using GVDownloader.UI;
using Xunit;
using Settings = GVDownloader.Settings.Settings;

// The window's jobs, through its own handlers, against the stand-in site.
public class WindowTests {
    /// <summary>
    /// xUnit creates a new instance for each test, so this runs before every test.
    /// </summary>
    public WindowTests() {
        Env.FreshSettings();
        // With the check on, touching a control from a thread other than its own throws. That
        // makes OnAnotherThread work fail if the window does not marshal back to the UI thread.
        Control.CheckForIllegalCrossThreadCalls = true;
    }

    [Fact]
    public void StartShowsPluginsAndStoredChoices() {
        // Settings are saved before the window is built, so the window must pick them up while
        // starting.
        Settings Stored = new Settings();
        Stored.PluginIndex = 1;
        Stored.wDownloaders = false;
        Stored.SaveSettings();
        using(MainWindow Window = Env.Window()) {
            ComboBox Plugins = Env.Get<ComboBox>(Window, "cbPlugins");
            Assert.Equal(new string[] { "Automatically detect...", "Google Video" }, Plugins.Items.Cast<object>().Select(i => i.ToString()));
            Assert.Equal(1, Plugins.SelectedIndex);
            Assert.False(Env.Get<Panel>(Window, "pDownloaders").Visible);
            Assert.True(Env.Get<Panel>(Window, "pStatusBar").Visible);
        }
    }

    [Fact]
    public void HiddenStatusPanelStaysHiddenAtNextStart() {
        using(MainWindow Window = Env.Window()) {
            // The click toggles the status panel off. Calling Close inside the using block runs
            // the window's closing code, which is expected to store the choice for the second
            // window to read.
            Env.Click(Window, "miwStatus_Click");
            Window.Close();
        }
        using(MainWindow Window = Env.Window()) {
            Assert.False(Env.Get<Panel>(Window, "pStatusBar").Visible);
            Assert.False(Env.Get<MenuItem>(Window, "miwStatus").Checked);
        }
    }

    [Fact]
    public void OptionsReachTheWindowAndOutliveIt() {
        TcpListener Proxy = new TcpListener(IPAddress.Loopback, 0);
        Proxy.Start();
        Task<string> Request = Task.Run(() => {
            using(TcpClient Client = Proxy.AcceptTcpClient()) {
                StreamReader Reader = new StreamReader(Client.GetStream());
                string First = Reader.ReadLine();
                while(Reader.ReadLine() != "") {
                }
                byte[] Answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nConnection: close\r\n\r\n<title>Proxied</title>videoUrl=http%3A%2F%2Fexample%2Fv.flv");
                Client.GetStream().Write(Answer, 0, Answer.Length);
                return First;
            }
        });
        using(MainWindow Window = Env.Window()) {
            // Hides the downloaders panel, so the stored wDownloaders checked below is expected to
            // be false.
            Env.Click(Window, "miwDownload_Click");
            // The step is armed before miOptions_Click, which blocks in the options dialog.
            Env.Answer(Dialog => {
                // A port that is not a number must be refused. The nested Answer closes the
                // refusal box, and the options dialog must stay open.
                Env.Get<TextBox>(Dialog, "tbProxyPort").Text = "none";
                Env.Answer(Refusal => Refusal.Close());
                Env.Get<Button>(Dialog, "btnOK").PerformClick();
                Assert.True(Dialog.Visible);
                Env.Get<CheckBox>(Dialog, "chkProxy").Checked = true;
                Env.Get<TextBox>(Dialog, "tbProxyHost").Text = "127.0.0.1";
                Env.Get<TextBox>(Dialog, "tbProxyPort").Text = ((IPEndPoint)Proxy.LocalEndpoint).Port.ToString();
                Env.Get<ComboBox>(Dialog, "cbPlugins").SelectedIndex = 1;
                Env.Get<Button>(Dialog, "btnOK").PerformClick();
            });
            Env.Click(Window, "miOptions_Click");
            // video.google.com is never contacted, because the proxy answers in its place.
            Assert.Equal("INFO||Location of 'Proxied.flv' found: http://example/v.flv", Env.Locate(Window, "http://video.google.com/videoplay?docid=1"));
            // Through a proxy the request line carries the absolute address, which shows the
            // request really went through it.
            Assert.Equal("GET http://video.google.com/videoplay?docid=1 HTTP/1.1", Request.Result);
            Window.Close();
        }
        // A fresh Settings loaded after Close shows what the window stored: refresh rate 1, proxy
        // on with the listener's port, plugin 1, downloaders hidden and status shown.
        Settings Stored = new Settings();
        Stored.LoadSettings();
        Assert.Equal(new object[] { 1, true, ((IPEndPoint)Proxy.LocalEndpoint).Port, 1, false, true },
            new object[] { Stored.RefreshRate, Stored.Proxy.Enabled, Stored.Proxy.Port, Stored.PluginIndex, Stored.wDownloaders, Stored.wStatus });
        Proxy.Stop();
    }

    [Theory]
    [InlineData("Surfing at dawn", "INFO||Location of 'Surfing at dawn.flv' found: {0}videos/Surfing%20at%20dawn.flv")]
    [InlineData("no such video", "ERROR||Video Location NOT found. Invalid page.")]
    public void LocateLogsTheVideoOrItsAbsence(string Name, string Expected) {
        using(MainWindow Window = Env.Window()) {
            Assert.Equal(string.Format(Expected, Env.Site), Env.Locate(Window, Env.Page(Env.Site, Name)));
            Assert.True(Env.Get<Button>(Window, "btnGo").Enabled);
        }
    }

    [Fact]
    public void UnreachableHostLogsAnErrorShownInFullAndWindowIsIdle() {
        using(MainWindow Window = Env.Window()) {
            // FreePort returns a port nothing listens on, so the connection is refused.
            string Logged = Env.Locate(Window, "http://127.0.0.1:" + Env.FreePort() + "/videoplay?docid=x");
            Assert.StartsWith("ERROR||", Logged);
            Assert.True(Env.Get<Button>(Window, "btnGo").Enabled);
            Assert.False(Env.Get<Button>(Window, "btnCancel").Enabled);
            ListView Status = Env.Get<ListView>(Window, "lvStatus");
            // Selecting the error row gives the double-click handler a row to show.
            Status.Items[Status.Items.Count - 1].Selected = true;
            string Shown = null;
            Env.Answer(Dialog => { Shown = Dialog.Text + "|" + Dialog.Controls[0].Text; Dialog.Close(); });
            Env.Click(Window, "lvStatus_DoubleClick");
            // Substring(7) drops the seven-character "ERROR||" prefix. The dialog must therefore
            // show ERROR as its title and the whole message as its text.
            Assert.Equal("ERROR|" + Logged.Substring(7), Shown);
        }
    }

    [Fact]
    public void DownloadWritesTheVideoAndLogsIt() {
        string Target = Path.Combine(Env.Folder, "download.flv");
        using(MainWindow Window = Env.Window()) {
            Env.Download(Window, Env.Site, Target);
            // "Transfered" in the last row marks the end of the transfer.
            Env.WaitFor(() => Env.Log(Window).Last().Contains("Transfered"));
            Assert.Equal(File.ReadAllBytes(Env.Source("Surfing at dawn")), File.ReadAllBytes(Target));
            // A finished download leaves the downloads list empty.
            Assert.Empty(Env.Get<ListView>(Window, "lvDownloads").Items);
            Assert.Contains("INFO||Locating Google Video URL", Env.Log(Window));
            Assert.Contains("INFO|" + Target + "|Downloading the video to '" + Target + "'", Env.Log(Window));
        }
    }

    [Theory]
    [InlineData("Resume")]
    [InlineData("Overwrite")]
    [InlineData(null)]
    public void ExistingFileIsResumedOverwrittenOrLeft(string Choice) {
        string Target = Path.Combine(Env.Folder, "existing.flv");
        byte[] Source = File.ReadAllBytes(Env.Source("Surfing at dawn"));
        // For Overwrite the file holds zeros, so only a real overwrite yields the source bytes.
        // Otherwise it holds the source's first 300000 bytes, under half the file, so Resume must
        // append the rest.
        byte[] Before = Choice == "Overwrite" ? new byte[300000] : Source.Take(300000).ToArray();
        File.WriteAllBytes(Target, Before);
        using(MainWindow Window = Env.Window()) {
            // This extra step answers the prompt about the existing file. Closing the prompt
            // without a choice must leave the file untouched.
            Env.Download(Window, Env.Site, Target, Dialog => {
                if(Choice == null) {
                    Dialog.Close();
                } else {
                    // Button texts carry the & of their access key, e.g. "&Resume".
                    Dialog.Controls.OfType<Button>().First(b => b.Text == "&" + Choice).PerformClick();
                }
            });
            if(Choice == null) {
                Assert.Equal(Before, File.ReadAllBytes(Target));
            } else {
                Env.WaitFor(() => Env.Log(Window).Last().Contains("Transfered"));
                Assert.Equal(Source, File.ReadAllBytes(Target));
                Assert.Equal(100, Env.Get<ProgressBar>(Window, "Progress").Value);
            }
        }
    }

    [Fact]
    public void CancelStopsTheDownloadAndKeepsThePartialFile() {
        string Target = Path.Combine(Env.Folder, "cancelled.flv");
        using(MainWindow Window = Env.Window()) {
            // SlowSite keeps the download running long enough to cancel it midway.
            Env.Download(Window, Env.SlowSite, Target);
            ListView Downloads = Env.Get<ListView>(Window, "lvDownloads");
            Assert.Single(Downloads.Items);
            Env.WaitFor(() => FileUtil.GetSize(Target) > 0);
            // Calls the window's timer callback off the UI thread, as its timer would. Afterwards
            // the running row's third column must no longer be empty.
            Env.OnAnotherThread(() => Env.Get<TimerCallback>(Window, "TimerDelegate")(null));
            Assert.NotEqual("", Downloads.Items[0].SubItems[2].Text);
            Env.Click(Window, "btnCancel_Click");
            Env.WaitFor(() => Downloads.Items.Count == 0);
            Assert.Equal("ERROR|" + Target + "|Cancelled.", Env.Log(Window).Last());
            // The partial file is kept: at least one byte, and fewer bytes than the source.
            Assert.InRange(FileUtil.GetSize(Target), 1, File.ReadAllBytes(Env.Source("Surfing at dawn")).Length - 1);
            Assert.True(Env.Get<Button>(Window, "btnGo").Enabled);
        }
    }

    [Fact]
    public void CopyPutsTheLocatedAddressOrTheFocusedTextOnTheClipboard() {
        using(MainWindow Window = Env.Window()) {
            Clipboard.SetDataObject("before", true);
            Env.Click(Window, "emiCopyLocation_Click");
            // With no address located yet, copying the location leaves the clipboard unchanged.
            Assert.Equal("before", Clipboard.GetDataObject().GetData(typeof(string)));
            Env.Locate(Window, Env.Page(Env.Site, "Surfing at dawn"));
            Env.Click(Window, "emiCopyLocation_Click");
            Assert.Equal(Env.Site + "videos/Surfing%20at%20dawn.flv", Clipboard.GetDataObject().GetData(typeof(string)));
            // With the address box focused, emiCopy must copy the page address typed into it.
            Env.Get<TextBox>(Window, "tbGVPage").Focus();
            Env.Click(Window, "emiCopy_Click");
            Assert.Equal(Env.Page(Env.Site, "Surfing at dawn"), Clipboard.GetDataObject().GetData(typeof(string)));
        }
    }

    [Fact]
    public void AddressSentOverRemotingIsLocated() {
        // Built without Env.Window, so its remoting channel stays published for this test. The
        // finally block releases it even when an assert fails.
        using(MainWindow Window = new MainWindow()) {
            try {
                Window.Show();
                // Activator.GetObject only creates a proxy; nothing crosses the channel until Send
                // is called.
                Invoker Published = (Invoker)Activator.GetObject(typeof(Invoker), "tcp://localhost:3000/SendURL");
                // Sent from another thread, as a remote call would arrive. The window must still
                // fill the address box and start locating.
                Env.OnAnotherThread(() => Published.Send(Env.Page(Env.Site, "Surfing at dawn")));
                Assert.Equal(Env.Page(Env.Site, "Surfing at dawn"), Env.Get<TextBox>(Window, "tbGVPage").Text);
                Env.WaitFor(() => Env.Log(Window).Last().Contains("found"));
            } finally {
                Env.Release(Window);
            }
        }
    }
}
