/*
 * Loads the samples browser's settings from a products.xml file and turns the selected product's
 * samples folder into a two-level tree of categories and samples. Load fills the shared file-name
 * suffix lists and button captions from the common section first, then builds one ProductInfo per
 * product element, then selects the current product. Setting CurrentProduct immediately rescans
 * the disk through ParseProductSamples, which reads those suffix lists, so they must be loaded
 * before any product is selected. The remaining classes hold the product details, button captions
 * and the category and sample tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace SamplesBrowser
{
    internal class Config
    {
        public List<ProductInfo> Products { get; } = new List<ProductInfo>();

        private ProductInfo _currentProduct;
        public ProductInfo CurrentProduct
        {
            get => _currentProduct;
            set
            {
                _currentProduct = value;
                // Every assignment replaces Structure with a fresh scan of the product's
                // SamplesFolder; assigning null throws on the SamplesFolder access.
                Structure = ParseProductSamples(_currentProduct);
            }
        }

        public string DefaultDescription { get; set; } = string.Empty;

        public ButtonInfo RunButtonInfo { get; } = new ButtonInfo();

        public ButtonInfo ExploreButtonInfo { get; } = new ButtonInfo();

        public ButtonInfo DocsButtonInfo { get; } = new ButtonInfo();

        public ButtonInfo HomePageButtonInfo { get; } = new ButtonInfo();

        public ButtonInfo PurchaseButtonInfo { get; } = new ButtonInfo();

        public ButtonInfo SupportButtonInfo { get; } = new ButtonInfo();

        public string[] ExecutableTemplates { get; set; }
        public string[] ProjectTemplates { get; set; }
        public string[] DescriptionTemplates { get; set; }
        public string[] ScreenshotTemplates { get; set; }
        public string[] CodeTemplates { get; set; }

        public List<TreeItem> Structure { get; set; }

        /// <summary>
        /// Returns true on success; any exception while parsing is passed to Utils.Msg with a
        /// configuration error prefix and turns into false, and the stream is disposed in either
        /// case.
        /// </summary>
        public bool Load()
        {
            var exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var samplesRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ByteScout Samples");

            var productspath = Path.Combine(exeDir, "products.xml");

            // A products.xml beside the executable takes precedence over the copy embedded in the
            // assembly; if neither exists the stream is null, which the null-conditional Dispose
            // in the finally block allows for.
            var stream = File.Exists(productspath) ?
                File.OpenRead(productspath) :
                Assembly.GetExecutingAssembly().GetManifestResourceStream("SamplesBrowser.products.xml");
            var xml = new XmlDocument();

            try
            {
                xml.Load(stream);

                //Load common data
                var node = xml.SelectSingleNode("//products/common/executable_templates");
                // Each list is split on semicolons with empty pieces dropped, so 'a;;b;' gives 'a'
                // and 'b'; a missing element leaves the property null.
                ExecutableTemplates = node?.InnerText.Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                node = xml.SelectSingleNode("//products/common/project_templates");
                ProjectTemplates = node?.InnerText.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                node = xml.SelectSingleNode("//products/common/description_templates");
                DescriptionTemplates = node?.InnerText.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                node = xml.SelectSingleNode("//products/common/screenshot_templates");
                ScreenshotTemplates = node?.InnerText.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                node = xml.SelectSingleNode("//products/common/code_templates");
                CodeTemplates = node?.InnerText.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                node = xml.SelectSingleNode("//products/common/default_description");
                DefaultDescription = ReplaceNewLines(node?.InnerText);
                node = xml.SelectSingleNode("//products/common/button_run");
                // A missing element gives a null caption; an element without a text attribute
                // makes the indexer return null, so reading Value throws and the catch below
                // reports it.
                RunButtonInfo.Text = ReplaceNewLines(node?.Attributes["text"].Value);
                node = xml.SelectSingleNode("//products/common/button_explore");
                ExploreButtonInfo.Text = ReplaceNewLines(node?.Attributes["text"].Value);
                node = xml.SelectSingleNode("//products/common/button_docs");
                DocsButtonInfo.Text = ReplaceNewLines(node?.Attributes["text"].Value);
                node = xml.SelectSingleNode("//products/common/button_home_page");
                HomePageButtonInfo.Text = ReplaceNewLines(node?.Attributes["text"].Value);
                node = xml.SelectSingleNode("//products/common/button_purchase");
                PurchaseButtonInfo.Text = ReplaceNewLines(node?.Attributes["text"].Value);
                node = xml.SelectSingleNode("//products/common/button_support");
                SupportButtonInfo.Text = ReplaceNewLines(node?.Attributes["text"].Value);

                // Read all products from xml:

                foreach (XmlElement productNode in xml.SelectNodes("//products/product"))
                {
                    // The name attribute is required; it also names the product's samples
                    // subfolder and is matched against the working directory below.
                    var info = new ProductInfo {ProductName = productNode.Attributes["name"].Value};

                    node = productNode.SelectSingleNode("dependencies");
                    info.Dependencies = node?.InnerText.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    node = productNode.SelectSingleNode("documentation_url");
                    info.DocumentationUrl = node?.InnerText;

                    node = productNode.SelectSingleNode("product_home_url");
                    info.HomePageUrl = node?.InnerText;

                    node = productNode.SelectSingleNode("purchase_url");
                    info.PurchaseUrl = node?.InnerText;

                    node = productNode.SelectSingleNode("tech_support_url");
                    info.TechSupportUrl = node?.InnerText;

                    node = productNode.SelectSingleNode("available_in_web_api");
                    // Convert.ToBoolean returns false for a null string, so a missing element
                    // means false; text other than true or false, in any letter case, throws
                    // FormatException and fails the whole load.
                    info.AvailableInWebApi = Convert.ToBoolean(node?.InnerText);

                    // The samples folder is the fixed folder under the user's documents folder
                    // combined with the product name.
                    info.SamplesFolder = Path.Combine(samplesRoot, info.ProductName);

                    Products.Add(info);
                }

                // Find a current project and use it as a current here:
                var currentDir = Path.GetFileName(Environment.CurrentDirectory);
                // A working directory name that starts with this ten-character prefix selects the
                // product named by the rest, so the prefix followed by 'Foo' selects the product
                // named 'Foo'. The prefix check ignores case but the name must match exactly, and
                // First throws when nothing matches, which fails the load.
                if (currentDir.StartsWith("Bytescout ", StringComparison.OrdinalIgnoreCase))
                {
                    var product = currentDir.Substring(10);
                    CurrentProduct = Products.First(info => info.ProductName == product);
                }

                // Otherwise the first listed product is used; with no product elements Products[0]
                // throws and the load fails.
                if (CurrentProduct == null)
                {
                    CurrentProduct = Products[0];
                }

                return true;

            }
            catch (Exception e)
            {
                Utils.Msg("Configuration error:\n" + e.Message);
                return false;
            }
            finally
            {
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Categories come from the samples folder's direct subfolders and samples from each
        /// category's subfolders, and each sample's whole subtree is searched for its files. A
        /// missing samples folder yields an empty list.
        /// </summary>
        private List<TreeItem> ParseProductSamples(ProductInfo currentProduct)
        {
            var structure = new List<TreeItem>();

            if (Directory.Exists(currentProduct.SamplesFolder))
            {
                var directory = new DirectoryInfo(currentProduct.SamplesFolder);

                foreach (var catDir in directory.GetDirectories())
                {
                    var item = new TreeItem
                    {
                        Name = catDir.Name,
                        Path = catDir.FullName,
                    };
                    structure.Add(item);

                    foreach (var sampleDir in catDir.GetDirectories())
                    {
                        item.Samples.Add(new SampleItem
                        {
                            Parent = item,
                            Name = sampleDir.Name,
                            Path = sampleDir.FullName,
                            Executable = FileFindFirst(sampleDir, ExecutableTemplates, true),
                            Projects = FileFindMany(sampleDir, ProjectTemplates, true),
                            Description = FileFindFirst(sampleDir, DescriptionTemplates, true),
                            SourceCode = FileFindMany(sampleDir, CodeTemplates, true),
                            Screenshot = FileFindFirst(sampleDir, ScreenshotTemplates, true)
                        });
                    }
                }
            }

            return structure;
        }

        /// <summary>
        /// Masks are case-insensitive suffixes, not wildcards, so '.cs' matches 'Main.CS'. Returns
        /// the full path of the first match in file-system enumeration order, whichever mask it
        /// matched, or null when no file matches.
        /// </summary>
        internal static string FileFindFirst(DirectoryInfo directory, string[] masks, bool recursive)
        {
            return directory.EnumerateFiles("*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Where(file => masks.Any(m => file.Name.EndsWith(m, StringComparison.OrdinalIgnoreCase)))
                .Select(file => file.FullName)
                .FirstOrDefault();
        }

        /// <summary>
        /// Collects every file whose name ends with any mask, ignoring case; the set is keyed by
        /// full path, so a file that matches several masks appears only once. No match gives an
        /// empty array.
        /// </summary>
        private static string[] FileFindMany(DirectoryInfo directory, string[] masks, bool recursive)
        {
            var allFiles = directory.GetFiles("*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

            var hash = new HashSet<string>();
            foreach (var mask in masks)
            {
                foreach (var file in allFiles)
                {
                    if (file.Name.EndsWith(mask, StringComparison.OrdinalIgnoreCase) && !hash.Contains(file.FullName))
                    {
                        hash.Add(file.FullName);
                    }
                }
            }

            return hash.ToArray();
        }

        private static string ReplaceNewLines(string s)
        {
            // Turns the two-character sequence backslash followed by n, as written in the XML
            // text, into a real line break; null stays null.
            return s?.Replace(@"\n", "\n");
        }
    }

    public class ProductInfo
    {
        public string ProductName { get; set; }

        public string[] Dependencies { get; set; }

        public string SamplesFolder { get; set; }

        public string DocumentationUrl { get; set; }

        public string HomePageUrl { get; set; }

        public string PurchaseUrl { get; set; }

        public string TechSupportUrl { get; set; }

        public bool AvailableInWebApi { get; set; }

        /// <summary>
        /// Returns the name, so list controls that display items through ToString show the product
        /// name.
        /// </summary>
        public override string ToString()
        {
            return ProductName;
        }
    }

    public class ButtonInfo
    {
        public string Text { get; set; }
    }

    public class TreeItem
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public List<SampleItem> Samples { get; } = new List<SampleItem>();
    }

    public class SampleItem : TreeItem
    {
        /// <summary>
        /// Points a sample back to the category TreeItem whose Samples list holds it.
        /// </summary>
        public TreeItem Parent { get; set; }

        public string Executable { get; set; }

        public string[] Projects { get; set; }

        public string Description { get; set; }

        public string[] SourceCode { get; set; }

        public string Screenshot { get; set; }
    }
}
