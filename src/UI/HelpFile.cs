/*
 * Finds the help page beside the executing assembly's first module and opens it with Help.ShowHelp
 * at the anchor the caller appends. On Windows CE it shows a not-supported message instead. Any
 * failure, including a missing file, ends in one generic message box.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using InstallationMonitor.Process;
using Resources = InstallationMonitor.Properties.Resources;

namespace InstallationMonitor.UI
{
    /// <summary>
    /// Opens the help page, InstallationMonitor.htm beside the executable, at a screen's section.
    /// </summary>
    class HelpFile
    {
        public static string FileName
        {
            get
            {
                String startUpDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                return Path.Combine(startUpDir, "InstallationMonitor.htm");
            }
        }

        /// <summary>
        /// theURL is FileName with the section's anchor, such as "#main".
        /// </summary>
        public static void ShowHelp(Control theParent, string theURL)
        {
            // Checked first, so no path is built and no file is looked up on Windows CE.
            if (PlatformInfo.IsWinCE())
            {
                MessageBox.Show(Resources.Help_NotSupported, Resources.MessageBox_Title_Common);
                return;
            }

            try
            {
                if (!File.Exists(FileName))
                {
                    // Throwing here sends a missing file to the same catch and generic message as
                    // any other failure, instead of handing Help.ShowHelp a page that isn't there.
                    throw new FileNotFoundException(FileName);
                }
                Help.ShowHelp(theParent, theURL);
            }
            catch (Exception)
            {
                MessageBox.Show(Resources.Help_GenericFailure, Resources.MessageBox_Title_Common);
            }
        }
    }
}
