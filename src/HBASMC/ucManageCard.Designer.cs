namespace HBASMC
{
    partial class ucManageCard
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
            this.metroPanel1 = new System.Windows.Forms.Panel();
            this.metroTabControlPins = new System.Windows.Forms.TabControl();
            this.mTabPage1 = new System.Windows.Forms.TabPage();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.bPinChange = new System.Windows.Forms.Button();
            this.bPinReset = new System.Windows.Forms.Button();
            this.bPinFBZReset = new System.Windows.Forms.Button();
            this.bEnterPin = new System.Windows.Forms.Button();
            this.mTabPage2 = new System.Windows.Forms.TabPage();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.bPinChange2 = new System.Windows.Forms.Button();
            this.bPinReset2 = new System.Windows.Forms.Button();
            this.myPukInfo = new HBASMC.ucPinInfo();
            this.myPinInfo = new HBASMC.ucPinInfo();
            this.myCardInfo = new HBASMC.ucCardInfo();
            this.bPinEnter2 = new System.Windows.Forms.Button();
            this.metroPanel1.SuspendLayout();
            this.metroTabControlPins.SuspendLayout();
            this.mTabPage1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.mTabPage2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // metroPanel1
            // 
            this.metroPanel1.BackColor = System.Drawing.Color.White;
            this.metroPanel1.Controls.Add(this.metroTabControlPins);
            this.metroPanel1.Controls.Add(this.myPukInfo);
            this.metroPanel1.Controls.Add(this.myPinInfo);
            this.metroPanel1.Controls.Add(this.myCardInfo);
            this.metroPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.metroPanel1.Location = new System.Drawing.Point(0, 0);
            this.metroPanel1.Name = "metroPanel1";
            this.metroPanel1.Size = new System.Drawing.Size(641, 245);
            this.metroPanel1.TabIndex = 33;
            // 
            // metroTabControlPins
            // 
            this.metroTabControlPins.Controls.Add(this.mTabPage1);
            this.metroTabControlPins.Controls.Add(this.mTabPage2);
            this.metroTabControlPins.Location = new System.Drawing.Point(3, 15);
            this.metroTabControlPins.Multiline = true;
            this.metroTabControlPins.Name = "metroTabControlPins";
            this.metroTabControlPins.Padding = new System.Drawing.Point(6, 10);
            this.metroTabControlPins.SelectedIndex = 1;
            this.metroTabControlPins.Size = new System.Drawing.Size(296, 227);
            this.metroTabControlPins.TabIndex = 37;
            this.metroTabControlPins.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.metroTabControlPins_DrawItem);
            this.metroTabControlPins.SelectedIndexChanged += new System.EventHandler(this.metroTabControlPins_SelectedIndexChanged);
            // 
            // mTabPage1
            // 
            this.mTabPage1.BackColor = System.Drawing.Color.Transparent;
            this.mTabPage1.Controls.Add(this.flowLayoutPanel2);
            this.mTabPage1.Location = new System.Drawing.Point(4, 36);
            this.mTabPage1.Name = "mTabPage1";
            this.mTabPage1.Size = new System.Drawing.Size(288, 187);
            this.mTabPage1.TabIndex = 0;
            this.mTabPage1.Text = "metroTabPage1";
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.BackColor = System.Drawing.Color.White;
            this.flowLayoutPanel2.Controls.Add(this.bPinChange);
            this.flowLayoutPanel2.Controls.Add(this.bPinReset);
            this.flowLayoutPanel2.Controls.Add(this.bPinFBZReset);
            this.flowLayoutPanel2.Controls.Add(this.bEnterPin);
            this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(288, 187);
            this.flowLayoutPanel2.TabIndex = 4;
            // 
            // bPinChange
            // 
            this.bPinChange.BackColor = System.Drawing.Color.SteelBlue;
            this.bPinChange.ForeColor = System.Drawing.Color.White;
            this.bPinChange.Location = new System.Drawing.Point(3, 3);
            this.bPinChange.Name = "bPinChange";
            this.bPinChange.Size = new System.Drawing.Size(128, 85);
            this.bPinChange.TabIndex = 2;
            this.bPinChange.Text = "PIN ändern";
            this.bPinChange.UseVisualStyleBackColor = false;
            this.bPinChange.Click += new System.EventHandler(this.bPinChange_Click);
            // 
            // bPinReset
            // 
            this.bPinReset.BackColor = System.Drawing.Color.SteelBlue;
            this.bPinReset.ForeColor = System.Drawing.Color.White;
            this.bPinReset.Location = new System.Drawing.Point(137, 3);
            this.bPinReset.Name = "bPinReset";
            this.bPinReset.Size = new System.Drawing.Size(128, 85);
            this.bPinReset.TabIndex = 3;
            this.bPinReset.Text = "PIN freischalten";
            this.bPinReset.UseVisualStyleBackColor = false;
            this.bPinReset.Click += new System.EventHandler(this.bPinReset_Click);
            // 
            // bPinFBZReset
            // 
            this.bPinFBZReset.BackColor = System.Drawing.Color.SteelBlue;
            this.bPinFBZReset.ForeColor = System.Drawing.Color.White;
            this.bPinFBZReset.Location = new System.Drawing.Point(3, 94);
            this.bPinFBZReset.Name = "bPinFBZReset";
            this.bPinFBZReset.Size = new System.Drawing.Size(128, 85);
            this.bPinFBZReset.TabIndex = 4;
            this.bPinFBZReset.Tag = "FBZ";
            this.bPinFBZReset.Text = "FBZ zurücksetzten";
            this.bPinFBZReset.UseVisualStyleBackColor = false;
            this.bPinFBZReset.Click += new System.EventHandler(this.bPinReset_Click);
            // 
            // bEnterPin
            // 
            this.bEnterPin.BackColor = System.Drawing.Color.SteelBlue;
            this.bEnterPin.ForeColor = System.Drawing.Color.White;
            this.bEnterPin.Location = new System.Drawing.Point(137, 94);
            this.bEnterPin.Name = "bEnterPin";
            this.bEnterPin.Size = new System.Drawing.Size(128, 85);
            this.bEnterPin.TabIndex = 5;
            this.bEnterPin.Tag = "FBZ";
            this.bEnterPin.Text = "PIN eingeben";
            this.bEnterPin.UseVisualStyleBackColor = false;
            this.bEnterPin.Click += new System.EventHandler(this.bEnterPin_Click);
            // 
            // mTabPage2
            // 
            this.mTabPage2.BackColor = System.Drawing.Color.Transparent;
            this.mTabPage2.Controls.Add(this.flowLayoutPanel1);
            this.mTabPage2.Location = new System.Drawing.Point(4, 36);
            this.mTabPage2.Name = "mTabPage2";
            this.mTabPage2.Size = new System.Drawing.Size(288, 187);
            this.mTabPage2.TabIndex = 1;
            this.mTabPage2.Text = "metroTabPage2";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.BackColor = System.Drawing.Color.White;
            this.flowLayoutPanel1.Controls.Add(this.bPinChange2);
            this.flowLayoutPanel1.Controls.Add(this.bPinReset2);
            this.flowLayoutPanel1.Controls.Add(this.bPinEnter2);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(288, 187);
            this.flowLayoutPanel1.TabIndex = 8;
            // 
            // bPinChange2
            // 
            this.bPinChange2.BackColor = System.Drawing.Color.SteelBlue;
            this.bPinChange2.ForeColor = System.Drawing.Color.White;
            this.bPinChange2.Location = new System.Drawing.Point(3, 3);
            this.bPinChange2.Name = "bPinChange2";
            this.bPinChange2.Size = new System.Drawing.Size(128, 85);
            this.bPinChange2.TabIndex = 6;
            this.bPinChange2.Text = "PIN ändern";
            this.bPinChange2.UseVisualStyleBackColor = false;
            this.bPinChange2.Click += new System.EventHandler(this.bPinChange_Click);
            // 
            // bPinReset2
            // 
            this.bPinReset2.BackColor = System.Drawing.Color.SteelBlue;
            this.bPinReset2.ForeColor = System.Drawing.Color.White;
            this.bPinReset2.Location = new System.Drawing.Point(137, 3);
            this.bPinReset2.Name = "bPinReset2";
            this.bPinReset2.Size = new System.Drawing.Size(128, 85);
            this.bPinReset2.TabIndex = 7;
            this.bPinReset2.Text = "PIN freischalten";
            this.bPinReset2.UseVisualStyleBackColor = false;
            this.bPinReset2.Click += new System.EventHandler(this.bPinReset_Click);
            // 
            // myPukInfo
            // 
            this.myPukInfo.AutoSize = true;
            this.myPukInfo.BackColor = System.Drawing.Color.White;
            this.myPukInfo.Location = new System.Drawing.Point(316, 191);
            this.myPukInfo.Name = "myPukInfo";
            this.myPukInfo.Size = new System.Drawing.Size(300, 35);
            this.myPukInfo.TabIndex = 36;
            // 
            // myPinInfo
            // 
            this.myPinInfo.AutoSize = true;
            this.myPinInfo.BackColor = System.Drawing.Color.White;
            this.myPinInfo.Location = new System.Drawing.Point(316, 150);
            this.myPinInfo.Name = "myPinInfo";
            this.myPinInfo.Size = new System.Drawing.Size(300, 35);
            this.myPinInfo.TabIndex = 35;
            // 
            // myCardInfo
            // 
            this.myCardInfo.CardNumber = "";
            this.myCardInfo.Location = new System.Drawing.Point(305, 15);
            this.myCardInfo.Name = "myCardInfo";
            this.myCardInfo.Size = new System.Drawing.Size(336, 129);
            this.myCardInfo.TabIndex = 34;
            // 
            // bPinEnter2
            // 
            this.bPinEnter2.BackColor = System.Drawing.Color.SteelBlue;
            this.bPinEnter2.ForeColor = System.Drawing.Color.White;
            this.bPinEnter2.Location = new System.Drawing.Point(3, 94);
            this.bPinEnter2.Name = "bPinEnter2";
            this.bPinEnter2.Size = new System.Drawing.Size(128, 85);
            this.bPinEnter2.TabIndex = 8;
            this.bPinEnter2.Tag = "FBZ";
            this.bPinEnter2.Text = "PIN eingeben";
            this.bPinEnter2.UseVisualStyleBackColor = false;
            this.bPinEnter2.Click += new System.EventHandler(this.bPinEnter2_Click);
            // 
            // ucManageCard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.metroPanel1);
            this.Name = "ucManageCard";
            this.Size = new System.Drawing.Size(641, 245);
            this.Load += new System.EventHandler(this.ucManageCard_Load);
            this.metroPanel1.ResumeLayout(false);
            this.metroPanel1.PerformLayout();
            this.metroTabControlPins.ResumeLayout(false);
            this.mTabPage1.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.mTabPage2.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Panel metroPanel1;
        private ucPinInfo myPukInfo;
        private ucPinInfo myPinInfo;
        private ucCardInfo myCardInfo;
        private System.Windows.Forms.Button bPinReset;
        private System.Windows.Forms.Button bPinChange;
        private System.Windows.Forms.TabControl metroTabControlPins;
        private System.Windows.Forms.TabPage mTabPage1;
        private System.Windows.Forms.TabPage mTabPage2;
        private System.Windows.Forms.Button bPinChange2;
        private System.Windows.Forms.Button bPinReset2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button bPinFBZReset;
        private System.Windows.Forms.Button bEnterPin;
        private System.Windows.Forms.Button bPinEnter2;
    }
}
