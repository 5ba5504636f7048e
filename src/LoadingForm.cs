/*
 * The two constructors differ only in the message, which is "Loading..." by default. Work starts
 * in the Shown handler, so the borderless form and its marquee bar are on screen before the work
 * runs. The await resumes on the UI thread, where setting DialogResult ends ShowDialog.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;
using LAYER.Common;
using LAYER.Common.Logger;

namespace LAYER
{
    /// <summary>
    /// Shows a message while the given work runs off the UI thread. Closes with OK when the work
    /// ends and with Abort when it throws, so callers read the outcome from ShowDialog.
    /// </summary>
    public class LoadingForm : System.Windows.Forms.Form
    {
        private readonly Action _work;

        public LoadingForm(Action work) : this("Loading...", work)
        {
        }

        public LoadingForm(string message, Action work)
        {
            InitializeComponent();
            messageLabel.Text = message;
            _work = work;
        }

        private async void LoadingForm_Shown(object sender, EventArgs e)
        {
            try
            {
                // The action runs on a thread-pool thread, so it must not touch this form's
                // controls or other UI directly.
                await Task.Run(_work);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // The exception goes no further than the log, so callers learn only that the work
                // failed.
                Logger.Log("Loading work failed", TraceEventType.Error, ex);
                DialogResult = DialogResult.Abort;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.messageLabel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.messageLabel.ForeColor = Configuration.LayerPrimaryColor;
            this.messageLabel.Location = new System.Drawing.Point(17, 17);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(366, 30);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.Text = "Loading...";
            this.messageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(17, 57);
            this.progressBar.MarqueeAnimationSpeed = 30;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(366, 16);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 1;
            // 
            // LoadingForm
            // 
            this.BackColor = Configuration.LayerBgPrimaryColor;
            this.ClientSize = new System.Drawing.Size(400, 90);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.messageLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "LoadingForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Shown += new System.EventHandler(this.LoadingForm_Shown);
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.ProgressBar progressBar;
    }
}
