/*
 * Turns on visual styles and runs Form1 as the main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace VPN_Client
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Form1());
        }
    }
}
