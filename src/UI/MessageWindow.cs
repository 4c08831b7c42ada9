/*
 * A read-only, scrolling text box in a fixed dialog shows the given title and message. OK, Enter
 * and Escape all close it with OK.
 */
using System;
using System.Windows.Forms;

namespace GVDownloader.UI {
    // Shows one row of the status log in full.
    public class MessageWindow : System.Windows.Forms.Form {
        private System.Windows.Forms.TextBox tbMessage;
        private System.Windows.Forms.Button btnOK;

        public MessageWindow(String title, String message) {
            InitializeComponent();
            this.Text = title;
            this.tbMessage.Text = message;
        }

        private void InitializeComponent() {
            this.tbMessage = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.tbMessage.Location = new System.Drawing.Point(8, 8);
            this.tbMessage.Multiline = true;
            this.tbMessage.ReadOnly = true;
            this.tbMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbMessage.Size = new System.Drawing.Size(384, 160);
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(317, 176);
            this.btnOK.Text = "OK";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(400, 208);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.tbMessage, this.btnOK });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        }
    }
}
