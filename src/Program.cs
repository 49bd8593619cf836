/*
 * Starts the program by running the main guest window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace Wedding_Guest_Tracker
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
