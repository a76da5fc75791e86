/*
 * Collects a key as hex digits typed twice, once into each of two rich text boxes, and returns it
 * through MyKey once both entries match. Each box's KeyPress handler swallows the keystroke and
 * adds accepted digits to that box's own StringBuilder. It then reformats the builder with
 * ReplaceByteValue and writes it back as the box text, so the visible text always comes from the
 * builder. After each keystroke checkReadyForAChange enables OK only when both entries have 48
 * digits and are equal ignoring case. The OK click copies the first box's digits, without
 * separators, into myKey.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
namespace libSmartCard.UI
{
	#region Class CRKeyChange

    [System.Runtime.InteropServices.ComVisible(true)]
	public class CRKeyChange : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set while a KeyPress handler rebuilds its box and shared by both boxes; a keystroke
		/// arriving in either box meanwhile is swallowed and ignored.
		/// </summary>
		private bool lockTextbox = false;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Empty until OK is clicked with two matching 48-digit entries; then it holds the digits
		/// without spaces or line breaks, in upper case because KeyPress stores them that way.
		/// </summary>
		public string MyKey
		{
			get
			{
				return this.myKey;
			}
		}
		private string myKey = "";
		/// <summary>
		/// Formatted contents of rtbCR, and sbCRKeyTextbox2 of rtbCR2; each box's text is replaced
		/// with its builder after every accepted keystroke.
		/// </summary>
		private System.Text.StringBuilder sbCRKeyTextbox = new StringBuilder(); 
		private System.Text.StringBuilder sbCRKeyTextbox2 = new StringBuilder(); 

		public CRKeyChange(string sText)
		{
			this.InitializeComponent();
			this.lKeyInfo.Text = sText;
			this.Text = UIlanguage.get("uiKeyEnterTitle");
			this.bCancel.Text = UIlanguage.get("gnCancel");
			this.label1.Text = UIlanguage.get("pcRepeat");
		}

		/// <summary>
		/// Compares both boxes after removing spaces and line breaks, ignoring case, so "ab"
		/// matches "AB"; bOK_Click calls it again before taking the key.
		/// </summary>
		private bool checkReadyForAChange()
		{
			string sPIN1 = this.rtbCR.Text.Replace(" ", "").Replace("\n", "");
			string sPIN2 = this.rtbCR2.Text.Replace(" ", "").Replace("\n", "");
			this.bOK.Enabled = ( sPIN1.ToLower() == sPIN2.ToLower() && sPIN1.Length == 48);
			return this.bOK.Enabled;
		
		}
		private void rtbCR_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			RichTextBox rtb = (RichTextBox)sender;
			while(lockTextbox)
			{
				System.Threading.Thread.Sleep(10);
				e.Handled = true;
				return;
			}
			// The handler is unhooked while the box text is replaced and hooked again at the end.
			lockTextbox = true;

			this.rtbCR.KeyPress -= new KeyPressEventHandler(rtbCR_KeyPress);
			int position = this.rtbCR.Text.Length-1;
			if(position <0)
				position = 0;

			bool newLine = false;

			if(position < this.rtbCR.Text.Length)
				if(this.rtbCR.Text.Substring(position, 1) == " ")
				newLine = true;

			// Only 0-9, a-f and A-F are kept, stored upper case; any other key except Backspace is
			// dropped because e.Handled is set below.
			if(Char.IsDigit(e.KeyChar) || ((e.KeyChar>='a' && e.KeyChar<='f') || ( e.KeyChar>='A' && e.KeyChar<='F' )))
			{
				e.KeyChar = Char.ToUpper(e.KeyChar);
				this.sbCRKeyTextbox.Append(e.KeyChar);
				// Reformatting the whole builder also cuts a 49th digit, so the builder never
				// holds more than 48 digits.
				this.sbCRKeyTextbox = new StringBuilder(ReplaceByteValue(this.sbCRKeyTextbox.ToString()));
				rtb.Text = this.sbCRKeyTextbox.ToString();
				if(newLine)		
					position++;
				rtb.SelectionStart = this.sbCRKeyTextbox.ToString().Length;
				rtb.SelectionLength = 0;
			}
			else if(e.KeyChar == (char)Keys.Back && this.sbCRKeyTextbox.Length > 0)
			{
				// The last digit goes, with the separator after it, and the box shows the rest.
				string digits = this.sbCRKeyTextbox.ToString().Replace(" ", "").Replace("\n", "");
				this.sbCRKeyTextbox = new StringBuilder(ReplaceByteValue(digits.Substring(0, digits.Length-1)));
				rtb.Text = this.sbCRKeyTextbox.ToString();
				rtb.SelectionStart = rtb.Text.Length;
			}

			// Marks the key handled so the box never inserts the typed character itself.
			e.Handled = true;
			this.rtbCR.KeyPress += new KeyPressEventHandler(rtbCR_KeyPress);
			lockTextbox = false;
			// Runs after ReplaceByteValue, so this check decides the final state of OK.
			this.checkReadyForAChange();
			e.Handled = true;
		}

		/// <summary>
		/// Strips separators and regroups the digits in pairs followed by a space, ending a line
		/// instead after the pairs starting at index 14 and 30, so 48 digits fill three lines of
		/// eight pairs with a trailing space. An odd last digit gets no separator. With 49 digits
		/// the last digit and the space before it are cut, leaving the 48-digit layout without its
		/// trailing space. It sets bOK.Enabled at exactly 48 digits and clears it for any non-hex
		/// character.
		/// </summary>
		private string ReplaceByteValue(string input)
		{
			input = input.Replace(" ", "").Replace("\n", "");

			string returnValue = "";
			for(int i=0; i< input.Length; i = i + 2)
			{
				returnValue += input[i];
				if((i+1)<input.Length)
				{
					returnValue += input[i+1];
					if(i==14 || i==30)
						returnValue += "\n";
					else
						returnValue += " ";
				}
			}
			input = input.Replace(" ", "").Replace("\n", "");
			if(input.Length == 48)
				this.bOK.Enabled = true;
			else if(input.Length > 48)
			{
				returnValue = returnValue.Substring(0,returnValue.Length-2);
			}
				
			char[] chars = input.ToCharArray();
			foreach(char c in chars)
			{
				if(! Char.IsDigit(c))
				{
					if(c <'a' || c>'f')
					{
						if(c <'A' || c>'F')
						{
							this.bOK.Enabled = false;
						}
					}
				}
			}

			return returnValue;
		}

		/// <summary>
		/// The button's DialogResult is OK, so the dialog closes on click; myKey is set only if the
		/// check still passes.
		/// </summary>
		private void bOK_Click(object sender, System.EventArgs e)
		{
			if(this.checkReadyForAChange())
			{
				this.myKey = this.rtbCR.Text.Replace(" ", "").Replace("\n", "");
			}
		}

		/// <summary>
		/// Delete trims the builder: a trailing space goes together with the character before it,
		/// otherwise only the last character goes. The box text is not rewritten here; the next
		/// KeyPress writes the builder back.
		/// </summary>
		private void rtbCR_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Delete && this.sbCRKeyTextbox.Length > 0)
			{
				if(this.sbCRKeyTextbox[this.sbCRKeyTextbox.Length-1].ToString() == " ")
					this.sbCRKeyTextbox = sbCRKeyTextbox.Remove(sbCRKeyTextbox.Length-2, 2);
				else
					this.sbCRKeyTextbox = sbCRKeyTextbox.Remove(sbCRKeyTextbox.Length-1, 1);
			}
		}

		/// <summary>
		/// Same trimming as rtbCR_KeyDown, applied to the second box's builder.
		/// </summary>
		private void rtbCR2_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Delete && this.sbCRKeyTextbox2.Length > 0)
			{
				if(this.sbCRKeyTextbox2[this.sbCRKeyTextbox2.Length-1].ToString() == " ")
					this.sbCRKeyTextbox2 = sbCRKeyTextbox2.Remove(sbCRKeyTextbox2.Length-2, 2);
				else
					this.sbCRKeyTextbox2 = sbCRKeyTextbox2.Remove(sbCRKeyTextbox2.Length-1, 1);
			}
		}
		/// <summary>
		/// Same steps as rtbCR_KeyPress, for rtbCR2 and sbCRKeyTextbox2, sharing the lockTextbox
		/// guard.
		/// </summary>
		private void rtbCR2_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			RichTextBox rtb = (RichTextBox)sender;

			while(lockTextbox)
			{
				System.Threading.Thread.Sleep(10);
				e.Handled = true;
				return;
			}

			lockTextbox = true;

			this.rtbCR2.KeyPress -= new KeyPressEventHandler(rtbCR2_KeyPress);
			int position = this.rtbCR.Text.Length-1;
			if(position <0)
				position = 0;

			bool newLine = false;

			if(position < this.rtbCR2.Text.Length)
				if(this.rtbCR2.Text.Substring(position, 1) == " ")
					newLine = true;

			if(Char.IsDigit(e.KeyChar) || ((e.KeyChar>='a' && e.KeyChar<='f') || ( e.KeyChar>='A' && e.KeyChar<='F' )))
			{
				e.KeyChar = Char.ToUpper(e.KeyChar);
				this.sbCRKeyTextbox2.Append(e.KeyChar);
				this.sbCRKeyTextbox2 = new StringBuilder(ReplaceByteValue(this.sbCRKeyTextbox2.ToString()));
				rtb.Text = this.sbCRKeyTextbox2.ToString();
				if(newLine)
					position = position +1;
			
				rtb.SelectionStart = this.sbCRKeyTextbox2.ToString().Length;
				rtb.SelectionLength = 0;
			}
			else if(e.KeyChar == (char)Keys.Back && this.sbCRKeyTextbox2.Length > 0)
			{
				// The last digit goes, with the separator after it, and the box shows the rest.
				string digits = this.sbCRKeyTextbox2.ToString().Replace(" ", "").Replace("\n", "");
				this.sbCRKeyTextbox2 = new StringBuilder(ReplaceByteValue(digits.Substring(0, digits.Length-1)));
				rtb.Text = this.sbCRKeyTextbox2.ToString();
				rtb.SelectionStart = rtb.Text.Length;
			}
			e.Handled = true;
			this.rtbCR2.KeyPress += new KeyPressEventHandler(rtbCR2_KeyPress);
			lockTextbox = false;
			this.checkReadyForAChange();
			e.Handled = true;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only when disposing; the base form is disposed in
			// both cases.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CRKeyChange));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lKeyInfo = new System.Windows.Forms.Label();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.rtbCR = new System.Windows.Forms.RichTextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.rtbCR2 = new System.Windows.Forms.RichTextBox();
			this.label1 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(294, 124);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(76, 76);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 18;
			this.pictureBox1.TabStop = false;
			// 
			// lKeyInfo
			// 
			this.lKeyInfo.AutoSize = true;
			this.lKeyInfo.Location = new System.Drawing.Point(12, 9);
			this.lKeyInfo.Name = "lKeyInfo";
			this.lKeyInfo.Size = new System.Drawing.Size(78, 13);
			this.lKeyInfo.TabIndex = 16;
			this.lKeyInfo.Text = "label1\\n\\r\\nsfs";
			// 
			// bOK
			// 
			this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.Enabled = false;
			this.bOK.Location = new System.Drawing.Point(172, 4);
			this.bOK.Name = "bOK";
			this.bOK.Size = new System.Drawing.Size(100, 25);
			this.bOK.TabIndex = 1;
			this.bOK.Text = "OK";
			this.bOK.UseVisualStyleBackColor = true;
			this.bOK.Click += new System.EventHandler(this.bOK_Click);
			// 
			// bCancel
			// 
			this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.Location = new System.Drawing.Point(278, 4);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(100, 25);
			this.bCancel.TabIndex = 2;
			this.bCancel.Text = "Abbrechen";
			this.bCancel.UseVisualStyleBackColor = true;
			// 
			// rtbCR
			// 
			this.rtbCR.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.rtbCR.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rtbCR.Location = new System.Drawing.Point(15, 25);
			this.rtbCR.Name = "rtbCR";
			this.rtbCR.Size = new System.Drawing.Size(239, 69);
			this.rtbCR.TabIndex = 0;
			this.rtbCR.Text = "";
			this.rtbCR.KeyDown += new System.Windows.Forms.KeyEventHandler(this.rtbCR_KeyDown);
			this.rtbCR.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.rtbCR_KeyPress);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Control;
			this.panel1.Controls.Add(this.bOK);
			this.panel1.Controls.Add(this.bCancel);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 211);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(381, 32);
			this.panel1.TabIndex = 17;
			// 
			// rtbCR2
			// 
			this.rtbCR2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.rtbCR2.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rtbCR2.Location = new System.Drawing.Point(15, 124);
			this.rtbCR2.Name = "rtbCR2";
			this.rtbCR2.Size = new System.Drawing.Size(239, 69);
			this.rtbCR2.TabIndex = 1;
			this.rtbCR2.Text = "";
			this.rtbCR2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.rtbCR2_KeyDown);
			this.rtbCR2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.rtbCR2_KeyPress);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 108);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(79, 13);
			this.label1.TabIndex = 20;
			this.label1.Text = "Wiederholung :";
			// 
			// CRKeyChange
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(381, 243);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.rtbCR2);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.lKeyInfo);
			this.Controls.Add(this.rtbCR);
			this.Controls.Add(this.panel1);
			this.Name = "CRKeyChange";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Geben Sie den Schlüssel ein";
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		/// <summary>
		/// Controls built in InitializeComponent; bOK starts disabled, and both buttons carry
		/// dialog results that close the form.
		/// </summary>
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label lKeyInfo;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.RichTextBox rtbCR;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.RichTextBox rtbCR2;
		private System.Windows.Forms.Label label1;
	}

	#endregion
}
