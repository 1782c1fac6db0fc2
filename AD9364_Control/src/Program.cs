/*
 * Starts the application: visual styles on, then Form1 runs as the main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace AD9364_Control
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
