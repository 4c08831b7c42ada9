/*
 * Builds its own Settings, loads it and fills the controls from it. The plug-in list starts with
 * an automatic-detect entry, so PluginIndex 0 means automatic and index n picks Plugins[n - 1].
 */
using System;
using System.Windows.Forms;

namespace GVDownloader.Settings {
    // File > Options...: OK saves the settings, Cancel keeps what was stored.
    public class GVDSettings : System.Windows.Forms.Form {
        private System.Windows.Forms.Label lblRefreshRate;
        private System.Windows.Forms.NumericUpDown nudRefreshRate;
        private System.Windows.Forms.CheckBox chkProxy;
        private System.Windows.Forms.Label lblProxyHost;
        private System.Windows.Forms.TextBox tbProxyHost;
        private System.Windows.Forms.Label lblProxyPort;
        private System.Windows.Forms.TextBox tbProxyPort;
        private System.Windows.Forms.Label lblPlugins;
        private System.Windows.Forms.ComboBox cbPlugins;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        /// <summary>
        /// SaveSettings writes this whole object. Values the dialog does not show, such as the two
        /// flags, are saved as they were loaded.
        /// </summary>
        private Settings Configuration = new Settings();

        public GVDSettings() {
            InitializeComponent();
            Configuration.LoadSettings();
            // NumericUpDown throws if the stored rate lies outside 1 to 100 (100 is its default
            // maximum), for example after the file was edited by hand.
            this.nudRefreshRate.Value = Configuration.RefreshRate;
            this.chkProxy.Checked = Configuration.Proxy.Enabled;
            this.tbProxyHost.Text = Configuration.Proxy.Host;
            this.tbProxyPort.Text = Configuration.Proxy.Port.ToString();
            this.cbPlugins.Items.Add("Automatically detect...");
            this.cbPlugins.Items.AddRange(Configuration.Plugins);
            // A stored index past the end of the list throws here.
            this.cbPlugins.SelectedIndex = Configuration.PluginIndex;
        }

        private void InitializeComponent() {
            this.lblRefreshRate = new System.Windows.Forms.Label();
            this.nudRefreshRate = new System.Windows.Forms.NumericUpDown();
            this.chkProxy = new System.Windows.Forms.CheckBox();
            this.lblProxyHost = new System.Windows.Forms.Label();
            this.tbProxyHost = new System.Windows.Forms.TextBox();
            this.lblProxyPort = new System.Windows.Forms.Label();
            this.tbProxyPort = new System.Windows.Forms.TextBox();
            this.lblPlugins = new System.Windows.Forms.Label();
            this.cbPlugins = new System.Windows.Forms.ComboBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblRefreshRate.Location = new System.Drawing.Point(12, 14);
            this.lblRefreshRate.Size = new System.Drawing.Size(140, 16);
            this.lblRefreshRate.Text = "Refresh rate (seconds):";
            this.nudRefreshRate.Location = new System.Drawing.Point(160, 12);
            this.nudRefreshRate.Minimum = 1;
            this.nudRefreshRate.Size = new System.Drawing.Size(60, 20);
            this.chkProxy.Location = new System.Drawing.Point(12, 42);
            this.chkProxy.Size = new System.Drawing.Size(200, 20);
            this.chkProxy.Text = "Use an HTTP proxy";
            this.lblProxyHost.Location = new System.Drawing.Point(12, 72);
            this.lblProxyHost.Size = new System.Drawing.Size(40, 16);
            this.lblProxyHost.Text = "Host:";
            this.tbProxyHost.Location = new System.Drawing.Point(60, 70);
            this.tbProxyHost.Size = new System.Drawing.Size(130, 20);
            this.lblProxyPort.Location = new System.Drawing.Point(200, 72);
            this.lblProxyPort.Size = new System.Drawing.Size(32, 16);
            this.lblProxyPort.Text = "Port:";
            this.tbProxyPort.Location = new System.Drawing.Point(236, 70);
            this.tbProxyPort.Size = new System.Drawing.Size(52, 20);
            this.lblPlugins.Location = new System.Drawing.Point(12, 104);
            this.lblPlugins.Size = new System.Drawing.Size(90, 16);
            this.lblPlugins.Text = "Decode Using:";
            this.cbPlugins.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPlugins.Location = new System.Drawing.Point(106, 100);
            this.cbPlugins.Size = new System.Drawing.Size(182, 21);
            this.btnOK.Location = new System.Drawing.Point(132, 140);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(213, 140);
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(300, 175);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.lblRefreshRate, this.nudRefreshRate, this.chkProxy, this.lblProxyHost, this.tbProxyHost,
                this.lblProxyPort, this.tbProxyPort, this.lblPlugins, this.cbPlugins, this.btnOK, this.btnCancel});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
        }

        private void btnOK_Click(object sender, System.EventArgs e) {
            try {
                // The port is parsed first, so a non-numeric value leaves every setting unsaved
                // and the dialog open.
                Configuration.Proxy.Port = int.Parse(this.tbProxyPort.Text);
            } catch(Exception) {
                MessageBox.Show(this, "The proxy port must be a number.", "Options", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Configuration.RefreshRate = (int)this.nudRefreshRate.Value;
            Configuration.Proxy.Enabled = this.chkProxy.Checked;
            Configuration.Proxy.Host = this.tbProxyHost.Text;
            Configuration.PluginIndex = this.cbPlugins.SelectedIndex;
            Configuration.SaveSettings();
            // OK has no DialogResult of its own. Assigning it here closes the dialog only after
            // the check has passed.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }
    }
}
