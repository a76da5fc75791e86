namespace libInterface
{
    partial class ucDocView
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucDocView));
            this.pHeader = new System.Windows.Forms.Panel();
            this.lHeader = new System.Windows.Forms.Label();
            this.rtbMain = new System.Windows.Forms.RichTextBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.webDoc = new System.Windows.Forms.WebBrowser();
            this.bPrint = new System.Windows.Forms.ToolStripButton();
            this.bView = new System.Windows.Forms.ToolStripButton();
            this.bBack = new System.Windows.Forms.ToolStripButton();
            this.bUnInstall = new System.Windows.Forms.ToolStripButton();
            this.bInstallApp = new System.Windows.Forms.ToolStripButton();
            this.pHeader.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pHeader
            // 
            this.pHeader.BackColor = System.Drawing.SystemColors.ControlDark;
            this.pHeader.Controls.Add(this.lHeader);
            this.pHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.pHeader.Location = new System.Drawing.Point(0, 54);
            this.pHeader.Name = "pHeader";
            this.pHeader.Size = new System.Drawing.Size(605, 24);
            this.pHeader.TabIndex = 3;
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
            // rtbMain
            // 
            this.rtbMain.BackColor = System.Drawing.Color.White;
            this.rtbMain.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbMain.Location = new System.Drawing.Point(0, 78);
            this.rtbMain.Name = "rtbMain";
            this.rtbMain.ReadOnly = true;
            this.rtbMain.Size = new System.Drawing.Size(281, 198);
            this.rtbMain.TabIndex = 4;
            this.rtbMain.Text = "";
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bPrint,
            this.bView,
            this.bBack,
            this.bUnInstall,
            this.bInstallApp});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStrip1.Size = new System.Drawing.Size(605, 54);
            this.toolStrip1.TabIndex = 6;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // webDoc
            // 
            this.webDoc.Location = new System.Drawing.Point(278, 78);
            this.webDoc.MinimumSize = new System.Drawing.Size(20, 20);
            this.webDoc.Name = "webDoc";
            this.webDoc.Size = new System.Drawing.Size(324, 198);
            this.webDoc.TabIndex = 7;
            // 
            // bPrint
            // 
            this.bPrint.Image = ((System.Drawing.Image)(resources.GetObject("bPrint.Image")));
            this.bPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bPrint.Name = "bPrint";
            this.bPrint.Size = new System.Drawing.Size(55, 51);
            this.bPrint.Text = "Drucken";
            this.bPrint.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // bView
            // 
            this.bView.Image = ((System.Drawing.Image)(resources.GetObject("bView.Image")));
            this.bView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bView.Name = "bView";
            this.bView.Size = new System.Drawing.Size(43, 51);
            this.bView.Text = "Extern";
            this.bView.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // bBack
            // 
            this.bBack.Image = ((System.Drawing.Image)(resources.GetObject("bBack.Image")));
            this.bBack.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bBack.Name = "bBack";
            this.bBack.Size = new System.Drawing.Size(48, 51);
            this.bBack.Text = "Zurück";
            this.bBack.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.bBack.Click += new System.EventHandler(this.bBack_Click_1);
            // 
            // bUnInstall
            // 
            this.bUnInstall.Image = global::libInterface.Properties.Resources.Cancel;
            this.bUnInstall.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bUnInstall.Name = "bUnInstall";
            this.bUnInstall.Size = new System.Drawing.Size(80, 51);
            this.bUnInstall.Text = "App Löschen";
            this.bUnInstall.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.bUnInstall.Click += new System.EventHandler(this.bUnInstall_Click);
            // 
            // bInstallApp
            // 
            this.bInstallApp.Image = global::libInterface.Properties.Resources.go_down_10;
            this.bInstallApp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bInstallApp.Name = "bInstallApp";
            this.bInstallApp.Size = new System.Drawing.Size(68, 51);
            this.bInstallApp.Text = "Installieren";
            this.bInstallApp.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.bInstallApp.Click += new System.EventHandler(this.bInstallApp_Click);
            // 
            // ucDocView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.webDoc);
            this.Controls.Add(this.rtbMain);
            this.Controls.Add(this.pHeader);
            this.Controls.Add(this.toolStrip1);
            this.Name = "ucDocView";
            this.Size = new System.Drawing.Size(605, 279);
            this.pHeader.ResumeLayout(false);
            this.pHeader.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Panel pHeader;
        private System.Windows.Forms.Label lHeader;
        private System.Windows.Forms.RichTextBox rtbMain;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton bView;
        private System.Windows.Forms.ToolStripButton bBack;
        private System.Windows.Forms.ToolStripButton bPrint;
        private System.Windows.Forms.WebBrowser webDoc;
        private System.Windows.Forms.ToolStripButton bInstallApp;
        private System.Windows.Forms.ToolStripButton bUnInstall;
    }
}
