/*
 * Runs the Fexpimp window as the main form of the WinForms message loop.
 */
using System;
using System.Windows.Forms;

namespace obnefen._1
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new Fexpimp());
        }
    }
}
