using System;
using System.Windows.Forms;

namespace EeePlay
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
            // The Flash ActiveX control needs the single-threaded apartment set on Main.
            Application.Run(new EeePlay());
        }
    }
}
