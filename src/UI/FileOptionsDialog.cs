/*
 * Resume and Overwrite record the choice in Action before closing with OK. A caller reads Action
 * after ShowDialog returns, since the DialogResult is OK for both.
 */
using System;
using System.Windows.Forms;

namespace GVDownloader.UI {
    public enum FileAction { Resume, Overwrite, Cancel }

    // Asked when the file chosen for a download already exists; closed any other way it is Cancel.
    public class FileOptionsDialog : System.Windows.Forms.Form {
        private System.Windows.Forms.Label lblQuestion;
        private System.Windows.Forms.Button btnResume;
        private System.Windows.Forms.Button btnOverwrite;
        private System.Windows.Forms.Button btnCancel;
        /// <summary>
        /// Starts as Cancel; only the two button handlers change it.
        /// </summary>
        public FileAction Action = FileAction.Cancel;

        public FileOptionsDialog() {
            InitializeComponent();
        }

        private void InitializeComponent() {
            this.lblQuestion = new System.Windows.Forms.Label();
            this.btnResume = new System.Windows.Forms.Button();
            this.btnOverwrite = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblQuestion.Location = new System.Drawing.Point(12, 12);
            this.lblQuestion.Size = new System.Drawing.Size(256, 32);
            this.lblQuestion.Text = "The file already exists. Resume the download, overwrite the file, or cancel?";
            this.btnResume.Location = new System.Drawing.Point(32, 56);
            this.btnResume.Text = "&Resume";
            this.btnResume.Click += new System.EventHandler(this.btnResume_Click);
            this.btnOverwrite.Location = new System.Drawing.Point(112, 56);
            this.btnOverwrite.Text = "&Overwrite";
            this.btnOverwrite.Click += new System.EventHandler(this.btnOverwrite_Click);
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(192, 56);
            this.btnCancel.Text = "Cancel";
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(280, 92);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.lblQuestion, this.btnResume, this.btnOverwrite, this.btnCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "File exists";
        }

        private void btnResume_Click(object sender, System.EventArgs e) {
            this.Action = FileAction.Resume;
            // Assigning DialogResult closes a modal dialog.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btnOverwrite_Click(object sender, System.EventArgs e) {
            this.Action = FileAction.Overwrite;
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }
    }
}
