/*
 * Tests Config through TestFiles.Load, which writes the products XML beside the assembly and
 * counts the message boxes Load shows. They cover reading common settings and products, falling
 * back to the embedded products file, building Structure from a samples folder when CurrentProduct
 * is set, choosing the product from the working directory, and the errors Load reports.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SamplesBrowser.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void LoadReadsProductsXmlBesideTheExecutable()
        {
            var config = new Config();

            Assert.True(TestFiles.Load(config, TestFiles.Products, out _));

            // ".exe;;.sh;" gives two entries, so empty items between or after semicolons are
            // dropped.
            Assert.Equal(new[] { ".exe", ".sh" }, config.ExecutableTemplates);
            // The XML holds a backslash and an n as two characters, and Load turns them into a
            // line break.
            Assert.Equal("No description.\nPick a sample.", config.DefaultDescription);
            Assert.Equal("Run\nit", config.RunButtonInfo.Text);

            var alpha = config.Products[0];
            Assert.Equal(new[] { "Alpha", "Beta" }, config.Products.Select(p => p.ToString()));
            // The working directory matches no product here, so the first product becomes current.
            Assert.Same(alpha, config.CurrentProduct);
            Assert.Equal(new[] { "a.dll", "b.dll" }, alpha.Dependencies);
            Assert.Equal("https://example.com/alpha/docs", alpha.DocumentationUrl);
            Assert.Equal("https://example.com/alpha", alpha.HomePageUrl);
            Assert.Equal("https://example.com/alpha/buy", alpha.PurchaseUrl);
            Assert.Equal("https://example.com/alpha/help", alpha.TechSupportUrl);
            Assert.True(alpha.AvailableInWebApi);
            // The default samples folder lies under the Personal folder and ends in the product's
            // name.
            Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.Personal), alpha.SamplesFolder);
            Assert.Equal("Alpha", Path.GetFileName(alpha.SamplesFolder));

            var beta = config.Products[1];
            // Missing elements leave nulls, and a missing available_in_web_api reads as false.
            Assert.Null(beta.Dependencies);
            Assert.Null(beta.HomePageUrl);
            Assert.False(beta.AvailableInWebApi);
        }

        [Fact]
        public void LoadReadsTheEmbeddedProductsXmlWhenNoFileIsBesideTheExecutable()
        {
            var config = new Config();

            // No products.xml lies beside the assembly, so Load must take the embedded copy.
            Assert.False(File.Exists(TestFiles.ProductsPath));
            Assert.True(config.Load());

            Assert.Equal(2, config.Products.Count);
            Assert.All(config.Products, p => Assert.StartsWith("https://example.com/", p.DocumentationUrl));
            Assert.Equal("Run", config.RunButtonInfo.Text);
            Assert.NotEmpty(config.ScreenshotTemplates);
        }

        [Fact]
        public void CurrentProductScansCategoriesAndSamplesBySuffix()
        {
            var config = new Config();
            TestFiles.Load(config, TestFiles.Products, out _);
            var root = TestFiles.TempDir();
            var read = Path.Combine(root, "CSharp", "Read");
            // The executable sits in a bin subfolder and ends in ".EXE", so the scan searches
            // below the sample folder and matches suffixes regardless of case; ReadMe.TXT matching
            // readme.txt shows the same.
            var run = TestFiles.Write(read, Path.Combine("bin", "Run.EXE"));
            var readme = TestFiles.Write(read, "ReadMe.TXT");
            var shot = TestFiles.Write(read, "shot.png");
            var project = TestFiles.Write(read, "Read.csproj");
            var code = TestFiles.Write(read, Path.Combine("src", "Program.cs"));
            var module = TestFiles.Write(read, "Module.vb");
            Directory.CreateDirectory(Path.Combine(root, "CSharp", "Bare"));

            config.Products[0].SamplesFolder = root;
            // Assigning CurrentProduct after changing SamplesFolder is what triggers the rescan.
            config.CurrentProduct = config.Products[0];

            var category = Assert.Single(config.Structure);
            Assert.Equal("CSharp", category.Name);
            Assert.Equal(Path.Combine(root, "CSharp"), category.Path);
            var sample = category.Samples.Single(s => s.Name == "Read");
            Assert.Same(category, sample.Parent);
            Assert.Equal(read, sample.Path);
            Assert.Equal(run, sample.Executable);
            Assert.Equal(readme, sample.Description);
            Assert.Equal(shot, sample.Screenshot);
            Assert.Equal(new[] { project }, sample.Projects);
            // Source files come back in no fixed order, so both sides are sorted.
            Assert.Equal(new[] { code, module }.OrderBy(p => p), sample.SourceCode.OrderBy(p => p));
            var bare = category.Samples.Single(s => s.Name == "Bare");
            Assert.Null(bare.Executable);
            Assert.Empty(bare.SourceCode);

            // A samples folder that does not exist gives an empty Structure rather than an error.
            config.Products[0].SamplesFolder = Path.Combine(root, "missing");
            config.CurrentProduct = config.Products[0];
            Assert.Empty(config.Structure);
            Directory.Delete(root, true);
        }

        [Fact]
        public void LoadTakesTheCurrentProductFromTheWorkingDirectoryAndReportsErrors()
        {
            var config = new Config();
            TestFiles.Load(config, TestFiles.Products, out _);
            // The prefix Load checks is the first word of the samples root, followed by a space.
            var prefix = Path.GetFileName(Path.GetDirectoryName(config.Products[0].SamplesFolder)).Split(' ')[0] + " ";
            var root = TestFiles.TempDir();
            var workingDirectory = Environment.CurrentDirectory;
            try
            {
                // A working directory named prefix + "Beta" selects Beta as the current product.
                Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(root, prefix + "Beta")).FullName;
                config = new Config();
                Assert.True(TestFiles.Load(config, TestFiles.Products, out _));
                Assert.Equal("Beta", config.CurrentProduct.ProductName);

                Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(root, prefix + "Gamma")).FullName;
                // A directory naming an unknown product makes Load fail after exactly one message.
                Assert.False(TestFiles.Load(new Config(), TestFiles.Products, out var messages));
                Assert.Equal(1, messages);
            }
            finally
            {
                Environment.CurrentDirectory = workingDirectory;
            }

            // An absolute product name is its own samples folder, so the scan meets the missing list.
            TestFiles.Write(root, Path.Combine("CSharp", "Read", "readme.txt"));
            // Path.Combine with an absolute second part returns that part, so Alpha's samples
            // folder becomes root itself; with no project templates, scanning root's CSharp/Read
            // sample fails with one message.
            var noProjects = TestFiles.Products
                .Replace("<project_templates>.csproj</project_templates>", "")
                .Replace("name='Alpha'", "name='" + root + "'");
            Assert.False(TestFiles.Load(new Config(), noProjects, out var missingList));
            Assert.Equal(1, missingList);

            // A button element without a text attribute also fails Load with one message.
            var noText = TestFiles.Products.Replace("<button_docs text='Docs' />", "<button_docs />");
            Assert.False(TestFiles.Load(new Config(), noText, out var missingText));
            Assert.Equal(1, missingText);
            Directory.Delete(root, true);
        }
    }
}
