/*
 * Shows the given view models in a grid bound through a BindingSource, where only the checkbox
 * column is editable and rows can't be added or deleted. The BindingList wraps the rows array, so
 * Rows holds the same objects the grid edits, and their checked states are still readable after
 * the dialog closes. A checkbox click is committed at once. The committed value is then copied
 * from the row onto each of its changes, and the row is repainted. Columns bind by the property
 * names Checked, ElementName, CategoryName and ChangeCount.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using LAYER.Common;
using LAYER.ViewModels;

namespace LAYER.Forms
{
    /// <summary>
    /// Lists the elements with incoming parameter changes. Checking or unchecking a row checks or
    /// unchecks all of its changes, so after OK the view models tell which changes were accepted.
    /// </summary>
    public class ReceiveDataForm : Form
    {
        public SyncParameterViewModel[] Rows { get; private set; }

        public ReceiveDataForm(SyncParameterViewModel[] rows)
        {
            InitializeComponent();
            acceptButton.BackColor = Configuration.LayerBgPrimaryColor;
            acceptButton.FlatAppearance.BorderColor = Configuration.LayerPrimaryColor;
            acceptButton.ForeColor = Configuration.LayerPrimaryColor;
            Rows = rows;
            // Without this the grid would add a column for every public property of the view
            // model, next to the four designer columns.
            changesGrid.AutoGenerateColumns = false;
            changesGrid.DataSource = new BindingSource(new BindingList<SyncParameterViewModel>(rows), null);
        }

        private void changesGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Commits a checkbox toggle at once so CellValueChanged follows each click.
            changesGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        private void changesGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Header cells arrive with row index -1; edits in any column other than the checkbox
            // are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex != checkbox.Index)
            {
                return;
            }

            // Grid row index maps straight to the array because rows can't be added, deleted or
            // reordered by the text columns.
            var row = Rows[e.RowIndex];
            foreach (var change in row.Changes)
            {
                // row.Checked already holds the committed value, so unchecking a row with 3
                // changes sets all 3 to false.
                change.Checked = row.Checked;
            }
            // Repaints the row so its cells show the view model's updated values.
            changesGrid.InvalidateRow(e.RowIndex);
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
            System.Windows.Forms.DataGridViewCellStyle headerStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle defaultStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.titleLabel = new System.Windows.Forms.Label();
            this.changesGrid = new System.Windows.Forms.DataGridView();
            this.checkbox = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.elementName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.categoryName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.changeCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.acceptButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.changesGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.titleLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new System.Drawing.Point(15, 10);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(647, 21);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "SELECT THE ELEMENTS WHOSE PARAMETER CHANGES YOU ACCEPT";
            this.titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // changesGrid
            // 
            this.changesGrid.AllowUserToAddRows = false;
            this.changesGrid.AllowUserToDeleteRows = false;
            this.changesGrid.AllowUserToResizeRows = false;
            this.changesGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.changesGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            headerStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            headerStyle.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            headerStyle.Padding = new System.Windows.Forms.Padding(5);
            this.changesGrid.ColumnHeadersDefaultCellStyle = headerStyle;
            this.changesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.changesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.checkbox,
            this.elementName,
            this.categoryName,
            this.changeCount});
            defaultStyle.Font = new System.Drawing.Font("Arial", 9F);
            defaultStyle.Padding = new System.Windows.Forms.Padding(5);
            defaultStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            defaultStyle.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            this.changesGrid.DefaultCellStyle = defaultStyle;
            this.changesGrid.Location = new System.Drawing.Point(17, 41);
            this.changesGrid.MultiSelect = false;
            this.changesGrid.Name = "changesGrid";
            this.changesGrid.RowHeadersVisible = false;
            this.changesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.changesGrid.Size = new System.Drawing.Size(645, 300);
            this.changesGrid.TabIndex = 1;
            this.changesGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.changesGrid_CellContentClick);
            this.changesGrid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.changesGrid_CellValueChanged);
            // 
            // checkbox
            // 
            this.checkbox.DataPropertyName = "Checked";
            this.checkbox.HeaderText = "";
            this.checkbox.Name = "checkbox";
            this.checkbox.Width = 50;
            // 
            // elementName
            // 
            this.elementName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.elementName.DataPropertyName = "ElementName";
            this.elementName.HeaderText = "ELEMENT";
            this.elementName.Name = "elementName";
            this.elementName.ReadOnly = true;
            this.elementName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // categoryName
            // 
            this.categoryName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.categoryName.DataPropertyName = "CategoryName";
            this.categoryName.HeaderText = "CATEGORY";
            this.categoryName.Name = "categoryName";
            this.categoryName.ReadOnly = true;
            this.categoryName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // changeCount
            // 
            this.changeCount.DataPropertyName = "ChangeCount";
            this.changeCount.HeaderText = "CHANGES";
            this.changeCount.Name = "changeCount";
            this.changeCount.ReadOnly = true;
            this.changeCount.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.changeCount.Width = 100;
            // 
            // acceptButton
            // 
            this.acceptButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.acceptButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.acceptButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.acceptButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.acceptButton.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.acceptButton.Location = new System.Drawing.Point(517, 357);
            this.acceptButton.Name = "acceptButton";
            this.acceptButton.Size = new System.Drawing.Size(145, 44);
            this.acceptButton.TabIndex = 2;
            this.acceptButton.Text = "OK";
            this.acceptButton.UseVisualStyleBackColor = false;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cancelButton.Font = new System.Drawing.Font("Arial", 12F);
            this.cancelButton.Location = new System.Drawing.Point(17, 357);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(145, 44);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // ReceiveDataForm
            // 
            this.AcceptButton = this.acceptButton;
            this.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(679, 418);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.acceptButton);
            this.Controls.Add(this.changesGrid);
            this.Controls.Add(this.titleLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(500, 300);
            this.Name = "ReceiveDataForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "INCOMING REVIT PARAMETER CHANGES";
            ((System.ComponentModel.ISupportInitialize)(this.changesGrid)).EndInit();
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.DataGridView changesGrid;
        private System.Windows.Forms.DataGridViewCheckBoxColumn checkbox;
        private System.Windows.Forms.DataGridViewTextBoxColumn elementName;
        private System.Windows.Forms.DataGridViewTextBoxColumn categoryName;
        private System.Windows.Forms.DataGridViewTextBoxColumn changeCount;
        private System.Windows.Forms.Button acceptButton;
        private System.Windows.Forms.Button cancelButton;
    }
}
