/*
 * Sets up shared fixtures for the window tests: a temporary folder holding generated FLV files and
 * the settings folder, two local HTTP servers over those files, and reflection helpers that read
 * the window's non-public fields and call its handlers. Tests drive the window on the UI thread
 * and pump its message loop with WaitFor. Answer must be armed before any call that opens a modal
 * dialog, because that call blocks until the dialog closes. The assembly attribute runs tests one
 * at a time, since they share the folder, the clipboard and static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GVDownloader.Common;
using GVDownloader.Stubs;
using GVDownloader.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Test helpers: settings in a temporary folder, the stand-in site on two free ports (one slowed), and the window's own members.
static class Env {
    /// <summary>
    /// A fresh GUID per run keeps runs apart. The "N" format drops the hyphens. The static
    /// constructor creates the folder.
    /// </summary>
    public static readonly string Folder = Path.Combine(Path.GetTempPath(), "gvd-tests-" + Guid.NewGuid().ToString("N"));
    public static readonly string Site, SlowSite;

    /// <summary>
    /// Order matters here. XDG_CONFIG_HOME points under Folder before any settings are made, so
    /// configuration found through it lands where FreshSettings deletes it. The videos are written
    /// before the servers start serving the site folder.
    /// </summary>
    static Env() {
        Directory.CreateDirectory(Path.Combine(Folder, "site"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
        Flv("Surfing at dawn", 83.4, 600 * 1024);
        Flv("a: b", 3725, 64 * 1024);
        Site = Serve(0);
        // The slowed copy is the one the cancel test downloads from.
        SlowSite = Serve(64);
    }

    static string Serve(int Limit) {
        int Port = FreePort();
        new VideoSite(Path.Combine(Folder, "site"), Port, Limit).Start();
        return "http://127.0.0.1:" + Port + "/";
    }

    /// <summary>
    /// Binding to port 0 makes the OS pick an unused loopback port. The listener is then stopped,
    /// so the number is free for a server, or for nothing at all.
    /// </summary>
    public static int FreePort() {
        TcpListener Probe = new TcpListener(IPAddress.Loopback, 0);
        Probe.Start();
        int Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
        Probe.Stop();
        return Port;
    }

    // An FLV file: header, onMetaData with the duration, one tag of random bytes.
    static void Flv(string Name, double Duration, int Size) {
        // Meta is built first because the header written below needs its length. It comes to
        // 3+10+7+8+1+8+3 = 40 bytes, which fits the single length byte.
        MemoryStream Meta = new MemoryStream();
        Meta.Write(new byte[] { 2, 0, 10 }, 0, 3);
        Meta.Write(Encoding.ASCII.GetBytes("onMetaData"), 0, 10);
        Meta.Write(new byte[] { 8, 0, 0, 0, 1, 0, 8 }, 0, 7);
        Meta.Write(Encoding.ASCII.GetBytes("duration"), 0, 8);
        Meta.WriteByte(0);
        // BitConverter yields the double in machine byte order. Reversing it turns little-endian
        // host bytes into big-endian order.
        Meta.Write(BitConverter.GetBytes(Duration).Reverse().ToArray(), 0, 8);
        Meta.Write(new byte[] { 0, 0, 9 }, 0, 3);
        byte[] Payload = new byte[Size];
        // Seeding Random with Size makes the payload identical on every run for a given size.
        new Random(Size).NextBytes(Payload);
        MemoryStream File = new MemoryStream();
        File.Write(new byte[] { 0x46, 0x4C, 0x56, 1, 5, 0, 0, 0, 9, 0, 0, 0, 0, 0x12, 0, 0, (byte)Meta.Length, 0, 0, 0, 0, 0, 0, 0 }, 0, 24);
        Meta.WriteTo(File);
        File.Write(Payload, 0, Size);
        // System.IO is spelled out because the local variable File hides the File class.
        System.IO.File.WriteAllBytes(Source(Name), File.ToArray());
    }

    public static string Source(string Name) {
        return Path.Combine(Folder, "site", Name + ".flv");
    }

    public static string Page(string Site, string Name) {
        // EscapeDataString turns "Surfing at dawn" into "Surfing%20at%20dawn", giving
        // <Site>videoplay?docid=Surfing%20at%20dawn.
        return Site + "videoplay?docid=" + Uri.EscapeDataString(Name);
    }

    /// <summary>
    /// With the config folder gone there are no stored settings, so the next window starts from
    /// defaults. WindowTests calls this before every test.
    /// </summary>
    public static void FreshSettings() {
        if(Directory.Exists(Path.Combine(Folder, "config"))) {
            Directory.Delete(Path.Combine(Folder, "config"), true);
        }
    }

    // A window as Main creates and shows it, its remoting channel released.
    public static MainWindow Window() {
        MainWindow Window = new MainWindow();
        Release(Window);
        Window.Show();
        return Window;
    }

    public static void Release(MainWindow Window) {
        // Disconnects the window's published Invoker, then unregisters every registered channel,
        // so no remoting set up by one window carries into the next test.
        RemotingServices.Disconnect(Get<Invoker>(Window, "Listener"));
        foreach(IChannel Channel in ChannelServices.RegisteredChannels) {
            ChannelServices.UnregisterChannel(Channel);
        }
    }

    public static T Get<T>(object Target, string Name) {
        // Finds an instance field, public or not. A wrong name makes GetField return null, and the
        // call then throws.
        return (T)Target.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Target);
    }

    public static object Call(object Target, string Name, params object[] Args) {
        // Only non-public instance methods are searched. The first one whose name and parameter
        // count match is invoked, so overloads with equal counts are not told apart.
        return Target.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).First(m => m.Name == Name && m.GetParameters().Length == Args.Length).Invoke(Target, Args);
    }

    public static void Click(object Target, string Handler) {
        // Calls an event handler as WinForms would, with Target as sender and empty event data.
        Call(Target, Handler, Target, EventArgs.Empty);
    }

    public static string[] Log(MainWindow Window) {
        // Gives one string per status row as type|target|message, e.g. "INFO||Locating Google
        // Video URL" when the target column is empty.
        return Get<ListView>(Window, "lvStatus").Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[1].Text + "|" + i.SubItems[2].Text).ToArray();
    }

    public static void WaitFor(Func<bool> Done) {
        // Makes up to 300 checks 50 ms apart, about 15 seconds. Meanwhile DoEvents lets queued
        // handlers and Invoke calls run on this thread.
        for(int i = 0; i < 300 && !Done(); i++) {
            Application.DoEvents();
            Thread.Sleep(50);
        }
        // On timeout the message lists every open form: a main window's status log, or any other
        // form's title.
        Assert.True(Done(), string.Join("\n", Application.OpenForms.Cast<Form>().SelectMany(f => f is MainWindow ? Log((MainWindow)f) : new string[] { f.Text })));
    }

    // Work on another thread, as the timer and the remoting channel call the window; WindowTests turn Mono's cross-thread checks on.
    public static void OnAnotherThread(Action Work) {
        Task Run = Task.Run(Work);
        // Waiting through WaitFor instead of blocking on the task keeps the message loop running,
        // so work that Invokes onto the UI thread can finish.
        WaitFor(() => Run.IsCompleted);
        Assert.Null(Run.Exception);
    }

    public static string Locate(MainWindow Window, string Address) {
        Get<TextBox>(Window, "tbGVPage").Text = Address;
        Call(Window, "tbGVPage_KeyDown", Window, new KeyEventArgs(Keys.Enter));
        string Last = null;
        // Last is assigned before the || is evaluated, so the ERROR check reads the same line.
        // Locate returns whichever line ended the wait.
        WaitFor(() => (Last = Log(Window).Last()).Contains("found") || Last.StartsWith("ERROR"));
        return Last;
    }

    // Each step answers the next modal form that opens while the test thread waits in it.
    public static void Answer(params Action<Form>[] Steps) {
        Queue<Action<Form>> Left = new Queue<Action<Form>>(Steps);
        Form Last = null;
        // A Forms timer ticks on the UI thread, so it keeps firing inside a dialog's modal loop
        // while the caller is blocked there.
        System.Windows.Forms.Timer Timer = new System.Windows.Forms.Timer();
        Timer.Interval = 100;
        Timer.Tick += delegate {
            Form Top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
            // Last stops a form that is still open from being answered twice. With no modal form,
            // or no steps left, the tick does nothing.
            if(Top == null || Top == Last || Left.Count == 0) {
                return;
            }
            Last = Top;
            Left.Dequeue()(Top);
            Timer.Enabled = Left.Count > 0;
        };
        Timer.Start();
    }

    // Locates the video "Surfing at dawn" and downloads it to Target: the save dialog proposes the video's name.
    public static void Download(MainWindow Window, string Site, string Target, params Action<Form>[] More) {
        Locate(Window, Page(Site, "Surfing at dawn"));
        // Answer is armed before Download_Click, because that click blocks in the save dialog
        // until this step closes it.
        Answer(new Action<Form>[] { Dialog => {
            // Matching the exact ComboBox type with an editable drop-down picks the file name box
            // out of the dialog's combo boxes.
            ComboBox Name = Dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
            Assert.Equal("Surfing at dawn.flv", Name.Text);
            Name.Text = Target;
            Dialog.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
        } }.Concat(More).ToArray());
        Click(Window, "Download_Click");
    }
}
