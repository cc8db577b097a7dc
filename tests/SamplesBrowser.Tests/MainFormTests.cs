/*
 * Builds real sample folders under a temporary root, loads the test products, points each
 * product's samples folder at root/ProductName and shows a MainForm. The tests drive that form by
 * finding controls among its children and raising ColorButton handlers directly. Each test gets a
 * new instance and folder, and Dispose closes the form and deletes the folder. They cover the
 * product list and tree, the selection display, Run, and Explore and Docs through a stub opener.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SamplesBrowser.Tests
{
    public class MainFormTests : IDisposable
    {
        private readonly string _root = TestFiles.TempDir();
        private readonly string _read;
        private readonly Config _config = new Config();
        private readonly MainForm _form;

        /// <summary>
        /// Alpha has a category with a full sample and a bare one; Beta has one sample.
        /// </summary>
        public MainFormTests()
        {
            _read = Path.Combine(_root, "Alpha", "CSharp", "Read");
            TestFiles.Write(_read, "readme.txt", "Reads a file.\nSecond line.");
            // The script is made executable so Process.Start can run it directly; it writes
            // ran.txt into its working directory, which Run sets to the sample folder.
            TestFiles.MakeExecutable(TestFiles.Write(_read, "run.sh", "#!/bin/sh\necho ran > ran.txt\n"));
            using (var shot = new Bitmap(8, 6))
                shot.Save(Path.Combine(_read, "shot.png"), ImageFormat.Png);
            Directory.CreateDirectory(Path.Combine(_root, "Alpha", "CSharp", "Bare"));
            Directory.CreateDirectory(Path.Combine(_root, "Beta", "VB", "Hello"));

            // Load fills Products first; the folders are redirected afterwards, and assigning
            // CurrentProduct then scans the new folders before the form reads Structure.
            TestFiles.Load(_config, TestFiles.Products, out _);
            foreach (var product in _config.Products)
                product.SamplesFolder = Path.Combine(_root, product.ProductName);
            _config.CurrentProduct = _config.Products[0];
            _form = new MainForm(_config);
            _form.Show();
        }

        public void Dispose()
        {
            _form.Dispose();
            Directory.Delete(_root, true);
        }

        private T Find<T>() where T : Control => Find<T>(_form).Single();

        /// <summary>
        /// Yields the direct children of type T, then recurses through every child, so nested
        /// controls such as the buttons in their panel are found.
        /// </summary>
        private static IEnumerable<T> Find<T>(Control parent) where T : Control =>
            parent.Controls.OfType<T>().Concat(parent.Controls.Cast<Control>().SelectMany(Find<T>));

        private ColorButton Button(string text) => Find<ColorButton>(_form).Single(b => b.Text == text);

        /// <summary>
        /// Searches the root nodes and their direct children only, the category and sample levels;
        /// Single throws when no node or more than one has the name.
        /// </summary>
        private void Select(string name) =>
            Find<TreeView>().SelectedNode = Find<TreeView>().Nodes.Cast<TreeNode>()
                .SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())).Single(n => n.Text == name);

        /// <summary>
        /// A mouse down comes first because ColorButton raises Click only after a mouse down on an
        /// enabled button.
        /// </summary>
        private static void Press(ColorButton button)
        {
            ColorButtonTests.Raise(button, "OnMouseDown");
            ColorButtonTests.Raise(button, "OnClick");
        }

        /// <summary>
        /// Polls up to 100 times, 100 ms apart (about 10 seconds), for work done by started
        /// processes; the final assert fails if the condition still does not hold.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void ListsProductsAndShowsTheChosenProductsSamples()
        {
            var products = Find<ComboBox>();
            var tree = Find<TreeView>();
            Assert.Equal(new object[] { _config.Products[0], _config.Products[1] }, products.Items.Cast<object>());
            Assert.Same(_config.Products[0], products.SelectedItem);
            Assert.Equal("CSharp", tree.Nodes.Cast<TreeNode>().Single().Text);
            Assert.Equal(new[] { "Bare", "Read" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t));
            Assert.True(Button("Home").Enabled);

            // Setting SelectedIndex raises SelectedIndexChanged, which updates CurrentProduct and
            // rebuilds the tree.
            products.SelectedIndex = 1;

            Assert.Same(_config.Products[1], _config.CurrentProduct);
            Assert.Equal("VB", tree.Nodes.Cast<TreeNode>().Single().Text);
            Assert.Equal("Hello", tree.Nodes[0].Nodes.Cast<TreeNode>().Single().Text);
            Assert.True(Button("Docs").Enabled);
            Assert.False(Button("Home").Enabled);
            // The rebuild clears the selection, so Explore is disabled until a node is chosen.
            Assert.False(Button("Explore").Enabled);
        }

        [Fact]
        public void SelectingASampleShowsItsDescriptionAndScreenshot()
        {
            Select("Read");
            Assert.Equal("Reads a file.\nSecond line.", Find<TextBox>().Text);
            Assert.Equal(new Size(8, 6), Find<PictureBox>().Image.Size);
            // The Run caption holds a real line break because Load converts the backslash-n in the
            // test products text.
            Assert.True(Button("Run\nit").Enabled);

            Select("Bare");
            Assert.Equal(_config.DefaultDescription, Find<TextBox>().Text);
            Assert.Null(Find<PictureBox>().Image);
            Assert.False(Button("Run\nit").Enabled);
            Assert.True(Button("Explore").Enabled);
        }

        [Fact]
        public void RunStartsTheSamplesExecutableInItsFolder()
        {
            Select("Read");
            Press(Button("Run\nit"));
            WaitFor(() => File.Exists(Path.Combine(_read, "ran.txt")));
        }

        [Fact]
        public void ExploreAndDocsHandTheFolderAndAddressToTheOpener()
        {
            var log = Path.Combine(_root, "opened.log");
            // The stubs folder lies five levels above the test binaries; putting it first on PATH
            // makes the xdg-open started by Utils.Open resolve there, and the test then expects
            // the file named by XDG_OPEN_LOG to hold one line for each opened target.
            var stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + path);
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
            try
            {
                Select("CSharp");
                Press(Button("Explore"));
                Press(Button("Docs"));
                var expected = new[] { Path.Combine(_root, "Alpha", "CSharp"), "https://example.com/alpha/docs" };
                // Two separate processes write the log, so the lines are compared after sorting.
                WaitFor(() => File.Exists(log) && File.ReadAllLines(log).Length == 2);
                Assert.Equal(expected.OrderBy(t => t), File.ReadAllLines(log).OrderBy(t => t));
            }
            finally
            {
                // PATH and XDG_OPEN_LOG are process-wide, so they are restored even when an assert
                // fails.
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("XDG_OPEN_LOG", null);
            }
        }
    }
}
