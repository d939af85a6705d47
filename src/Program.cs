/*
 * Entry point: runs the main window on a single-threaded-apartment UI thread until the window
 * closes.
 */
using System;
using System.Windows.Forms;

namespace SelneLin
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FormMainConnect());
        }
    }
}
