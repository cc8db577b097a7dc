using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace SamplesBrowser
{
    /// <summary>
    /// Reports errors to the user and opens folders and addresses with the desktop's handler.
    /// </summary>
    internal static class Utils
    {
        public static void Msg(string text)
        {
            MessageBox.Show(text, "Samples Browser");
        }

        /// <summary>
        /// Opens a folder or an address. Outside Windows, Process.Start of either fails, so the
        /// target is handed to xdg-open.
        /// </summary>
        public static void Open(string target)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                Process.Start(target);
            else
                Process.Start("xdg-open", "\"" + target + "\"");
        }
    }
}
