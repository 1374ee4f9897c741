/*
 * Starts the Windows Forms application with visual styles on and runs a SingleModule form as the
 * main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace ModuleControl
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SingleModule());
        }
    }
}
