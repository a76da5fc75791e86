namespace libInterface
{
    partial class ucNotify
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucNotify));
            this.ilNotify = new System.Windows.Forms.ImageList(this.components);
            this.picNotify = new System.Windows.Forms.PictureBox();
            this.txtMessage = new System.Windows.Forms.TextBox();
            this.timerDuration = new System.Windows.Forms.Timer(this.components);
            this.lblHeader = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picNotify)).BeginInit();
            this.SuspendLayout();
            // 
            // ilNotify
            // 
            this.ilNotify.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilNotify.ImageStream")));
            this.ilNotify.TransparentColor = System.Drawing.Color.Transparent;
            this.ilNotify.Images.SetKeyName(0, "ok");
            this.ilNotify.Images.SetKeyName(1, "info");
            this.ilNotify.Images.SetKeyName(2, "warning");
            this.ilNotify.Images.SetKeyName(3, "error");
            // 
            // picNotify
            // 
            this.picNotify.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.picNotify.BackColor = System.Drawing.Color.White;
            this.picNotify.Location = new System.Drawing.Point(288, 5);
            this.picNotify.Name = "picNotify";
            this.picNotify.Size = new System.Drawing.Size(22, 22);
            this.picNotify.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picNotify.TabIndex = 1;
            this.picNotify.TabStop = false;
            // 
            // txtMessage
            // 
            this.txtMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtMessage.BackColor = System.Drawing.SystemColors.Info;
            this.txtMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtMessage.Enabled = false;
            this.txtMessage.ForeColor = System.Drawing.Color.Black;
            this.txtMessage.Location = new System.Drawing.Point(8, 15);
            this.txtMessage.Margin = new System.Windows.Forms.Padding(0);
            this.txtMessage.Multiline = true;
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.Size = new System.Drawing.Size(305, 112);
            this.txtMessage.TabIndex = 2;
            this.txtMessage.Text = "Zeile1\r\nZeile2\r\nZeile3";
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Location = new System.Drawing.Point(5, 2);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(35, 13);
            this.lblHeader.TabIndex = 3;
            this.lblHeader.Text = "label1";
            // 
            // ucNotify
            // 
            this.BackColor = System.Drawing.SystemColors.Info;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.picNotify);
            this.Controls.Add(this.txtMessage);
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ucNotify";
            this.Padding = new System.Windows.Forms.Padding(2);
            this.Size = new System.Drawing.Size(315, 127);
            ((System.ComponentModel.ISupportInitialize)(this.picNotify)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ImageList ilNotify;
        private System.Windows.Forms.PictureBox picNotify;
        private System.Windows.Forms.TextBox txtMessage;
        private System.Windows.Forms.Timer timerDuration;
        private System.Windows.Forms.Label lblHeader;
    }
}
