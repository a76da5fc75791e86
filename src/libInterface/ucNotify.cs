/*
 * Displays one notification at a time at the lower right of a parent control. Show fills in the
 * header, lines and icon, sizes the panel to the number of lines, and starts a timer for the given
 * duration. When the timer ticks, the panel is cleared and hidden, and if Queue has stored further
 * messages, the oldest one is shown next. Queue itself only appends, so queued messages appear
 * only as earlier notifications expire. isShowing tracks whether a message is on screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace libInterface
{
    /// <summary>
    /// Infofenster fuer Meldungen des Plugins
    /// </summary>
    public partial class ucNotify : UserControl
    {
        /// <summary>
        /// Speichert die Nachrichten
        /// </summary>
        List<NotifyItem> myQueue;

        /// <summary>
        /// Control whose bottom-right corner FadeIn uses to place the panel.
        /// </summary>
        Control myParent;
        
        /// <summary>
        /// Erstellt das Infofeld
        /// </summary>
        public ucNotify(Control ParentForm)
        {
            InitializeComponent();
            this.Width = ParentForm.Width;
            myParent = ParentForm;
            this.Visible = false;
            timerDuration.Tick += timerDuration_Tick;
            this.Dock = DockStyle.Bottom;
            myQueue = new List<NotifyItem>();
        }

        /// <summary>
        /// Bei Ablaufen der Zeit ausblenden
        /// </summary>
        void timerDuration_Tick(object sender, EventArgs e)
        {
            
            // The timer is stopped first so that a single tick ends each notification.
            timerDuration.Enabled = false;
            timerDuration.Stop();
            txtMessage.Text = "";
            lblHeader.Text = "";
            picNotify.Image = null;
            
            this.Visible = false;
            
            this.Cursor = Cursors.Default;
            isShowing = false;
            
            if (myQueue.Count > 0)
            {
                // The head of the queue is shown before it is removed, so Show reads the item
                // while it is still at index 0; Show restarts the timer, which chains the next
                // tick.
                Show(myQueue[0].Header, myQueue[0].Message, myQueue[0].Image, myQueue[0].Duration);
                myQueue.RemoveAt(0);
            }
            

            
        }

        /// <summary>
        /// Zeigt die Nachricht und das Image an
        /// </summary>
        public void Show(string Header, string[] Message, NotifyImages NotifyImage, int ShowDuration)
        {
            
            isShowing = true;
            
            txtMessage.Lines = Message;
            
            lblHeader.Text = Header;
            
            // The enum's integer value selects the image by its position in ilNotify.
            picNotify.Image = this.ilNotify.Images[(int)NotifyImage];
           
            this.BringToFront();
            // Each message line adds 13 pixels to a 40 pixel base: three lines give 40 + 39 = 79.
            this.Height = 40 + (Message.Length * 13);
            
            FadeIn(ShowDuration);
            
            // The duration is in milliseconds, as Interval of a Windows Forms timer expects.
            timerDuration.Interval = ShowDuration;
            timerDuration.Enabled = true;
            timerDuration.Start();
                       

        }

        public bool isShowing;

        /// <summary>
        /// das Control wird sichtbar gemacht
        /// </summary>
        public void FadeIn(int duration)
        {
            // Placed 12 pixels above the parent's bottom edge and 10 pixels left of its right
            // edge: with a parent Bottom of 600 and a Height of 79, Top becomes 509.
            this.Top = myParent.Bottom - this.Height - 12;
            this.Left = myParent.Right - this.Width - 10;
            txtMessage.BorderStyle = BorderStyle.None;
            this.Visible = true;
            base.Show();
        }


        

        /// <summary>
        /// Zeigt eine Meldung spaeter an
        /// </summary>
        public void Queue(string header, string[] message, NotifyImages image, int duration)
        {
            NotifyItem item = new NotifyItem();
            item.Duration = duration;
            item.Header = header;
            item.Message = message;
            item.Image = image;
            item.Id = Guid.NewGuid();
            // Appended at the end, so the tick handler shows messages in the order they were
            // queued.
            myQueue.Add(item);
        }
    }

    /// <summary>
    /// Definiert einen Meldungsinhalt
    /// </summary>
    class NotifyItem
    {

        public Guid Id { get; set; }

        public string Header { get; set; }
        public string[] Message { get; set; }
        public NotifyImages Image { get; set; }
        public int Duration { get; set; }
        
    }
}
