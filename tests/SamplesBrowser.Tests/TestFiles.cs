/*
 * Shared test helpers: the products XML most tests load, a Load wrapper that writes it beside the
 * assembly and counts the message boxes Load shows, temporary folders, file writing and chmod. The
 * assembly attribute runs tests one at a time, since they share the UI thread, the working
 * directory, the environment and the products.xml path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// Windows Forms under Mono wants one UI thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SamplesBrowser.Tests
{
    internal static class TestFiles
    {
        /// <summary>
        /// A verbatim string, so the backslash-n stays two characters for Load to convert; the
        /// doubled semicolons test empty entries, and Beta lacks most elements so its fields stay
        /// empty.
        /// </summary>
        public const string Products = @"<products>
  <common>
    <executable_templates>.exe;;.sh;</executable_templates>
    <project_templates>.csproj</project_templates>
    <description_templates>readme.txt</description_templates>
    <screenshot_templates>.png</screenshot_templates>
    <code_templates>.cs;.vb</code_templates>
    <default_description>No description.\nPick a sample.</default_description>
    <button_run text='Run\nit' />
    <button_explore text='Explore' />
    <button_docs text='Docs' />
    <button_home_page text='Home' />
    <button_purchase text='Buy' />
    <button_support text='Support' />
  </common>
  <product name='Alpha'>
    <dependencies>a.dll;;b.dll</dependencies>
    <documentation_url>https://example.com/alpha/docs</documentation_url>
    <product_home_url>https://example.com/alpha</product_home_url>
    <purchase_url>https://example.com/alpha/buy</purchase_url>
    <tech_support_url>https://example.com/alpha/help</tech_support_url>
    <available_in_web_api>true</available_in_web_api>
  </product>
  <product name='Beta'>
    <documentation_url>https://example.com/beta/docs</documentation_url>
  </product>
</products>";

        /// <summary>
        /// The directory of the assembly holding Config, where Load looks for products.xml.
        /// </summary>
        public static readonly string ProductsPath = Path.Combine(Path.GetDirectoryName(typeof(Config).Assembly.Location), "products.xml");

        /// <summary>
        /// Writes a products.xml beside SamplesBrowser.exe, runs Load with a timer that closes
        /// every message box it shows, and removes the file again.
        /// </summary>
        public static bool Load(Config config, string products, out int messages)
        {
            File.WriteAllText(ProductsPath, products);
            var closed = new HashSet<Form>();
            // A Windows Forms timer ticks on this thread, and a message box's modal loop keeps
            // processing messages, so the ticks still arrive while Load waits on a box.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Closes every modal form open at each tick; the HashSet counts a form only
                    // once even if it is still open at a later tick.
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        form.Close();
                        closed.Add(form);
                    }
                };
                timer.Start();
                try
                {
                    return config.Load();
                }
                finally
                {
                    // Set in finally so the count is assigned even when Load throws, and the file
                    // is removed so later tests find none.
                    messages = closed.Count;
                    File.Delete(ProductsPath);
                }
            }
        }

        public static string TempDir()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call makes a new, empty
            // folder.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Creates any missing parent folders, writes the text (default "x") and returns the full
        /// path for assertions.
        /// </summary>
        public static string Write(string root, string relative, string text = "x")
        {
            var path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public static void MakeExecutable(string path)
        {
            // Waits for chmod to finish so the file is executable before a test starts it.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }
    }
}
