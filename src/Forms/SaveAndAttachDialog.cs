/*
 * Fills the {0} placeholders in the window title and the message with Configuration.AppName, then
 * gives both attach buttons the primary colours. Each click handler sets CustomDialogResult first
 * and DialogResult second. Setting DialogResult on a modal form closes it, and the caller then
 * reads both values. The cancel button is also the form's CancelButton, so pressing Escape clicks
 * it and runs the same handler.
 */
using System;
using System.Windows.Forms;
using LAYER.Common;
using Layer.Common.DataContracts.Enums;

namespace LAYER.Forms
{
    /// <summary>
    /// Asks whether to save the model along with the attach. Both attach buttons close with OK and
    /// CustomDialogResult tells them apart; Cancel leaves CustomDialogResult at Cancel.
    /// </summary>
    public class SaveAndAttachDialog : Form
    {
        public SaveAndAttachResult CustomDialogResult { get; private set; }

        public SaveAndAttachDialog()
        {
            InitializeComponent();
            // For example, "Attach To {0}" becomes "Attach To " followed by the app name; the
            // message label gets the same replacement.
            Text = string.Format(Text, Configuration.AppName);
            messageLabel.Text = string.Format(messageLabel.Text, Configuration.AppName);
            attachAndSaveButton.BackColor = Configuration.LayerBgPrimaryColor;
            attachAndSaveButton.FlatAppearance.BorderColor = Configuration.LayerPrimaryColor;
            attachAndSaveButton.ForeColor = Configuration.LayerPrimaryColor;
            attachOnlyButton.BackColor = Configuration.LayerBgPrimaryColor;
            attachOnlyButton.FlatAppearance.BorderColor = Configuration.LayerPrimaryColor;
            attachOnlyButton.ForeColor = Configuration.LayerPrimaryColor;
        }

        private void attachAndSaveButton_Click(object sender, EventArgs e)
        {
            // Set before DialogResult so the value is already in place when the dialog closes.
            CustomDialogResult = SaveAndAttachResult.AttachAndSave;
            DialogResult = DialogResult.OK;
        }

        private void attachOnlyButton_Click(object sender, EventArgs e)
        {
            CustomDialogResult = SaveAndAttachResult.AttachOnly;
            DialogResult = DialogResult.OK;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Also reached by Escape, because this button is the form's CancelButton.
            CustomDialogResult = SaveAndAttachResult.Cancel;
            DialogResult = DialogResult.Cancel;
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
            this.attachAndSaveButton = new System.Windows.Forms.Button();
            this.attachOnlyButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.messageLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.messageLabel.Location = new System.Drawing.Point(17, 13);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(585, 39);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.Text = "{0} keeps its connection to this model through the saved file. Save the model when attaching it?";
            // 
            // attachAndSaveButton
            // 
            this.attachAndSaveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.attachAndSaveButton.AutoSize = true;
            this.attachAndSaveButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.attachAndSaveButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.attachAndSaveButton.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.attachAndSaveButton.Location = new System.Drawing.Point(457, 67);
            this.attachAndSaveButton.Name = "attachAndSaveButton";
            this.attachAndSaveButton.Size = new System.Drawing.Size(145, 44);
            this.attachAndSaveButton.TabIndex = 1;
            this.attachAndSaveButton.Text = "Save and attach";
            this.attachAndSaveButton.UseVisualStyleBackColor = false;
            this.attachAndSaveButton.Click += new System.EventHandler(this.attachAndSaveButton_Click);
            // 
            // attachOnlyButton
            // 
            this.attachOnlyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.attachOnlyButton.AutoSize = true;
            this.attachOnlyButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.attachOnlyButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.attachOnlyButton.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.attachOnlyButton.Location = new System.Drawing.Point(296, 67);
            this.attachOnlyButton.Name = "attachOnlyButton";
            this.attachOnlyButton.Size = new System.Drawing.Size(145, 44);
            this.attachOnlyButton.TabIndex = 2;
            this.attachOnlyButton.Text = "Attach only";
            this.attachOnlyButton.UseVisualStyleBackColor = false;
            this.attachOnlyButton.Click += new System.EventHandler(this.attachOnlyButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cancelButton.AutoSize = true;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cancelButton.Font = new System.Drawing.Font("Arial", 12F);
            this.cancelButton.Location = new System.Drawing.Point(17, 67);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(145, 44);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // SaveAndAttachDialog
            // 
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(619, 128);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.attachOnlyButton);
            this.Controls.Add(this.attachAndSaveButton);
            this.Controls.Add(this.messageLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SaveAndAttachDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Attach To {0}";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.Button attachAndSaveButton;
        private System.Windows.Forms.Button attachOnlyButton;
        private System.Windows.Forms.Button cancelButton;
    }
}
