/*
 * A modal dialog that lets the user pick a non-empty subset of FilterItem values from a checkable
 * list, titled and labelled by a filter type. The constructor loads the items and their checked
 * states. The toggle link and the ItemCheck handler then keep the link text matching the count of
 * checked rows. Update stores the checked items in SelectedItems and closes with OK, while Cancel
 * stores an empty array.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LAYER.Common;

namespace LAYER.Forms;

public class SelectFilterDialog : Form {
    private IContainer components;
    private Label filterLabel;
    private CheckedListBox checkList;
    private Button updateButton;
    private Button cancelButton;
    private LinkLabel toggleLink;
    private TableLayoutPanel buttonPanel;

    /// <summary>
    /// Null until one of the two button handlers runs.
    /// </summary>
    public FilterItem[] SelectedItems { get; private set; }

    /// <summary>
    /// Indexes items and the list in step, so checked states copy over one to one.
    /// </summary>
    public SelectFilterDialog(FilterItem[] items, string filterType) {
        InitializeComponent();
        // The designer title holds a {0} placeholder that filterType fills here.
        Text = string.Format(Text, filterType);
        filterLabel.Text = filterType;
        checkList.Items.Clear();
        // Items are stored as FilterItem objects, so CheckedItems can later be cast back to
        // FilterItem while the list shows each Name.
        checkList.Items.AddRange(items);
        checkList.DisplayMember = nameof(FilterItem.Name);
        for (int i = 0; i < checkList.Items.Count; i++) {
            checkList.SetItemChecked(i, items[i].Checked);
        }

        // Replaces the designer's default "Select All" with text that matches the states just
        // loaded.
        UpdateToggleLabel();
    }

    private void UpdateToggleLabel() {
        UpdateToggleLabel(checkList.CheckedItems.Count);
    }

    /// <summary>
    /// Only when every item is checked does the link offer "Unselect All"; an empty list counts as
    /// all checked.
    /// </summary>
    private void UpdateToggleLabel(int checkedCount) {
        if (checkedCount == checkList.Items.Count) {
            toggleLink.Text = "Unselect All";
        } else {
            toggleLink.Text = "Select All";
        }
    }

    /// <summary>
    /// The update button has no DialogResult of its own, so the dialog only closes when this
    /// handler sets DialogResult after the check passes.
    /// </summary>
    private void updateButton_Click(object sender, EventArgs e) {
        var items = checkList.CheckedItems.Cast<FilterItem>().ToArray();

        // Leaves the dialog open on an empty selection, so an OK result always carries at least
        // one item.
        if (items.Length == 0) {
            MessageBox.Show("At least one option must be selected");
            return;
        }

        SelectedItems = items;
        DialogResult = DialogResult.OK;
    }

    private void cancelButton_Click(object sender, EventArgs e) {
        // Cancel leaves an empty array rather than null for callers.
        SelectedItems = [];
        DialogResult = DialogResult.Cancel;
    }

    private void toggleLink_Click(object sender, EventArgs e) {
        // Unchecks everything only when all are checked; any partial selection becomes all
        // checked.
        var allChecked = checkList.CheckedItems.Count == checkList.Items.Count;

        for (int i = 0; i < checkList.Items.Count; i++) {
            // Each SetItemChecked raises ItemCheck, so the label changes row by row; the call
            // after the loop sets it once more from the settled count.
            checkList.SetItemChecked(i, !allChecked);
        }

        UpdateToggleLabel();
    }

    private void checkList_ItemCheck(object sender, ItemCheckEventArgs e) {
        // ItemCheck fires before CheckedItems changes, so the count is adjusted by the pending
        // change; for example, 3 of 4 checked plus one being checked gives 4.
        var checkedCount = checkList.CheckedItems.Count;
        var wasChecked = e.CurrentValue != CheckState.Unchecked;
        var isChecked = e.NewValue != CheckState.Unchecked;
        if (!wasChecked && isChecked) {
            checkedCount++;
        } else if (wasChecked && !isChecked) {
            checkedCount--;
        }

        UpdateToggleLabel(checkedCount);
    }

    protected override void Dispose(bool disposing) {
        if (disposing && (components != null))
            components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Enter reaches updateButton through AcceptButton and Escape reaches cancelButton through
    /// CancelButton, so both keys run the same handlers as a click.
    /// </summary>
    private void InitializeComponent() {
        var resources = new ComponentResourceManager(typeof(SelectFilterDialog));
        filterLabel = new Label();
        checkList = new CheckedListBox();
        updateButton = new Button();
        cancelButton = new Button();
        toggleLink = new LinkLabel();
        buttonPanel = new TableLayoutPanel();
        buttonPanel.SuspendLayout();
        SuspendLayout();
        filterLabel.AutoSize = true;
        filterLabel.Font = new Font("Arial", 9F);
        filterLabel.Location = new Point(17, 33);
        filterLabel.Margin = new Padding(12);
        filterLabel.Name = "filterLabel";
        filterLabel.Size = new Size(28, 15);
        filterLabel.TabIndex = 0;
        filterLabel.Text = "###";
        filterLabel.TextAlign = ContentAlignment.MiddleLeft;
        checkList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        checkList.CheckOnClick = true;
        checkList.Font = new Font("Arial", 9F);
        checkList.FormattingEnabled = true;
        checkList.Location = new Point(12, 75);
        checkList.Margin = new Padding(12);
        checkList.Name = "checkList";
        checkList.Size = new Size(486, 228);
        checkList.TabIndex = 3;
        checkList.ItemCheck += checkList_ItemCheck;
        updateButton.AutoSize = true;
        updateButton.BackColor = Configuration.LayerBgPrimaryColor;
        updateButton.Dock = DockStyle.Fill;
        updateButton.FlatAppearance.BorderColor = Configuration.LayerPrimaryColor;
        updateButton.FlatStyle = FlatStyle.Flat;
        updateButton.Font = new Font("Arial", 12F);
        updateButton.ForeColor = Configuration.LayerPrimaryColor;
        updateButton.Location = new Point(277, 12);
        updateButton.Margin = new Padding(12);
        updateButton.Name = "updateButton";
        updateButton.Size = new Size(241, 41);
        updateButton.TabIndex = 6;
        updateButton.Text = "Update";
        updateButton.UseVisualStyleBackColor = false;
        updateButton.Click += updateButton_Click;
        cancelButton.AutoSize = true;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Dock = DockStyle.Fill;
        cancelButton.FlatStyle = FlatStyle.Flat;
        cancelButton.Font = new Font("Arial", 12F);
        cancelButton.Location = new Point(12, 12);
        cancelButton.Margin = new Padding(12);
        cancelButton.Name = "cancelButton";
        cancelButton.Size = new Size(241, 41);
        cancelButton.TabIndex = 7;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.Click += cancelButton_Click;
        toggleLink.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        toggleLink.Font = new Font("Arial", 9F);
        toggleLink.LinkColor = Color.FromArgb(64, 63, 68);
        toggleLink.Location = new Point(383, 33);
        toggleLink.Margin = new Padding(12);
        toggleLink.Name = "toggleLink";
        toggleLink.Size = new Size(115, 21);
        toggleLink.TabIndex = 8;
        toggleLink.TabStop = true;
        toggleLink.Text = "Select All";
        toggleLink.TextAlign = ContentAlignment.MiddleRight;
        toggleLink.VisitedLinkColor = Color.Blue;
        toggleLink.Click += toggleLink_Click;
        buttonPanel.AutoSize = true;
        buttonPanel.ColumnCount = 2;
        buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
        buttonPanel.Controls.Add(cancelButton, 0, 0);
        buttonPanel.Controls.Add(updateButton, 1, 0);
        buttonPanel.Dock = DockStyle.Bottom;
        buttonPanel.Location = new Point(0, 466);
        buttonPanel.Margin = new Padding(0);
        buttonPanel.Name = "buttonPanel";
        buttonPanel.RowCount = 1;
        buttonPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        buttonPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 99F));
        buttonPanel.Size = new Size(530, 65);
        buttonPanel.TabIndex = 9;
        AcceptButton = updateButton;
        BackColor = Color.White;
        CancelButton = cancelButton;
        ClientSize = new Size(530, 531);
        ControlBox = false;
        Controls.Add(buttonPanel);
        Controls.Add(toggleLink);
        Controls.Add(checkList);
        Controls.Add(filterLabel);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        Icon = (Icon)resources.GetObject("$this.Icon");
        Margin = new Padding(4, 5, 4, 5);
        MaximizeBox = false;
        MaximumSize = new Size(752, 960);
        MinimizeBox = false;
        MinimumSize = new Size(532, 533);
        Name = "SelectFilterDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Select {0} to sync";
        TopMost = true;
        buttonPanel.ResumeLayout(false);
        buttonPanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
