/*
 * Entry point that enables visual styles, subscribes an empty ApplicationExit handler and runs
 * iSBrowserMain as the main form. The process lives until that form closes or BrowserFrm calls
 * Application.Exit.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using CefSharp;

namespace iSChromiumBrowser
{
    static class Program
    {
        [DllImport("kernel32.dll")]
        internal static extern int AllocConsole();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();

            Application.SetCompatibleTextRenderingDefault(false);

            Application.ApplicationExit += OnApplicationExit;

			Application.Run(new iSBrowserMain());
        }

        private static void OnApplicationExit(object sender, EventArgs e)
        {
        }
    }
}
