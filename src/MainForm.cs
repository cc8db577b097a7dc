/*
 * Builds the browser window: a product list, a tree of categories and samples for the current
 * product, a description box, a screenshot and a row of buttons. Choosing a product writes it to
 * the Config's CurrentProduct and rebuilds the tree from Config.Structure. Selecting a node
 * refreshes which buttons are enabled and what description and screenshot are shown. Button clicks
 * and node selection run through Try, so an exception becomes a message box instead of leaving the
 * event handler. Address buttons keep their address function in a dictionary, so FillTree can
 * disable any whose address is empty for the new product.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SamplesBrowser
{
    /// <summary>
    /// Shows the products, the sample tree of the current product, the selected sample's
    /// description and screenshot, and a ColorButton for each configured caption.
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// Shared with the caller: CurrentProduct is written here when the product changes, and
        /// FillTree reads Structure, which follows CurrentProduct.
        /// </summary>
        private readonly Config _config;

        private readonly ComboBox _products = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// HideSelection is off so the selected sample stays highlighted while focus is on a
        /// button.
        /// </summary>
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Left, Width = 280, HideSelection = false };
        private readonly TextBox _description = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private readonly PictureBox _screenshot = new PictureBox { Dock = DockStyle.Bottom, Height = 240, SizeMode = PictureBoxSizeMode.Zoom };
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 50 };

        /// <summary>
        /// Run and Explore are kept as fields because ShowSelection toggles them on every
        /// selection, while address buttons are toggled per product in FillTree.
        /// </summary>
        private readonly ColorButton _run;
        private readonly ColorButton _explore;

        /// <summary>
        /// The address buttons, each with the product address it opens.
        /// </summary>
        private readonly Dictionary<ColorButton, Func<ProductInfo, string>> _addressButtons = new Dictionary<ColorButton, Func<ProductInfo, string>>();

        public MainForm(Config config)
        {
            _config = config;
            Text = "Samples Browser";
            Size = new Size(920, 600);

            // The cast to SampleItem relies on Run being enabled only for a sample with an
            // executable; the working directory is the executable's folder, so a sample that
            // writes ran.txt relative to itself writes it beside the executable.
            _run = AddButton(config.RunButtonInfo, () =>
            {
                var executable = ((SampleItem)SelectedItem).Executable;
                Process.Start(new ProcessStartInfo(executable) { WorkingDirectory = Path.GetDirectoryName(executable) });
            });
            // Explore works for category and sample nodes alike, since both carry a TreeItem with
            // a Path.
            _explore = AddButton(config.ExploreButtonInfo, () => Utils.Open(SelectedItem.Path));
            // Each address function is called at click time with the then-current product, so the
            // buttons follow product changes without being rebuilt.
            AddAddressButton(config.DocsButtonInfo, product => product.DocumentationUrl);
            AddAddressButton(config.HomePageButtonInfo, product => product.HomePageUrl);
            AddAddressButton(config.PurchaseButtonInfo, product => product.PurchaseUrl);
            AddAddressButton(config.SupportButtonInfo, product => product.TechSupportUrl);

            // Docking runs from the last added control to the first, so Fill comes first.
            Controls.Add(_description);
            Controls.Add(_screenshot);
            Controls.Add(_tree);
            Controls.Add(_buttons);
            // Added last, so the product list docks first and spans the full top; the buttons span
            // the full bottom, the tree takes the left, and the screenshot sits under the
            // description to the right of the tree.
            Controls.Add(_products);

            _products.Items.AddRange(config.Products.ToArray());
            // Selecting before the handler is attached keeps this first selection from triggering
            // a second FillTree; the constructor calls FillTree itself below.
            _products.SelectedItem = config.CurrentProduct;
            _products.SelectedIndexChanged += (sender, e) =>
            {
                // CurrentProduct must be set before FillTree, which reads both Structure and the
                // address functions from it.
                _config.CurrentProduct = (ProductInfo)_products.SelectedItem;
                FillTree();
            };
            // Reading the description or screenshot file can throw, so selection goes through Try.
            _tree.AfterSelect += (sender, e) => Try(ShowSelection);

            FillTree();
        }

        /// <summary>
        /// Null when no node is selected or the node's Tag is not a TreeItem.
        /// </summary>
        private TreeItem SelectedItem => _tree.SelectedNode?.Tag as TreeItem;

        private ColorButton AddButton(ButtonInfo info, Action action)
        {
            var button = new ColorButton { Text = info.Text, Width = 140 };
            button.Click += (sender, e) => Try(action);
            _buttons.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// A file that cannot be started or read is reported, as Config.Load reports its errors.
        /// </summary>
        private static void Try(Action action)
        {
            // Any exception stops the action where it was and only its message is shown;
            // ShowSelection, for example, may already have updated the buttons when a file read
            // fails.
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Utils.Msg(ex.Message);
            }
        }

        private void AddAddressButton(ButtonInfo info, Func<ProductInfo, string> address)
        {
            _addressButtons.Add(AddButton(info, () => Utils.Open(address(_config.CurrentProduct))), address);
        }

        private void FillTree()
        {
            // Clearing the nodes drops the selection, so the ShowSelection call at the end sees no
            // item: Run and Explore go disabled and the default description shows.
            _tree.Nodes.Clear();
            foreach (var category in _config.Structure)
            {
                var node = _tree.Nodes.Add(category.Name);
                node.Tag = category;
                foreach (var sample in category.Samples)
                    node.Nodes.Add(new TreeNode(sample.Name) { Tag = sample });
            }
            _tree.ExpandAll();

            // For example, a product with no product_home_url has a null HomePageUrl, so Home is
            // disabled after switching to it.
            foreach (var pair in _addressButtons)
                pair.Key.Enabled = !string.IsNullOrEmpty(pair.Value(_config.CurrentProduct));

            ShowSelection();
        }

        private void ShowSelection()
        {
            var sample = SelectedItem as SampleItem;
            _run.Enabled = sample?.Executable != null;
            _explore.Enabled = SelectedItem != null;
            // Description and Screenshot are file paths, read again on every selection.
            _description.Text = sample?.Description == null ? _config.DefaultDescription : File.ReadAllText(sample.Description);
            _screenshot.Image = sample?.Screenshot == null ? null : Image.FromFile(sample.Screenshot);
        }
    }
}
