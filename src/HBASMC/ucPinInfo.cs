/*
 * Two display controls that pass their public properties straight through to child controls: one
 * pairs a 16-pixel icon with a text label, the other stacks three auto-sized labels for card
 * number, reader and card type, 20 pixels apart. Nothing is stored beyond the children, so reading
 * a property returns whatever the child currently shows.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace HBASMC
{
    /// <summary>
    /// Eine Statuszeile: Symbol und Text, z.B. "PIN.CH: Fehlbedienungszähler 3/3"
    /// </summary>
    public class ucPinInfo : UserControl
    {
        private PictureBox picIcon = new PictureBox();
        private Label lText = new Label();

        public ucPinInfo()
        {
            picIcon.Location = new Point(0, 2);
            picIcon.Size = new Size(16, 16);
            picIcon.Name = "picIcon";
            // The label starts at x 20, four pixels right of the 16-pixel-wide icon, and one pixel
            // lower than the icon.
            lText.Location = new Point(20, 3);
            lText.AutoSize = true;
            lText.Name = "lText";
            Controls.Add(picIcon);
            Controls.Add(lText);
        }

        /// <summary>
        /// Text is overridden so the row's text goes to the label and not to the control itself;
        /// Browsable(true) shows it in the designer's property grid.
        /// </summary>
        [Browsable(true)]
        public override string Text
        {
            get { return lText.Text; }
            set { lText.Text = value; }
        }

        public Image Icon
        {
            get { return picIcon.Image; }
            set { picIcon.Image = value; }
        }
    }

    /// <summary>
    /// Kartennummer, Leser und Kartentyp der angezeigten Karte
    /// </summary>
    public class ucCardInfo : UserControl
    {
        private Label lCardNumber = new Label() { Name = "lCardNumber", Location = new Point(3, 3), AutoSize = true };
        private Label lReaderName = new Label() { Name = "lReaderName", Location = new Point(3, 23), AutoSize = true };
        private Label lCardType = new Label() { Name = "lCardType", Location = new Point(3, 43), AutoSize = true };

        public ucCardInfo()
        {
            Controls.Add(lCardNumber);
            Controls.Add(lReaderName);
            Controls.Add(lCardType);
        }

        public string CardNumber
        {
            get { return lCardNumber.Text; }
            set { lCardNumber.Text = value; }
        }

        public string ReaderName
        {
            get { return lReaderName.Text; }
            set { lReaderName.Text = value; }
        }

        public string CardType
        {
            get { return lCardType.Text; }
            set { lCardType.Text = value; }
        }
    }
}
