/*
 * A Windows Forms front end that turns a page URL into a video download. A URL comes from the text
 * box, the Go button or another local process over a TCP remoting channel, and a plugin is chosen
 * for it. The plugin is cloned, wired to this form's handlers and asked to locate the video. Once
 * the location is found, Download asks for a target file and starts the transfer, which becomes a
 * row in the downloads list. A thread-pool timer refreshes the rows on the UI thread, and a shared
 * settings object drives the panel layout, refresh rate and proxy, and is saved when the form
 * closes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using GVDownloader.UI.Messaging;
using GVDownloader.Common;
using GVDownloader.Main;
using GVDownloader.Settings;

namespace GVDownloader.UI {
	public class MainWindow : System.Windows.Forms.Form {
		#region Inits
		private System.Windows.Forms.MainMenu GVDMenu;
        private System.Windows.Forms.MenuItem miOptions;
        private System.Windows.Forms.MenuItem miQuit;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem mihFile;
        private System.Windows.Forms.MenuItem emEdit;
        private System.Windows.Forms.MenuItem emiCopy;
        private System.Windows.Forms.MenuItem emiPaste;
        private System.Windows.Forms.MenuItem emiClearURL;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem emiCopyLocation;
        private System.Windows.Forms.Panel pMain;
        private System.Windows.Forms.Panel pMainInfo;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button DownloadBrowser;
        private System.Windows.Forms.Button Download;
        private System.Windows.Forms.TextBox tbGVPage;
        private System.Windows.Forms.ProgressBar Progress;
        private System.Windows.Forms.Label lblEstimateTime;
        private System.Windows.Forms.Label lblReceived;
        private System.Windows.Forms.Label lblFilename;
        private System.Windows.Forms.Label lblTimeElapsed;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnGo;
        private System.Windows.Forms.Panel pDownloaders;
        private System.Windows.Forms.Panel pMoreInfo;
        private System.Windows.Forms.Splitter spStatus;
        private System.Windows.Forms.ListView lvDownloads;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ContextMenu cmDownloads;
        private System.Windows.Forms.MenuItem cmidlCancel;
        private System.Windows.Forms.Panel pStatusBar;
        private System.Windows.Forms.ListView lvStatus;
        private System.Windows.Forms.ColumnHeader lvcAction;
        private System.Windows.Forms.ColumnHeader lvcMessage;
        private System.Windows.Forms.NotifyIcon TrayIcon;
        private System.Windows.Forms.ToolTip ttStatus;
        private System.Windows.Forms.MenuItem mAbout;
        private System.Windows.Forms.MenuItem miAbout;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem miwDownload;
        private System.Windows.Forms.MenuItem miwStatus;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ColumnHeader columnHeader7;
        private System.Windows.Forms.ComboBox cbPlugins;
        private System.Windows.Forms.Label label2;
        private System.ComponentModel.IContainer components;
        #endregion

        // Downloader events
        private event VideoDownloader.StopProcess LoadVideoURLEvt;
        /// <summary>
        /// These fields keep the exact delegate that was attached to a downloader's Stop event, so
        /// the handler can remove that same instance once it has fired and so run only once.
        /// </summary>
        private event VideoDownloader.StopProcess DownloadFileStopEvt;

        /// <summary>
        /// The downloader for the URL being looked up or waiting for the Download button; OnStart
        /// sets it back to null once a transfer begins, and EndAction checks it to decide whether
        /// the download buttons come back.
        /// </summary>
        public VideoDownloader Downloader = null;
        //Timers
        private System.Threading.Timer RefreshInformationTimer = null;
        private TimerCallback TimerDelegate = null;
        /// <summary>
        /// Height of the downloads panel when it was last hidden, so the form can grow by the same
        /// amount when the panel is shown again.
        /// </summary>
        private int DLHideHeight = 0;
        /// <summary>
        /// Height of the status panel when it was last hidden, used the same way as DLHideHeight.
        /// </summary>
        private int STHideHeight = 0;
        // History variables
        private GVDownloader.UI.Messaging.MessageServer History = null;
        // IE TcpChannel monitoring
        private GVDownloader.Common.Invoker Listener = null;
        // Loaded Plugins
        private VideoDownloader[] CurrentPlugins = null;
        /// <summary>
        /// Settings object shared by the whole form; miOptions_Click replaces it with a reloaded
        /// instance, and MainWindow_Closing saves it.
        /// </summary>
        private GVDownloader.Settings.Settings Configuration = new GVDownloader.Settings.Settings();

        /// <summary>
        /// The designer controls must exist before Setup runs, because Setup reads and changes
        /// them.
        /// </summary>
        public MainWindow() {
			InitializeComponent();
			Setup();
		}

		/// <summary>
		/// The order matters. The timer must exist before SetupUI changes its rate, History must
		/// exist before SetupIEListener can report a failure, and settings must be loaded before
		/// the UI and plugin list read them.
		/// </summary>
		private void Setup() {
            TimerDelegate = new TimerCallback(RefreshInformation);
            // Fires every 1000 ms starting after 1000 ms, on a thread-pool thread, until SetupUI
            // applies the configured rate.
            RefreshInformationTimer = new System.Threading.Timer(TimerDelegate, null, 1000, 1000);
            History = new GVDownloader.UI.Messaging.MessageServer(lvStatus);
            Configuration.LoadSettings();
            SetupUI();
            SetupIEListener();
            SetupPlugins();
        }

        private void SetupUI() {
            ShowHideDownloaders(Configuration.wDownloaders);
            ShowHideStatus(Configuration.wStatus);
            // RefreshRate is stored in seconds and the timer takes milliseconds, so a rate of 2
            // becomes a 2000 ms period.
            UpdateRefreshRate(Configuration.RefreshRate * 1000);
        }

        /// <summary>
        /// Publishes Listener over a TCP remoting channel on port 3000 under the name "SendURL", so
        /// another process on the same machine can push a URL into the form. If any step throws,
        /// only a status error is logged.
        /// </summary>
        private void SetupIEListener() {
            try {
               this.Listener = new Invoker();
               this.Listener.ReceiveURL += new Invoker.SendURL(ReceivedURL);
               Hashtable ChannelProperties = new Hashtable();
               ChannelProperties["port"] = 3000;
               // Makes the channel refuse connections that do not come from the local machine.
               ChannelProperties["rejectRemoteRequests"] = true;
               BinaryServerFormatterSinkProvider ServerProvider = new BinaryServerFormatterSinkProvider();
               // Low is the restricted deserialization level of the binary formatter, the default
               // for server sinks.
               ServerProvider.TypeFilterLevel = TypeFilterLevel.Low;
               TcpChannel TCPChannel = new TcpChannel(ChannelProperties, null, ServerProvider);
               ChannelServices.RegisterChannel(TCPChannel);
               RemotingServices.Marshal(this.Listener, "SendURL");
            } catch(Exception) {
               ErrorOccurred(null, new Exception("Unable to start communication channel."));
            }
        }

        /// <summary>
        /// Remoting calls arrive on a channel thread, so the call is re-issued on the UI thread
        /// through Invoke before any control is touched. The URL is then handled as if it had been
        /// typed and Go pressed.
        /// </summary>
        private void ReceivedURL(String URL) {
           if(this.InvokeRequired) {
              this.Invoke(new Invoker.SendURL(ReceivedURL), new Object[] { URL });
              return;
           }
           this.tbGVPage.Text = URL;
           GetFocus();
           GotoURL();
        }

        private void GetFocus() {
           this.WindowState = FormWindowState.Normal;
           this.Focus();
        }

        /// <summary>
        /// Item 0 of the combo box is the auto-detect string, so the plugin at position k in
        /// CurrentPlugins is combo item k + 1. PluginIndex from the settings counts the auto-detect
        /// entry too.
        /// </summary>
        private void SetupPlugins() {
           ArrayList plugins = new ArrayList();
           this.cbPlugins.Items.Clear();
           this.cbPlugins.Items.Add("Automatically detect...");
           foreach(VideoDownloader Plugin in Configuration.Plugins) {
              plugins.Add(Plugin);
              this.cbPlugins.Items.Add(Plugin);
           }
           this.cbPlugins.SelectedIndex = Configuration.PluginIndex;
           this.CurrentPlugins = (VideoDownloader[])plugins.ToArray(typeof(VideoDownloader));
        }

        /// <summary>
        /// A due time of 0 makes the next refresh run at once and then repeat every Delay
        /// milliseconds.
        /// </summary>
        private void UpdateRefreshRate(int Delay) {
           this.RefreshInformationTimer.Change(0, Delay);
        }

        protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
				// Disposing the timer stops further callbacks from trying to Invoke onto a form
				// that is being torn down.
				RefreshInformationTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the menus, panels, list views and buttons, docks them and attaches every event
		/// handler. Control indices and sub-item order set here are relied on elsewhere: for
		/// example, the Message column is sub-item 2 of a status row.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainWindow));
            this.GVDMenu = new System.Windows.Forms.MainMenu();
            this.mihFile = new System.Windows.Forms.MenuItem();
            this.miOptions = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.miQuit = new System.Windows.Forms.MenuItem();
            this.emEdit = new System.Windows.Forms.MenuItem();
            this.emiCopyLocation = new System.Windows.Forms.MenuItem();
            this.emiCopy = new System.Windows.Forms.MenuItem();
            this.emiPaste = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.emiClearURL = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.miwDownload = new System.Windows.Forms.MenuItem();
            this.miwStatus = new System.Windows.Forms.MenuItem();
            this.mAbout = new System.Windows.Forms.MenuItem();
            this.miAbout = new System.Windows.Forms.MenuItem();
            this.TrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.ttStatus = new System.Windows.Forms.ToolTip(this.components);
            this.pMain = new System.Windows.Forms.Panel();
            this.pMoreInfo = new System.Windows.Forms.Panel();
            this.spStatus = new System.Windows.Forms.Splitter();
            this.pDownloaders = new System.Windows.Forms.Panel();
            this.lvDownloads = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.cmDownloads = new System.Windows.Forms.ContextMenu();
            this.cmidlCancel = new System.Windows.Forms.MenuItem();
            this.pStatusBar = new System.Windows.Forms.Panel();
            this.lvStatus = new System.Windows.Forms.ListView();
            this.lvcAction = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.lvcMessage = new System.Windows.Forms.ColumnHeader();
            this.pMainInfo = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.cbPlugins = new System.Windows.Forms.ComboBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.DownloadBrowser = new System.Windows.Forms.Button();
            this.Download = new System.Windows.Forms.Button();
            this.tbGVPage = new System.Windows.Forms.TextBox();
            this.Progress = new System.Windows.Forms.ProgressBar();
            this.lblEstimateTime = new System.Windows.Forms.Label();
            this.lblReceived = new System.Windows.Forms.Label();
            this.lblFilename = new System.Windows.Forms.Label();
            this.lblTimeElapsed = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnGo = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pMain.SuspendLayout();
            this.pMoreInfo.SuspendLayout();
            this.pDownloaders.SuspendLayout();
            this.pStatusBar.SuspendLayout();
            this.pMainInfo.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // GVDMenu
            // 
            this.GVDMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                    this.mihFile,
                                                                                    this.emEdit,
                                                                                    this.menuItem1,
                                                                                    this.mAbout});
            // 
            // mihFile
            // 
            this.mihFile.Index = 0;
            this.mihFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                    this.miOptions,
                                                                                    this.menuItem2,
                                                                                    this.miQuit});
            this.mihFile.Text = "&File";
            // 
            // miOptions
            // 
            this.miOptions.Index = 0;
            this.miOptions.Text = "&Options...";
            this.miOptions.Click += new System.EventHandler(this.miOptions_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.Text = "-";
            // 
            // miQuit
            // 
            this.miQuit.Index = 2;
            this.miQuit.Text = "&Quit";
            this.miQuit.Click += new System.EventHandler(this.miQuit_Click);
            // 
            // emEdit
            // 
            this.emEdit.Index = 1;
            this.emEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                   this.emiCopyLocation,
                                                                                   this.emiCopy,
                                                                                   this.emiPaste,
                                                                                   this.menuItem5,
                                                                                   this.emiClearURL});
            this.emEdit.Text = "&Edit";
            this.emEdit.Popup += new System.EventHandler(this.emEdit_Click);
            // 
            // emiCopyLocation
            // 
            this.emiCopyLocation.Enabled = false;
            this.emiCopyLocation.Index = 0;
            this.emiCopyLocation.Shortcut = System.Windows.Forms.Shortcut.CtrlL;
            this.emiCopyLocation.Text = "Copy &Video Location";
            this.emiCopyLocation.Click += new System.EventHandler(this.emiCopyLocation_Click);
            // 
            // emiCopy
            // 
            this.emiCopy.Index = 1;
            this.emiCopy.Text = "&Copy";
            this.emiCopy.Click += new System.EventHandler(this.emiCopy_Click);
            // 
            // emiPaste
            // 
            this.emiPaste.Index = 2;
            this.emiPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
            this.emiPaste.Text = "&Paste";
            this.emiPaste.Click += new System.EventHandler(this.emiPaste_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 3;
            this.menuItem5.Text = "-";
            // 
            // emiClearURL
            // 
            this.emiClearURL.Index = 4;
            this.emiClearURL.Shortcut = System.Windows.Forms.Shortcut.CtrlU;
            this.emiClearURL.Text = "Clear &URL";
            this.emiClearURL.Click += new System.EventHandler(this.emiClearURL_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 2;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                      this.miwDownload,
                                                                                      this.miwStatus});
            this.menuItem1.Text = "&Windows";
            // 
            // miwDownload
            // 
            this.miwDownload.Checked = true;
            this.miwDownload.Index = 0;
            this.miwDownload.Text = "&Downloaders";
            this.miwDownload.Click += new System.EventHandler(this.miwDownload_Click);
            // 
            // miwStatus
            // 
            this.miwStatus.Checked = true;
            this.miwStatus.Index = 1;
            this.miwStatus.Text = "&Status";
            this.miwStatus.Click += new System.EventHandler(this.miwStatus_Click);
            // 
            // mAbout
            // 
            this.mAbout.Index = 3;
            this.mAbout.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                   this.miAbout});
            this.mAbout.Text = "&About";
            // 
            // miAbout
            // 
            this.miAbout.Index = 0;
            this.miAbout.Text = "About...";
            this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
            // 
            // TrayIcon
            // 
            this.TrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("TrayIcon.Icon")));
            this.TrayIcon.Text = "Google Video Downloader";
            this.TrayIcon.Visible = true;
            this.TrayIcon.DoubleClick += new System.EventHandler(this.TrayIcon_DoubleClick);
            // 
            // ttStatus
            // 
            this.ttStatus.AutomaticDelay = 100;
            this.ttStatus.AutoPopDelay = 100;
            this.ttStatus.InitialDelay = 100;
            this.ttStatus.ReshowDelay = 1;
            // 
            // pMain
            // 
            this.pMain.Controls.Add(this.pMoreInfo);
            this.pMain.Controls.Add(this.pMainInfo);
            this.pMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pMain.Location = new System.Drawing.Point(0, 0);
            this.pMain.Name = "pMain";
            this.pMain.Size = new System.Drawing.Size(733, 431);
            this.pMain.TabIndex = 18;
            this.pMain.Paint += new System.Windows.Forms.PaintEventHandler(this.pMain_Paint);
            // 
            // pMoreInfo
            // 
            this.pMoreInfo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pMoreInfo.Controls.Add(this.spStatus);
            this.pMoreInfo.Controls.Add(this.pDownloaders);
            this.pMoreInfo.Controls.Add(this.pStatusBar);
            this.pMoreInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pMoreInfo.Location = new System.Drawing.Point(0, 173);
            this.pMoreInfo.Name = "pMoreInfo";
            this.pMoreInfo.Size = new System.Drawing.Size(733, 258);
            this.pMoreInfo.TabIndex = 17;
            // 
            // spStatus
            // 
            this.spStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.spStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.spStatus.Location = new System.Drawing.Point(0, 101);
            this.spStatus.Name = "spStatus";
            this.spStatus.Size = new System.Drawing.Size(729, 4);
            this.spStatus.TabIndex = 16;
            this.spStatus.TabStop = false;
            // 
            // pDownloaders
            // 
            this.pDownloaders.Controls.Add(this.lvDownloads);
            this.pDownloaders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pDownloaders.Location = new System.Drawing.Point(0, 0);
            this.pDownloaders.Name = "pDownloaders";
            this.pDownloaders.Size = new System.Drawing.Size(729, 105);
            this.pDownloaders.TabIndex = 15;
            // 
            // lvDownloads
            // 
            this.lvDownloads.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                          this.columnHeader1,
                                                                                          this.columnHeader2,
                                                                                          this.columnHeader3,
                                                                                          this.columnHeader4,
                                                                                          this.columnHeader7,
                                                                                          this.columnHeader5});
            this.lvDownloads.ContextMenu = this.cmDownloads;
            this.lvDownloads.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvDownloads.FullRowSelect = true;
            this.lvDownloads.GridLines = true;
            this.lvDownloads.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvDownloads.HideSelection = false;
            this.lvDownloads.Location = new System.Drawing.Point(0, 0);
            this.lvDownloads.MultiSelect = false;
            this.lvDownloads.Name = "lvDownloads";
            this.lvDownloads.Size = new System.Drawing.Size(729, 105);
            this.lvDownloads.TabIndex = 8;
            this.lvDownloads.View = System.Windows.Forms.View.Details;
            this.lvDownloads.LostFocus += new System.EventHandler(this.lvDownloads_LostFocus);
            this.lvDownloads.SelectedIndexChanged += new System.EventHandler(this.lvDownloads_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Filename";
            this.columnHeader1.Width = 107;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "KB/s";
            this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader2.Width = 47;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Downloaded";
            this.columnHeader3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader3.Width = 76;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Elapsed";
            this.columnHeader4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader4.Width = 66;
            // 
            // columnHeader7
            // 
            this.columnHeader7.Text = "Duration";
            this.columnHeader7.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader7.Width = 67;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Location";
            this.columnHeader5.Width = 298;
            // 
            // cmDownloads
            // 
            this.cmDownloads.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                        this.cmidlCancel});
            this.cmDownloads.Popup += new System.EventHandler(this.cmDownloads_Popup);
            // 
            // cmidlCancel
            // 
            this.cmidlCancel.Index = 0;
            this.cmidlCancel.Text = "&Cancel";
            this.cmidlCancel.Click += new System.EventHandler(this.cmidlCancel_Click);
            // 
            // pStatusBar
            // 
            this.pStatusBar.Controls.Add(this.lvStatus);
            this.pStatusBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pStatusBar.Location = new System.Drawing.Point(0, 105);
            this.pStatusBar.Name = "pStatusBar";
            this.pStatusBar.Size = new System.Drawing.Size(729, 149);
            this.pStatusBar.TabIndex = 8;
            // 
            // lvStatus
            // 
            this.lvStatus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                       this.lvcAction,
                                                                                       this.columnHeader6,
                                                                                       this.lvcMessage});
            this.lvStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvStatus.FullRowSelect = true;
            this.lvStatus.GridLines = true;
            this.lvStatus.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvStatus.Location = new System.Drawing.Point(0, 0);
            this.lvStatus.MultiSelect = false;
            this.lvStatus.Name = "lvStatus";
            this.lvStatus.Size = new System.Drawing.Size(729, 149);
            this.lvStatus.TabIndex = 7;
            this.lvStatus.View = System.Windows.Forms.View.Details;
            this.lvStatus.DoubleClick += new System.EventHandler(this.lvStatus_DoubleClick);
            // 
            // lvcAction
            // 
            this.lvcAction.Text = "Action";
            this.lvcAction.Width = 58;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "Sender";
            this.columnHeader6.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader6.Width = 93;
            // 
            // lvcMessage
            // 
            this.lvcMessage.Text = "Message";
            this.lvcMessage.Width = 512;
            // 
            // pMainInfo
            // 
            this.pMainInfo.Controls.Add(this.label2);
            this.pMainInfo.Controls.Add(this.cbPlugins);
            this.pMainInfo.Controls.Add(this.btnCancel);
            this.pMainInfo.Controls.Add(this.DownloadBrowser);
            this.pMainInfo.Controls.Add(this.Download);
            this.pMainInfo.Controls.Add(this.tbGVPage);
            this.pMainInfo.Controls.Add(this.Progress);
            this.pMainInfo.Controls.Add(this.lblEstimateTime);
            this.pMainInfo.Controls.Add(this.lblReceived);
            this.pMainInfo.Controls.Add(this.lblFilename);
            this.pMainInfo.Controls.Add(this.lblTimeElapsed);
            this.pMainInfo.Controls.Add(this.label1);
            this.pMainInfo.Controls.Add(this.btnGo);
            this.pMainInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.pMainInfo.Location = new System.Drawing.Point(0, 0);
            this.pMainInfo.Name = "pMainInfo";
            this.pMainInfo.Size = new System.Drawing.Size(733, 173);
            this.pMainInfo.TabIndex = 14;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(40, 39);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(81, 16);
            this.label2.TabIndex = 15;
            this.label2.Text = "Decode Using:";
            // 
            // cbPlugins
            // 
            this.cbPlugins.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPlugins.Location = new System.Drawing.Point(120, 36);
            this.cbPlugins.Name = "cbPlugins";
            this.cbPlugins.Size = new System.Drawing.Size(182, 21);
            this.cbPlugins.TabIndex = 14;
            // 
            // btnCancel
            // 
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new System.Drawing.Point(588, 9);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(72, 23);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // DownloadBrowser
            // 
            this.DownloadBrowser.Enabled = false;
            this.DownloadBrowser.Location = new System.Drawing.Point(588, 64);
            this.DownloadBrowser.Name = "DownloadBrowser";
            this.DownloadBrowser.Size = new System.Drawing.Size(136, 23);
            this.DownloadBrowser.TabIndex = 3;
            this.DownloadBrowser.Text = "Download with Browser";
            this.DownloadBrowser.Click += new System.EventHandler(this.DownloadBrowser_Click);
            // 
            // Download
            // 
            this.Download.Enabled = false;
            this.Download.Location = new System.Drawing.Point(588, 36);
            this.Download.Name = "Download";
            this.Download.TabIndex = 2;
            this.Download.Text = "Download...";
            this.Download.Click += new System.EventHandler(this.Download_Click);
            // 
            // tbGVPage
            // 
            this.tbGVPage.Location = new System.Drawing.Point(119, 9);
            this.tbGVPage.Name = "tbGVPage";
            this.tbGVPage.Size = new System.Drawing.Size(423, 20);
            this.tbGVPage.TabIndex = 0;
            this.tbGVPage.Text = "";
            this.tbGVPage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbGVPage_KeyDown);
            this.tbGVPage.TextChanged += new System.EventHandler(this.tbGVPage_TextChanged);
            // 
            // Progress
            // 
            this.Progress.Location = new System.Drawing.Point(11, 93);
            this.Progress.Name = "Progress";
            this.Progress.Size = new System.Drawing.Size(565, 23);
            this.Progress.TabIndex = 4;
            // 
            // lblEstimateTime
            // 
            this.lblEstimateTime.Location = new System.Drawing.Point(345, 135);
            this.lblEstimateTime.Name = "lblEstimateTime";
            this.lblEstimateTime.Size = new System.Drawing.Size(231, 23);
            this.lblEstimateTime.TabIndex = 11;
            this.lblEstimateTime.Text = "(0.00 KB/s)";
            this.lblEstimateTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblReceived
            // 
            this.lblReceived.Location = new System.Drawing.Point(343, 117);
            this.lblReceived.Name = "lblReceived";
            this.lblReceived.Size = new System.Drawing.Size(233, 23);
            this.lblReceived.TabIndex = 6;
            this.lblReceived.Text = "0 KB";
            this.lblReceived.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblFilename
            // 
            this.lblFilename.Location = new System.Drawing.Point(11, 117);
            this.lblFilename.Name = "lblFilename";
            this.lblFilename.Size = new System.Drawing.Size(233, 18);
            this.lblFilename.TabIndex = 12;
            this.lblFilename.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblTimeElapsed
            // 
            this.lblTimeElapsed.Location = new System.Drawing.Point(11, 135);
            this.lblTimeElapsed.Name = "lblTimeElapsed";
            this.lblTimeElapsed.Size = new System.Drawing.Size(233, 15);
            this.lblTimeElapsed.TabIndex = 13;
            this.lblTimeElapsed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(57, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "Video URL:";
            // 
            // btnGo
            // 
            this.btnGo.Location = new System.Drawing.Point(546, 9);
            this.btnGo.Name = "btnGo";
            this.btnGo.Size = new System.Drawing.Size(30, 23);
            this.btnGo.TabIndex = 9;
            this.btnGo.Text = "Go";
            this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
            this.btnGo.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnGo_KeyDown);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.pMain);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(733, 431);
            this.panel1.TabIndex = 16;
            // 
            // MainWindow
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(733, 431);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.GVDMenu;
            this.Name = "MainWindow";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "GVD - Google Video Downloader";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainWindow_Closing);
            this.Load += new System.EventHandler(this.MainWindow_Load);
            this.Deactivate += new System.EventHandler(this.MainWindow_Deactivate);
            this.pMain.ResumeLayout(false);
            this.pMoreInfo.ResumeLayout(false);
            this.pDownloaders.ResumeLayout(false);
            this.pStatusBar.ResumeLayout(false);
            this.pMainInfo.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    
        #region Error Handling
        /// <summary>
        /// Logs the error, with the file name as sender when the downloader already knows its file.
        /// It then removes that downloader's row, if any, and restores the buttons. With a null
        /// downloader the row removal does nothing and the download buttons stay disabled.
        /// </summary>
        private void ErrorOccurred(VideoDownloader Download, Exception e) {
            if(Download == null || Download.FileDownload == null) {
                this.History.AddMessage(MessageType.ERROR, e.Message);
            } else {
                this.History.AddMessage(MessageType.ERROR, Download.FileDownload.Filename, e.Message);
            }
            StopDownload(Download);
            EndAction();
        }
        #endregion

        #region Download
        /// <summary>
        /// Starts the transfer for the downloader whose video location was last found.
        /// </summary>
        private void Download_Click(object sender, System.EventArgs e) {
            DownloadFile(this.Downloader);
        }
        #endregion

        #region Main
        /// <summary>
        /// Windows Forms dialogs and the clipboard calls in this form need a single-threaded
        /// apartment on the UI thread.
        /// </summary>
        [STAThread]
        private static void Main() {
            Application.Run(new MainWindow());
        }
        #endregion

        #region Download File

        /// <summary>
        /// Runs after a location lookup. It asks for a target path, attaches DownloadFileStop and
        /// hands the path and the current size of that file to the downloader. The size is the
        /// offset a resumed file continues from. Any exception cancels the downloader and goes
        /// through the same OnError path as errors the downloader raises itself.
        /// </summary>
        private void DownloadFile(VideoDownloader Downloader) {
            try {
                String Filename = ChooseFile(Downloader.FileDownload.Filename);
                if(Filename == null) {
                    return;
                }
                // Resets the buttons before the transfer starts; OnStart then switches them to the
                // running state.
                EndAction();
                Downloader.FileDownload.Filename = Filename;
                this.History.AddMessage(MessageType.INFO, Filename, "Downloading the video to '" + Filename + "'");
                this.DownloadFileStopEvt = new VideoDownloader.StopProcess(DownloadFileStop);
                Downloader.Stop += this.DownloadFileStopEvt;
                Downloader.DownloadVideo(Filename, FileUtil.GetSize(Filename));
            } catch (Exception e) {
                // A null downloader means no lookup has been made; the earlier access to its
                // FileDownload is what threw.
                if(Downloader == null) {
                    ErrorOccurred(null, new Exception("Internal error!"));
                } else {
                    Downloader.Cancel();
                    OnError(new DownloadErrorEventArgs(e, Downloader.Statistics, Downloader));   
                }
            }
        }

        /// <summary>
        /// Logs the final transfer figures, fills the bar to its default maximum of 100 and
        /// detaches itself, so a later stop of the same downloader does not log again.
        /// </summary>
        private void DownloadFileStop(DownloadStopEventArgs e) {
            this.History.AddMessage(MessageType.INFO, e.Download.FileDownload.Filename, TransferStats(e.Statistics));
            this.Progress.Value = 100;
            e.Download.Stop -= this.DownloadFileStopEvt;
        }
      
        /// <summary>
        /// Returns the path to write, or null if the user backs out. The dialog's own overwrite
        /// prompt is turned off because an existing file is handled by FileOptionsDialog instead.
        /// Resume keeps the file, Overwrite deletes it first and Cancel aborts.
        /// </summary>
        private String ChooseFile(String Filename) {
            SaveFileDialog dlgSave = new SaveFileDialog();
            dlgSave.FileName = Filename;
            dlgSave.OverwritePrompt = false;
            if(dlgSave.ShowDialog(this) == DialogResult.OK) {
                if(System.IO.File.Exists(dlgSave.FileName)) {
                    FileOptionsDialog file = new FileOptionsDialog();
                    file.ShowDialog(this);
                    switch(file.Action) {
                        case FileAction.Resume:
                            return dlgSave.FileName;
                        case FileAction.Overwrite:
                            System.IO.File.Delete(dlgSave.FileName);
                            break;
                        case FileAction.Cancel:
                            return null;
                    }
                }
                return dlgSave.FileName;
            }
            return null;
        }
        #endregion

        #region Progress Bar Refreshing
        /// <summary>
        /// Returns the first plugin, in settings order, whose SearchString occurs in the URL, or
        /// null when none matches.
        /// </summary>
        private VideoDownloader FindDownloader(String URL) {
            foreach (VideoDownloader Plugin in this.CurrentPlugins) {
                if(URL.IndexOf(Plugin.SearchString) != -1) {
                    return Plugin;
                }
            }
            return null;
        }

        /// <summary>
        /// Timer callback. On the thread-pool thread it re-invokes itself on the UI thread with the
        /// same state object, then refreshes every row from the downloader stored in the row's Tag.
        /// </summary>
        private void RefreshInformation(Object o) {
            if(this.InvokeRequired) {
                this.Invoke(this.TimerDelegate, new Object[] { o });
                return;
            }
            foreach (ListViewItem item in lvDownloads.Items) {
                if (item != null) {
                    UpdateDownloadStatus((VideoDownloader)item.Tag);
                }
            }
        }

        /// <summary>
        /// Fills the top panel from one downloader. A length of 0 is used while the file size is
        /// unknown, which makes Received show only the amount.
        /// </summary>
        private void UpdateMainProgress(VideoDownloader Download) {   
            long len = Download.FileDownload == null ? 0 : Download.FileDownload.Size;
            String transfer = String.Format("({0:F2} KB/s)", Download.Statistics.AverageTransferSpeed());
            this.lblReceived.Text = this.Received(Download.Statistics.TransferSize, len);
            this.Progress.Value = (int)Download.Statistics.Progress(len);
            if(Download.FileDownload != null) {
                this.lblFilename.Text = new FileInfo(Download.FileDownload.Filename).Name;
            }
            this.lblEstimateTime.Text = transfer;
            this.lblTimeElapsed.Text = TransferStatistics.ToTimeString(Download.Statistics.ElapsedTime());
        }

        private void ClearMainProgress() {
            this.lblReceived.Text = "";
            this.Progress.Value = 0;
            this.lblEstimateTime.Text = "";
            this.lblTimeElapsed.Text = "";
            this.lblFilename.Text = "";
        }

        /// <summary>
        /// Progress event handler. If exactly one row is selected, that row's download is shown in
        /// the top panel. A downloader without file info is still locating its video, so it is
        /// shown in the top panel and the tray tooltip is reset. Otherwise only the tray tooltip is
        /// refreshed.
        /// </summary>
        private void UpdateStatus(DownloadProgressEventArgs e) {
            if(lvDownloads.SelectedItems.Count == 1) {
                UpdateMainProgress((VideoDownloader)lvDownloads.SelectedItems[0].Tag);
            }
            if(e.Download.FileDownload != null) {
                UpdateTrayIcon();
            } else {
                UpdateMainProgress(e.Download);
                TrayIcon.Text = "GVD!";
            }
        }

        /// <summary>
        /// Formats "amount / length", or just the amount when the length is below 1, i.e. unknown.
        /// Received(0, 0) yields only the formatted zero amount.
        /// </summary>
        public String Received(long Amount, long Length) {
            String amount = TransferStatistics.DataLength(Amount);
            if(Length < 1) {
                return String.Format("{0}", amount);
            }
            return String.Format("{0} / {1}", amount, TransferStatistics.DataLength(Length));
        }

        /// <summary>
        /// Only while minimized, sums speed and bytes over all rows into the tray tooltip. It is
        /// cut to 63 characters because NotifyIcon.Text does not accept longer text.
        /// </summary>
        private void UpdateTrayIcon() {
            if(this.WindowState == FormWindowState.Minimized) {
                double TotalSpeed = 0;
                double TotalAmount = 0;
                VideoDownloader Down = null;
                foreach (ListViewItem item in lvDownloads.Items) {
                    Down = (VideoDownloader)item.Tag;
                    TotalSpeed += Down.Statistics.AverageTransferSpeed();
                    TotalAmount += Down.Statistics.TransferSize;
                }
                String tiptxt = String.Format("{0} Files\n{2}\n@{1} KB/s", lvDownloads.Items.Count, TransferStatistics.ToKBS(TotalSpeed), TransferStatistics.DataLength(TotalAmount));
                this.TrayIcon.Text = tiptxt.Substring(0, (tiptxt.Length > 63 ? 63 : tiptxt.Length));
            }
        }
        #endregion

        #region Downloader Events
        /// <summary>
        /// Prepares a downloader for the current URL. Handlers are attached to the object Clone
        /// returns, not to the entry in the plugin list. The proxy is set only when enabled in the
        /// current settings.
        /// </summary>
        private VideoDownloader GetDownloader(VideoDownloader Downloader) {
            Downloader = (VideoDownloader)Downloader.Clone();
            Downloader.URL = this.tbGVPage.Text;
            if(this.Configuration.Proxy.Enabled) {
                Downloader.ProxySettings = this.Configuration.Proxy;
            }
            Downloader.Progress += new VideoDownloader.ProgressNotification(UpdateStatus);
            Downloader.Error += new VideoDownloader.ErrorProcess(OnError);
            Downloader.Start += new VideoDownloader.StartProcess(OnStart);
            Downloader.Stop += new VideoDownloader.StopProcess(OnStop);
            return Downloader;
        }

        /// <summary>
        /// Called when a transfer starts. It shows the running state, adds the row and clears
        /// Downloader so the next URL lookup starts from nothing.
        /// </summary>
        private void OnStart(DownloadStartEventArgs args) {
            this.StartAction();
            this.StartDownload(args.Download);
            UpdateMainProgress(args.Download);
            this.Downloader = null;
        }

        /// <summary>
        /// Removes the row whose Tag is this same downloader instance. Downloaders without file
        /// info never got a row, so they are skipped.
        /// </summary>
        private void StopDownload(VideoDownloader Download) {
            if(Download == null) {
                return;
            }
            if(Download.FileDownload == null) {
                return;
            }
            foreach (ListViewItem item in this.lvDownloads.Items) {
                VideoDownloader Down = (VideoDownloader)item.Tag;
                if(Down == Download) {
                    item.Remove();
                    return;
                }
            }
        }

        /// <summary>
        /// Adds one row per started transfer with columns in header order: name, speed, received,
        /// elapsed, duration and URL. The downloader goes in Tag so the timer and menus can find
        /// it. The new row is selected and scrolled into view.
        /// </summary>
        private void StartDownload(VideoDownloader Download) {
            FileInfo Info = null;
            if(Download.FileDownload == null) {
                return;
            }
            Info = new FileInfo(Download.FileDownload.Filename);
            ListViewItem Item = new ListViewItem(Info.Name);
            Item.Tag = Download;
            Item.SubItems.Add(TransferStatistics.ToKBS(Download.Statistics.AverageTransferSpeed()));
            Item.SubItems.Add(TransferStatistics.DataLength(Download.Statistics.TransferSize));
            Item.SubItems.Add(TransferStatistics.ToTimeString(Download.Statistics.ElapsedTime()));
            Item.SubItems.Add(TransferStatistics.ToTimeString(Download.FileDownload.Duration));
            Item.SubItems.Add(Download.FileDownload.URL);
            this.lvDownloads.Items.Add(Item);
            Item.Selected = true;
            lvDownloads.EnsureVisible(this.lvDownloads.Items.Count - 1);
        }

        /// <summary>
        /// Finds the row whose Tag is this downloader and updates only the speed, received and
        /// elapsed columns; duration and location are fixed when the row is added.
        /// </summary>
        private void UpdateDownloadStatus(VideoDownloader Download) {
            if(Download.FileDownload == null) {
                return;
            }
            foreach (ListViewItem item in this.lvDownloads.Items) {
                if(item.Tag != null) {
                    VideoDownloader Down = (VideoDownloader)item.Tag;
                    TransferStatistics State = Down.Statistics;
                    if(Down == Download) {
                        
                        item.SubItems[1].Text = TransferStatistics.ToKBS(State.AverageTransferSpeed());
                        item.SubItems[2].Text = TransferStatistics.DataLength(State.TransferSize);
                        item.SubItems[3].Text = TransferStatistics.ToTimeString(State.ElapsedTime());
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Stop handler attached to every downloader; it runs for location lookups as well as
        /// transfers.
        /// </summary>
        private void OnStop(DownloadStopEventArgs e) {
            StopDownload(e.Download);
            EndAction();
        }
        #endregion

        #region General Classification
        private void DownloadBrowser_Click(object sender, System.EventArgs e) {
            Help.ShowHelp(this, this.Downloader.FileDownload.URL);
        }

        private void miQuit_Click(object sender, System.EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// The settings dialog stores its own values, so the settings are reloaded afterwards. The
        /// panel visibility flags are copied from the current object because they change in memory
        /// and are saved only on closing. The timer is reset only when the rate differs.
        /// </summary>
        private void miOptions_Click(object sender, System.EventArgs e) {
            GVDSettings dlgGVD = new GVDSettings();
            dlgGVD.ShowDialog(this);
            GVDownloader.Settings.Settings newSettings = new GVDownloader.Settings.Settings();
            newSettings.LoadSettings();
            newSettings.wDownloaders = this.Configuration.wDownloaders;
            newSettings.wStatus = this.Configuration.wStatus;
            if(this.Configuration.RefreshRate != newSettings.RefreshRate) {
                this.UpdateRefreshRate(newSettings.RefreshRate * 1000);
            }
            Configuration = newSettings;
        }

        private void MainWindow_Load(object sender, System.EventArgs e) {
            //Nothing
        }

        /// <summary>
        /// Opens the selected status entry in a dialog, using the Action column text and the
        /// Message column, which is sub-item 2.
        /// </summary>
        private void lvStatus_DoubleClick(object sender, System.EventArgs e) {
            if(lvStatus.SelectedItems.Count < 1) {
                return;
            }
            ListViewItem selected = lvStatus.SelectedItems[0];
            MessageWindow dlgMsg = new MessageWindow(selected.Text, selected.SubItems[2].Text);
            dlgMsg.ShowDialog(this);
        }

        /// <summary>
        /// Toggles between normal and minimized. Restoring also puts the window back on the
        /// taskbar, which MainWindow_Deactivate removes it from.
        /// </summary>
        private void TrayIcon_DoubleClick(object sender, System.EventArgs e) {
            if(this.WindowState == FormWindowState.Minimized) {
                this.WindowState = FormWindowState.Normal;
                this.ShowInTaskbar = true;
            } else {
                this.WindowState = FormWindowState.Minimized;
            }
        }

        private void MainWindow_Deactivate(object sender, System.EventArgs e) {
            if(this.WindowState == FormWindowState.Minimized) {
                this.ShowInTaskbar = false;
            }
        }

        private void DeSelectDownloads() {
            foreach (ListViewItem item in this.lvDownloads.Items) {
                item.Selected = false;
            }
        }

        private void btnGo_Click(object sender, System.EventArgs e) {
            GotoURL();
        }

        /// <summary>
        /// When the selected combo item is the auto-detect string, the plugin is found from the URL
        /// and falls back to combo item 1, the first plugin. Otherwise the explicitly chosen plugin
        /// is used.
        /// </summary>
        private VideoDownloader AutoDetectPlugin(String URL) {
            VideoDownloader Download = null;
            if(cbPlugins.SelectedItem.GetType() == typeof(String)) {
                Download = FindDownloader(URL);
                if(Download == null) {
                    Download = (VideoDownloader)this.cbPlugins.Items[1];
                }
            } else {
                Download = (VideoDownloader)this.cbPlugins.SelectedItem;
            }
            return Download;
        }

        /// <summary>
        /// Starts a location lookup for the text box URL, which does nothing if the box is empty.
        /// Rows are deselected first so the top panel and Cancel refer to the new lookup rather
        /// than to a running download.
        /// </summary>
        private void GotoURL() {
            if(this.tbGVPage.Text == "") {
                return;
            }
            DeSelectDownloads();
            VideoDownloader Download = GetDownloader(AutoDetectPlugin(this.tbGVPage.Text));
            DownloadVideoURL(Download);
            this.Downloader = Download;
        }

        private void StartAction() {
            StartAction(false);
        }
        /// <summary>
        /// Puts the buttons into the busy state: Cancel is on and both download buttons are off.
        /// </summary>
        private void StartAction(bool isDownload) {
            this.btnCancel.Enabled = true;
            this.Download.Enabled = false;
            this.DownloadBrowser.Enabled = false;
        }

        /// <summary>
        /// The download buttons come back only when the pending downloader has found a file to
        /// download.
        /// </summary>
        private void EndAction() {
            if(this.Downloader != null && this.Downloader.FileDownload != null) {
                EndAction(true);
            } else {
                EndAction(false);
            }
        }

        private void EndAction(bool ExtButtons) {
            this.btnGo.Enabled = true;
            this.btnCancel.Enabled = false;
            if(ExtButtons) {
                this.Download.Enabled = true;
                this.DownloadBrowser.Enabled = true;
            }
        }

        /// <summary>
        /// Attaches the one-shot LoadVideoURL handler and starts the lookup. A synchronous
        /// exception is reported in the status list and also shown in a message box.
        /// </summary>
        private void DownloadVideoURL(VideoDownloader Downloader) {
            try {
                this.LoadVideoURLEvt = new VideoDownloader.StopProcess(LoadVideoURL);
                Downloader.Stop += this.LoadVideoURLEvt;
                History.AddMessage(MessageType.INFO, String.Format("Locating {0} URL", Downloader.Name));
                Downloader.GetVideo();
            } catch (Exception e) {
                OnError(new DownloadErrorEventArgs(e, Downloader.Statistics, Downloader));
                MessageBox.Show(this, e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnError(DownloadErrorEventArgs e) {
            ErrorOccurred(e.Download, e.e);
        }
       
        /// <summary>
        /// Runs when a lookup stops. An empty or null location means the page gave no video.
        /// Otherwise the transfer figures and location are logged, the download buttons are enabled
        /// and the top panel shows the file with zero received.
        /// </summary>
        private void LoadVideoURL(DownloadStopEventArgs e) {
            VideoDownloader Downloader = e.Download;
            String URL = e.Download.FileDownload.URL;
            if(URL == null || URL == "") {
                History.AddMessage(MessageType.ERROR, "Video Location NOT found. Invalid page.");
                EndAction();
                return;
            }
            History.AddMessage(MessageType.INFO, TransferStats(e.Statistics));
            History.AddMessage(MessageType.INFO, String.Format("Location of '{0}' found: {1}", Downloader.FileDownload.Filename, Downloader.FileDownload.URL));
            if(Downloader.FileDownload.URL != "") {
                this.Download.Enabled = true;
                this.DownloadBrowser.Enabled = true;
                if(Downloader.FileDownload.Filename != null) {
                    this.lblFilename.Text = new FileInfo(Downloader.FileDownload.Filename).Name;
                    this.lblReceived.Text = Received(0, Downloader.FileDownload.Size);
                    this.lblEstimateTime.Text = String.Format("({0:F2} KB/s)", 0);
                }
            } else {
                this.Download.Enabled = false;
                this.DownloadBrowser.Enabled = false;
            }
            Downloader.Stop -= this.LoadVideoURLEvt;
        }

        private String TransferStats(TransferStatistics Statistics) {
            return String.Format("Transfered {0} in {1} at {2:F2} KB/s", TransferStatistics.DataLength(Statistics.TransferSize), TransferStatistics.ToTimeString(Statistics.ElapsedTime()), Statistics.AverageTransferSpeed());
        }
        #endregion

        /// <summary>
        /// Enter on the Go button behaves like a click.
        /// </summary>
        private void btnGo_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            if(e.KeyCode == Keys.Enter) {
                btnGo_Click(this, new EventArgs());
            }
        }

        /// <summary>
        /// Cancels the selected row's transfer when exactly one row is selected, otherwise the
        /// pending lookup. Cancel is disabled at once so it cannot be pressed twice.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e) {
            this.btnCancel.Enabled = false;
            CancelDownload(lvDownloads.SelectedItems.Count == 1 ? (VideoDownloader)lvDownloads.SelectedItems[0].Tag : this.Downloader);
        }

        private void CancelDownload(VideoDownloader Downloader) {
            if(Downloader == null) {
                return;
            }
            Downloader.Cancel();
        }

        /// <summary>
        /// Keeps the Edit menu items in step with the text box, since the shortcuts work without
        /// the menu being opened.
        /// </summary>
        private void tbGVPage_TextChanged(object sender, System.EventArgs e) {
            emEdit_Click(sender, e);
        }

        private void miAbout_Click(object sender, System.EventArgs e) {
            MessageBox.Show(this, "GVDownloader - Version 1.8.0\n(c) Sam Porter '06\nauthor@gvd.example", "About GVD...", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void menuItem8_Click(object sender, System.EventArgs e) {
        }

        /// <summary>
        /// Enter in the URL box starts the lookup.
        /// </summary>
        private void tbGVPage_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            if(e.KeyCode == Keys.Enter) {
                btnGo_Click(this, e);
            }
        }

        /// <summary>
        /// Copy Video Location and Clear URL are enabled only while the URL box has text.
        /// </summary>
        private void emEdit_Click(object sender, System.EventArgs e) {
            if(tbGVPage.Text.Length == 0) { 
                emiCopyLocation.Enabled = false;
                emiClearURL.Enabled = false;
                return;
            }
            emiCopyLocation.Enabled = true;
            emiClearURL.Enabled = true;
        }

        /// <summary>
        /// Copies the located video URL, not the page URL. The true argument keeps the data on the
        /// clipboard after the application exits.
        /// </summary>
        private void emiCopyLocation_Click(object sender, System.EventArgs e) {
            if(this.Downloader != null && this.Downloader.FileDownload != null) {
                Clipboard.SetDataObject(this.Downloader.FileDownload.URL, true);
            }
        }

        /// <summary>
        /// Copies the text of whichever control in the top panel has focus.
        /// </summary>
        private void emiCopy_Click(object sender, System.EventArgs e) {
            foreach (Control ctrl in this.pMainInfo.Controls) {
                if(ctrl.Focused == true) {
                    Clipboard.SetDataObject(ctrl.Text, true);
                }
            }
        }

        private void emiClearURL_Click(object sender, System.EventArgs e) {
            tbGVPage.Text = "";
        }

        /// <summary>
        /// Replaces the URL box with the clipboard's text, when the clipboard holds a data object.
        /// </summary>
        private void emiPaste_Click(object sender, System.EventArgs e) {
            IDataObject Data = Clipboard.GetDataObject();
            if(Data != null) {
                tbGVPage.Text = (String)Data.GetData(typeof(String));
            }
        }

        private void pMain_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
        }

        /// <summary>
        /// The form has a fixed border, so hiding the downloads panel shrinks the form by the
        /// panel's height, for example 105 pixels. That height is remembered and added back when
        /// the panel is shown again.
        /// </summary>
        private void miwDownload_Click(object sender, System.EventArgs e) {
            if(this.pDownloaders.Visible) {
                DLHideHeight = this.pDownloaders.Size.Height;
                this.Height = this.Size.Height - DLHideHeight;
            }
            ShowHideDownloaders(!this.pDownloaders.Visible);
            if(this.pDownloaders.Visible) {
                this.Height = this.Size.Height + DLHideHeight;
            }
        }

        /// <summary>
        /// Keeps the panel, its menu check mark and the saved setting in agreement.
        /// </summary>
        private void ShowHideDownloaders(bool Show) {
            this.pDownloaders.Visible = Show;
            this.miwDownload.Checked = Show;
            this.Configuration.wDownloaders = Show;
        }

        /// <summary>
        /// Same shrink-and-grow handling as miwDownload_Click, for the status panel.
        /// </summary>
        private void miwStatus_Click(object sender, System.EventArgs e) {
            if(this.pStatusBar.Visible) {
                STHideHeight = this.pStatusBar.Size.Height;
                this.Height = this.Size.Height - STHideHeight;
            }
            ShowHideStatus(!this.pStatusBar.Visible);
            if(this.pStatusBar.Visible) {
                this.Height = this.Size.Height + STHideHeight;
            }
        }

        private void ShowHideStatus(bool Show) {
            this.pStatusBar.Visible = Show;
            this.miwStatus.Checked = Show;
            this.Configuration.wStatus = Show;
        }

        /// <summary>
        /// Selecting a row shows that download in the top panel and enables Cancel for it. Clearing
        /// the selection resets the panel and buttons.
        /// </summary>
        private void lvDownloads_SelectedIndexChanged(object sender, System.EventArgs e) {
            if(lvDownloads.SelectedItems.Count < 1) {
                EndAction();
                ClearMainProgress();
                return;
            }
            StartAction(true);
            UpdateMainProgress((VideoDownloader)lvDownloads.SelectedItems[0].Tag);
        }

        private void lvDownloads_LostFocus(object sender, System.EventArgs e) {
        }

        /// <summary>
        /// Cancel is offered only for a single selected row, which is why cmidlCancel_Click can
        /// read SelectedItems[0].
        /// </summary>
        private void cmDownloads_Popup(object sender, System.EventArgs e) {
            if(lvDownloads.SelectedItems.Count == 1) {
                cmidlCancel.Enabled = true;
            } else {
                cmidlCancel.Enabled = false;
            }
        }

        private void cmidlCancel_Click(object sender, System.EventArgs e) {
            CancelDownload((VideoDownloader)lvDownloads.SelectedItems[0].Tag);
        }

        /// <summary>
        /// Settings are written only here, so values changed in memory, such as panel visibility,
        /// persist only after a normal close.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            this.Configuration.SaveSettings();
        }
    }
}
