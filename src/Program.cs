using System;
using System.Windows.Forms;

namespace SamplesBrowser
{
    internal static class Program
    {
        /// <summary>
        /// Load has already shown the error when it returns false, so the program just ends.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();

            var config = new Config();
            if (!config.Load())
                return;

            Application.Run(new MainForm(config));
        }
    }
}
