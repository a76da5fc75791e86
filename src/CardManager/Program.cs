/*
 * Starts the Windows Forms message loop with the main window and returns once it closes.
 */
using System;
using System.Windows.Forms;

namespace CardManager
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new frmMain());
        }
    }
}
