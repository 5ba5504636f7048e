/*
 * The constructor must run InitializeComponent first, because it fills the designer's {0}
 * placeholders in the title and message with the app name and then applies the configured colours
 * to the Update button. Update and Later are the form's accept and cancel buttons, so Enter and
 * Escape reach them from the keyboard. Later closes the form through its own DialogResult and has
 * no handler.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using LAYER.Common;

namespace LAYER.Forms
{
    /// <summary>
    /// Tells the user that a newer version exists. Update opens the download page and closes with
    /// OK; Later closes with Cancel.
    /// </summary>
    public class UpdateVersionForm : Form
    {
        private readonly string _downloadUrl;

        public UpdateVersionForm(string downloadUrl)
        {
            InitializeComponent();
            Text = string.Format(Text, Configuration.AppName);
            messageLabel.Text = string.Format(messageLabel.Text, Configuration.AppName);
            updateButton.BackColor = Configuration.LayerBgPrimaryColor;
            updateButton.FlatAppearance.BorderColor = Configuration.LayerPrimaryColor;
            updateButton.ForeColor = Configuration.LayerPrimaryColor;
            _downloadUrl = downloadUrl;
        }

        private void updateButton_Click(object sender, EventArgs e)
        {
            // If Process.Start throws, the next line never runs and the form stays open; otherwise
            // setting DialogResult ends the modal ShowDialog.
            Process.Start(_downloadUrl);
            DialogResult = DialogResult.OK;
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
            this.updateButton = new System.Windows.Forms.Button();
            this.laterButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.messageLabel.Location = new System.Drawing.Point(17, 13);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(400, 39);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.Text = "A newer version of the {0} add-in is available. Download and install it now?";
            // 
            // updateButton
            // 
            this.updateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.updateButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.updateButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.updateButton.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.updateButton.Location = new System.Drawing.Point(272, 67);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new System.Drawing.Size(145, 44);
            this.updateButton.TabIndex = 1;
            this.updateButton.Text = "Update";
            this.updateButton.UseVisualStyleBackColor = false;
            this.updateButton.Click += new System.EventHandler(this.updateButton_Click);
            // 
            // laterButton
            // 
            this.laterButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.laterButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.laterButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.laterButton.Font = new System.Drawing.Font("Arial", 12F);
            this.laterButton.Location = new System.Drawing.Point(17, 67);
            this.laterButton.Name = "laterButton";
            this.laterButton.Size = new System.Drawing.Size(145, 44);
            this.laterButton.TabIndex = 2;
            this.laterButton.Text = "Later";
            this.laterButton.UseVisualStyleBackColor = true;
            // 
            // UpdateVersionForm
            // 
            this.AcceptButton = this.updateButton;
            this.CancelButton = this.laterButton;
            this.ClientSize = new System.Drawing.Size(434, 128);
            this.Controls.Add(this.laterButton);
            this.Controls.Add(this.updateButton);
            this.Controls.Add(this.messageLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateVersionForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "{0} Update Available";
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.Button updateButton;
        private System.Windows.Forms.Button laterButton;
    }
}
