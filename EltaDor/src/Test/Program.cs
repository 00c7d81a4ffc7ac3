/*
 * Starts the application with MainForm as its main window on an MTA thread.
 */
using System;
using System.Windows.Forms;

namespace Test
{
    static class Program
    {
        [MTAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
