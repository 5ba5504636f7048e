namespace LAYER {
    partial class AttachForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.Windows.Forms.DataGridViewCellStyle headerStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle defaultStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle checkboxStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle categoryStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle phaseStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle worksetStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle designOptionStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AttachForm));
            this.attachButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.categoriesLabel = new System.Windows.Forms.Label();
            this.projectsDropDownList = new System.Windows.Forms.ComboBox();
            this.projectLabel = new System.Windows.Forms.Label();
            this.orLabel = new System.Windows.Forms.Label();
            this.categoriesGrid = new System.Windows.Forms.DataGridView();
            this.checkbox = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.category = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.elements = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.phase = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.workset = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.designOption = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.refreshButton = new System.Windows.Forms.Button();
            this.lblElementsToSync = new System.Windows.Forms.Label();
            this.syncPanel = new System.Windows.Forms.Panel();
            this.categoriesHelp = new System.Windows.Forms.Label();
            this.components = new System.ComponentModel.Container();
            this.categoriesToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.addProjectLink = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.categoriesGrid)).BeginInit();
            this.syncPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // attachButton
            // 
            this.attachButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.attachButton.AutoSize = true;
            this.attachButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(217)))), ((int)(((byte)(216)))), ((int)(((byte)(255)))));
            this.attachButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.attachButton.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(87)))), ((int)(((byte)(81)))), ((int)(((byte)(227)))));
            this.attachButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.attachButton.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.attachButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(87)))), ((int)(((byte)(81)))), ((int)(((byte)(227)))));
            this.attachButton.Location = new System.Drawing.Point(590, 553);
            this.attachButton.Margin = new System.Windows.Forms.Padding(8);
            this.attachButton.Name = "attachButton";
            this.attachButton.Size = new System.Drawing.Size(151, 44);
            this.attachButton.TabIndex = 4;
            this.attachButton.Text = "ATTACH";
            this.attachButton.UseVisualStyleBackColor = false;
            this.attachButton.Click += new System.EventHandler(this.attach_button_click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cancelButton.AutoSize = true;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cancelButton.Font = new System.Drawing.Font("Arial", 12F);
            this.cancelButton.Location = new System.Drawing.Point(18, 553);
            this.cancelButton.Margin = new System.Windows.Forms.Padding(8);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(145, 44);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "CANCEL";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // categoriesLabel
            // 
            this.categoriesLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.categoriesLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.categoriesLabel.Location = new System.Drawing.Point(15, 85);
            this.categoriesLabel.Margin = new System.Windows.Forms.Padding(3);
            this.categoriesLabel.Name = "categoriesLabel";
            this.categoriesLabel.Size = new System.Drawing.Size(647, 25);
            this.categoriesLabel.TabIndex = 7;
            this.categoriesLabel.Text = "2. SELECT CATEGORIES OF ELEMENTS TO KEEP IN SYNC WITH {0}";
            this.categoriesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // projectsDropDownList
            // 
            this.projectsDropDownList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.projectsDropDownList.BackColor = System.Drawing.Color.White;
            this.projectsDropDownList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.projectsDropDownList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.projectsDropDownList.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.projectsDropDownList.FormattingEnabled = true;
            this.projectsDropDownList.Location = new System.Drawing.Point(17, 55);
            this.projectsDropDownList.Margin = new System.Windows.Forms.Padding(8);
            this.projectsDropDownList.Name = "projectsDropDownList";
            this.projectsDropDownList.Size = new System.Drawing.Size(619, 21);
            this.projectsDropDownList.TabIndex = 1;
            this.projectsDropDownList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.projectsDropDownList_DrawItem);
            this.projectsDropDownList.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.projectsDropDownList_MeasureItem);
            this.projectsDropDownList.SelectedIndexChanged += new System.EventHandler(this.projectsDropDownList_SelectedIndexChanged);
            // 
            // projectLabel
            // 
            this.projectLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.projectLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.projectLabel.Location = new System.Drawing.Point(15, 10);
            this.projectLabel.Margin = new System.Windows.Forms.Padding(3);
            this.projectLabel.Name = "projectLabel";
            this.projectLabel.Size = new System.Drawing.Size(647, 21);
            this.projectLabel.TabIndex = 10;
            this.projectLabel.Text = "1. SELECT A PROJECT TO ATTACH THIS MODEL TO:";
            this.projectLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // orLabel
            // 
            this.orLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.orLabel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.orLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.orLabel.Location = new System.Drawing.Point(408, -202);
            this.orLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.orLabel.Name = "orLabel";
            this.orLabel.Size = new System.Drawing.Size(41, 22);
            this.orLabel.TabIndex = 12;
            this.orLabel.Text = "OR";
            this.orLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // categoriesGrid
            // 
            this.categoriesGrid.AllowUserToAddRows = false;
            this.categoriesGrid.AllowUserToDeleteRows = false;
            this.categoriesGrid.AllowUserToResizeRows = false;
            this.categoriesGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.categoriesGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.categoriesGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            headerStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            headerStyle.BackColor = System.Drawing.SystemColors.Control;
            headerStyle.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            headerStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            headerStyle.Padding = new System.Windows.Forms.Padding(5);
            headerStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            headerStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            headerStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.categoriesGrid.ColumnHeadersDefaultCellStyle = headerStyle;
            this.categoriesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.categoriesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.checkbox,
            this.category,
            this.elements,
            this.phase,
            this.workset,
            this.designOption});
            defaultStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            defaultStyle.BackColor = System.Drawing.SystemColors.Window;
            defaultStyle.Font = new System.Drawing.Font("Arial", 9F);
            defaultStyle.ForeColor = System.Drawing.SystemColors.ControlText;
            defaultStyle.Padding = new System.Windows.Forms.Padding(5);
            defaultStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            defaultStyle.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            defaultStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.categoriesGrid.DefaultCellStyle = defaultStyle;
            this.categoriesGrid.Location = new System.Drawing.Point(17, 133);
            this.categoriesGrid.Margin = new System.Windows.Forms.Padding(8);
            this.categoriesGrid.MultiSelect = false;
            this.categoriesGrid.Name = "categoriesGrid";
            this.categoriesGrid.RowHeadersVisible = false;
            this.categoriesGrid.RowHeadersWidth = 102;
            this.categoriesGrid.RowTemplate.Height = 36;
            this.categoriesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.categoriesGrid.Size = new System.Drawing.Size(724, 364);
            this.categoriesGrid.TabIndex = 3;
            this.categoriesGrid.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.categoriesGrid_CellClick);
            this.categoriesGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.categoriesGrid_CellContentClick);
            this.categoriesGrid.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.categoriesGrid_CellValueChanged);
            // 
            // checkbox
            // 
            this.checkbox.DataPropertyName = "Checked";
            checkboxStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            checkboxStyle.NullValue = false;
            checkboxStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            this.checkbox.DefaultCellStyle = checkboxStyle;
            this.checkbox.FalseValue = "False";
            this.checkbox.HeaderText = "";
            this.checkbox.MinimumWidth = 50;
            this.checkbox.Name = "checkbox";
            this.checkbox.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.checkbox.TrueValue = "True";
            this.checkbox.Width = 50;
            // 
            // category
            // 
            this.category.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.category.DataPropertyName = "Category";
            categoryStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            categoryStyle.BackColor = System.Drawing.SystemColors.Window;
            categoryStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            categoryStyle.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            categoryStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            categoryStyle.SelectionForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.category.DefaultCellStyle = categoryStyle;
            this.category.HeaderText = "CATEGORY";
            this.category.MinimumWidth = 12;
            this.category.Name = "category";
            this.category.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.category.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.category.Width = 300;
            // 
            // elements
            // 
            this.elements.DataPropertyName = "Count";
            this.elements.DefaultCellStyle = categoryStyle;
            this.elements.HeaderText = "ELEMENTS";
            this.elements.MinimumWidth = 12;
            this.elements.Name = "elements";
            this.elements.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.elements.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.elements.Width = 87;
            // 
            // phase
            // 
            this.phase.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.phase.DataPropertyName = "Phase";
            phaseStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            phaseStyle.BackColor = System.Drawing.SystemColors.Window;
            phaseStyle.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            phaseStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            phaseStyle.SelectionForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.phase.DefaultCellStyle = phaseStyle;
            this.phase.HeaderText = "FILTER BY PHASE";
            this.phase.MinimumWidth = 12;
            this.phase.Name = "phase";
            this.phase.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.phase.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // workset
            // 
            this.workset.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.workset.DataPropertyName = "Workset";
            worksetStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            worksetStyle.BackColor = System.Drawing.SystemColors.Window;
            worksetStyle.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            worksetStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            worksetStyle.SelectionForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.workset.DefaultCellStyle = worksetStyle;
            this.workset.HeaderText = "FILTER BY WORKSET";
            this.workset.MinimumWidth = 12;
            this.workset.Name = "workset";
            this.workset.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.workset.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // designOption
            // 
            this.designOption.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.designOption.DataPropertyName = "DesignOption";
            designOptionStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            designOptionStyle.BackColor = System.Drawing.SystemColors.Window;
            designOptionStyle.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            designOptionStyle.SelectionBackColor = System.Drawing.SystemColors.Window;
            designOptionStyle.SelectionForeColor = System.Drawing.SystemColors.ControlDarkDark;
            designOptionStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.designOption.DefaultCellStyle = designOptionStyle;
            this.designOption.HeaderText = "FILTER BY DESIGN OPTIONS";
            this.designOption.MinimumWidth = 12;
            this.designOption.Name = "designOption";
            this.designOption.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.designOption.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // refreshButton
            // 
            this.refreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.refreshButton.BackColor = System.Drawing.Color.White;
            this.refreshButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.refreshButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.refreshButton.Location = new System.Drawing.Point(653, 51);
            this.refreshButton.Margin = new System.Windows.Forms.Padding(8);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(88, 27);
            this.refreshButton.TabIndex = 2;
            this.refreshButton.Text = "REFRESH";
            this.refreshButton.UseVisualStyleBackColor = false;
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // lblElementsToSync
            // 
            this.lblElementsToSync.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblElementsToSync.Location = new System.Drawing.Point(425, 519);
            this.lblElementsToSync.Name = "lblElementsToSync";
            this.lblElementsToSync.Size = new System.Drawing.Size(316, 14);
            this.lblElementsToSync.TabIndex = 15;
            this.lblElementsToSync.Text = "ELEMENTS TO BE SYNCED: {0}";
            this.lblElementsToSync.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // syncPanel
            // 
            this.syncPanel.Controls.Add(this.lblElementsToSync);
            this.syncPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.syncPanel.Location = new System.Drawing.Point(0, 0);
            this.syncPanel.Margin = new System.Windows.Forms.Padding(8);
            this.syncPanel.Name = "syncPanel";
            this.syncPanel.Size = new System.Drawing.Size(758, 614);
            this.syncPanel.TabIndex = 19;
            this.syncPanel.Visible = false;
            this.syncPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.syncPanel_Paint);
            // 
            // categoriesHelp
            // 
            this.categoriesHelp.AutoSize = true;
            this.categoriesHelp.Location = new System.Drawing.Point(15, 112);
            this.categoriesHelp.Name = "categoriesHelp";
            this.categoriesHelp.Size = new System.Drawing.Size(185, 18);
            this.categoriesHelp.Text = "What categories should I choose?";
            this.categoriesHelp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.categoriesHelp.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // categoriesToolTip
            // 
            this.categoriesToolTip.ToolTipTitle = "What categories should I choose?";
            this.categoriesToolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.categoriesToolTip.IsBalloon = true;
            this.categoriesToolTip.SetToolTip(this.categoriesHelp, "Try categories such as Rooms, Doors, Windows, and Sheets. You can always come back to the Attach Model dialog to select additional categories later.");
            this.categoriesHelp.Click += new System.EventHandler(this.categoriesHelp_click);
            // 
            // addProjectLink
            // 
            this.addProjectLink.AutoSize = true;
            this.addProjectLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(63)))), ((int)(((byte)(68)))));
            this.addProjectLink.Location = new System.Drawing.Point(15, 34);
            this.addProjectLink.Margin = new System.Windows.Forms.Padding(0);
            this.addProjectLink.Name = "addProjectLink";
            this.addProjectLink.Size = new System.Drawing.Size(317, 13);
            this.addProjectLink.TabIndex = 22;
            this.addProjectLink.TabStop = true;
            this.addProjectLink.Text = "Don't yet have a project? Create one in Layer first by clicking here";
            this.addProjectLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // AttachForm
            // 
            this.AcceptButton = this.attachButton;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(758, 614);
            this.ControlBox = false;
            this.Controls.Add(this.addProjectLink);
            this.Controls.Add(this.categoriesGrid);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.orLabel);
            this.Controls.Add(this.categoriesHelp);
            this.Controls.Add(this.projectLabel);
            this.Controls.Add(this.projectsDropDownList);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.attachButton);
            this.Controls.Add(this.categoriesLabel);
            this.Controls.Add(this.syncPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(956, 1069);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(596, 403);
            this.Name = "AttachForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Attach To {0}";
            this.Shown += new System.EventHandler(this.AttachForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.categoriesGrid)).EndInit();
            this.syncPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button attachButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label categoriesLabel;
        private System.Windows.Forms.ComboBox projectsDropDownList;
        private System.Windows.Forms.Label projectLabel;
        private System.Windows.Forms.Label orLabel;
        private System.Windows.Forms.Button refreshButton;
        private System.Windows.Forms.DataGridView categoriesGrid;
        private System.Windows.Forms.Label lblElementsToSync;
        private System.Windows.Forms.Panel syncPanel;
        private System.Windows.Forms.DataGridViewCheckBoxColumn checkbox;
        private System.Windows.Forms.DataGridViewTextBoxColumn category;
        private System.Windows.Forms.DataGridViewTextBoxColumn elements;
        private System.Windows.Forms.DataGridViewTextBoxColumn phase;
        private System.Windows.Forms.DataGridViewTextBoxColumn workset;
        private System.Windows.Forms.DataGridViewTextBoxColumn designOption;
        private System.Windows.Forms.Label categoriesHelp;
        private System.Windows.Forms.ToolTip categoriesToolTip;
        private System.Windows.Forms.LinkLabel addProjectLink;
    }
}
