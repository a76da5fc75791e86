using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Acts as the user in front of the windows: types into controls and answers the dialogs
    /// that the code opens, one answer per dialog in the order given.
    /// </summary>
    public class User : IDisposable
    {
        private readonly Queue<string> myAnswers = new Queue<string>();
        private readonly Timer myTimer = new Timer() { Interval = 50 };
        private readonly Dictionary<Form, DateTime> myOpened = new Dictionary<Form, DateTime>();
        /// <summary>
        /// The dialogs answered, with the text they showed (title and texts of their labels).
        /// </summary>
        public readonly List<string> Seen = new List<string>();

        /// <summary>
        /// Each answer is typed into the dialog's text box (a PIN, or a file dialog's file name)
        /// and confirmed with OK (Open, Save); null presses Cancel. A dialog without a text box (a
        /// message box) is closed with OK.
        /// </summary>
        public User(params string[] answers)
        {
            foreach (string a in answers) myAnswers.Enqueue(a);
            myTimer.Tick += answer;
            myTimer.Start();
        }

        public static void Type(Control c, string sText)
        {
            MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char ch in sText)
            {
                KeyPressEventArgs e = new KeyPressEventArgs(ch);
                onKeyPress.Invoke(c, new object[] { e });
                if (!e.Handled)
                    c.Text += ch;
            }
        }

        public static T Find<T>(Control parent, string sName) where T : Control
        {
            return (T)parent.Controls.Find(sName, true)[0];
        }

        private static string describe(Control c)
        {
            string s = c.Text;
            FieldInfo message = c.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (message != null)
                s += " | " + message.GetValue(c);
            foreach (Control child in c.Controls)
                if (child is Label || child is Panel) s += " | " + describe(child);
            return s;
        }

        private void answer(object sender, EventArgs e)
        {
            foreach (Form f in Application.OpenForms)
            {
                if (!f.Modal || !f.Visible) continue;
                ComboBox fileName = null;
                foreach (Control c in f.Controls)
                    if (c.GetType() == typeof(ComboBox) && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown) fileName = (ComboBox)c;
                // A file dialog is given a second to list its folder: Mono's dialog deadlocks when
                // closed while it still draws thumbnails.
                if (!myOpened.ContainsKey(f)) myOpened[f] = DateTime.Now;
                if (fileName != null && DateTime.Now - myOpened[f] < TimeSpan.FromSeconds(1)) return;
                Seen.Add(describe(f));
                Control[] boxes = f.Controls.Find("tbPin", true);
                string a = myAnswers.Count > 0 ? myAnswers.Dequeue() : null;
                if (fileName != null)
                {
                    fileName.Text = a ?? "";
                    foreach (Control c in f.Controls)
                        if (c is Button && (a == null ? c.Text == "Cancel" : (c.Text == "Open" || c.Text == "Save"))) { ((Button)c).PerformClick(); break; }
                }
                else if (boxes.Length > 0 && a != null)
                {
                    Type(boxes[0], a);
                    Find<Button>(f, "bOK").PerformClick();
                }
                else if (boxes.Length > 0)
                    Find<Button>(f, "bCancel").PerformClick();
                else
                {
                    f.DialogResult = DialogResult.OK;
                    f.Close();
                }
                return;
            }
        }

        public void Dispose()
        {
            myTimer.Stop();
            myTimer.Dispose();
        }
    }
}
