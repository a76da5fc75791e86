namespace libSmartCard.UI
{
    partial class frmMacIfdInstaller
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMacIfdInstaller));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.dgvDrives = new System.Windows.Forms.DataGridView();
            this.StatusIcon = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Drive = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ilStatus = new System.Windows.Forms.ImageList(this.components);
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDrives)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.toolStripButton3,
            this.toolStripButton2});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(386, 54);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
            this.toolStripButton1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(83, 51);
            this.toolStripButton1.Text = "Erneut prüfen";
            this.toolStripButton1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.Enabled = false;
            this.toolStripButton3.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton3.Image")));
            this.toolStripButton3.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton3.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(63, 51);
            this.toolStripButton3.Text = "Speichern";
            this.toolStripButton3.TextDirection = System.Windows.Forms.ToolStripTextDirection.Horizontal;
            this.toolStripButton3.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButton3.Click += new System.EventHandler(this.toolStripButton3_Click);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(57, 51);
            this.toolStripButton2.Text = "Beenden";
            this.toolStripButton2.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // dgvDrives
            // 
            this.dgvDrives.AllowUserToAddRows = false;
            this.dgvDrives.AllowUserToDeleteRows = false;
            this.dgvDrives.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvDrives.BackgroundColor = System.Drawing.Color.White;
            this.dgvDrives.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDrives.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.StatusIcon,
            this.Drive});
            this.dgvDrives.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvDrives.Location = new System.Drawing.Point(0, 54);
            this.dgvDrives.MultiSelect = false;
            this.dgvDrives.Name = "dgvDrives";
            this.dgvDrives.ReadOnly = true;
            this.dgvDrives.RowHeadersVisible = false;
            this.dgvDrives.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.dgvDrives.RowTemplate.Height = 40;
            this.dgvDrives.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvDrives.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvDrives.ShowEditingIcon = false;
            this.dgvDrives.Size = new System.Drawing.Size(386, 286);
            this.dgvDrives.TabIndex = 1;
            this.dgvDrives.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvDrives_CellDoubleClick);
            this.dgvDrives.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvDrives_RowEnter);
            // 
            // StatusIcon
            // 
            this.StatusIcon.FillWeight = 15F;
            this.StatusIcon.HeaderText = "Laufwerk";
            this.StatusIcon.Name = "StatusIcon";
            this.StatusIcon.ReadOnly = true;
            this.StatusIcon.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // Drive
            // 
            this.Drive.FillWeight = 15F;
            this.Drive.HeaderText = "Bemerkung";
            this.Drive.Name = "Drive";
            this.Drive.ReadOnly = true;
            // 
            // ilStatus
            // 
            this.ilStatus.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilStatus.ImageStream")));
            this.ilStatus.TransparentColor = System.Drawing.Color.Transparent;
            this.ilStatus.Images.SetKeyName(0, "sdok");
            this.ilStatus.Images.SetKeyName(1, "cdrom");
            this.ilStatus.Images.SetKeyName(2, "harddrive");
            this.ilStatus.Images.SetKeyName(3, "floppy");
            this.ilStatus.Images.SetKeyName(4, "removable");
            this.ilStatus.Images.SetKeyName(5, "network");
            // 
            // frmMacIfdInstaller
            // 
            this.ClientSize = new System.Drawing.Size(386, 340);
            this.ControlBox = false;
            this.Controls.Add(this.dgvDrives);
            this.Controls.Add(this.toolStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMacIfdInstaller";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MacOS PC/SC conguration";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDrives)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.DataGridView dgvDrives;
        private System.Windows.Forms.ImageList ilStatus;
        private System.Windows.Forms.DataGridViewTextBoxColumn StatusIcon;
        private System.Windows.Forms.DataGridViewTextBoxColumn Drive;
        private System.Windows.Forms.ToolStripButton toolStripButton3;


    }
}
