/*
 * Shows a PIN prompt. The constructors fill the labels and length limits, each typed key is
 * filtered, OK is enabled only while the length is in range, and clicking OK copies the text into
 * myPin for MyPinAsString and MyPin to return.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace libSmartCard.UI
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class PinEnter : Form
    {
        public PinEnter(string sPinText, int iMinLen, int iMaxLen, bool AsPasswordField, bool DigitsOnly)
        {
            InitializeComponent();
            lPinInfo.Text = sPinText;
            if (AsPasswordField == true)
            {
                tbPin.PasswordChar = '*';
            }
            // These bounds drive the OK-button check in tbPin_TextChanged, and MaxLength stops
            // typing past MaxLen.
            MinLen = iMinLen;
            MaxLen = iMaxLen;
            tbPin.MaxLength = iMaxLen;
            lInfo.Text = "(" + MinLen + " - " + MaxLen + " " + UIlanguage.get("peZiffern") + ")";
            Text = (UIlanguage.get("peTitle"));
            bCancel.Text = (UIlanguage.get("gnCancel"));
            cbZiffern.Text = (UIlanguage.get("cbZiffern"));
            // DigitsOnly forces the digit filter on and hides the checkbox so it cannot be
            // unchecked; otherwise the designer leaves it checked but visible.
            if (DigitsOnly)
            {
                cbZiffern.Checked = true;
                cbZiffern.Visible = false;
            }
        }
        /// <summary>
        /// Differs from the other constructor only in taking the window title from sTitle.
        /// </summary>
        public PinEnter(String sTitle, string sPinText, int iMinLen, int iMaxLen, bool AsPasswordField, bool DigitsOnly)
        {
            InitializeComponent();
            lPinInfo.Text = sPinText;
            if (AsPasswordField == true)
            {
                tbPin.PasswordChar = '*';
            }
            MinLen = iMinLen;
            MaxLen = iMaxLen;
            tbPin.MaxLength = iMaxLen;
            lInfo.Text = "(" + MinLen + " - " + MaxLen +" "+ UIlanguage.get("peZiffern") +")";
            Text = sTitle;
            bCancel.Text = (UIlanguage.get("gnCancel"));
            cbZiffern.Text = (UIlanguage.get("cbZiffern"));
            if (DigitsOnly)
            {
                cbZiffern.Checked = true;
                cbZiffern.Visible = false;
            }
        }

        private int MinLen;
        private int MaxLen;
        /// <summary>
        /// Stays empty until OK is clicked, so a cancelled dialog leaves MyPinAsString empty.
        /// </summary>
        string myPin = "";

        private IContainer components;
        private Button bOK;
        private Button bCancel;
        private Label lPinInfo;
        private Panel panel1;
        private PictureBox pictureBox1;
        private TextBox tbPin;
        private Label lInfo;
        private CheckBox cbZiffern;

        private void bOK_Click(object sender, EventArgs e)
        {
            myPin = tbPin.Text;
        }

        public string MyPinAsString
        {
            get { return myPin; }
        }

        public byte[] MyPin
        {
            get { return libPCSC.HelperClass.StringToHexValues(myPin); }
        }

        /// <summary>
        /// Enter, '.' and Backspace skip both checks; any other non-alphanumeric key is dropped,
        /// and letters are dropped too while cbZiffern is checked. Example: 'a' passes only when
        /// unchecked, and '-' never passes.
        /// </summary>
        private void tbPin_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((e.KeyChar != (char)Keys.Enter) && (e.KeyChar != '.') && (e.KeyChar != (char)Keys.Back))
            {
                if ((char.IsDigit(e.KeyChar) == false) && (cbZiffern.Checked == true))
                {
                    e.Handled = true;
                }
                if ((char.IsLetterOrDigit(e.KeyChar) == false))
                {
                    e.Handled = true;
                }
            }
        }

        private void tbPin_TextChanged(object sender, EventArgs e)
        {
            // With MinLen 4 and MaxLen 8, "123" keeps OK disabled and "1234" enables it; OK starts
            // disabled in InitializeComponent.
            bOK.Enabled = (tbPin.Text.Length >= MinLen) && (tbPin.Text.Length <= MaxLen);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both buttons carry DialogResult values and serve as AcceptButton and CancelButton, so a
        /// modal dialog closes with OK or Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PinEnter));
            this.bOK = new Button();
            this.bCancel = new Button();
            this.lPinInfo = new Label();
            this.panel1 = new Panel();
            this.pictureBox1 = new PictureBox();
            this.tbPin = new TextBox();
            this.lInfo = new Label();
            this.cbZiffern = new CheckBox();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // bOK
            // 
            this.bOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bOK.DialogResult = DialogResult.OK;
            this.bOK.Enabled = false;
            this.bOK.Location = new Point(132, 4);
            this.bOK.Name = "bOK";
            this.bOK.Size = new Size(100, 25);
            this.bOK.TabIndex = 1;
            this.bOK.Text = "OK";
            this.bOK.UseVisualStyleBackColor = true;
            this.bOK.Click += new EventHandler(this.bOK_Click);
            // 
            // bCancel
            // 
            this.bCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Location = new Point(238, 4);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(100, 25);
            this.bCancel.TabIndex = 2;
            this.bCancel.Text = "Abbrechen";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // lPinInfo
            // 
            this.lPinInfo.AutoSize = true;
            this.lPinInfo.Location = new Point(34, 23);
            this.lPinInfo.Name = "lPinInfo";
            this.lPinInfo.Size = new Size(78, 13);
            this.lPinInfo.TabIndex = 3;
            this.lPinInfo.Text = "label1\\n\\r\\nsfs";
            // 
            // panel1
            // 
            this.panel1.BackColor = SystemColors.Control;
            this.panel1.Controls.Add(this.bOK);
            this.panel1.Controls.Add(this.bCancel);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 122);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(341, 32);
            this.panel1.TabIndex = 4;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(262, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(76, 76);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 10;
            this.pictureBox1.TabStop = false;
            // 
            // tbPin
            // 
            this.tbPin.Location = new Point(37, 61);
            this.tbPin.Name = "tbPin";
            this.tbPin.Size = new Size(195, 20);
            this.tbPin.TabIndex = 0;
            this.tbPin.TextChanged += new EventHandler(this.tbPin_TextChanged);
            this.tbPin.KeyPress += new KeyPressEventHandler(this.tbPin_KeyPress);
            // 
            // lInfo
            // 
            this.lInfo.AutoSize = true;
            this.lInfo.Location = new Point(34, 45);
            this.lInfo.Name = "lInfo";
            this.lInfo.Size = new Size(27, 13);
            this.lInfo.TabIndex = 11;
            this.lInfo.Text = "lInfo";
            // 
            // cbZiffern
            // 
            this.cbZiffern.AutoSize = true;
            this.cbZiffern.Checked = true;
            this.cbZiffern.CheckState = CheckState.Checked;
            this.cbZiffern.Location = new Point(37, 87);
            this.cbZiffern.Name = "cbZiffern";
            this.cbZiffern.Size = new Size(171, 17);
            this.cbZiffern.TabIndex = 12;
            this.cbZiffern.Text = "Werte auf Ziffern beschränken";
            this.cbZiffern.UseVisualStyleBackColor = true;
            // 
            // PinEnter
            // 
            this.AcceptButton = this.bOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.CancelButton = this.bCancel;
            this.ClientSize = new Size(341, 154);
            this.Controls.Add(this.cbZiffern);
            this.Controls.Add(this.lInfo);
            this.Controls.Add(this.tbPin);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lPinInfo);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "PinEnter";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Geben Sie Ihre Chipkarten PIN ein ";
            this.panel1.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
