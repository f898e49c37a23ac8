/*
 * Starts the application by running the main form until it closes. Any exception that escapes the
 * message loop becomes a message box: socket errors get their own resource text, and every other
 * error gets a generic one.
 */
using System;
using System.Windows.Forms;
using InstallationMonitor.UI;
using InstallationMonitor.Properties;

namespace InstallationMonitor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            try
            {
                Application.Run(new MainForm());
            }
            catch (System.Net.Sockets.SocketException)
            {
                MessageBox.Show(Resources.Startup_BonjourFailed, Resources.MessageBox_Title_Common);                
            }
            catch (Exception)
            {
                MessageBox.Show(Resources.Startup_GenericFailure, Resources.MessageBox_Title_Common);
            }
        }
    }
}
