/*
 * A modal dialog that asks what to do with a number of parameter changes the user did not accept.
 * Each of its three buttons closes it through its DialogResult setting alone, with no click
 * handlers, and Escape maps to Cancel. The constructor must build the controls before it fills the
 * label's placeholders.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LAYER.Common;

namespace LAYER.Forms; 

/// <summary>
/// Modal result mapping: Yes means keep the unaccepted changes for later, No means discard them,
/// Cancel means do neither.
/// </summary>
public class SaveParameterChangesForm : Form {
    private const string TITLE_LABEL = "What would you like to do with the {0} parameter changes you did not accept? If you discard them, the {1} field and the Revit parameter will be out of sync.";

    private IContainer components;
    private Button acceptButton;
    private Button cancelButton;
    private Label titleLabel;
    private Button discardButton;

    public SaveParameterChangesForm(int changeCount) {
        InitializeComponent();
        // {0} takes the change count and {1} the workspace name; the designer text keeps the raw
        // placeholders until this runs.
        titleLabel.Text = string.Format(TITLE_LABEL, changeCount, "Layer");
    }

    protected override void Dispose(bool disposing) {
        if (disposing && (components != null))
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Tab indexes 6, 8 and 10 on the buttons set their keyboard order; the label's index does not
    /// matter, since labels take no focus.
    /// </summary>
    private void InitializeComponent() {
        acceptButton = new Button();
        cancelButton = new Button();
        titleLabel = new Label();
        discardButton = new Button();
        SuspendLayout();
        acceptButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        acceptButton.AutoSize = true;
        acceptButton.BackColor = Configuration.LayerBgPrimaryColor;
        acceptButton.Cursor = Cursors.Hand;
        acceptButton.DialogResult = DialogResult.Yes;
        acceptButton.FlatAppearance.BorderColor = Configuration.LayerPrimaryColor;
        acceptButton.FlatStyle = FlatStyle.Flat;
        acceptButton.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        acceptButton.ForeColor = Configuration.LayerPrimaryColor;
        acceptButton.Location = new Point(457, 67);
        acceptButton.Margin = new Padding(8, 8, 8, 8);
        acceptButton.Name = "acceptButton";
        acceptButton.Size = new Size(145, 44);
        acceptButton.TabIndex = 6;
        acceptButton.Text = "Save for later";
        acceptButton.UseVisualStyleBackColor = false;
        cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        cancelButton.AutoSize = true;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.FlatStyle = FlatStyle.Flat;
        cancelButton.Font = new Font("Arial", 12F);
        cancelButton.Location = new Point(17, 67);
        cancelButton.Margin = new Padding(8, 8, 8, 8);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(145, 44);
        cancelButton.TabIndex = 8;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        titleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Left;
        titleLabel.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
        titleLabel.Location = new Point(17, 13);
        titleLabel.Name = "titleLabel";
        titleLabel.Size = new Size(585, 39);
        titleLabel.TabIndex = 9;
        titleLabel.Text = TITLE_LABEL;
        discardButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        discardButton.AutoSize = true;
        discardButton.BackColor = Configuration.LayerBgPrimaryColor;
        discardButton.Cursor = Cursors.Hand;
        discardButton.DialogResult = DialogResult.No;
        discardButton.FlatAppearance.BorderColor = Configuration.LayerPrimaryColor;
        discardButton.FlatStyle = FlatStyle.Flat;
        discardButton.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        discardButton.ForeColor = Configuration.LayerPrimaryColor;
        discardButton.Location = new Point(296, 67);
        discardButton.Margin = new Padding(8, 8, 8, 8);
        discardButton.Name = "discardButton";
        discardButton.Size = new Size(145, 44);
        discardButton.TabIndex = 10;
        discardButton.Text = "Discard";
        discardButton.UseVisualStyleBackColor = false;
        AutoScaleDimensions = new SizeF(6F, 13F);

        CancelButton = cancelButton;
        ClientSize = new Size(619, 128);
        Controls.Add(discardButton);
        Controls.Add(titleLabel);
        Controls.Add(cancelButton);
        Controls.Add(acceptButton);
        MaximizeBox = false;
        MinimizeBox = false;
        MinimumSize = new Size(520, 167);
        Name = "SaveParameterChangesForm";
        ShowIcon = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "INCOMING REVIT PARAMETER CHANGES";
        ResumeLayout(false);
        PerformLayout();
    }
}
