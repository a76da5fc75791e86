namespace libInterface
{
    partial class ucParamsView
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dgvData = new System.Windows.Forms.DataGridView();
            this.Beschreibung = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Wert = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cmParamsView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mCopyValue = new System.Windows.Forms.ToolStripMenuItem();
            this.mSaveValue = new System.Windows.Forms.ToolStripMenuItem();
            this.mBinarySaveValue = new System.Windows.Forms.ToolStripMenuItem();
            this.pHeader = new System.Windows.Forms.Panel();
            this.lHeader = new System.Windows.Forms.Label();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.dgvData)).BeginInit();
            this.cmParamsView.SuspendLayout();
            this.pHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgvData
            // 
            this.dgvData.AllowUserToAddRows = false;
            this.dgvData.AllowUserToDeleteRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.BlanchedAlmond;
            this.dgvData.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvData.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvData.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCells;
            this.dgvData.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvData.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvData.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.dgvData.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgvData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvData.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Beschreibung,
            this.Wert});
            this.dgvData.ContextMenuStrip = this.cmParamsView;
            this.dgvData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvData.Location = new System.Drawing.Point(0, 24);
            this.dgvData.MultiSelect = false;
            this.dgvData.Name = "dgvData";
            this.dgvData.ReadOnly = true;
            this.dgvData.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgvData.RowHeadersVisible = false;
            this.dgvData.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.dgvData.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvData.Size = new System.Drawing.Size(696, 368);
            this.dgvData.TabIndex = 1;
            // 
            // Beschreibung
            // 
            this.Beschreibung.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Beschreibung.HeaderText = "Beschreibung";
            this.Beschreibung.Name = "Beschreibung";
            this.Beschreibung.ReadOnly = true;
            this.Beschreibung.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Beschreibung.Width = 78;
            // 
            // Wert
            // 
            this.Wert.HeaderText = "Wert";
            this.Wert.Name = "Wert";
            this.Wert.ReadOnly = true;
            this.Wert.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // cmParamsView
            // 
            this.cmParamsView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mCopyValue,
            this.mSaveValue,
            this.mBinarySaveValue});
            this.cmParamsView.Name = "cmParamsView";
            this.cmParamsView.Size = new System.Drawing.Size(132, 70);
            this.cmParamsView.Opening += new System.ComponentModel.CancelEventHandler(this.cmParamsView_Opening);
            // 
            // mCopyValue
            // 
            this.mCopyValue.Name = "mCopyValue";
            this.mCopyValue.Size = new System.Drawing.Size(131, 22);
            this.mCopyValue.Text = "Copy";
            this.mCopyValue.Click += new System.EventHandler(this.mCopyValue_Click);
            // 
            // mSaveValue
            // 
            this.mSaveValue.Name = "mSaveValue";
            this.mSaveValue.Size = new System.Drawing.Size(131, 22);
            this.mSaveValue.Text = "Save";
            this.mSaveValue.Click += new System.EventHandler(this.mSaveValue_Click);
            // 
            // mBinarySaveValue
            // 
            this.mBinarySaveValue.Name = "mBinarySaveValue";
            this.mBinarySaveValue.Size = new System.Drawing.Size(131, 22);
            this.mBinarySaveValue.Text = "BinarySave";
            this.mBinarySaveValue.Click += new System.EventHandler(this.mBinarySaveValue_Click);
            // 
            // pHeader
            // 
            this.pHeader.BackColor = System.Drawing.SystemColors.ControlDark;
            this.pHeader.Controls.Add(this.lHeader);
            this.pHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.pHeader.Location = new System.Drawing.Point(0, 0);
            this.pHeader.Name = "pHeader";
            this.pHeader.Size = new System.Drawing.Size(696, 24);
            this.pHeader.TabIndex = 2;
            // 
            // lHeader
            // 
            this.lHeader.AutoSize = true;
            this.lHeader.BackColor = System.Drawing.Color.Transparent;
            this.lHeader.ForeColor = System.Drawing.Color.White;
            this.lHeader.Location = new System.Drawing.Point(5, 6);
            this.lHeader.Name = "lHeader";
            this.lHeader.Size = new System.Drawing.Size(35, 13);
            this.lHeader.TabIndex = 0;
            this.lHeader.Text = "label1";
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "dat";
            this.saveFileDialog1.Title = "Save file";
            // 
            // ucParamsView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgvData);
            this.Controls.Add(this.pHeader);
            this.Name = "ucParamsView";
            this.Size = new System.Drawing.Size(696, 392);
            ((System.ComponentModel.ISupportInitialize)(this.dgvData)).EndInit();
            this.cmParamsView.ResumeLayout(false);
            this.pHeader.ResumeLayout(false);
            this.pHeader.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.DataGridView dgvData;
        private System.Windows.Forms.Panel pHeader;
        private System.Windows.Forms.Label lHeader;
        private System.Windows.Forms.DataGridViewTextBoxColumn Beschreibung;
        private System.Windows.Forms.DataGridViewTextBoxColumn Wert;
        private System.Windows.Forms.ContextMenuStrip cmParamsView;
        private System.Windows.Forms.ToolStripMenuItem mCopyValue;
        private System.Windows.Forms.ToolStripMenuItem mSaveValue;
        private System.Windows.Forms.ToolStripMenuItem mBinarySaveValue;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
    }
}
