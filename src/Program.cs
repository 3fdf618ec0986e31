using System;
using System.Windows.Forms;

namespace DomainStatistics
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Visual styles have to be enabled before any control is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The message loop runs until the form closes. Closing needs the user to confirm in
            // the FormClosing handler.
            Application.Run(new frmDomainStatistics());
        }
    }
}
